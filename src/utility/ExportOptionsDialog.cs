/*
 * A modal Eto dialog that collects four license settings. Its four text boxes are public fields,
 * seeded from the constructor arguments and read by the caller after ShowModal returns true. OK
 * sets Result to true and Cancel sets it to false; any other way of closing leaves the bool
 * default, false, which the caller treats as cancel.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

namespace ExportAlias2027
{
    public class ExportOptionsDialog : Dialog<bool>
    {
        /// <summary>
        /// Public so RunCommand can read the edited text after the dialog closes.
        /// </summary>
        public TextBox Key = new TextBox();
        public TextBox Version = new TextBox();
        public TextBox LicType = new TextBox();
        public TextBox LicPath = new TextBox();

        public ExportOptionsDialog(string k, string v, string t, string p)
        {
            Title = "Alias Product Configuration";
            Padding = new Padding(15);
            Resizable = false;

            // Populate controls with existing values
            Key.Text = k;
            Version.Text = v;
            LicType.Text = t;
            LicPath.Text = p;

            // Browse button for the license path
            var btnBrowse = new Button { Text = "..." };
            // A chosen license file replaces the path text; cancelling the file picker leaves it
            // unchanged.
            btnBrowse.Click += (s, e) =>
            {
                var fd = new OpenFileDialog { Title = "Select License File" };
                if (fd.ShowDialog(this) == DialogResult.Ok)
                {
                    LicPath.Text = fd.FileName;
                }
            };

            var layout = new DynamicLayout
            {
                DefaultSpacing = new Size(5, 5)
            };

            layout.AddRow("Product Key:", Key);
            layout.AddRow("Version:", Version);
            layout.AddRow("License Type:", LicType);
            // Using TableLayout for the horizontal arrangement of path and button
            layout.AddRow("License Path:", new TableLayout(
                new TableRow(LicPath, btnBrowse)
            ));

            layout.AddSpace();

            var btnOk = new Button { Text = "OK" };
            // Result is what ShowModal returns to the caller.
            btnOk.Click += (s, e) => { Result = true; Close(); };

            var btnCancel = new Button { Text = "Cancel" };
            btnCancel.Click += (s, e) => { Result = false; Close(); };

            layout.AddRow(null, TableLayout.Horizontal(btnOk, btnCancel));

            Content = layout;
        }
    }
}
