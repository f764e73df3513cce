/*
 * Handles version checking in restore mode by wrapping a BaseVersionTask created in the
 * constructor. Download state, the pending version and the About window are all forwarded to that
 * inner task. Init attaches handlers to the inner task's events after the base class call, and
 * UnInit detaches them before the base class call. Startup checking only writes a log line.
 * StartUpdate moves the downloaded package's folder to a sibling folder named V0.0.0 and launches
 * the installer from there.
 */
namespace Com.Zenvelin.Login.Tasks
{
    using log4net;
    using Zenvelin.Extensions;
    using System;
    using System.Windows;
    using VersionTask;
    using Windows;

    /// <summary>
    /// 还原模式的版本检测任务
    /// </summary>
    public class RestoreVersionTask : VersionCheckTask
    {
        /// <summary>
        /// 是否已经完成下载
        /// </summary>
        public override bool HasDownloaded
        {
            get
            {
                // The base class flag is used only when there is no inner task. The constructor is
                // the only place that assigns versionTask and always creates one, so reads
                // normally come from the inner task.
                return versionTask != null ? versionTask.HasDownloaded : base.HasDownloaded;
            }

            set
            {
                // Writes go to the same object the getter reads from, so a value set here is the
                // value read back.
                if (versionTask != null)
                {
                    versionTask.HasDownloaded = value;
                }
                else
                {
                    base.HasDownloaded = value;
                }

            }
        }

        public override Com.Zenvelin.Login.DataModel.AppVersion UpdateVersion
        {
            get
            {
                // This is null without an inner task, and StartUpdate treats null as nothing to
                // install.
                return versionTask != null ? versionTask.UpdateVersion : null;
            }
        }

        public RestoreVersionTask()
        {
            versionTask = new BaseVersionTask();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void Init()
        {
            // Returning when already initialised stops a repeated call from adding the same event
            // handlers a second time.
            if (IsInit)
            {
                return;
            }
            base.Init();

            versionTask.GetVersionEvent += VersionTaskGetVersionEvent;
            versionTask.DownCompletedEvent += VersionTaskDownCompletedEvent;
        }


        /// <summary>
        /// 反初始化
        /// </summary>
        public override void UnInit()
        {
            if (!IsInit)
            {
                return;
            }

            // Handlers are removed before base.UnInit, the reverse of the order used in Init.
            versionTask.GetVersionEvent -= VersionTaskGetVersionEvent;
            versionTask.DownCompletedEvent -= VersionTaskDownCompletedEvent;
            base.UnInit();
        }

        /// <summary>
        /// 启动检测
        /// </summary>
        public override void CheckVersion()
        {
            // In restore mode no check runs at startup; ShowAboutWindow asks the inner task to
            // check instead.
            Log.Debug("还原模式不做启动检测了");
        }

        /// <summary>
        ///  开始更新
        /// </summary>
        /// <param name="runas">是否以提权方式更新</param>
        public override void StartUpdate(bool runas = false)
        {
            try
            {
                if (UpdateVersion == null)
                {
                    Log.Info(string.Format("version and UpdateVersion are null return!!@"));
                    return;
                }
                string path = UpdateVersion.FullName;
                if (System.IO.File.Exists(path))
                {
                    // For a package at root\V1.2.3\setup.exe, details is root\V1.2.3 and newPath
                    // becomes root\V0.0.0.
                    var details = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(path));

                    var newPath = System.IO.Path.Combine(details.Parent.FullName, "V0.0.0");
                    if (System.IO.Directory.Exists(newPath))
                    {
                        // An existing V0.0.0 folder is cleared first because DirectoryInfo.MoveTo
                        // throws when the destination already exists.
                        Zenvelin.Utils.FileUtil.DelectDir(newPath, false);
                    }
                    details.MoveTo(newPath);
                    
                    // After MoveTo, details.FullName refers to the moved folder, so the launched
                    // path is root\V0.0.0\setup.exe in the example above.
                    Log.Info(string.Format("即将更新 ， 路径 {0}", System.IO.Path.Combine(details.FullName, System.IO.Path.GetFileName(path))));
                    Zenvelin.Utils.BasicUtil.StartUpdate(System.IO.Path.Combine(details.FullName, System.IO.Path.GetFileName(path)), "", runas);
                }
                else
                {
                    // A missing package file clears the inner task's download flag, so
                    // HasDownloaded reads false afterwards.
                    versionTask.HasDownloaded = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while moving the folder or launching the installer is logged
                // together with the runas flag and not rethrown.
                Log.Error("StartUpdate:"+runas, ex);
            }
        }

        /// <summary>
        /// 弹出版本信息窗
        /// </summary>
        public override void ShowAboutWindow(int handle = 0)
        {
            // The inner task runs its check before the window opens, and the window receives that
            // same task.
            versionTask.CheckVersion();
            AboutWindowd.Show(OwnerWindow, versionTask, handle);
        }

        private void VersionTaskDownCompletedEvent(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {

        }

        private void VersionTaskGetVersionEvent(object sender, EventArgs e)
        {

        }

        IVersionTask versionTask;
    }
}
