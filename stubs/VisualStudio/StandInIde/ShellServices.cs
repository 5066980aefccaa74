// Stand-in for Visual Studio 2022's IDE part: the activity log (SVsActivityLog, written to standard error here) and
// the command line (SVsAppCommandLine: /name or /name:value after the solution folder).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
    internal sealed class ActivityLog : IVsActivityLog
    {
        public int LogEntry(uint actType, string pszSource, string pszDescription)
        {
            string kind = actType == (uint)__ACTIVITYLOG_ENTRYTYPE.ALE_ERROR ? "ERROR" : actType == (uint)__ACTIVITYLOG_ENTRYTYPE.ALE_WARNING ? "WARNING" : "INFO";
            Console.Error.WriteLine(kind + " " + pszSource + ": " + pszDescription);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The other LogEntry overloads return E_NOTIMPL and write nothing in this stub, unlike
        /// Visual Studio, which records them in the activity log.
        /// </summary>
        public int LogEntryGuid(uint actType, string pszSource, string pszDescription, Guid guid) { return VSConstants.E_NOTIMPL; }
        public int LogEntryHr(uint actType, string pszSource, string pszDescription, int hr) { return VSConstants.E_NOTIMPL; }
        public int LogEntryGuidHr(uint actType, string pszSource, string pszDescription, Guid guid, int hr) { return VSConstants.E_NOTIMPL; }
        public int LogEntryPath(uint actType, string pszSource, string pszDescription, string pszPath) { return VSConstants.E_NOTIMPL; }
        public int LogEntryGuidPath(uint actType, string pszSource, string pszDescription, Guid guid, string pszPath) { return VSConstants.E_NOTIMPL; }
        public int LogEntryHrPath(uint actType, string pszSource, string pszDescription, int hr, string pszPath) { return VSConstants.E_NOTIMPL; }
        public int LogEntryGuidHrPath(uint actType, string pszSource, string pszDescription, Guid guid, int hr, string pszPath) { return VSConstants.E_NOTIMPL; }
    }

    internal sealed class AppCommandLine : IVsAppCommandLine
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // args: the solution folder, then the options. A first argument that starts with '/' and is no folder is an
        // option too (no start folder).
        public AppCommandLine(string[] args, out string folder)
        {
            folder = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (i == 0 && (!args[0].StartsWith("/") || Directory.Exists(args[0])))
                {
                    folder = args[0];
                    continue;
                }
                string arg = args[i].TrimStart('/');
                int colon = arg.IndexOf(':');
                options[colon < 0 ? arg : arg.Substring(0, colon)] = colon < 0 ? null : arg.Substring(colon + 1);
            }
        }

        public int GetOption(string pszOptionName, out int pfPresent, out string pbstrOptionValue)
        {
            pfPresent = options.TryGetValue(pszOptionName, out pbstrOptionValue) ? 1 : 0;
            return VSConstants.S_OK;
        }
    }
}
