// Stand-in contract, no counterpart in the Visual Studio SDK: what the stand-in IDE (stubs/VisualStudio/StandInIde)
// hands the replacement Microsoft.VisualStudio.Shell.15.0 when it sites a package.
using System;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio.Shell.StandIn
{
    public interface IStandInHost : IServiceProvider
    {
        // Built on the IDE's UI thread, with that thread's WindowsFormsSynchronizationContext.
        JoinableTaskContext JoinableTaskContext { get; }

        // AsyncPackage.AddService(..., promote: true): makes the service visible to the whole IDE.
        void Publish(Type serviceType, Func<object> factory);

        // Called by Package.FindToolWindow, on the UI thread, for each new pane.
        IVsWindowFrame CreateToolWindowFrame(ToolWindowPane pane);
    }
}
