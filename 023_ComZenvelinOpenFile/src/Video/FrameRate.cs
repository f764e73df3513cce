/*
 * Measures the time between successive frame requests with one shared stopwatch. The first
 * GetMilliseconds call after Stop (or at startup) starts timing and returns the configured
 * interval; each later call returns the milliseconds since the previous call and restarts the
 * stopwatch.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Com.Zenvelin.OpenFile.Video
{
    public static class FrameRate
    {
        static Stopwatch stopwatch = new Stopwatch();
        /// <summary>
        /// Replaces the stopwatch with a new, unstarted one and sets the fallback interval; the
        /// started flag is left as it is.
        /// </summary>
        public static void Start(int interval)
        {
            stopwatch = new Stopwatch();
            FrameRate.interval = interval;
        }

        static int interval = 15;

        static bool started = true;

        /// <summary>
        /// A non-null argument is returned unchanged, and the stopwatch is not touched.
        /// </summary>
        public static int GetMilliseconds(int? framerate =null)
        {
            if (framerate != null)
                return framerate.Value;

            if (started)
            {
                started = false;
                stopwatch.Start();
                return interval;
            }
            else
            {
                int spend = (int)stopwatch.ElapsedMilliseconds;
                stopwatch.Restart();
                return spend;
            }
        }

        public static void Stop()
        {
            stopwatch.Stop();
            started = true;
        }

    }
}
