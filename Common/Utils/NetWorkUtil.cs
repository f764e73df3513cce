using System;
using System.Diagnostics;
using System.Net;

namespace Com.Zenvelin.Utils
{
    public static class NetWorkUtil
    {
        /// <summary>
        /// The servers the programs talk to may use their own certificates: accept them for the
        /// process's web requests.
        /// </summary>
        public static void SetCertificatePolicy()
        {
#pragma warning disable SYSLIB0014
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
#pragma warning restore SYSLIB0014
        }

        /// <summary>
        /// Opens a web page in the default browser and brings the browser to the front.
        /// </summary>
        public static void OpenUrlAndSetForeground(string url)
        {
            try
            {
                Process process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                if (process != null)
                {
                    process.WaitForInputIdle(3000);
                    if (process.MainWindowHandle != IntPtr.Zero)
                    {
                        NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("OpenUrlAndSetForeground " + url, ex);
            }
        }
    }
}
