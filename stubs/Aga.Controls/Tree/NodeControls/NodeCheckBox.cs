// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>
    /// A bound value that is not a CheckState is neither drawn nor toggled in this stub, whereas
    /// Aga.Controls also maps a bool property to a check state.
    /// </summary>
    public class NodeCheckBox : NodeControl
    {
        private const int BoxSize = 13;
        private const int CellWidth = 16;

        public NodeCheckBox()
        {
        }

        public string DataPropertyName { get; set; }

        public bool ThreeState { get; set; }

        /// <summary>Raised after a click wrote the next state into the node.</summary>
        public event EventHandler<TreePathEventArgs> CheckStateChanged;

        internal override int GetWidth(Node node, int available)
        {
            return CellWidth;
        }

        internal override void Draw(Graphics g, Node node, Rectangle bounds, Font font, Color foreColor)
        {
            object value = ReadProperty(node, DataPropertyName);
            if (!(value is CheckState))
            {
                return;
            }
            CheckState state = (CheckState)value;
            // Paints the box by hand in fixed colors, where Aga.Controls draws it with the system
            // check box renderer.
            Rectangle box = new Rectangle(bounds.X + (bounds.Width - BoxSize) / 2, bounds.Y + (bounds.Height - BoxSize) / 2, BoxSize - 1, BoxSize - 1);
            g.FillRectangle(Brushes.White, box);
            using (Pen border = new Pen(Color.FromArgb(112, 112, 112)))
            {
                g.DrawRectangle(border, box);
            }
            if (state == CheckState.Checked)
            {
                using (Pen tick = new Pen(Color.Black, 2))
                {
                    g.DrawLines(tick, new[]
                    {
                        new Point(box.X + 3, box.Y + 6),
                        new Point(box.X + 5, box.Y + 9),
                        new Point(box.X + 10, box.Y + 3)
                    });
                }
            }
            else if (state == CheckState.Indeterminate)
            {
                using (Brush mixed = new SolidBrush(Color.FromArgb(96, 96, 96)))
                {
                    g.FillRectangle(mixed, box.X + 3, box.Y + 3, box.Width - 5, box.Height - 5);
                }
            }
        }

        /// <summary>A click on the box: write the next state through the bound property, then raise CheckStateChanged.</summary>
        internal void Toggle(Node node, TreePath path)
        {
            object value = ReadProperty(node, DataPropertyName);
            if (!(value is CheckState))
            {
                return;
            }
            CheckState state = (CheckState)value;
            CheckState next;
            if (ThreeState)
            {
                next = state == CheckState.Unchecked ? CheckState.Checked
                    : state == CheckState.Checked ? CheckState.Indeterminate
                    : CheckState.Unchecked;
            }
            else
            {
                next = state == CheckState.Unchecked ? CheckState.Checked : CheckState.Unchecked;
            }
            WriteProperty(node, DataPropertyName, next);
            EventHandler<TreePathEventArgs> handler = CheckStateChanged;
            if (handler != null)
            {
                handler(this, new TreePathEventArgs(path));
            }
        }
    }
}
