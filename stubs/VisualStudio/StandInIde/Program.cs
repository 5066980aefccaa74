// Stand-in for Visual Studio 2022's IDE part: the program entry (devenv.exe's Main).
using System;

namespace VisualStudioStandIn
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            return StandInIde.Run(args, Console.In, Console.Out);
        }
    }
}
