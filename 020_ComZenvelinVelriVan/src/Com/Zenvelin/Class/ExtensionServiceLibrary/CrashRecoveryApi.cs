using System;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Class.ExtensionServiceLibrary
{
    /// <summary>
    /// Windows Error Reporting's restart and recovery calls (kernel32).
    /// </summary>
    public static class CrashRecoveryApi
    {
        /// <summary>
        /// When Windows restarts the program (RegisterApplicationRestart dwFlags): NONE restarts
        /// it after a crash or a hang.
        /// </summary>
        [Flags]
        public enum RestartFlags
        {
            NONE = 0,
        }

        /// <summary>
        /// Called on a thread of Windows Error Reporting while the program is being recovered.
        /// </summary>
        public delegate int ApplicationRecoveryCallback(IntPtr pvParameter);

        public const int RecoveryDefaultPingInterval = 5000;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterApplicationRestart(string pwzCommandline, RestartFlags dwFlags);

        [DllImport("kernel32.dll")]
        public static extern int RegisterApplicationRecoveryCallback(ApplicationRecoveryCallback pRecoveyCallback, IntPtr pvParameter, int dwPingInterval, int dwFlags);

        [DllImport("kernel32.dll")]
        public static extern int ApplicationRecoveryInProgress(out bool pbCancelled);

        [DllImport("kernel32.dll")]
        public static extern void ApplicationRecoveryFinished(bool bSuccess);
    }
}
