using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Net.Sockets;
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
        /// The current local time as text for log lines, in format (by default
        /// "yyyy-MM-dd HH:mm:ss.fff").
        /// </summary>
        public static string GetCurTime(string format)
        {
            return DateTime.Now.ToString(format ?? "yyyy-MM-dd HH:mm:ss.fff");
        }

        /// <summary>
        /// The IPv4 addresses of the network interfaces that are up, loopback left out.
        /// </summary>
        public static List<string> GetIP()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .ToList();
        }

        /// <summary>
        /// Starts an update package (an installer) with its arguments, elevated when runas is set.
        /// </summary>
        public static void StartUpdate(string file, string arguments, bool runas)
        {
            LogUtil.Log.Info("StartUpdate " + file + " " + arguments + " runas:" + runas);
            ProcessStartInfo info = new ProcessStartInfo(file, arguments ?? "") { UseShellExecute = true };
            if (runas)
            {
                info.Verb = "runas";
            }
            Process.Start(info);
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

        /// <summary>
        /// The time as the service writes times: milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long ConvertDateTimeToLong(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// The registration of the PowerPoint add-in (019, SollaRo) with PowerPoint, and its entry in
        /// WPS's list of allowed add-ins.
        /// </summary>
        private const string AddinName = "SollaRo";
        private const string PowerPointAddinKey = @"Software\Microsoft\Office\PowerPoint\Addins\" + AddinName;
        private const string WpsAddinKey = @"Software\Kingsoft\Office\WPP\AddinsWL";

        /// <summary>
        /// True when Microsoft PowerPoint is installed.
        /// </summary>
        public static bool CheckOffice()
        {
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"PowerPoint.Application\CLSID"))
            {
                return key != null;
            }
        }

        /// <summary>
        /// True when WPS Office is installed for this user (its InstallRoot holds office6\wps.exe).
        /// </summary>
        public static bool CheckWPS()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Kingsoft\Office\6.0\common"))
            {
                string root = key?.GetValue("InstallRoot") as string;
                return !string.IsNullOrEmpty(root) && File.Exists(Path.Combine(root, "office6", "wps.exe"));
            }
        }

        /// <summary>
        /// Whether the add-in is registered with PowerPoint; null without PowerPoint.
        /// </summary>
        public static bool? CheckAddInInstsall()
        {
            if (!CheckOffice())
            {
                return null;
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PowerPointAddinKey) ?? Registry.LocalMachine.OpenSubKey(PowerPointAddinKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Whether WPS lets the add-in load; null without WPS.
        /// </summary>
        public static bool? CheckWPSAddinInstall()
        {
            if (!CheckWPS())
            {
                return null;
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WpsAddinKey))
            {
                return key?.GetValue(AddinName) != null;
            }
        }

        /// <summary>
        /// Whether PowerPoint loads the add-in when it starts (LoadBehavior 3; PowerPoint lowers it
        /// when it turns the add-in off); null when the add-in is not registered.
        /// </summary>
        public static bool? CheckAddinLoad()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PowerPointAddinKey) ?? Registry.LocalMachine.OpenSubKey(PowerPointAddinKey))
            {
                if (key == null)
                {
                    return null;
                }
                return Convert.ToInt32(key.GetValue("LoadBehavior", 0)) == 3;
            }
        }

        /// <summary>
        /// Has PowerPoint load the add-in (registered for this user) from its next start.
        /// </summary>
        public static void LoadPPTAddin()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PowerPointAddinKey, true))
            {
                key?.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }
    }
}
