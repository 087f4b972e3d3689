// Stand-in for the Win32 high-resolution timer class Win32.HiPerfTimer: only the members this program calls.
using System.Diagnostics;

namespace Win32
{
    public class HiPerfTimer
    {
        readonly Stopwatch watch = new Stopwatch();

        public void Start()
        {
            watch.Restart();
        }

        public void Stop()
        {
            watch.Stop();
        }

        /// <summary>Seconds between the last Start and Stop.</summary>
        public double Duration => watch.Elapsed.TotalSeconds;
    }
}
