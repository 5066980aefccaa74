using System.Diagnostics;
namespace Alrelia.SurroundSCM.VSIPAdapter
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Drawing;

	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.OLE.Interop;

    /// <summary>
    /// The custom options page for the integration
    /// </summary>
	[Guid("965dac25-0ce4-471a-94e6-74a9859e7e64")]
    public class SSCMVSIPToolsOptions : DialogPage
    {
        /// <summary>
        /// The control most recently built by Window; OnApply saves from this instance.
        /// </summary>
        private SSCMVSIPToolsOptionsControl page;

        /// <summary>
        /// This makes sure that a container of the page returns only 
        /// our control, effectively hiding the OptionsPage parent control.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected override IWin32Window Window
		{
			get
			{
                // Every read of Window builds a new control loaded from the stored options and
                // replaces page, so edits made in an earlier instance are not the ones OnApply
                // saves.
                page = new SSCMVSIPToolsOptionsControl();
                page.Location = new Point(0, 0);
                page.OptionsPage = this;
				return page;

			}
		}

        /// <summary>
        /// Handles the activation event of the parent OptionsPage, while the user is in it.
        /// </summary>
		protected override void OnActivate(CancelEventArgs e)
		{
			// On a cancelled activation page is rebuilt from the stored options, so a later
			// OnApply writes those values back instead of the user's edits.
			if (e.Cancel==true)
            {
                page = new SSCMVSIPToolsOptionsControl();
                page.Location = new Point(0, 0);
                page.OptionsPage = this;
            }

            Trace.WriteLine(string.Format("Surround SCM VSIP: In OnActivate"));
            base.OnActivate(e);
		}

        /// <summary>
        /// Handles the closed event of the parent DialogPage.
        /// </summary>
		protected override void OnClosed(EventArgs e)
		{
            Trace.WriteLine(string.Format("Surround SCM VSIP: In OnClosed"));
            base.OnClosed(e);
		}

        /// <summary>
        /// Handles the deactivation of the parent DialogPage, which happens when
        /// the user moves the focus away from the panel.
        /// </summary>
		protected override void OnDeactivate(CancelEventArgs e)
		{
            Trace.WriteLine(string.Format("Surround SCM VSIP: In OnDeactivate"));
            base.OnDeactivate(e);
		}

        /// <summary>
        /// Handles the OnApply event of the parent DialogPage, which occurs when Visual Studio applies
        /// the uses options, and notifies all listeners that the changes occur.
        /// </summary>
		protected override void OnApply(PageApplyEventArgs e)
		{
			// page is null until Window has been read or a cancelled activation has rebuilt it.
			// The settings are saved before the base handler runs.
			this.page.SaveOptions();
			base.OnApply(e);
		}
    }
}
