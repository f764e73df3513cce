/*
 * Watches a folder and, whenever any file in it is deleted, looks for a file with the temporary
 * file's name in the foreground window's folder or in one of its direct subfolders. When it finds
 * one, it deletes that copy, stops watching, and raises FileMoved with the folder and the caller's
 * Params. WatchPasteLog must be called first: it creates the watcher once and points it at the
 * temporary file's folder. If a file with the real name already exists in the found folder,
 * FileMoved is raised only when the user confirms overwriting.
 */
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.Utils;
using Com.Zenvelin.ViewModers;
using System;
using System.IO;
using System.Security.Permissions;
using System.Windows;

namespace Com.Zenvelin.Cloud
{
    internal class WatchPasteLogManager
    {
        private string _fileName;
        private string _filePath;
        private FileSystemWatcher watcherPasteLog;
        /// <summary>
        /// Set once Init has created the watcher; StopWatch and Dispose do nothing before then.
        /// </summary>
        private bool isInit;
        /// <summary>
        /// Folder where the latest copy was found, passed on to FileMoved.
        /// </summary>
        private string pastePath = "";
        private string tempFile = "";
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
            }
        }
        /// <summary>
        /// The setter assigns the watcher path even when the value is unchanged, so it must not be
        /// used before Init has created the watcher.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                }
                watcherPasteLog.Path = _filePath;
            }
        }

        public object Params { get; set; }

        /// <summary>
        /// A null path is ignored. Otherwise path is the full path of the temporary file: its
        /// folder is watched, and its name is what OnChanged looks for. The file argument is the
        /// real name: a file of that name already in the paste folder brings up the overwrite prompt.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void WatchPasteLog(string path, string file, object @params = null)
        {
            if (path == null)
            {
                return;
            }
            if (!isInit)
            {
                Init(path);
            }
            // Each call re-targets the same watcher, so one instance follows only the latest
            // temporary file and the latest Params.
            FilePath = Path.GetDirectoryName(path);
            this.tempFile = Path.GetFileName(path);
            FileName = file;
            Params = @params;
            watcherPasteLog.EnableRaisingEvents = true;
        }

        public void StopWatch()
        {
            if (isInit)
            {
                watcherPasteLog.EnableRaisingEvents = false;
            }
        }

        public void Dispose()
        {
            if (isInit)
            {
                watcherPasteLog.Dispose();
            }
        }

        private void Init(string path)
        {
            if (isInit)
            {
                return;
            }
            isInit = true;
            watcherPasteLog = new FileSystemWatcher();
            watcherPasteLog.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            // Only Deleted is handled, and no Filter is set, so deleting any file in the watched
            // folder runs OnChanged.
            watcherPasteLog.Deleted += new FileSystemEventHandler(OnChanged);
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                // If WindowApi returns no path, the handler logs and returns with watching still
                // on, so a later deletion tries again.
                string pforewinPath = WindowApi.GetForegroundWindowPath();
                if (string.IsNullOrEmpty(pforewinPath))
                {
                    LogUtil.Log.Info("GetForegroundWindowPath 文件路径没找到");
                    return;
                }
                string checkPath = Path.Combine(pforewinPath, this.tempFile);
                // Watching is switched off before the prompt, and answering anything but Yes
                // leaves it off without raising FileMoved.
                if (File.Exists(checkPath))
                {
                    FileUtil.DeleteFile(checkPath, true);
                    pastePath = pforewinPath;
                    watcherPasteLog.EnableRaisingEvents = false;

                    if (File.Exists(Path.Combine(pastePath, FileName)))
                    {
                        if (MateMessageBox.Show(new MsgInfo
                        {
                            FirstMsg = "检测的本地存在文件：" + FileName,
                            SecMsg = "是否覆盖",
                            BIcon = MessageBoxImage.Asterisk,
                            BtnType = MessageBoxButton.YesNo
                        }) != MessageBoxResult.Yes)
                            return;
                    }

                    OnFileMoved(pastePath);
                }
                else
                {
                    if (Directory.Exists(pforewinPath))
                    {
                        // The fallback searches only direct subfolders for the temporary name.
                        string[] fs = Directory.GetDirectories(pforewinPath);
                        // The first subfolder, in enumeration order, that holds a copy wins and
                        // ends the handler.
                        foreach (var item in fs)
                        {
                            var currFile = Path.Combine(item, this.tempFile);
                            if (File.Exists(currFile))
                            {
                                FileUtil.DeleteFile(currFile, true);
                                // Keeps the trailing separator, e.g. "D:\docs\sub" gives
                                // "D:\docs\sub\".
                                pastePath = item + Path.DirectorySeparatorChar;
                                watcherPasteLog.EnableRaisingEvents = false;

                                if (File.Exists(Path.Combine(pastePath, FileName)))
                                {
                                    if (MateMessageBox.Show(new MsgInfo
                                    {
                                        FirstMsg = "检测的本地存在文件：" + FileName,
                                        SecMsg = "是否覆盖",
                                        BIcon = MessageBoxImage.Asterisk,
                                        BtnType = MessageBoxButton.YesNo
                                    }) != MessageBoxResult.Yes)
                                        return;
                                }

                                OnFileMoved(pastePath);
                                return;
                            }
                        }
                        // Reached when no subfolder holds a copy. Watching stays on, and the line
                        // after this one is printed as well.
                        Console.WriteLine("遍历文件夹也没找到 OnFileMoved File Is Null:" + checkPath);
                    }
                    Console.WriteLine("OnFileMoved File Is Null:" + checkPath);
                }
            }
        }

        /// <summary>
        /// Handlers receive the folder where the copy was found and the Params from the latest
        /// WatchPasteLog call.
        /// </summary>
        public event EventHandler<WatchEventArgs> FileMoved;

        /// <summary>
        /// With no subscribers, this only writes the console line.
        /// </summary>
        private void OnFileMoved(string pastePath)
        {
            Console.WriteLine("OnFileMoved:" + pastePath);
            if (FileMoved != null)
            {
                FileMoved(this, new WatchEventArgs(pastePath, Params));
            }

        }
    }

}
