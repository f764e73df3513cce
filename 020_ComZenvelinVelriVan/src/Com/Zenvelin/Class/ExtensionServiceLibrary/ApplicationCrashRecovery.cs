using System;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Class.ExtensionServiceLibrary
{
    /// <summary>
    /// Asks Windows to start the program again after it crashed or hung (it must have run for
    /// 60 seconds first), and to call back while it is being recovered.
    /// </summary>
    public static class ApplicationCrashRecovery
    {
        // kept here so the callback Windows holds is never collected
        private static readonly CrashRecoveryApi.ApplicationRecoveryCallback recoveryCallback = Recover;

        /// <summary>
        /// Raised on Windows' recovery thread when the program crashed or hung.
        /// </summary>
        public static event Action OnApplicationCrashed;

        /// <summary>
        /// commandLine: the arguments the restarted program gets.
        /// </summary>
        public static void RegisterApplicationRestart(string commandLine, CrashRecoveryApi.RestartFlags flags)
        {
            int result = CrashRecoveryApi.RegisterApplicationRestart(commandLine, flags);
            if (result != 0)
            {
                LogUtil.Log.Error("RegisterApplicationRestart: 0x" + result.ToString("X"));
            }
        }

        public static void RegisterApplicationRecoveryCallback()
        {
            int result = CrashRecoveryApi.RegisterApplicationRecoveryCallback(recoveryCallback, IntPtr.Zero, CrashRecoveryApi.RecoveryDefaultPingInterval, 0);
            if (result != 0)
            {
                LogUtil.Log.Error("RegisterApplicationRecoveryCallback: 0x" + result.ToString("X"));
            }
        }

        private static int Recover(IntPtr parameter)
        {
            bool cancelled;
            CrashRecoveryApi.ApplicationRecoveryInProgress(out cancelled);
            try
            {
                OnApplicationCrashed?.Invoke();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("OnApplicationCrashed", ex);
            }
            CrashRecoveryApi.ApplicationRecoveryFinished(!cancelled);
            return 0;
        }
    }
}
