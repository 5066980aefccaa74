namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System.ComponentModel;

    /// <summary>
    /// A BackgroundWorker that accepts a run request while it is busy: the request is kept (the
    /// latest one wins) and run as soon as the current run has completed.
    /// </summary>
    public class SSCMVSIPQueuedBackgroundThread : BackgroundWorker
    {
        #region Private Members
        /// <summary>
        /// Guards the queued flag and arguments, which OnRunWorkerCompleted also reads and clears.
        /// </summary>
        private readonly object _queueLock = new object();
        private bool _runQueued = false;
        private object[] _queuedArguments = null;
        #endregion

        /// <summary>
        /// Runs the worker with the arguments (as DoWorkEventArgs.Argument) if it is idle, otherwise
        /// once the current run has completed.
        /// </summary>
        protected void QueueRunWorkerAsync(params object[] arguments)
        {
            lock (_queueLock)
            {
                if (IsBusy)
                {
                    _runQueued = true;
                    // Only the latest arguments are kept; a request already waiting is replaced
                    // and never runs.
                    _queuedArguments = arguments;
                }
                else
                {
                    RunWorkerAsync(arguments);
                }
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted subscribers see the finished run before the queued run is
            // started.
            base.OnRunWorkerCompleted(e);

            lock (_queueLock)
            {
                if (_runQueued)
                {
                    _runQueued = false;
                    // The stored request is taken and cleared in the same lock, so it starts at
                    // most once.
                    object[] arguments = _queuedArguments;
                    _queuedArguments = null;
                    RunWorkerAsync(arguments);
                }
            }
        }
    }
}
