/*
 * Bundles the inputs of a pending-change update (a Visual Studio solution, a project hashtable, a
 * cache and a full-refresh flag) into a read-only job object. It also provides a generic first-in,
 * first-out queue whose Dequeue blocks until an item arrives or Stop is called. Both sides of the
 * queue coordinate through Monitor on the inner queue, and once stopped it neither accepts nor
 * returns items.
 */
using System.Collections;
using System.Collections.Generic;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    public class SSCMVSIPUpdatePendingChangeJob
    {
        /// <summary>
        /// Stores the references as given, with no null checks; the properties below return these
        /// same references.
        /// </summary>
        public SSCMVSIPUpdatePendingChangeJob(Microsoft.VisualStudio.Shell.Interop.IVsSolution solution, System.Collections.Hashtable projects, SSCMVSIPCache cache, bool fullRefresh)
        {
            _solution = solution;
            _projects = projects;
            _cache = cache;
            _fullRefresh = fullRefresh;
        }

        public bool FullRefresh
        {
            get { return _fullRefresh; }
        }

        public Microsoft.VisualStudio.Shell.Interop.IVsSolution Solution
        {
            get { return _solution; }
        }

        public Hashtable Projects
        {
            get { return _projects; }
        }

        public SSCMVSIPCache Cache
        {
            get { return _cache; }
        }

        private Microsoft.VisualStudio.Shell.Interop.IVsSolution _solution;
        private Hashtable _projects;
        private SSCMVSIPCache _cache;
        private bool _fullRefresh;
    }

    public class SSCMVSIPBlockingQueue<T>
    {
        public SSCMVSIPBlockingQueue()
        {
        }

        public bool Enqueue(T item)
        {
            // Unlocked fast path. The flag is checked again under the lock because Stop may run
            // between the two checks.
            if (_stopped)
                return false;

            lock (_queue)
            {
                if (_stopped == true)
                    return false;

                _queue.Enqueue(item);
                // Wakes one thread blocked in Dequeue, which is enough because one item was added.
                System.Threading.Monitor.Pulse(_queue);
            }

            return true;
        }
        
        public T Dequeue()
        {
            if (_stopped)
                return default(T);

            lock (_queue)
            {
                // Loops rather than waiting once, so a woken thread rechecks both conditions
                // before going on.
                while (_stopped != true && _queue.Count == 0)
                {
                    System.Threading.Monitor.Wait(_queue);
                }

                // After Stop, default(T) is returned even if items are still queued, so callers
                // cannot tell a stop from a stored default value.
                if (_stopped == true)
                    return default(T);

                return _queue.Dequeue();
            }
        }

        public void Stop()
        {
            if (_stopped)
               return;

            lock (_queue)
            {
                if (_stopped)
                    return;

                _stopped = true;
                // PulseAll rather than Pulse, so every thread waiting in Dequeue wakes, sees the
                // flag and returns default(T).
                System.Threading.Monitor.PulseAll(_queue);
            }
        }

        public int Count()
        {
            return _queue.Count;
        }

        private readonly Queue<T> _queue = new Queue<T>();
        private bool _stopped = false;
    }
}
