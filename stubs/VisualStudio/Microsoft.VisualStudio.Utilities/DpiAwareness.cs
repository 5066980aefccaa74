// Stand-in for Microsoft.VisualStudio.Utilities.DpiAwareness and DpiAwarenessContext
// (Microsoft.VisualStudio.Utilities 17.14). The real EnterDpiScope needs WPF (PresentationCore) and throws
// TypeLoadException under Mono; here it enters nothing and returns a no-op scope.
using System;

namespace Microsoft.VisualStudio.Utilities
{
    public enum DpiAwarenessContext
    {
        Unaware = -1,
        SystemAware = -2,
        PerMonitorAware = -3,
        PerMonitorAwareV2 = -4,
    }

    public static class DpiAwareness
    {
        public static IDisposable EnterDpiScope(DpiAwarenessContext awareness)
        {
            return NoScope.Instance;
        }

        private sealed class NoScope : IDisposable
        {
            internal static readonly NoScope Instance = new NoScope();

            public void Dispose() { }
        }
    }
}
