// Stand-in for Microsoft.VisualStudio.Shell.WindowPane and ToolWindowPane (Microsoft.VisualStudio.Shell.15.0 17.14):
// plain classes holding the members the package uses; the stand-in IDE hosts Window in a form of its own and
// sets Frame through Package.FindToolWindow.
using System;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class WindowPane
    {
        protected WindowPane()
        {
        }

        protected WindowPane(IServiceProvider provider)
        {
        }

        public virtual IWin32Window Window
        {
            get { return null; }
        }
    }

    public class ToolWindowPane : WindowPane
    {
        // Used by a pane that Visual Studio creates with no arguments.
        public ToolWindowPane()
        {
        }

        protected ToolWindowPane(IServiceProvider provider)
            : base(provider)
        {
        }

        // The IDE uses it as the frame's title.
        public string Caption { get; set; }

        public int BitmapResourceID { get; set; }

        public int BitmapIndex { get; set; }

        // The IVsWindowFrame the host created for this pane.
        public object Frame { get; set; }
    }
}
