/*
 * Asks the web service for the latest package of this app type, compares its version with the
 * running product version and, on request, downloads it into a folder named after that version.
 * The check's continuation sets UpdateVersion and HasNewVersion and then raises GetVersionEvent.
 * StartDownLoad needs an UpdateVersion from an earlier successful check. Its completion handler
 * stores the package path in UpdateVersion.FullName, sets HasDownloaded and raises
 * DownCompletedEvent. InDownLoading keeps a second download from starting until the first ends or
 * StopDownLoad is called.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Login.Tasks.VersionTask
{
    /// <summary>
    /// Asks the file service for the latest version (/service-file/appFile/getLatestVersion) and
    /// downloads its package to TempFolder\update\{version}.
    /// </summary>
    public class BaseVersionTask : NotifyProperty, IVersionTask
    {
        /// <summary>
        /// The running download; replaced by each StartDownLoad and cleared by StopDownLoad.
        /// </summary>
        private DownLoadInterface download;
        private int progress;

        public BaseVersionTask()
        {
        }

        public bool HasNewVersion { get; private set; }

        public bool InDownLoading { get; private set; }

        /// <summary>
        /// Settable from outside so a caller can drop a package it no longer finds on disk;
        /// GetVersionEnd also resets it when a different version arrives.
        /// </summary>
        public bool HasDownloaded { get; set; }

        public AppVersion UpdateVersion { get; private set; }

        /// <summary>
        /// The download's progress in percent.
        /// </summary>
        public int Progress
        {
            get { return progress; }
            private set { progress = value; SetPropretyChanged("Progress"); }
        }

        public event EventHandler GetVersionEvent;

        public event AsyncCompletedEventHandler DownCompletedEvent;

        public void CheckVersion()
        {
            // The continuation runs whether the request succeeded or faulted; GetVersionEnd treats
            // a fault as no new version.
            WebInterfaces.Main.GetAppFilePage(AppType.Class.ToString(), Constants.ProductVersion).ContinueWith(GetVersionEnd);
        }

        public void StartDownLoad()
        {
            // With no version from a successful check there is nothing to fetch, and while a
            // download runs a second call is ignored.
            if (UpdateVersion == null || InDownLoading)
            {
                return;
            }
            string folder = Path.Combine(Constants.TempFolder, "update", UpdateVersion.Version);
            Directory.CreateDirectory(folder);
            download = new DownLoadInterface(UpdateVersion.Url, folder);
            download.DownloadProgressChanged += (s, e) => Progress = e.ProgressPercentage;
            download.DownloadFileCompleted += DownloadCompleted;
            // Marked busy before starting, so repeated calls return at the check above.
            InDownLoading = true;
            SetPropretyChanged("InDownLoading");
            download.StartDown();
        }

        public void StopDownLoad()
        {
            download?.Stop();
            download = null;
            InDownLoading = false;
            SetPropretyChanged("InDownLoading");
        }

        private void GetVersionEnd(Task<ResultBase<AppVersion>> task)
        {
            // A faulted request becomes a null result and goes to the no-new-version branch.
            ResultBase<AppVersion> result = task.IsFaulted ? null : task.Result;
            Version current, latest;
            // Versions are compared as System.Version, not as text: current 1.2.0 and latest
            // 1.10.0 gives 10 > 2, so an update is found. A version on either side that does not
            // parse means no update.
            if (result != null && result.Success && result.Content != null && !string.IsNullOrEmpty(result.Content.Url)
                && Version.TryParse(result.Content.Version, out latest) && Version.TryParse(Constants.ProductVersion, out current)
                && latest > current)
            {
                // A repeated check that reports the same version keeps the old object, so
                // HasDownloaded and FullName from an earlier download survive.
                if (UpdateVersion == null || UpdateVersion.Version != result.Content.Version)
                {
                    UpdateVersion = result.Content;
                    HasDownloaded = false;
                }
                HasNewVersion = true;
            }
            else
            {
                Log.Info("CheckVersion: 无新版本 " + result?.Message);
                HasNewVersion = false;
            }
            SetPropretyChanged("HasNewVersion");
            // Raised after every check, with or without a new version.
            GetVersionEvent?.Invoke(this, EventArgs.Empty);
        }

        private void DownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cleared on failure as well, so a later StartDownLoad can try again.
            InDownLoading = false;
            if (e.Error == null && !e.Cancelled)
            {
                // FullName is taken from sender cast to string; a sender that is not a string
                // leaves it null.
                UpdateVersion.FullName = sender as string;
                HasDownloaded = true;
            }
            else
            {
                Log.Error("更新包下载失败", e.Error);
            }
            SetPropretyChanged("InDownLoading");
            SetPropretyChanged("HasDownloaded");
            // Raised on failure and cancellation too; listeners tell them apart by HasDownloaded
            // or e.
            DownCompletedEvent?.Invoke(this, e);
        }
    }
}
