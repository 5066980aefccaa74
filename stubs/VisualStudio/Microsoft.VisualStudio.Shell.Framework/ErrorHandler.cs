// Stand-in for Microsoft.VisualStudio.ErrorHandler (Microsoft.VisualStudio.Shell.Framework 17.14):
// only ThrowOnFailure(int), the one member the package calls.
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
    public sealed class ErrorHandler
    {
        private ErrorHandler() { }

        public static int ThrowOnFailure(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            return hr;
        }
    }
}
