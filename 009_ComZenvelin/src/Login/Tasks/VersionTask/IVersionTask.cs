using System;
using System.ComponentModel;
using Com.Zenvelin.Login.DataModel;

namespace Com.Zenvelin.Login.Tasks.VersionTask
{
    /// <summary>
    /// Looks for a newer version of the program and downloads its package.
    /// </summary>
    public interface IVersionTask
    {
        bool HasNewVersion { get; }

        bool InDownLoading { get; }

        bool HasDownloaded { get; set; }

        /// <summary>
        /// The newer version, once found; its FullName is the package after the download.
        /// </summary>
        AppVersion UpdateVersion { get; }

        /// <summary>
        /// A check ended (HasNewVersion tells the result).
        /// </summary>
        event EventHandler GetVersionEvent;

        /// <summary>
        /// A download ended; Error or Cancelled when it failed.
        /// </summary>
        event AsyncCompletedEventHandler DownCompletedEvent;

        void CheckVersion();

        void StartDownLoad();

        void StopDownLoad();
    }
}
