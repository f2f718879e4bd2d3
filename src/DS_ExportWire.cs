/*
 * Exports every Brep and SubD in the document to a .wire file, with no selection required, by
 * writing a temporary .3dm file and running the external converter found next to the plug-in.
 * RunCommand makes sure four license settings are stored, asking through ExportOptionsDialog when
 * any is blank. It places them in environment variables and moves the license file's folder to the
 * front of PATH before the converter starts. Breps are made deformable in place and SubDs get
 * temporary Brep copies, then the whole document is written and the converter's exit code from
 * ProcessHelper.RunDS chooses the result.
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
    [System.Runtime.InteropServices.Guid("BAD48A02-1014-4D1B-8B7F-B7F04E80DDF2")]
    public class DS_ExportAsWire : Command
    {
        /// <summary>
        /// Set by the constructor, so Instance returns the most recently constructed command
        /// object.
        /// </summary>
        private static DS_ExportAsWire _instance;

        public DS_ExportAsWire()
        {
            _instance = this;
        }

        ///<summary>The only instance of the DS_ExportAsWire command.</summary>
        public static DS_ExportAsWire Instance => _instance;

        public override string EnglishName => "DS_ExportAsWire";

        /// <summary>
        /// The four Alias properties read and write the command's persistent settings with an
        /// empty-string default, so a cleared value and one never entered both make RunCommand open
        /// the dialog.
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
                // Current values prefill the dialog; entries are saved as typed, and a field left
                // blank reopens the dialog next time.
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
                    // Cancelling ends the command before any environment variable, PATH entry or
                    // object is changed.
                    RhinoApp.WriteLine("Import cancelled: Alias configuration is incomplete.");
                    return Result.Failure;
                }
            }

            // Set Environment Variables for the child process
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_KEY", AliasKey);
            // Set on the Rhino process, these stay in place after the command and are inherited by
            // the converter launched later.
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_VERSION", AliasVer);
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_LIC_TYPE", AliasTyp);
            // The following call moves the folder of AliasPth to the front of PATH and throws
            // ArgumentException when AliasPth has no folder part.
            System.Environment.SetEnvironmentVariable("ALIAS_PRODUCT_LIC_PATH", AliasPth);

            // Reposition path to front
            EnvPathHelper.RepositionPathToFront(System.IO.Path.GetDirectoryName(AliasPth));

            string aliasExe = "3DMToAl_2027.exe";
            RhinoApp.WriteLine(
                "The {0} command will export selected objects to an Alias wire file.",
                EnglishName);

            string filename = null;
            // Interactive runs take the path from a save dialog and scripted runs read it from the
            // command line.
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

            // Without a selection filter this visits Breps across the document; any that is
            // neither deformable nor a single surface is replaced by a deformable duplicate, and
            // the change remains in the model.
            var settings = new ObjectEnumeratorSettings
            {
                ObjectTypeFilter = ObjectType.Brep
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
                ObjectTypeFilter = ObjectType.SubD
            };
            // Ids of the Brep copies made from each SubD, kept so they can be deleted after the
            // write.
            var subd_ids = new List<Guid>();
            // convert SubDs into breps
            foreach (RhinoObject obj in doc.Objects.GetObjectList(subdSettings))
            {
                var subd = (SubD)obj.Geometry;
                SubDToBrepOptions opt = SubDToBrepOptions.DefaultUnpacked;
                opt.PackFaces = true;
                // Face packing and LocalG2 handling at extraordinary vertices are applied on top
                // of the unpacked defaults.
                opt.ExtraordinaryVertexProcess = SubDToBrepOptions.ExtraordinaryVertexProcessOption.LocalG2;
                subd_ids.Add(doc.Objects.Add(subd.ToBrep(opt)));
            }

            string tempfile = Path.GetTempPath() + "rhtoal.3dm";
            // No selected-only flag is set, so the whole document is written, including the
            // original SubDs and their new Brep copies.
            var options = new FileWriteOptions { SuppressDialogBoxes = true };
            if (!doc.WriteFile(tempfile, options))
            {
                RhinoApp.WriteLine("Cannot write temp file");
                return Result.Failure;
            }

            // The copies exist only for the temporary file, so they are deleted quietly once it is
            // written.
            for (int i = 0; i < subd_ids.Count; ++i)
            {
                doc.Objects.Delete(subd_ids[i], true);
            }

            string thisFilename = "ExportAlias2027";
            // Replacing ExportAlias2027.rhp in the plug-in path with 3DMToAl_2027.exe means the
            // converter must sit in the plug-in's folder.
            string exe = PlugIn.PathFromName(thisFilename).Replace(thisFilename + ".rhp", aliasExe);
            // Quoted input and output paths, in that order, so spaces do not split them.
            string args = $"\"{tempfile}\" \"{filename}\"";
            RhinoApp.WriteLine("Please wait. Converting to Alias entities.... ");
            int result = ProcessHelper.RunDS(exe, args);

            if (result == 0)
            {
                RhinoApp.WriteLine("Saved as {0}", filename);
                File.Delete(tempfile);
                return Result.Success;
            }

            // Exit code -2 clears the stored settings so the next run asks again; control then
            // reaches the general failure message as well.
            if (-2 == result)
            {
                RhinoApp.WriteLine("Alias License information is not correct");
                AliasKey = "";
                AliasVer = "";
                AliasTyp = "";
                AliasPth = "";
                Dialogs.ShowMessage("Alias License information is not correct", "Northwind Design",
                    ShowMessageButton.OK,
                    ShowMessageIcon.Warning);
            }

            RhinoApp.WriteLine("External Process Failed!");
            Dialogs.ShowMessage("External Process Failed!\nPlease contact support", "Northwind Design",
                ShowMessageButton.OK,
                ShowMessageIcon.Warning);
            // Cleans up the temporary file on failure as well as on success.
            File.Delete(tempfile);
            return Result.Failure;
        }
    }
}
