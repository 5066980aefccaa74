using System;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The "Surround SCM" pane of the Visual Studio Output window. Each line is written to the pane
    /// as it comes (some blocks, such as the batched commit's per-file lines, end without
    /// AppendNewLine); lines written before the pane exists wait in the buffer until InitializePane.
    /// </summary>
    [Guid("0e7f3902-aaef-4500-b20a-c922fe4e1e8e")]
    public class SSCMVSIPOutputToolWindow
    {
        #region Private Members
        private const string paneTitle = "Surround SCM";

        private SSCMVSIPProvider _provider = null;
        private IVsOutputWindowPane _pane = null;
        private StringBuilder _buffer = new StringBuilder();
        private readonly object _bufferLock = new object();
        #endregion

        /// <summary>
        /// Constructor; runs before the package is sited, so it asks for no service.
        /// </summary>
        public SSCMVSIPOutputToolWindow(SSCMVSIPProvider provider)
        {
            _provider = provider;
        }

        #region Public Members

        /// <summary>
        /// Creates the pane in the Output window (or finds it) and writes what was buffered before.
        /// </summary>
        public void InitializePane()
        {
            IVsOutputWindow outputWindow = _provider.GetOutputWindowInterface();
            if (outputWindow == null)
            {
                return;
            }

            Guid paneGuid = typeof(SSCMVSIPOutputToolWindow).GUID;
            IVsOutputWindowPane pane = null;
            if (outputWindow.GetPane(ref paneGuid, out pane) != VSConstants.S_OK || pane == null)
            {
                if (outputWindow.CreatePane(ref paneGuid, paneTitle, 1, 0) != VSConstants.S_OK ||
                    outputWindow.GetPane(ref paneGuid, out pane) != VSConstants.S_OK)
                {
                    return;
                }
            }

            lock (_bufferLock)
            {
                _pane = pane;
            }
            ForceFlush();
        }

        /// <summary>
        /// Adds a line of text.
        /// </summary>
        public void AppendMessage(string message)
        {
            AppendLine(message);
        }

        /// <summary>
        /// Adds the result of an operation, as "operation | status | message"; status is "OK" or "Error".
        /// </summary>
        public void AppendStatusMessage(string operation, string status, string message)
        {
            AppendLine(operation + " | " + status + " | " + message);
        }

        /// <summary>
        /// Adds an error line.
        /// </summary>
        public void AppendErrorMessage(string message)
        {
            AppendLine("Error: " + message);
        }

        /// <summary>
        /// Ends a block of output with an empty line.
        /// </summary>
        public void AppendNewLine()
        {
            AppendLine("");
        }

        /// <summary>
        /// Writes the buffered output to the pane at once.
        /// </summary>
        public void ForceFlush()
        {
            lock (_bufferLock)
            {
                if (_pane == null || _buffer.Length == 0)
                {
                    return;
                }

                if (_pane.OutputStringThreadSafe(_buffer.ToString()) == VSConstants.S_OK)
                {
                    _buffer.Length = 0;
                }
            }
        }

        #endregion

        private void AppendLine(string text)
        {
            lock (_bufferLock)
            {
                _buffer.Append((text ?? "").TrimEnd('\r', '\n'));
                _buffer.Append(Environment.NewLine);
            }
            ForceFlush();
        }
    }
}
