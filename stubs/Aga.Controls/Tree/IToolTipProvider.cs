// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
namespace Aga.Controls.Tree
{
    /// <summary>Only ever assigned null by the project; no members.</summary>
    public interface IToolTipProvider
    {
    }
}
