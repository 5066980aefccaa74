using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
    /// <summary>
    /// The ignore lists of the Surround SCM server: newly added files that match them start unchecked
    /// in the check in lists. Each list holds one wildcard pattern per line (*, ? and [...] as in
    /// fnmatch); empty lines and lines starting with # are skipped. An entry of the extension list
    /// without wildcards is an extension ("suo" or ".suo" stands for "*.suo").
    /// </summary>
    public class SSCMVSIPIgnoredFileManager
    {
        #region Private Members
        private readonly object _patternsLock = new object();
        private List<Regex> _namePatterns = new List<Regex>();
        #endregion

        #region Public Members

        /// <summary>
        /// Replaces the patterns with the two lists of the native VsipGetIgnoreLists.
        /// </summary>
        public void SetIgnoredFileSettings(string extensions, string names)
        {
            List<Regex> patterns = new List<Regex>();
            AddPatterns(patterns, extensions, true);
            AddPatterns(patterns, names, false);

            lock (_patternsLock)
            {
                _namePatterns = patterns;
            }
        }

        /// <summary>
        /// True if the file name (or the last component of a path) matches a pattern.
        /// </summary>
        public bool IsIgnoredName(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                return false;
            }

            string[] components = fileName.Split(new char[] { '\\', '/' });
            return Matches(components[components.Length - 1]);
        }

        /// <summary>
        /// True if a folder of the directory below the project root matches a pattern; a directory
        /// outside the project root is checked whole.
        /// </summary>
        public bool IsIgnoredPath(string directory, string projectRootDirectory)
        {
            if (String.IsNullOrEmpty(directory))
            {
                return false;
            }

            string relativeDirectory = directory;
            if (!String.IsNullOrEmpty(projectRootDirectory))
            {
                string root = projectRootDirectory.TrimEnd('\\', '/');
                if (directory.StartsWith(root, StringComparison.OrdinalIgnoreCase) &&
                    (directory.Length == root.Length || directory[root.Length] == '\\' || directory[root.Length] == '/'))
                {
                    relativeDirectory = directory.Substring(root.Length);
                }
            }

            foreach (string component in relativeDirectory.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Matches(component))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Patterns

        private bool Matches(string name)
        {
            List<Regex> patterns;
            lock (_patternsLock)
            {
                patterns = _namePatterns;
            }

            foreach (Regex pattern in patterns)
            {
                if (pattern.IsMatch(name))
                {
                    return true;
                }
            }
            return false;
        }

        private static void AddPatterns(List<Regex> patterns, string list, bool isExtensionList)
        {
            if (list == null)
            {
                return;
            }

            foreach (string line in list.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string pattern = line.Trim();
                if (pattern.Length == 0 || pattern.StartsWith("#"))
                {
                    continue;
                }

                if (isExtensionList && pattern.IndexOfAny(new char[] { '*', '?', '[' }) < 0)
                {
                    pattern = "*" + (pattern.StartsWith(".") ? pattern : "." + pattern);
                }
                try
                {
                    patterns.Add(new Regex(WildcardToRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
                }
                catch (ArgumentException)
                {
                    // not a valid pattern (e.g. an empty [] class): it matches nothing
                }
            }
        }

        /// <summary>
        /// Translates an fnmatch wildcard pattern into an anchored regular expression.
        /// </summary>
        private static string WildcardToRegex(string pattern)
        {
            StringBuilder regex = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int classEnd = (c == '[') ? pattern.IndexOf(']', i + 2) : -1;
                if (c == '*')
                {
                    regex.Append(".*");
                }
                else if (c == '?')
                {
                    regex.Append('.');
                }
                else if (classEnd > 0)
                {
                    string members = pattern.Substring(i + 1, classEnd - i - 1);
                    bool negate = members[0] == '!' || members[0] == '^';
                    regex.Append(negate ? "[^" : "[");
                    regex.Append(members.Substring(negate ? 1 : 0).Replace("\\", "\\\\").Replace("[", "\\["));
                    regex.Append(']');
                    i = classEnd;
                }
                else
                {
                    regex.Append(Regex.Escape(c.ToString()));
                }
            }
            return regex.Append('$').ToString();
        }

        #endregion
    }
}
