using System;
using System.Threading;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Process, thread and timer helpers shared by every part.
    /// </summary>
    public static class BasicUtil
    {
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
    }
}
