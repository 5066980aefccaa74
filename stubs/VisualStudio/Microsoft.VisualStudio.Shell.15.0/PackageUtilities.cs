// Stand-in for Microsoft.VisualStudio.Shell.PackageUtilities (Microsoft.VisualStudio.Shell.15.0 17.14): only
// GetImageList(object). The stand-in IDE's hierarchies never hand out an image list, so it returns an empty one.
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Shell
{
    public static class PackageUtilities
    {
        public static ImageList GetImageList(object imageListAsPointer)
        {
            return new ImageList();
        }
    }
}
