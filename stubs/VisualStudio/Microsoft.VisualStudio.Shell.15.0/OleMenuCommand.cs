// Stand-in for Microsoft.VisualStudio.Shell.OleMenuCommand (Microsoft.VisualStudio.Shell.15.0 17.14). It derives
// from System's MenuCommand, on which the package sets Visible, Enabled and Checked directly.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public class OleMenuCommand : MenuCommand
    {
        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id)
        {
        }

        public event EventHandler BeforeQueryStatus;

        // As the real class: BeforeQueryStatus runs first, so its handlers set the state that is then read.
        public override int OleStatus
        {
            get
            {
                BeforeQueryStatus?.Invoke(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }

        public virtual string Text { get; set; }
    }
}
