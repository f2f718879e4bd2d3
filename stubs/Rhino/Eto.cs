// Stand-in for Eto.Forms and Eto.Drawing, the UI toolkit of Rhino's plug-in dialogs, which no registry
// serves here. Each control is handed on to the matching Windows Forms control, so a dialog opens as
// a real window. Only the members that ExportOptionsDialog calls.
using System;
using swf = System.Windows.Forms;

namespace Eto.Drawing
{
    public struct Padding
    {
        public Padding(int all)
        {
            All = all;
        }

        public int All { get; }
    }

    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}

namespace Eto.Forms
{
    using Eto.Drawing;

    public enum DialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class Control
    {
        internal readonly swf.Control Native;

        internal Control(swf.Control native)
        {
            Native = native;
        }
    }

    public class TextControl : Control
    {
        internal TextControl(swf.Control native) : base(native)
        {
        }

        public string Text
        {
            get => Native.Text;
            set => Native.Text = value;
        }
    }

    public class Label : TextControl
    {
        public Label() : base(new swf.Label { AutoSize = true, Anchor = swf.AnchorStyles.Left })
        {
        }
    }

    public class TextBox : TextControl
    {
        public TextBox() : base(new swf.TextBox { Width = 260 })
        {
        }
    }

    public class Button : TextControl
    {
        public Button() : base(new swf.Button { AutoSize = true })
        {
            Native.Click += (s, e) => Click?.Invoke(this, e);
        }

        public event EventHandler<EventArgs> Click;
    }

    public class TableRow
    {
        internal readonly object[] Cells;

        public TableRow(params Control[] cells)
        {
            Cells = cells;
        }
    }

    /// <summary>A grid of cells: a Windows Forms TableLayoutPanel.</summary>
    public class TableLayout : Control
    {
        private swf.Padding _spacing;

        public TableLayout(params TableRow[] rows)
            : base(new swf.TableLayoutPanel { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink })
        {
            foreach (var row in rows)
            {
                AddCells(row.Cells);
            }
        }

        public Size DefaultSpacing
        {
            set => _spacing = new swf.Padding(value.Width / 2, value.Height / 2, value.Width / 2, value.Height / 2);
        }

        /// <summary>Adds a row; a string is a label, null an empty cell.</summary>
        internal void AddCells(object[] cells)
        {
            var panel = (swf.TableLayoutPanel)Native;
            panel.ColumnCount = Math.Max(panel.ColumnCount, cells.Length);
            panel.RowCount++;
            for (int i = 0; i < cells.Length; i++)
            {
                var cell = cells[i] as Control ?? (cells[i] is string text ? new Label { Text = text } : null);
                if (cell != null)
                {
                    cell.Native.Margin = _spacing;
                    panel.Controls.Add(cell.Native, i, panel.RowCount - 1);
                }
            }
        }

        public static TableLayout Horizontal(params Control[] cells) => new TableLayout(new TableRow(cells));
    }

    public class DynamicLayout : TableLayout
    {
        public void AddRow(params object[] cells) => AddCells(cells);

        public void AddSpace() => AddCells(new object[0]);
    }

    /// <summary>A window: a Windows Forms Form that sizes itself to its content.</summary>
    public class Window : Control
    {
        public Window() : base(new swf.Form
        {
            AutoSize = true,
            AutoSizeMode = swf.AutoSizeMode.GrowAndShrink,
            StartPosition = swf.FormStartPosition.CenterScreen
        })
        {
        }

        internal swf.Form Form => (swf.Form)Native;

        public string Title
        {
            get => Form.Text;
            set => Form.Text = value;
        }

        public Padding Padding
        {
            set => Form.Padding = new swf.Padding(value.All);
        }

        public bool Resizable
        {
            set
            {
                Form.FormBorderStyle = value ? swf.FormBorderStyle.Sizable : swf.FormBorderStyle.FixedDialog;
                Form.MaximizeBox = value;
            }
        }

        public Control Content
        {
            set
            {
                // Each set adds one more control to the form and leaves the earlier one in place,
                // unlike Eto, where setting Content replaces the window's previous content.
                value.Native.Dock = swf.DockStyle.Fill;
                Form.Controls.Add(value.Native);
            }
        }

        public void Close() => Form.Close();
    }

    public class Dialog<T> : Window
    {
        public T Result { get; set; }

        public T ShowModal(Control owner)
        {
            Form.ShowDialog(owner?.Native);
            return Result;
        }
    }

    public class OpenFileDialog
    {
        public string Title { get; set; }
        public string FileName { get; set; }

        public DialogResult ShowDialog(Control parent)
        {
            using (var dialog = new swf.OpenFileDialog { Title = Title })
            {
                if (dialog.ShowDialog(parent?.Native) != swf.DialogResult.OK)
                {
                    return DialogResult.Cancel;
                }

                FileName = dialog.FileName;
                return DialogResult.Ok;
            }
        }
    }
}
