// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
namespace Aga.Controls.Tree
{
    /// <summary>The chain of nodes from the top level down; models resolve it by reference.</summary>
    public class TreePath
    {
        private readonly Node[] _chain;

        internal TreePath(Node[] chain)
        {
            _chain = chain ?? new Node[0];
        }

        internal Node[] Chain
        {
            get { return _chain; }
        }
    }
}
