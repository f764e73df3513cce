/*
 * Collects recent application and system log files, zips them and uploads the archive, either on
 * demand or once a day at noon. A timer started by Init calls StartUploadLog, which starts a
 * background thread. That thread clears the shared name-to-path map and starts two tasks: one runs
 * an external collection script and one walks the application folder. Each task's continuation
 * removes it from the task list, and the last one zips the map and hands the archive to the
 * service with metadata. isUploading stays set until that hand-off, so overlapping runs return
 * early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using Newtonsoft.Json;

namespace Zenvelin.LogUpLoad
{
    public class LogUpLoadTask : Com.Zenvelin.NotifyProperty
    {
        #region LogUpLoadTask


        private static LogUpLoadTask main = null;


        /// <summary>
        /// Maps each entry name inside the archive to the full path of the file to add; both
        /// collection tasks write to it under its own lock.
        /// </summary>
        private Dictionary<string, string> folderListToZip = null;

        private System.Threading.Thread thread = null;



        /// <summary>
        /// Collection tasks still running; the last continuation to remove its task triggers the
        /// zip and upload.
        /// </summary>
        List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();


        /// <summary>
        /// How many days back a file's write or access time may lie for it to be collected; also
        /// passed to the system log script.
        /// </summary>
        int day = 2;

        #region Main
        /// <summary>
        /// Creates and initializes the single shared instance on first access.
        /// </summary>
        public static LogUpLoadTask Main
        {
            get
            {
                if (main == null)
                {
                    main = new LogUpLoadTask();
                    main.Init();
                }
                return main;
            }
        }

        private static string user = null;
        public static string User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }

        private static string equmentType;
        public static string EqumentType
        {
            get
            {
                return equmentType;
            }
            set
            {
                equmentType = value;
            }
        }

        #endregion

        private LogUpLoadTask()
        {
            // The constructor runs only through Main, so this subscription is made once.
            Com.Zenvelin.ServiceInteraction.Main.UpLoadFileCompleted += Main_UpLoadFileCompleted;
        }

        ~LogUpLoadTask()
        {
            StopTimer();
        }


        bool isUploading = false;

        System.Timers.Timer timer = null;

        bool isInit = false;
        public void Init()
        {
            if (isInit)
            {
                return;
            }
            isInit = true;
            folderListToZip = new Dictionary<string, string>();
            StartTimer();
        }


        /// <summary>
        /// day and uploadType are stored before the thread check, so a call made during collection
        /// still changes the values that the running tasks, the upload and its callback read.
        /// </summary>
        public void StartUploadLog(int day = 2,int uploadType = 1)
        {
            Log.Info("StartUploadLog:" + day);
            this.uploadType = uploadType;
            this.day = day;
            if (thread != null)
            {
                return;
            }
            // While a collection thread exists, further requests return early. The field is set
            // before the thread starts, and the thread clears it when it ends.
            thread = new System.Threading.Thread(UploadLogThread) { IsBackground = true };
            thread.Start();
        }

        public void CleanUpload()
        {
        }

        private System.TimeSpan spanNextDay = TimeSpan.FromDays(1);

        private TimeSpan runTime = TimeSpan.FromHours(12);

        private void StartTimer()
        {
            if (timer == null)
            {
                // SetNextDone replaces the interval passed here before it starts the timer.
                timer = BasicUtil.SetTimers(RunTimerClock, 1000*60);
            }
            SetNextDone();
        }

        private void StopTimer()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        private void RunTimerClock()
        {
            // Scheduled runs cover one day of logs and use type 0, so no success notice is shown.
            StartUploadLog(1,0);
            SetNextDone();
        }

        /// <summary>
        /// Sets the interval to reach today's 12:00 or, once that has passed, tomorrow's. Example:
        /// at 09:30 the interval is 2.5 hours; at 13:00 it is 23 hours. At exactly 12:00 neither
        /// branch runs and the previous interval is kept.
        /// </summary>
        private void SetNextDone()
        {
            DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            now = now + runTime;
            if (DateTime.Now < now)
            {
                timer.Interval = (now - DateTime.Now).TotalMilliseconds;
                Log.Info(string.Format("定时任务将于{0}执行一次。", now.ToString("yyyy-MM-dd HH:mm:ss")));
            }
            if (DateTime.Now > now)
            {
                timer.Interval = (now + spanNextDay - DateTime.Now).TotalMilliseconds;
                Log.Info(string.Format("下次定时任务将于{0}执行一次。", (now + spanNextDay).ToString("yyyy-MM-dd HH:mm:ss")));
            }
            timer.Start();
        }


        private void UploadLogThread()
        {
            try
            {

                // isUploading is cleared only in GetLogEnd after the upload is handed off, or on
                // an exception here. A new thread therefore exits at once while an earlier run is
                // still collecting or zipping.
                if (isUploading)
                {
                    thread = null;
                    return;
                }
                isUploading = true;

                    tasks.Clear();
                    // Both collection tasks start inside this lock, but they add to the map from
                    // other threads after the lock is released, taking it again for each add.
                    lock (folderListToZip)
                    {
                        folderListToZip.Clear();
                        GetSystemLog();
                        GetSoftLog();
                    }
            }
            catch (Exception ex)
            {
                Log.Error("UploadLogThread", ex);
                isUploading = false;
            }
            // Clearing thread lets StartUploadLog start a new thread, which the isUploading check
            // then turns away until the earlier upload is handed off.
            thread = null;
        }

        /// <summary>
        /// On first use, copies the SystemLogGet tool folder from the local folder into the base
        /// folder. It then starts a task that sends old .xls output to the Recycle Bin, runs
        /// run.bat hidden with day as its argument, and adds each .xls file found under the key
        /// SystemLog\name. Same-named files in different subfolders give a duplicate key, whose Add
        /// throws and faults the task.
        /// </summary>
        private void GetSystemLog()
        {
            Log.Info("GetSystemLog");
            string systool = System.IO.Path.Combine(Constants.BaseFolder, "SystemLogGet");
            if (!Directory.Exists(systool))
            {
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(System.IO.Path.Combine(Constants.LocalFolder, "SystemLogGet"), systool);
                FileUtil.SetAccessRule(systool);
            }

            System.Threading.Tasks.Task tasksystemLog = new System.Threading.Tasks.Task(() =>
            {
                DirectoryInfo dif = new DirectoryInfo(systool);
                foreach (FileInfo fif in dif.GetFiles("*.xls", SearchOption.AllDirectories))
                {
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(fif.FullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }


                System.Diagnostics.ProcessStartInfo ps_log = new System.Diagnostics.ProcessStartInfo();
                ps_log.FileName = System.IO.Path.Combine(systool, "run.bat");
                ps_log.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                ps_log.Arguments = day + "";
                try
                {
                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = ps_log;
                    p.Start();
                    // After 20 seconds the wait ends even if the script is still running, and
                    // whatever .xls files exist by then are collected.
                    p.WaitForExit(1000*20);
                }
                catch (Exception ex)
                {
                    Log.Error("StartSystemLogGet", ex);
                }

                foreach (FileInfo fif in dif.GetFiles("*.xls", SearchOption.AllDirectories))
                {
                    lock (folderListToZip)
                    {
                        folderListToZip.Add(Path.Combine("SystemLog", fif.Name), fif.FullName);
                    }
                }

            });
            tasks.Add(tasksystemLog);
            // ContinueWith without options runs whether the task succeeds or faults, so a faulted
            // task still reaches GetLogEnd.
            tasksystemLog.ContinueWith(GetLogEnd);
            tasksystemLog.Start();
            Log.Info("GetSystemLog End");
        }

        private void GetSoftLog()
        {
            Log.Info("GetSoftLog");
            System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() =>
            {
                GetSoftLog(Constants.BaseFolder);
            });
            tasks.Add(task);
            task.ContinueWith(GetLogEnd);
            task.Start();
            Log.Info("GetSoftLog End");
        }

        /// <summary>
        /// Walks folder depth-first, subfolders before its own files. Once a folder name ends with
        /// Log, ignoring case, isLog is passed down and every recent file beneath it is taken;
        /// elsewhere only files whose name contains log are taken. A file is recent when written or
        /// accessed after now minus day days: with day 2 at 10:00, the cutoff is 10:00 two days
        /// earlier. An exception skips only the rest of this folder.
        /// </summary>
        private void GetSoftLog(string folder, bool isLog = false)
        {
            if (folder == null)
            {
                folder = Constants.BaseFolder;
            }
            Log.Debug("GetSoftLog:" + folder + "-" + isLog);
            DirectoryInfo di = new DirectoryInfo(folder);
            if (di.Exists)
            {
                try
                {
                    DateTime nowtime = DateTime.Now - new TimeSpan(day, 0, 0, 0);
                    isLog = isLog || folder.EndsWith("Log", StringComparison.CurrentCultureIgnoreCase);
                    List<DirectoryInfo> l_di = di.GetDirectories().ToList();

                    Log.Info("GetSoftLog Children Count:" + l_di.Count);
                    while (l_di.Count() > 0)
                    {
                        GetSoftLog(l_di[0].FullName, isLog);
                        l_di.RemoveAt(0);
                    }
                    foreach (FileInfo fi in di.GetFiles())
                    {
                        if (fi.LastWriteTime > nowtime || fi.LastAccessTime > nowtime)
                        {
                            if (isLog || fi.Name.ToLower().Contains("log"))
                                lock (folderListToZip)
                                {
                                    // The key is the path relative to the base folder:
                                    // C:\App\Log\a.txt under base C:\App becomes Log\a.txt.
                                    folderListToZip.Add((fi.FullName).Replace(Constants.BaseFolder + @"\", ""), fi.FullName);
                                }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Error("GetSoftLog", ex);
                }
            }
        }

        /// <summary>
        /// Zips the map into a new temporary .zip while holding its lock and returns that path;
        /// per-entry results are only logged. With an empty map, Zip writes nothing and returns
        /// null, and the path is still returned.
        /// </summary>
        private string ZipLogFile()
        {
            string result = FileUtil.GetDefTempFile(".zip");
            lock (folderListToZip)
            {
                Log.Info("ZipLogFile File Count:" + folderListToZip.Count);
                var list = ZipHelper.Zip(folderListToZip, result);
                Log.Info(string.Format("ZipLogFile {0}:{1}", result, JsonConvert.SerializeObject(list)));
            }
            return result;
        }


        private int uploadType = 0;

        private void UploadLogFile(string file)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Only the last path segment of User is sent as the name.
            dic.Add("name", System.IO.Path.GetFileName(LogUpLoadTask.User));
            dic.Add("equmentType", LogUpLoadTask.EqumentType);
            dic.Add("version", Constants.ProductVersion);
            dic.Add("remoteaddr", GlobalConfig.GetParams("Remoteaddr"));
            switch (uploadType)
            {
                case 0://服务器调用，定时执行
                    break;
                case 1://用户手动调用
                    break;
                case 2://告警上传
                    break;
            }
            dic.Add("uploadType", uploadType);
            Com.Zenvelin.ServiceInteraction.Main.UploadLogFile(file, dic);
        }



        /// <summary>
        /// Runs as the continuation of each collection task. The lock means only the continuation
        /// that removes the last task sees an empty list; that one zips and uploads the map and
        /// clears isUploading.
        /// </summary>
        private void GetLogEnd(System.Threading.Tasks.Task obj)
        {
            lock (tasks)
            {
                Log.Info("GetLogEnd:" + tasks.Count);
                tasks.Remove(obj);
                if (tasks.Count < 1)
                {
                    string file = ZipLogFile();
                    UploadLogFile(file);
                    isUploading = false;
                }
            }
        }

        /// <summary>
        /// e is the upload outcome. The success notice appears only for a manual upload (type 1);
        /// the type then falls back to the scheduled value 0.
        /// </summary>
        private void Main_UpLoadFileCompleted(object sender, bool e)
        {
            Log.Info("上传服务后，执行回调方法：" + e);
            if (uploadType == 1 && e)
            {
                Com.Zenvelin.Component.TipWindows.TipWindow.Show("日志上传成功");
            }
            uploadType = 0;
        }
        #endregion
    }
}
