using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;
using System.Windows.Forms;
using Microsoft.VisualStudio;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    [Guid("0e7f3902-aaef-4600-b20a-c922fe4e1e8e")]
    public class SSCMVSIPPendingCheckinsAddsToolWindow : ToolWindowPane
    {

        private SSCMVSIPPendingCheckinsAddsToolWindowControl control ;

        public SSCMVSIPPendingCheckinsAddsToolWindow() : base(null)
        {

            this.Caption = VSPackage.PendingChangesTitle;

            // This is the user control hosted by the tool window; Note that, even if this class implements IDispose,
            // we are not calling Dispose on this object. This is because ToolWindowPane calls Dispose on
            // the object returned by the Window property.
           
            this.BitmapResourceID = 300;
            this.BitmapIndex = 11;

            // Creating the control inside a system-aware DPI scope gives its WinForms windows that
            // awareness. Leaving the using block restores the previous context.
            using (Microsoft.VisualStudio.Utilities.DpiAwareness.EnterDpiScope(Microsoft.VisualStudio.Utilities.DpiAwarenessContext.SystemAware))
            {
                control = new SSCMVSIPPendingCheckinsAddsToolWindowControl();
                control.Init();
                control.Visible = true;

            }


            
        }

        /// <summary>
        /// This is never null after construction, because the constructor always assigns control
        /// before returning.
        /// </summary>
        public override System.Windows.Forms.IWin32Window Window
        {
            get { return control; }
        }
    }
}
