namespace Alrelia.SurroundSCM.VSIPAdapter
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// The background version of SSCMVSIPCache.ExecRefresh, used when UserOptions.PerformBackground is
    /// set. The server is queried on the worker thread; glyphs and the pending changes window are
    /// updated when the run has completed, on the thread that queued it. Requests that arrive while a
    /// refresh runs are merged into the next run. While a refresh is in flight, closing the solution
    /// is vetoed as during the other native calls (SSCMVSIPSolutionCloseManager).
    /// </summary>
    public class SSCMVSIPRefreshThread : SSCMVSIPQueuedBackgroundThread
    {
        #region Private Members
        /// <summary>
        /// The cache is queried on the worker thread and updated for display on the completing
        /// thread.
        /// </summary>
        private SSCMVSIPCache _cache;

        // the refresh waiting for the worker
        private readonly object _pendingLock = new object();
        private bool _pending = false;
        private bool _pendingQueryAll = false;
        private bool _pendingWholeView = false;
        private List<string> _pendingFiles = new List<string>();
        private List<VSITEMSELECTION> _pendingNodes = new List<VSITEMSELECTION>();

        // a refresh is in flight (from its first request until its results are shown): the solution
        // must not close under it, as during any other native call
        private SSCMVSIPProviderService _service;
        /// <summary>
        /// Set on the first request and cleared only when a run completes with nothing pending, so
        /// StartBlockingSolutionClose and ReleaseSolutionCloseBlocking stay paired one to one.
        /// </summary>
        private bool _blockingClose = false;
        #endregion

        public SSCMVSIPRefreshThread(SSCMVSIPCache cache)
        {
            _cache = cache;
            // Null if the service is not registered; all close blocking is then skipped.
            _service = Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(SSCMVSIPProviderService)) as SSCMVSIPProviderService;
        }

        #region Public Members

        /// <summary>
        /// Refreshes the status of every file, every glyph and the whole pending changes window.
        /// </summary>
        public void QueueFullRefresh()
        {
            QueueRefresh(null, null, true);
        }

        /// <summary>
        /// Refreshes the status of the files, and the glyphs and pending changes of the selected nodes
        /// (of everything if fullRefresh is set).
        /// </summary>
        public void QueuePartialRefresh(List<string> filesToRefresh, ref IList<VSITEMSELECTION> selectedNodes, bool fullRefresh)
        {
            QueueRefresh(filesToRefresh, selectedNodes, fullRefresh);
        }

        #endregion

        #region BackgroundWorker

        /// <summary>
        /// Runs on the worker thread. The whole pending batch is taken and reset under the lock, so
        /// requests that arrive during the query build a new batch for the next run.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            bool queryAll;
            bool wholeView;
            List<string> files;
            IList<VSITEMSELECTION> nodes;
            lock (_pendingLock)
            {
                if (!_pending)
                {
                    // Nothing pending: the result stays null and the completion step shows
                    // nothing.
                    return;
                }

                queryAll = _pendingQueryAll;
                wholeView = _pendingWholeView;
                files = _pendingFiles;
                nodes = _pendingNodes;

                _pending = false;
                _pendingQueryAll = false;
                _pendingWholeView = false;
                // New lists rather than Clear, because the taken lists go to the completion step
                // through e.Result.
                _pendingFiles = new List<string>();
                _pendingNodes = new List<VSITEMSELECTION>();
            }

            // Null asks the cache for every file. The copy keeps the list passed to the cache
            // apart from the one kept for display.
            List<string> filesToQuery = queryAll ? null : new List<string>(files);
            _cache.QueryInfo(filesToQuery);
            _cache.QueryStateInfo(filesToQuery);

            // The completion step reads these by index: 0 is wholeView, 1 is files, 2 is nodes.
            e.Result = new object[] { wholeView, files, nodes };
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            try
            {
                // After a failure no glyphs are updated, but the complete message is still shown
                // to close the started message.
                if (e.Error != null)
                {
                    _cache.LogException(e.Error);
                    _cache.ExecShowRefreshCompleteMessage();
                }
                else if (e.Result != null)
                {
                    object[] refresh = (object[])e.Result;
                    List<string> files = (List<string>)refresh[1];
                    IList<VSITEMSELECTION> nodes = (IList<VSITEMSELECTION>)refresh[2];
                    if ((bool)refresh[0])
                    {
                        // A null node list refreshes the glyphs of every node.
                        _cache.RefreshNodesGlyphs(null);
                        _cache.UpdatePendingChangesToolWindow();
                    }
                    else
                    {
                        _cache.RefreshNodesGlyphs(nodes);
                        _cache.UpdatePendingChangesToolWindow(files, ref nodes);
                    }
                    _cache.ExecShowRefreshCompleteMessage();
                }
            }
            catch (Exception exception)
            {
                _cache.LogException(exception);
            }

            bool release;
            // The close block is released only when no new request came in during this run.
            lock (_pendingLock)
            {
                // a request that came in meanwhile runs next and keeps the block
                release = _blockingClose && !_pending;
                if (release)
                {
                    _blockingClose = false;
                }
            }
            if (release && _service != null)
            {
                _service.ReleaseSolutionCloseBlocking();
            }

            // Called last, so any queued run starts only after this run's results are shown and
            // the block decision is made.
            base.OnRunWorkerCompleted(e);
        }

        #endregion

        /// <summary>
        /// Merges a request into the waiting refresh and starts the worker (or queues it behind the
        /// running refresh). The first request of a refresh prints the start message.
        /// </summary>
        private void QueueRefresh(List<string> filesToRefresh, IList<VSITEMSELECTION> selectedNodes, bool wholeView)
        {
            bool firstRequest;
            bool startBlocking;
            lock (_pendingLock)
            {
                // The start message is printed once for each batch, not once for each merged
                // request.
                firstRequest = !_pending;
                _pending = true;
                startBlocking = !_blockingClose;
                _blockingClose = true;
                // A null or empty file list widens the batch to every file, and it stays so until
                // the batch is taken.
                if (filesToRefresh == null || filesToRefresh.Count == 0)
                {
                    _pendingQueryAll = true;
                }
                else
                {
                    _pendingFiles.AddRange(filesToRefresh);
                }
                if (selectedNodes != null)
                {
                    _pendingNodes.AddRange(selectedNodes);
                }
                // Once any request wants the whole view, the batch keeps it.
                _pendingWholeView = _pendingWholeView || wholeView;
            }

            if (startBlocking && _service != null)
            {
                _service.StartBlockingSolutionClose();
            }
            if (firstRequest)
            {
                _cache.ExecShowRefreshStartedMessage();
            }
            // No arguments are passed; the worker reads the merged batch instead.
            QueueRunWorkerAsync();
        }
    }
}
