/*
 * Keeps one shared table of file transfer requests keyed by a 64-bit id. Callers register with
 * AddFile, read a name with GetFileName and remove with DeleteFile, which also closes the download
 * popup. The instance and dictionary are created on first access.
 */
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.UserControls;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Login.Interaction.Net.Executers {
    class FileTransportRecorder {
        private static FileTransportRecorder instance;
        public static FileTransportRecorder Instance {
            get {
                if (instance == null) {
                    instance = new FileTransportRecorder();
                }
                return instance;
            }
        }

        private Dictionary<Int64, FileTransRequest> files;
        private Dictionary<Int64, FileTransRequest> Files {
            get {
                if (files == null) {
                    files = new Dictionary<long, FileTransRequest>();
                }
                return files;
            }
        }

        private FileTransportRecorder() { }

        /// <summary>
        /// Adding an id already present is ignored, so the first request is kept.
        /// </summary>
        public void AddFile(Int64 id, FileTransRequest fileTransRequest) {
            if (!Files.ContainsKey(id)) {
                Files.Add(id, fileTransRequest);
            }
        }

        public void DeleteFile(Int64 id) {
            if (Files.ContainsKey(id)) {
                Files.Remove(id);
            }
            // Runs even when the id was absent.
            DownloadStateNotifyControl.Instacne.ClosePop();
        }

        public string GetFileName(Int64 id) {
            if (Files.ContainsKey(id)) {
                return Files[id].FileName;
            }
            // Unknown ids get a new random GUID string on each call, so repeated lookups differ.
            return System.Guid.NewGuid().ToString();
        }
    }
}
