// Stand-in for the async-package service types of Microsoft.VisualStudio.Shell.Framework 17.14:
// Microsoft.VisualStudio.Shell.ServiceProgressData, IAsyncServiceContainer and AsyncServiceCreatorCallback,
// holding only what the package uses.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.VisualStudio.Shell
{
    // Only a type argument of AsyncPackage.InitializeAsync here; nothing reports progress.
    public sealed class ServiceProgressData
    {
    }

    public interface IAsyncServiceContainer
    {
        void AddService(Type serviceType, AsyncServiceCreatorCallback callback, bool promote);
    }

    public delegate Task<object> AsyncServiceCreatorCallback(IAsyncServiceContainer container, CancellationToken cancellationToken, Type serviceType);
}
