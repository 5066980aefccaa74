// Stand-in for Microsoft.VisualStudio.VSConstants (Microsoft.VisualStudio.Shell.Framework 17.14):
// the constants the package and the stand-in IDE use, with their real values.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
    public sealed class VSConstants
    {
        private VSConstants() { }

        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int DISP_E_MEMBERNOTFOUND = unchecked((int)0x80020003);

        public const uint VSITEMID_NIL = 0xFFFFFFFF;
        public const uint VSITEMID_ROOT = 0xFFFFFFFE;
        public const uint VSITEMID_SELECTION = 0xFFFFFFFD;

        public static readonly Guid LOGVIEWID_Primary = Guid.Empty;

        public enum VSITEMID : uint
        {
            Nil = 0xFFFFFFFF,
            Root = 0xFFFFFFFE,
            Selection = 0xFFFFFFFD,
        }

        /// <summary>
        /// This VSStd2KCmdID declares only SLNREFRESH, unlike Visual Studio's, which names the
        /// whole 2K command set, so other ids have no name here.
        /// </summary>
        [Guid("1496A755-94DE-11D0-8C3F-00C04FC2AAE2")]
        public enum VSStd2KCmdID
        {
            SLNREFRESH = 0xDE,
        }
    }
}
