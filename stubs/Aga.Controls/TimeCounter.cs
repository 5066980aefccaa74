// Stands in for the Aga.Controls (TreeViewAdv) library; holds only what the project calls.
using System.Diagnostics;

namespace Aga.Controls
{
    public static class TimeCounter
    {
        private static readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>(Re)starts the process-wide stopwatch.</summary>
        public static void Start()
        {
            lock (_stopwatch)
            {
                _stopwatch.Restart();
            }
        }

        /// <summary>Seconds elapsed since the last Start().</summary>
        public static float Finish()
        {
            lock (_stopwatch)
            {
                return (float)_stopwatch.Elapsed.TotalSeconds;
            }
        }
    }
}
