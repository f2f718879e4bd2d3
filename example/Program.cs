// Does Rhino's part, and no more: loads ExportAlias2027.rhp from this folder, puts one object in the
// document for each argument (brep: a polysurface, surface, subd; a leading '+' selects it), then runs
// each line of standard input as a command, as Rhino's command line does; the lines after it answer
// that command's prompts.
using System;
using System.IO;
using Rhino;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace ExportAlias2027.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Load before any command runs: ExecuteCommand finds a command only among those the
            // plug-in registered.
            PlugIn.LoadPlugIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportAlias2027.rhp"));
            var doc = RhinoDoc.Create(null);
            foreach (var arg in args)
            {
                // Every leading '+' is dropped, so "++brep" is accepted and selected too.
                var word = arg.TrimStart('+');
                if (word != "brep" && word != "surface" && word != "subd")
                {
                    Console.Error.WriteLine("usage: example [+]brep|[+]surface|[+]subd ...");
                    return 1;
                }

                var id = doc.Objects.Add(word == "subd" ? new SubD() : (GeometryBase)new Brep { IsSurface = word == "surface" });
                if (arg.StartsWith("+"))
                {
                    doc.Objects.Select(id);
                }
            }

            string line;
            // A command's prompts read the lines that follow it from this same input, so those
            // lines never reach this loop.
            while ((line = Console.ReadLine()) != null)
            {
                var command = line.Trim();
                if (command.Length > 0)
                {
                    RhinoApp.WriteLine("{0}: {1}", command, RhinoApp.ExecuteCommand(doc, command));
                }
            }

            return 0;
        }
    }
}
