namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// Counts the native Surround SCM calls in flight, on whatever thread they run. While any runs,
    /// closing or unloading the solution or a project is vetoed; the first veto of such a period is
    /// reported in the output window.
    /// </summary>
    public class SSCMVSIPSolutionCloseManager
    {
        #region Private Members
        private SSCMVSIPProviderService _service = null;
        private readonly object _countLock = new object();
        /// <summary>
        /// Number of native calls in flight; ReleaseBlock never takes it below zero.
        /// </summary>
        private int _blockCount = 0;
        /// <summary>
        /// Whether a veto was already reported in the current block period. It is reset when the
        /// count reaches zero, so the next period reports again.
        /// </summary>
        private bool _closeCanceled = false;
        #endregion

        public SSCMVSIPSolutionCloseManager(SSCMVSIPProviderService service)
        {
            _service = service;
        }

        /// <summary>
        /// True while a native call runs.
        /// </summary>
        public bool ClosingBlocked()
        {
            lock (_countLock)
            {
                return _blockCount > 0;
            }
        }

        /// <summary>
        /// Records that a close was vetoed, and tells the user the first time while the block lasts.
        /// </summary>
        public void SetCanceled()
        {
            bool firstVeto;
            lock (_countLock)
            {
                firstVeto = !_closeCanceled;
                _closeCanceled = true;
            }

            // The message is written outside the lock and only for the first veto; it is skipped
            // when there is no output window.
            if (firstVeto && _service.Provider.OutputWindow != null)
            {
                _service.Provider.OutputWindow.AppendMessage("Close cancelled: a Surround SCM operation is still running. Close again when it has finished.");
                _service.Provider.OutputWindow.AppendNewLine();
            }
        }

        /// <summary>
        /// A native call starts.
        /// </summary>
        public void StartBlocking()
        {
            lock (_countLock)
            {
                _blockCount++;
            }
        }

        /// <summary>
        /// A native call has returned.
        /// </summary>
        public void ReleaseBlock()
        {
            lock (_countLock)
            {
                // An unmatched release leaves the count at zero instead of going negative.
                if (_blockCount > 0)
                {
                    _blockCount--;
                }
                if (_blockCount == 0)
                {
                    _closeCanceled = false;
                }
            }
        }

        /// <summary>
        /// Releases the block of a native call that failed with an exception; the calls still running keep theirs.
        /// </summary>
        public void ResetBlocking()
        {
            // Releases exactly one block, the same as ReleaseBlock.
            ReleaseBlock();
        }
    }
}
