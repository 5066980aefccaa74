// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System.Drawing;

namespace Aga.Controls.Tree.NodeControls
{
    public class NodeIcon : NodeControl
    {
        private const int IconSize = 16;

        public NodeIcon()
        {
        }

        public string DataPropertyName { get; set; }

        internal override int GetWidth(Node node, int available)
        {
            return IconSize;
        }

        internal override void Draw(Graphics g, Node node, Rectangle bounds, Font font, Color foreColor)
        {
            Image image = ReadProperty(node, DataPropertyName) as Image;
            if (image == null)
            {
                return;
            }
            int size = System.Math.Min(IconSize, bounds.Height);
            Rectangle target = new Rectangle(bounds.X, bounds.Y + (bounds.Height - size) / 2, size, size);
            g.DrawImage(image, target);
        }
    }
}
