// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
namespace Aga.Controls.Tree
{
    public enum TreeSelectionMode
    {
        Single = 0,
        Multi
    }
}
