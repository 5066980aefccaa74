// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    /// <summary>Shows a bound value as text; takes the rest of its cell.</summary>
    public class NodeTextBox : NodeControl
    {
        public NodeTextBox()
        {
        }

        public string DataPropertyName { get; set; }

        /// <summary>Stored only: type-to-find is not provided.</summary>
        public bool IncrementalSearchEnabled { get; set; }

        /// <summary>Stored only: there is no in-place editing.</summary>
        public bool EditEnabled { get; set; }

        internal override int GetWidth(Node node, int available)
        {
            return available < 0 ? 0 : available;
        }

        internal override void Draw(Graphics g, Node node, Rectangle bounds, Font font, Color foreColor)
        {
            object value = ReadProperty(node, DataPropertyName);
            if (value == null || bounds.Width <= 0)
            {
                return;
            }
            using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
            using (Brush brush = new SolidBrush(foreColor))
            {
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                g.DrawString(value.ToString(), font, brush, bounds, format);
            }
        }
    }
}
