/*
 * Exports the selected Breps and SubDs to a .wire file by writing them into a temporary .3dm file
 * and running an external converter that sits next to the plug-in. RunCommand first makes sure
 * four license settings are stored, prompting with ExportOptionsDialog when any is blank. It then
 * puts them in environment variables and moves the license file's folder to the front of PATH, so
 * the converter inherits both. Selected geometry is changed in place before the write, and
 * ProcessHelper.RunDS's exit code decides the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.PlugIns;
using Rhino.UI;

namespace ExportAlias2027
{
    [System.Runtime.InteropServices.Guid("C232DFF0-8159-4688-828A-19BBB3CB3C97")]
    public class DS_ExportActiveAsWire : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        private static DS_ExportActiveAsWire _instance;

        public DS_ExportActiveAsWire()
        {
            _instance = this;
        }

        public static DS_ExportActiveAsWire Instance => _instance;

        public override string EnglishName => "DS_ExportActiveAsWire";

        /// <summary>
        /// AliasKey, AliasVer, AliasTyp and AliasPth read and write the command's persistent
        /// settings and default to an empty string, so a never-saved value and a cleared one look
        /// the same and both trigger the dialog in RunCommand.
        /// </summary>
        public string AliasKey
        {
            get => Settings.GetString("AK", "");
            set => Settings.SetString("AK", value);
        }

        public string AliasVer
        {
            get => Settings.GetString("AV", "");
            set => Settings.SetString("AV", value);
        }

        public string AliasTyp
        {
            get => Settings.GetString("AT", "");
            set => Settings.SetString("AT", value);
        }

        public string AliasPth
        {
            get => Settings.GetString("AP", "");
            set => Settings.SetString("AP", value);
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Check for settings and force entry if missing
            if (string.IsNullOrWhiteSpace(AliasKey) || string.IsNullOrWhiteSpace(AliasVer) ||
                string.IsNullOrWhiteSpace(AliasTyp) || string.IsNullOrWhiteSpace(AliasPth))
            {
                // The dialog is seeded with the current values, so only the blank ones need
                // typing; whatever is entered is stored unchecked, and a field left blank just
                // brings the dialog back on the next run.
                var dialog = new ExportOptionsDialog(AliasKey, AliasVer, AliasTyp, AliasPth);
                if (dialog.ShowModal(RhinoEtoApp.MainWindow))
                {
                    AliasKey = dialog.Key.Text;
                    AliasVer = dialog.Version.Text;
                    AliasTyp = dialog.LicType.Text;
                    AliasPth = dialog.LicPath.Text;
                }
                else
                {
                    // Cancelling returns before the environment, PATH or document is touched.
                    RhinoApp.WriteLine("Import cancelled: Alias configuration is incomplete.");
                    return Result.Failure;
                }
            }

            // Set Environment Variables for the child process
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_KEY", AliasKey);
            // Values set on the Rhino process stay set after the command ends and are inherited by
            // the converter that RunDS starts later.
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_VERSION", AliasVer);
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_LIC_TYPE", AliasTyp);
            // Next, the folder part of AliasPth goes to the front of PATH; if AliasPth has no
            // folder part, GetDirectoryName gives an empty string or null and
            // RepositionPathToFront throws ArgumentException.
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_LIC_PATH", AliasPth);

            // Reposition path to front
            EnvPathHelper.RepositionPathToFront(System.IO.Path.GetDirectoryName(AliasPth));

            string aliasExe = "3DMToAl_2027.exe";
            RhinoApp.WriteLine(
                "The {0} command will export selected objects to an Alias wire file.",
                EnglishName);
            // The two false arguments leave out lights and grips.
            IEnumerable<RhinoObject> objects = doc.Objects.GetSelectedObjects(false, false);
            int count = 0;
            // This loop only tests for presence: it stops at the first non-null object, so count
            // ends as 0 or 1.
            foreach (RhinoObject o in objects)
            {
                if (o != null)
                {
                    count++;
                    break;
                }
            }

            if (count == 0)
            {
                RhinoApp.WriteLine("No objects selected! Please select objects before saving\n");
                Dialogs.ShowMessage(
                    "Nothing to Save!\n Please select objects to save",
                    "Northwind Design", ShowMessageButton.OK, ShowMessageIcon.Warning);
                return Result.Cancel;
            }

            string filename = null;
            if (mode.HasFlag(RunMode.Interactive))
            {
                var fd = new SaveFileDialog
                {
                    Filter = "Alias Wire Files | *.wire",
                    DefaultExt = ".wire"
                };


                if (!fd.ShowSaveDialog())
                {
                    return Result.Cancel;
                }

                filename = fd.FileName;
            }

            else if (mode.HasFlag(RunMode.Scripted))
            {
                var rc = RhinoGet.GetString("Alias File name", false, ref filename);

                if (rc != Result.Success)
                {
                    return rc;
                }
            }

            // Only selected Breps are visited; each one that is neither deformable nor a single
            // surface is replaced by a deformable duplicate under the same ObjRef, so the change
            // stays in the model after the export.
            var settings = new ObjectEnumeratorSettings
            {
                ObjectTypeFilter = ObjectType.Brep,
                SelectedObjectsFilter = true
            };

            // convert non-deformable breps into deformable breps
            foreach (RhinoObject obj in doc.Objects.GetObjectList(settings))
            {
                var brep = (Brep)obj.Geometry;
                if (brep.IsDeformable || brep.IsSurface)
                {
                    continue;
                }

                var surfaceCopy = (Brep)obj.DuplicateGeometry();
                surfaceCopy.MakeDeformable();
                var surfaceRef = new ObjRef(obj);
                doc.Objects.Replace(surfaceRef, surfaceCopy);
            }

            var subdSettings = new ObjectEnumeratorSettings
            {
                ObjectTypeFilter = ObjectType.SubD,
                SelectedObjectsFilter = true
            };
            // Gathers the ids of the Brep copies added for each selected SubD; the SubDs
            // themselves are left in the document.
            var subd_ids = new List<Guid>();
            // convert SubDs into breps
            foreach (RhinoObject obj in doc.Objects.GetObjectList(subdSettings))
            {
                var subd = (SubD)obj.Geometry;
                SubDToBrepOptions opt = SubDToBrepOptions.DefaultUnpacked;
                // Face packing and LocalG2 handling at extraordinary vertices are applied on top
                // of the unpacked defaults.
                opt.PackFaces = true;
                opt.ExtraordinaryVertexProcess =
                    SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG2;
                subd_ids.Add(doc.Objects.Add(subd.ToBrep(opt)));
            }

            // The new Breps are not selected when added, and the selected-only write below would
            // leave them out without this call.
            doc.Objects.Select(subd_ids);
            // GetTempPath ends with a separator, so this yields the temp folder plus rhtoal.3dm;
            // the same name is reused and overwritten on every export.
            string tempfile = Path.GetTempPath() + "rhtoal.3dm";
            var options = new FileWriteOptions { SuppressDialogBoxes = true, WriteSelectedObjectsOnly = true };
            if (!doc.WriteFile(tempfile, options))
            {
                RhinoApp.WriteLine("Cannot write temp file");
                return Result.Failure;
            }

            // The Brep copies were needed only inside the temporary file and are deleted quietly
            // once it is written.
            for (int i = 0; i < subd_ids.Count; ++i)
            {
                doc.Objects.Delete(subd_ids[i], true);
            }

            string thisFilename = "ExportAlias2027";
            // For a plug-in path ending in ExportAlias2027.rhp, Replace swaps that file name for
            // 3DMToAl_2027.exe, so the converter must be in the plug-in's folder.
            string exe = PlugIn.PathFromName(thisFilename).Replace(thisFilename + ".rhp", aliasExe);
            // Input file first, output file second, each in quotes so paths with spaces arrive as
            // single arguments.
            string args = $"\"{tempfile}\" \"{filename}\"";
            RhinoApp.WriteLine("Please wait. Converting to Alias entities.... ");
            // Blocks until the converter exits; -1 means there was no path to run or starting and
            // waiting failed.
            int result = ProcessHelper.RunDS(exe, args);

            if (result == 0)
            {
                RhinoApp.WriteLine("Saved as {0}", filename);
                File.Delete(tempfile);
                return Result.Success;
            }

            // Exit code -2 clears all four stored settings so the dialog reappears on the next
            // run; execution then continues into the general failure message below, so both
            // messages are shown.
            if (-2 == result)
            {
                RhinoApp.WriteLine("Alias License information is not correct");
                AliasKey = "";
                AliasVer = "";
                AliasTyp = "";
                AliasPth = "";
                Dialogs.ShowMessage("Alias License information is not correct", "Northwind Design",
                    ShowMessageButton.OK, ShowMessageIcon.Warning);
            }

            RhinoApp.WriteLine("External Process Failed!");
            Dialogs.ShowMessage("External Process Failed!\nPlease contact support", "Northwind Design",
                ShowMessageButton.OK,
                ShowMessageIcon.Warning);
            // The temporary file is removed on this path just as on success.
            File.Delete(tempfile);
            return Result.Failure;
        }
    }
}
