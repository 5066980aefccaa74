// Stand-in for Microsoft.VisualStudio.Shell.DialogPage (Microsoft.VisualStudio.Shell.15.0 17.14): the overridable
// members the options page uses, plus one-line StandIn* members through which the stand-in IDE drives them.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// StandIn* members call the page hooks; no settings are loaded or saved here.
    /// </summary>
    public class DialogPage : Component
    {
        public DialogPage()
        {
        }

        /// <summary>
        /// Null, where Visual Studio's DialogPage returns a property grid.
        /// </summary>
        protected virtual IWin32Window Window
        {
            get { return null; }
        }

        protected virtual void OnActivate(CancelEventArgs e)
        {
        }

        protected virtual void OnClosed(EventArgs e)
        {
        }

        protected virtual void OnDeactivate(CancelEventArgs e)
        {
        }

        protected virtual void OnApply(PageApplyEventArgs e)
        {
        }

        public IWin32Window StandInWindow() => Window;

        public void StandInActivate() => OnActivate(new CancelEventArgs());

        public void StandInApply() => OnApply(new PageApplyEventArgs { ApplyBehavior = ApplyKind.Apply });

        public void StandInDeactivate() => OnDeactivate(new CancelEventArgs());

        public void StandInClosed() => OnClosed(EventArgs.Empty);

        public enum ApplyKind
        {
            Apply,
            Cancel,
            CancelNoNavigate,
        }

        protected class PageApplyEventArgs : EventArgs
        {
            public PageApplyEventArgs()
            {
            }

            public ApplyKind ApplyBehavior { get; set; }
        }
    }
}
