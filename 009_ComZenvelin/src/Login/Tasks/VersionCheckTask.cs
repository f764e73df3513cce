using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Tasks.VersionTask;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.Tasks
{
    /// <summary>
    /// The program's updates: checks for a newer version at start, downloads it (at once when
    /// automatic updates are on), tells the other programs, shows the about and update windows and
    /// runs the package. On a machine in restore mode (setting IsRestore=1) RestoreVersionTask does
    /// it instead.
    /// </summary>
    public class VersionCheckTask : NotifyProperty
    {
        private static readonly object locker = new object();
        private static VersionCheckTask instance;

        private readonly BaseVersionTask task = new BaseVersionTask();
        private bool updateWhenDownloaded;
        private bool runas;

        public static VersionCheckTask Instance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = GlobalConfig.GetConfigValue("IsRestore", "0") == "1" ? new RestoreVersionTask() : new VersionCheckTask();
                }
                return instance;
            }
        }

        public static void UnInstance()
        {
            lock (locker)
            {
                instance?.UnInit();
                instance = null;
            }
        }

        /// <summary>
        /// The owner of the about and update windows.
        /// </summary>
        public Window OwnerWindow { get; set; }

        public bool IsInit { get; private set; }

        public virtual bool HasDownloaded
        {
            get { return task.HasDownloaded; }
            set { task.HasDownloaded = value; }
        }

        public virtual AppVersion UpdateVersion
        {
            get { return task.UpdateVersion; }
        }

        /// <summary>
        /// The newer version for the other programs; empty when there is none.
        /// </summary>
        public string ShowNewVersion
        {
            get { return task.HasNewVersion && UpdateVersion != null ? UpdateVersion.Version : ""; }
        }

        public virtual void Init()
        {
            if (IsInit)
            {
                return;
            }
            IsInit = true;
            task.GetVersionEvent += GetVersionEnd;
            task.DownCompletedEvent += DownCompleted;
        }

        public virtual void UnInit()
        {
            if (!IsInit)
            {
                return;
            }
            IsInit = false;
            task.GetVersionEvent -= GetVersionEnd;
            task.DownCompletedEvent -= DownCompleted;
            task.StopDownLoad();
        }

        public virtual void CheckVersion()
        {
            Init();
            task.CheckVersion();
        }

        /// <summary>
        /// Runs the downloaded package and ends the programs; without a package the download
        /// starts and the update follows it.
        /// </summary>
        public virtual void StartUpdate(bool runas = false)
        {
            if (UpdateVersion == null)
            {
                return;
            }
            if (!HasDownloaded || !File.Exists(UpdateVersion.FullName))
            {
                HasDownloaded = false;
                updateWhenDownloaded = true;
                this.runas = runas;
                Init();
                task.StartDownLoad();
                return;
            }
            BasicUtil.StartUpdate(UpdateVersion.FullName, "", runas);
            PipeInterfaces.Instances().SendExit();
            Environment.Exit(0);
        }

        public virtual void ShowAboutWindow(int handle = 0)
        {
            AboutWindow.Show(OwnerWindow, UpdateVersion, handle);
        }

        /// <summary>
        /// Shows (or closes) the update window; with no newer version it says so.
        /// </summary>
        public void ShowNotyWindow(bool isShow, int handle = 0)
        {
            if (isShow)
            {
                UpgradeWindow.Show(OwnerWindow, task.HasNewVersion ? UpdateVersion : null, handle);
            }
            else
            {
                UpgradeWindow.CloseWindow();
            }
        }

        private void GetVersionEnd(object sender, EventArgs e)
        {
            if (!task.HasNewVersion)
            {
                return;
            }
            Constants.NewVersion = UpdateVersion.Version;
            PipeInterfaces.Instances().CheckVersion(UpdateVersion.Version);
            if (GlobalConfig.IsAutoUpdate && !HasDownloaded)
            {
                task.StartDownLoad();
            }
            else if (UpdateVersion.Version != GlobalConfig.IgnoreVersion)
            {
                ShowNotyWindow(true);
            }
        }

        private void DownCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!HasDownloaded)
            {
                updateWhenDownloaded = false;
                return;
            }
            if (updateWhenDownloaded)
            {
                updateWhenDownloaded = false;
                StartUpdate(runas);
            }
            else if (UpdateVersion.Version != GlobalConfig.IgnoreVersion)
            {
                ShowNotyWindow(true);
            }
        }
    }
}
