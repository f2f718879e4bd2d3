// Stand-in for 3DMToAl_2027.exe, Alias's converter that ships beside ExportAlias2027.rhp and writes
// Alias wire files through Alias's licensed libraries, which can't be had here. It checks what it is
// handed, then refuses the Alias licence whatever the key: no key is made for it.
using System;
using System.IO;

namespace ThreeDMToAl
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: 3DMToAl_2027 <existing .3dm file> <.wire file>");
                return -1;
            }

            Console.Error.WriteLine("3DMToAl_2027: the Alias licence for product key \"{0}\" is refused.",
                Environment.GetEnvironmentVariable("ALIAS_PRODUCT_KEY"));
            return -2;
        }
    }
}
