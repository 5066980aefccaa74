// Stand-in for Microsoft.VisualStudio.Shell.VsDockStyle (Microsoft.VisualStudio.Shell.Framework 17.14),
// named with its assembly in the package's [ProvideToolWindow(Style = ...)] attribute blob.
namespace Microsoft.VisualStudio.Shell
{
    public enum VsDockStyle
    {
        none = 0,
        MDI = 1,
        Float = 2,
        Linked = 3,
        Tabbed = 4,
        AlwaysFloat = 5,
    }
}
