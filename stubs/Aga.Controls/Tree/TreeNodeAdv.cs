// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
namespace Aga.Controls.Tree
{
    /// <summary>A node as the view holds it (an element of TreeViewAdv.SelectedNodes).</summary>
    public class TreeNodeAdv
    {
        private readonly Node _node;

        internal TreeNodeAdv(Node node)
        {
            _node = node;
        }

        internal Node Node
        {
            get { return _node; }
        }
    }
}
