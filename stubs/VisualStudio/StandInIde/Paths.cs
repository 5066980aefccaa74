// Stand-in for Visual Studio 2022's IDE part: path handling. Visual Studio hands packages Windows paths; here the
// real path with '/' turned into '\' goes out (MONO_IOMAP=all maps it back), and paths coming in may be in either
// form. Paths compare without regard to case, as in Visual Studio.
using System;
using System.IO;

namespace VisualStudioStandIn
{
    internal static class Paths
    {
        // The path the package gets: \tmp\work\Demo\Demo.sln
        public static string Out(string path) => path?.Replace('/', '\\');

        // The path the IDE looks up: /tmp/work/Demo/Demo.sln
        public static string In(string path) => path?.Replace('\\', '/');

        public static bool Same(string a, string b) => string.Equals(In(a)?.TrimEnd('/'), In(b)?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);

        // A full path in '/' form without a trailing separator.
        public static string Full(string path) => Path.GetFullPath(In(path)).Replace('\\', '/').TrimEnd('/');

        public static string Combine(string dir, string relative) => Full(dir.TrimEnd('/') + "/" + In(relative));
    }
}
