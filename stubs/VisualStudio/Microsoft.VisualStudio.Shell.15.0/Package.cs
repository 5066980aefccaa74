// Stand-in for Microsoft.VisualStudio.Shell.Package (Microsoft.VisualStudio.Shell.15.0 17.14).
// Holds the service lookup, the command dispatch through IOleCommandTarget and FindToolWindow; everything
// else of the real class (IVsPackage, settings, toolbox, ...) is left out.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.StandIn;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Answers the menu command service types with one OleMenuCommandService, built lazily under
    /// the lock, and forwards IOleCommandTarget calls to it. Any other service type goes to the
    /// sited host, which gives null before siting. FindToolWindow checks the cache first, then
    /// moves creation onto the UI thread by calling itself again there, so a new pane is built and
    /// stored only on that thread.
    /// </summary>
    public abstract class Package : IOleCommandTarget, System.IServiceProvider
    {
        private const int OLECMDERR_E_NOTSUPPORTED = unchecked((int)0x80040100);

        private static IStandInHost globalHost;

        private readonly object sync = new object();
        private readonly Dictionary<Tuple<Type, int>, ToolWindowPane> toolWindows = new Dictionary<Tuple<Type, int>, ToolWindowPane>();
        private IStandInHost host;
        private OleMenuCommandService menuCommandService;

        protected Package()
        {
        }

        // The stand-in IDE's object, set by StandInSite; null until the package is sited.
        internal IStandInHost StandInHost
        {
            get { return host; }
        }

        // Stand-in entry: sites the package. The first host sited also answers GetGlobalService.
        public void StandInSite(IStandInHost host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }
            this.host = host;
            Interlocked.CompareExchange(ref globalHost, host, null);
        }

        public static object GetGlobalService(Type serviceType)
        {
            IStandInHost h = Volatile.Read(ref globalHost);
            return h?.GetService(serviceType);
        }

        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }
            if (serviceType == typeof(IMenuCommandService)
                || serviceType == typeof(OleMenuCommandService)
                || serviceType == typeof(IOleCommandTarget))
            {
                lock (sync)
                {
                    if (menuCommandService == null)
                    {
                        menuCommandService = new OleMenuCommandService(this);
                    }
                    return menuCommandService;
                }
            }
            return host?.GetService(serviceType);
        }

        object System.IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        int IOleCommandTarget.QueryStatus(ref Guid guidGroup, uint nCmdId, OLECMD[] oleCmd, IntPtr oleText)
        {
            IOleCommandTarget target = GetService(typeof(IOleCommandTarget)) as IOleCommandTarget;
            if (target == null)
            {
                return OLECMDERR_E_NOTSUPPORTED;
            }
            return target.QueryStatus(ref guidGroup, nCmdId, oleCmd, oleText);
        }

        int IOleCommandTarget.Exec(ref Guid guidGroup, uint nCmdId, uint nCmdExcept, IntPtr pIn, IntPtr vOut)
        {
            IOleCommandTarget target = GetService(typeof(IOleCommandTarget)) as IOleCommandTarget;
            if (target == null)
            {
                return OLECMDERR_E_NOTSUPPORTED;
            }
            return target.Exec(ref guidGroup, nCmdId, nCmdExcept, pIn, vOut);
        }

        // Panes are cached by (type, id). A new pane is created on the UI thread with its public parameterless
        // constructor and gets its Frame from the host. The package's attributes are not read.
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            if (toolWindowType == null)
            {
                throw new ArgumentNullException(nameof(toolWindowType));
            }
            Tuple<Type, int> key = Tuple.Create(toolWindowType, id);
            lock (sync)
            {
                ToolWindowPane cached;
                if (toolWindows.TryGetValue(key, out cached))
                {
                    return cached;
                }
            }
            if (!create)
            {
                return null;
            }

            IStandInHost h = host;
            if (h != null && !h.JoinableTaskContext.IsOnMainThread)
            {
                return h.JoinableTaskContext.Factory.Run(async delegate
                {
                    await h.JoinableTaskContext.Factory.SwitchToMainThreadAsync();
                    return FindToolWindow(toolWindowType, id, create);
                });
            }

            ToolWindowPane pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
            pane.Frame = h?.CreateToolWindowFrame(pane);
            lock (sync)
            {
                toolWindows[key] = pane;
            }
            return pane;
        }
    }
}
