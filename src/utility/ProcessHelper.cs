/*
 * Starts an executable with no window and blocks until it exits while letting Rhino keep
 * processing events. It returns the process exit code, or -1 when no file name is given or
 * starting or waiting throws.
 */
using System;
using System.Diagnostics;
using Rhino;

namespace ExportAlias2027
{
    public static class ProcessHelper
    {
        public static int RunDS(string filename, string arguments)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return -1;
            }

            Process p = null;
            int exit = -1;

            try
            {
                p = new Process
                {
                    StartInfo =
                    {
                        FileName = filename,
                        Arguments = arguments,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden
                    }
                };
                p.Start();
                // Waits in slices of up to 200 ms and calls RhinoApp.Wait between them, so the
                // Rhino window stays responsive during a long conversion.
                while (!p.HasExited)
                {
                    p.WaitForExit(200);
                    RhinoApp.Wait();
                }

                exit = p.ExitCode;
            }
            catch (Exception ex)
            {
                // The error text goes to the command line and exit stays -1, which callers treat
                // as a failure.
                RhinoApp.WriteLine(ex.Message);
            }
            finally
            {
                if (p != null)
                {
                    p.Close();
                    p.Dispose();
                }
            }

            return exit;
        }
    }
}
