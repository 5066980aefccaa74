using System;
using System.Text.RegularExpressions;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The ignore lists of the Surround SCM server: newly added files that match them start unchecked
    /// in the check in lists. Each list holds one wildcard pattern (* and ?) per line.
    /// </summary>
    public class SSCMVSIPIgnoredFileManager
    {
        #region Private Members
        private Regex[] _patterns = new Regex[0];
        #endregion

        #region Public Members

        /// <summary>
        /// Replaces the patterns with the two lists of the native VsipGetIgnoreLists.
        /// </summary>
        public void SetIgnoredFileSettings(string extensions, string names)
        {
            string[] lines = (extensions + "\n" + names).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            _patterns = Array.ConvertAll(lines, line => new Regex("^" + Regex.Escape(line.Trim()).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// True if the file name (the last component of the path) matches a pattern.
        /// </summary>
        public bool IsIgnoredName(string fileName)
        {
            string[] components = (fileName ?? "").Split('\\', '/');
            return Matches(components[components.Length - 1]);
        }

        /// <summary>
        /// True if a folder of the directory below the project root matches a pattern.
        /// </summary>
        public bool IsIgnoredPath(string directory, string projectRootDirectory)
        {
            directory = directory ?? "";
            if (!String.IsNullOrEmpty(projectRootDirectory) && directory.StartsWith(projectRootDirectory, StringComparison.OrdinalIgnoreCase))
            {
                directory = directory.Substring(projectRootDirectory.Length);
            }

            foreach (string folder in directory.Split('\\', '/'))
            {
                if (Matches(folder))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        private bool Matches(string name)
        {
            if (name.Length == 0)
            {
                return false;
            }

            foreach (Regex pattern in _patterns)
            {
                if (pattern.IsMatch(name))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
