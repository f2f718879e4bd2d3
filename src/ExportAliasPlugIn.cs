using Rhino.PlugIns;

namespace ExportAlias2027
{
    public class ExportAliasPlugin2027 : PlugIn
    {
        public ExportAliasPlugin2027()
        {
            // Set when Rhino constructs the plug-in; it is null before that.
            Instance = this;
        }

        ///<summary>Gets the only instance of the ExportAliasPlugin2027 plug-in.</summary>
        public static ExportAliasPlugin2027 Instance { get; private set; }
    }
}
