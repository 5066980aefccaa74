// Stand-in for Visual Studio 2022's IDE part: a tool-window frame (IVsWindowFrame) around a package's
// ToolWindowPane: here a top-level WinForms form holding the pane's control.
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class ToolWindowFrame : WindowFrame
    {
        private bool closing;

        public ToolWindowFrame(ToolWindowPane pane)
        {
            Pane = pane;
            Form = new Form { Text = pane.Caption ?? "", Width = 800, Height = 500, ShowInTaskbar = false };
            if (pane.Window is Control control)
            {
                control.Dock = DockStyle.Fill;
                Form.Controls.Add(control);
            }
            // The package's background refresh calls Control.Invoke on the pane before the frame is ever shown.
            IntPtr handle = Form.Handle;
            if (pane.Window is Control c)
            {
                handle = c.Handle;
            }
            // The close box hides the window; the pane lives on.
            Form.FormClosing += (s, e) =>
            {
                if (!closing)
                {
                    e.Cancel = true;
                    Form.Hide();
                }
            };
        }

        public ToolWindowPane Pane { get; }
        public Form Form { get; }
        public string Caption => Pane.Caption ?? Form.Text;

        public void Destroy()
        {
            closing = true;
            Form.Close();
            Form.Dispose();
        }

        public override int Show()
        {
            Form.Show();
            Form.Activate();
            return VSConstants.S_OK;
        }

        public override int ShowNoActivate()
        {
            Form.Show();
            return VSConstants.S_OK;
        }

        public override int Hide()
        {
            Form.Hide();
            return VSConstants.S_OK;
        }

        public override int IsVisible() { return Form.Visible ? VSConstants.S_OK : VSConstants.S_FALSE; }
    }

    // What every frame of this stand-in answers alike: an MDI frame; the rest is not called by the package.
    internal abstract class WindowFrame : IVsWindowFrame
    {
        public abstract int Show();
        public abstract int ShowNoActivate();
        public abstract int Hide();
        public abstract int IsVisible();

        // Matches [ProvideToolWindow(Style = VsDockStyle.MDI)]: the package then calls Show().
        public int GetProperty(int propid, out object pvar)
        {
            pvar = propid == (int)__VSFPROPID.VSFPROPID_FrameMode ? (object)VSFRAMEMODE.VSFM_MdiChild : null;
            // Any property but the frame mode gives E_NOTIMPL here, unlike Visual Studio's frames,
            // which answer the others.
            return pvar == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        /// <summary>
        /// Closing and placing the frame return E_NOTIMPL here, unlike Visual Studio, whose frames
        /// carry them out.
        /// </summary>
        public int CloseFrame(uint grfSaveOptions) { return VSConstants.E_NOTIMPL; }
        public int SetFramePos(VSSETFRAMEPOS dwSFP, ref Guid rguidRelativeTo, int x, int y, int cx, int cy) { return VSConstants.E_NOTIMPL; }
        public int GetFramePos(VSSETFRAMEPOS[] pdwSFP, out Guid pguidRelativeTo, out int px, out int py, out int pcx, out int pcy) { pguidRelativeTo = Guid.Empty; px = py = pcx = pcy = 0; return VSConstants.E_NOTIMPL; }
        public int SetProperty(int propid, object var) { return VSConstants.E_NOTIMPL; }
        public int GetGuidProperty(int propid, out Guid pguid) { pguid = Guid.Empty; return VSConstants.E_NOTIMPL; }
        public int SetGuidProperty(int propid, ref Guid rguid) { return VSConstants.E_NOTIMPL; }
        public int QueryViewInterface(ref Guid riid, out IntPtr ppv) { ppv = IntPtr.Zero; return VSConstants.E_NOTIMPL; }
        public int IsOnScreen(out int pfOnScreen) { pfOnScreen = 0; return VSConstants.E_NOTIMPL; }
    }
}
