/*
 * Runs the plug-in's two export commands by name with scripted console answers and checks what
 * each leaves behind: the lines saved, the console output, the stored Alias settings, the
 * environment variables and PATH, and which breps were made deformable. Each test builds its own
 * document, and the constructor first stores a complete configuration on both commands, whose
 * static instances every test shares, so one test's settings never carry into the next. Run swaps
 * the console around a single command and hooks the save event. AnswerDialog drives the
 * configuration window from a Windows Forms timer while the command waits on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using Xunit;
using swf = System.Windows.Forms;

namespace ExportAlias2027.Tests
{
    /// <summary>Drives the plug-in as the example does: loaded from its .rhp, commands run by name.</summary>
    public class CommandTests
    {
        private static readonly string LicenceFolder = Path.Combine(Path.GetTempPath(), "alias-licence");
        private static readonly string Licence = Path.Combine(LicenceFolder, "alias.lic");
        /// <summary>
        /// AssertExported requires that no file is left at this path once an export has returned.
        /// </summary>
        private static readonly string TempFile = Path.GetTempPath() + "rhtoal.3dm";
        private readonly RhinoDoc _doc = RhinoDoc.Create(null);
        private string _output;
        private string[] _written;

        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one; loading again
        /// does nothing because LoadPlugIn returns early for an assembly it already holds.
        /// </summary>
        public CommandTests()
        {
            LoadPlugIn();
            Store("KEY-1", "2027", "network", Licence);
        }

        /// <summary>Loads ExportAlias2027.rhp as Rhino does, before any test uses its types.</summary>
        internal static void LoadPlugIn() =>
            PlugIn.LoadPlugIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportAlias2027.rhp"));

        /// <summary>
        /// Both commands get the same four values, so a test sees the same configuration whichever
        /// command it runs.
        /// </summary>
        private static void Store(string key, string version, string type, string path)
        {
            DS_ExportAsWire.Instance.AliasKey = DS_ExportActiveAsWire.Instance.AliasKey = key;
            DS_ExportAsWire.Instance.AliasVer = DS_ExportActiveAsWire.Instance.AliasVer = version;
            DS_ExportAsWire.Instance.AliasTyp = DS_ExportActiveAsWire.Instance.AliasTyp = type;
            DS_ExportAsWire.Instance.AliasPth = DS_ExportActiveAsWire.Instance.AliasPth = path;
        }

        private Guid Add(GeometryBase geometry, bool selected = false)
        {
            var id = _doc.Objects.Add(geometry);
            if (selected)
            {
                _doc.Objects.Select(id);
            }

            return id;
        }

        /// <summary>
        /// Single throws if the id is no longer in the document, and the cast throws for a SubD, so
        /// pass only ids of breps that are still there.
        /// </summary>
        private bool IsDeformable(Guid id) => ((Brep)_doc.Objects.Single(o => o.Id == id).Geometry).IsDeformable;

        /// <summary>Runs a command line; the answers are read by its prompts.</summary>
        private Result Run(string command, string answers)
        {
            var stdout = Console.Out;
            var output = new StringWriter();
            // The file is read at the moment it is saved, not after the command, so its lines are
            // caught even if the file is gone by the time the command returns.
            EventHandler<DocumentSaveEventArgs> saved = (s, e) => _written = File.ReadAllLines(e.FileName);
            // Each prompt reads the next line of this reader as its answer; once the text runs
            // out, ReadLine gives null, which the prompts treat as a cancel.
            Console.SetIn(new StringReader(answers));
            Console.SetOut(output);
            RhinoDoc.EndSaveDocument += saved;
            try
            {
                return RhinoApp.ExecuteCommand(_doc, command);
            }
            finally
            {
                // The save event is static, so the handler must come off again or it would keep
                // reading files into this instance during later tests.
                RhinoDoc.EndSaveDocument -= saved;
                Console.SetOut(stdout);
                _output = output.ToString();
            }
        }

        /// <summary>Checks an export of three objects, a polysurface and a SubD among them, that reaches the
        /// refusing converter: the polysurface and the SubD's temporary brep were written deformable.</summary>
        private void AssertExported(int written)
        {
            // The document must end with only the three objects the test added, although more
            // lines are written. Whole model: three objects plus the brep made from the SubD give
            // 4 lines; selected only: two selected objects plus that brep give 3. In both cases
            // the two deformable lines are the polysurface and the SubD's brep.
            Assert.Equal(3, _doc.Objects.Count());
            Assert.Equal(written, _written.Length);
            Assert.Equal(2, _written.Count(l => l.EndsWith("Brep deformable=True")));
            // The refusing converter makes the command end in this failure message, after it has
            // set the variables checked below in this same process.
            Assert.Contains("Please wait. Converting to Alias entities.... " + Environment.NewLine +
                            "External Process Failed!", _output);
            Assert.Equal("KEY-1", Environment.GetEnvironmentVariable("ALIAS_PRODUCT_KEY"));
            Assert.Equal("network", Environment.GetEnvironmentVariable("ALIAS_PRODUCT_LIC_TYPE"));
            // The licence file's folder followed by the separator means that folder was put first
            // on PATH.
            Assert.StartsWith(LicenceFolder + Path.PathSeparator, Environment.GetEnvironmentVariable("PATH"));
            Assert.False(File.Exists(TempFile));
        }

        [Fact]
        public void LoadingAnswersBothCommandsByNameAndAnEmptyFileNameCancels()
        {
            Add(new Brep(), true);
            Assert.NotNull(ExportAliasPlugin2027.Instance);
            // A scripted run (leading '-') asks for the name on the command line, while an
            // interactive one opens the save dialog, which also asks on the console; an empty
            // answer cancels both, and nothing is saved.
            Assert.Equal(Result.Cancel, Run("-DS_ExportAsWire", ""));
            Assert.Contains("Alias File name", _output);
            Assert.Equal(Result.Cancel, Run("DS_ExportActiveAsWire", ""));
            Assert.Contains("Save as (Alias Wire Files | *.wire)", _output);
            Assert.Null(_written);
        }

        [Fact]
        public void ExportAsWireWritesTheWholeModelForTheConverter()
        {
            var polysurface = Add(new Brep());
            var surface = Add(new Brep { IsSurface = true });
            Add(new SubD());

            // The file name passes the prompt; Failure then comes from the refusing converter, not
            // from the name.
            Assert.Equal(Result.Failure, Run("DS_ExportAsWire", "model.wire\n"));

            AssertExported(4);
            Assert.True(IsDeformable(polysurface));
            // A single-face brep is left as it was; only the polysurface is made deformable.
            Assert.False(IsDeformable(surface));
        }

        [Fact]
        public void ExportActiveAsWireWritesTheSelectedObjectsOnly()
        {
            var unselected = Add(new Brep());
            var selected = Add(new Brep(), true);
            Add(new SubD(), true);

            Assert.Equal(Result.Failure, Run("-DS_ExportActiveAsWire", "model.wire\n"));

            AssertExported(3);
            Assert.False(IsDeformable(unselected));
            Assert.True(IsDeformable(selected));
            Assert.DoesNotContain(_written, l => l.StartsWith(unselected.ToString()));
        }

        [Fact]
        public void ExportActiveAsWireWithNothingSelectedWarnsAndCancels()
        {
            var unselected = Add(new Brep());

            // A file name is supplied, so the cancel comes from the empty selection alone.
            Assert.Equal(Result.Cancel, Run("-DS_ExportActiveAsWire", "model.wire\n"));

            Assert.Contains("No objects selected!", _output);
            Assert.False(IsDeformable(unselected));
            Assert.Null(_written);
        }

        /// <summary>Once the configuration window opens, shows what it holds, types the values and clicks.</summary>
        private static swf.Timer AnswerDialog(List<string> shown, string button, params string[] values)
        {
            // This timer ticks through the message loop of the test's thread, and the modal window
            // runs such a loop while the command waits, so the handler runs while the window is
            // open; it polls every 100 ms until the window exists.
            var timer = new swf.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var form = swf.Application.OpenForms.Cast<swf.Form>()
                    .FirstOrDefault(f => f.Text == "Alias Product Configuration");
                if (form == null)
                {
                    return;
                }

                // Stopped first so that no later tick acts on the window again while the click is
                // handled.
                timer.Stop();
                var controls = Descendants(form).ToList();
                var boxes = controls.OfType<swf.TextBox>().ToList();
                // Records what the boxes held before typing, in the order Descendants finds them:
                // key, version, type and licence path, as the expected arrays in the tests below
                // show.
                shown.AddRange(boxes.Select(b => b.Text));
                // Only the first values.Length boxes are typed into; with no values, as for the
                // Cancel case, the window is left as it opened.
                for (int i = 0; i < values.Length; i++)
                {
                    boxes[i].Text = values[i];
                }

                controls.OfType<swf.Button>().Single(b => b.Text == button).PerformClick();
            };
            timer.Start();
            // The caller disposes the timer, which stops it, so a window that never opens leaves
            // no timer polling during later tests.
            return timer;
        }

        /// <summary>
        /// Depth-first, each control before its children, following the order of each Controls
        /// collection.
        /// </summary>
        private static IEnumerable<swf.Control> Descendants(swf.Control control) =>
            control.Controls.Cast<swf.Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void ConfigurationDialogStoresWhatIsTypedOnOk()
        {
            // Empty values make the configuration incomplete, so the window opens before the file
            // prompt; the empty answers then cancel that prompt.
            Store("", "", "", "");
            var shown = new List<string>();
            using (AnswerDialog(shown, "OK", "KEY-1", "2027", "network", Licence))
            {
                Assert.Equal(Result.Cancel, Run("-DS_ExportAsWire", ""));
            }

            Assert.Equal(new[] { "", "", "", "" }, shown);
            Assert.Equal("KEY-1", DS_ExportAsWire.Instance.AliasKey);
            Assert.Equal("2027", DS_ExportAsWire.Instance.AliasVer);
            Assert.Equal("network", DS_ExportAsWire.Instance.AliasTyp);
            Assert.Equal(Licence, DS_ExportAsWire.Instance.AliasPth);
            // Besides the commands' settings, OK also fills the process environment and puts the
            // licence folder first on PATH.
            Assert.Equal("2027", Environment.GetEnvironmentVariable("ALIAS_PRODUCT_VERSION"));
            Assert.Equal(Licence, Environment.GetEnvironmentVariable("ALIAS_PRODUCT_LIC_PATH"));
            Assert.StartsWith(LicenceFolder + Path.PathSeparator, Environment.GetEnvironmentVariable("PATH"));

            // The next run does not ask again: a window would be cancelled, and the command would fail.
            using (AnswerDialog(shown, "Cancel"))
            {
                Assert.Equal(Result.Cancel, Run("-DS_ExportAsWire", ""));
            }

            Assert.Equal(4, shown.Count);
        }

        [Fact]
        public void ConfigurationDialogCancelFailsAndStoresNothing()
        {
            // Only the licence path is missing, and that alone opens the window; the values typed
            // into it are thrown away by Cancel.
            Store("KEY-1", "2027", "network", "");
            var shown = new List<string>();
            using (AnswerDialog(shown, "Cancel", "KEY-2", "2028", "local", "/tmp/other.lic"))
            {
                // Cancelling the window makes the command fail, not cancel, and the output names
                // the incomplete configuration.
                Assert.Equal(Result.Failure, Run("-DS_ExportActiveAsWire", ""));
            }

            Assert.Equal(new[] { "KEY-1", "2027", "network", "" }, shown);
            Assert.Contains("Import cancelled: Alias configuration is incomplete.", _output);
            Assert.Equal("KEY-1", DS_ExportActiveAsWire.Instance.AliasKey);
            Assert.Equal("", DS_ExportActiveAsWire.Instance.AliasPth);
        }
    }
}
