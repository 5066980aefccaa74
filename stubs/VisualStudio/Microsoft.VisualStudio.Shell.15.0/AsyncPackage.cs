// Stand-in for Microsoft.VisualStudio.Shell.AsyncPackage (Microsoft.VisualStudio.Shell.15.0 17.14).
// Services added with AddService are created on the calling thread, once; GetServiceAsync is always complete
// and never switches threads; JoinableTaskFactory is the host's.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell.StandIn;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Keeps each AddService callback in a per-type table and turns it into one lazily built
    /// instance inside GetService, which GetServiceAsync wraps in a completed or faulted task.
    /// Types not registered fall through to Package's lookup. The package must be sited through
    /// StandInInitializeAsync before JoinableTaskFactory works or a promoted service reaches the
    /// host.
    /// </summary>
    public abstract class AsyncPackage : Package, IAsyncServiceContainer
    {
        private readonly Dictionary<Type, AddedService> addedServices = new Dictionary<Type, AddedService>();

        protected AsyncPackage()
        {
        }

        public JoinableTaskFactory JoinableTaskFactory
        {
            get
            {
                IStandInHost h = StandInHost;
                if (h == null)
                {
                    throw new InvalidOperationException("The package is not sited: AsyncPackage.StandInInitializeAsync has not run.");
                }
                return h.JoinableTaskContext.Factory;
            }
        }

        // Stand-in entry, called by the IDE under JoinableTaskFactory.Run on its UI thread:
        // sites the package, then runs its initialization.
        public Task StandInInitializeAsync(IStandInHost host, CancellationToken cancellationToken)
        {
            StandInSite(host);
            return InitializeAsync(cancellationToken, null);
        }

        protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            return Task.CompletedTask;
        }

        public void AddService(Type serviceType, AsyncServiceCreatorCallback callback, bool promote)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }
            lock (addedServices)
            {
                addedServices[serviceType] = new AddedService(callback);
            }
            if (promote)
            {
#pragma warning disable VSTHRD002 // GetServiceAsync returns a completed task
                StandInHost?.Publish(serviceType, () => GetServiceAsync(serviceType).Result);
#pragma warning restore VSTHRD002
            }
        }

        protected override object GetService(Type serviceType)
        {
            AddedService added = null;
            if (serviceType != null)
            {
                lock (addedServices)
                {
                    addedServices.TryGetValue(serviceType, out added);
                }
            }
            if (added == null)
            {
                return base.GetService(serviceType);
            }
            lock (added)
            {
                // The creator runs on the calling thread and receives the package itself as its container.
                // A creator that asks for its own service while it runs gets null.
                if (added.Instance == null && !added.Creating)
                {
                    added.Creating = true;
                    try
                    {
#pragma warning disable VSTHRD002 // the package's creator has no await: its task is already complete
                        added.Instance = added.Creator(this, CancellationToken.None, serviceType).GetAwaiter().GetResult();
#pragma warning restore VSTHRD002
                    }
                    finally
                    {
                        added.Creating = false;
                    }
                }
                return added.Instance;
            }
        }

        public Task<object> GetServiceAsync(Type serviceType)
        {
            try
            {
                return Task.FromResult(GetService(serviceType));
            }
            catch (Exception e)
            {
                return Task.FromException<object>(e);
            }
        }

        private sealed class AddedService
        {
            internal readonly AsyncServiceCreatorCallback Creator;
            internal object Instance;
            internal bool Creating;

            internal AddedService(AsyncServiceCreatorCallback creator)
            {
                Creator = creator;
            }
        }
    }
}
