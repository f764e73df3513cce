using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Process, thread and timer helpers shared by every part.
    /// </summary>
    public static class BasicUtil
    {
        /// <summary>
        /// Another running copy of this program, or null.
        /// </summary>
        public static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
        }

        /// <summary>
        /// The running processes of a program, by its name without ".exe".
        /// </summary>
        public static Process[] RunningInstance(string name)
        {
            return Process.GetProcessesByName(name);
        }

        /// <summary>
        /// Starts action on a new background thread.
        /// </summary>
        public static Thread SetThreads(Action action, string name = null)
        {
            Thread thread = new Thread(() => action()) { IsBackground = true, Name = name };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Starts action(param) on a new background thread.
        /// </summary>
        public static Thread SetThreads<T>(Action<T> action, T param)
        {
            Thread thread = new Thread(() => action(param)) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Now as milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long GetTickTimes()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// A started timer that runs action on a pool thread every interval ms, or once when
        /// autoReset is false; with isUserInvoke, on the dispatcher of the thread that set it.
        /// </summary>
        public static System.Timers.Timer SetTimers(Action action, double interval, bool autoReset = true, bool isUserInvoke = false)
        {
            Dispatcher dispatcher = isUserInvoke ? Dispatcher.CurrentDispatcher : null;
            System.Timers.Timer timer = new System.Timers.Timer(interval) { AutoReset = autoReset };
            timer.Elapsed += (sender, e) =>
            {
                try
                {
                    if (dispatcher != null)
                    {
                        dispatcher.BeginInvoke(action);
                        return;
                    }
                    action();
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("SetTimers", ex);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// A started timer that runs action on the current thread's dispatcher every interval ms,
        /// or once when once is true.
        /// </summary>
        public static DispatcherTimer SetDispatcherTimer(Action action, long interval, bool once = false)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            timer.Tick += (sender, e) =>
            {
                if (once)
                {
                    timer.Stop();
                }
                action();
            };
            timer.Start();
            return timer;
        }
    }
}
