/*
 * Holds the cloud module's shared state in one lazily created instance plus static members: the
 * cached file collections, upload, download and folder lists, the current file, network and UI
 * flags, and a string-keyed parameter dictionary. Creating the instance registers a network-change
 * handler on the EventBus, which copies the error flag onto the instance and onto files in
 * transfer states. Creating it also starts a background poll that looks for PowerPoint and Office
 * security dialogs and brings the first one found to the front. Views bind to the properties that
 * raise SetPropretyChanged; the others change silently.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Event;
using Com.Zenvelin.SQLite.Bll;
using EventCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Com.Zenvelin.Cloud.Dictionaries
{
    public class CloudGlobal : NotifyProperty
    {
        #region 单例模式
        private static CloudGlobal instance;
        /// <summary>
        /// The instance is created on first read, so the EventBus registration and the dialog poll
        /// both start when code first touches Instance, not at program start.
        /// </summary>
        public static CloudGlobal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CloudGlobal();
                }
                return instance;
            }
        }
        #endregion

        #region Bll

        private static BLLCloudFile bll;

        /// <summary>
        /// Static and created on first use with the argument true, so every caller shares one
        /// BLLCloudFile.
        /// </summary>
        public static BLLCloudFile Bll
        {
            get
            {
                if (bll == null)
                {
                    bll = new BLLCloudFile(true);
                }
                return bll;
            }
        }
        #endregion

        #region ck

        private static DataModel.UserModel cloudUserModel;

        /// <summary>
        /// When no user has been set, or null was assigned, the getter returns UserModel.Empty
        /// rather than the null field.
        /// </summary>
        public static DataModel.UserModel CloudUserModel
        {
            get
            {
                if (cloudUserModel == null)
                    return UserModel.Empty;
               return cloudUserModel; 
            }
            set { cloudUserModel = value; }
        } 

        #endregion
        #region 网盘缓存数据集合
        private CloudFileCollection cloudFileModels;
        /// <summary>
        /// The getter creates an empty collection whenever the field is null, so assigning null
        /// resets the cache on the next read. The setter raises the change notification even when
        /// the same reference is assigned again, which makes bound views refresh.
        /// </summary>
        public CloudFileCollection CloudFileModels
        {
            get
            {
                if (cloudFileModels == null)
                {
                    cloudFileModels = new CloudFileCollection();

                }
                return cloudFileModels;
            }
            set
            {
                if (cloudFileModels != value)
                {
                    cloudFileModels = value;
                }
                SetPropretyChanged(this, "CloudFileModels");
            }
        }
        #endregion

        private CloudFileCollection allModels;
        /// <summary>
        /// Unlike CloudFileModels, this setter raises no change notification, so bindings do not
        /// see a replaced collection.
        /// </summary>
        public CloudFileCollection AllModels
        {
            get
            {
                if (allModels == null)
                {
                    allModels = new CloudFileCollection();
                }
                return allModels;
            }
            set
            {
                if (allModels != value)
                {
                    allModels = value;
                }
            }
        }

        #region  上传数据集合
        private System.Collections.Generic.List<CloudFileModel> uploadListModels;
        /// <summary>
        /// Created on first read and replaced without notification. Assigning null gives a new
        /// empty list on the next read.
        /// </summary>
        public System.Collections.Generic.List<CloudFileModel> UploadListModels
        {
            get
            {
                if (uploadListModels == null)
                {
                    uploadListModels = new System.Collections.Generic.List<CloudFileModel>();

                }
                return uploadListModels;
            }
            set
            {
                if (uploadListModels != value)
                {
                    uploadListModels = value;
                }
            }
        }
        #endregion

        private CloudFileCollection folderListModels;
        /// <summary>
        /// Like CloudFileModels, the setter notifies on every assignment, including the same
        /// reference.
        /// </summary>
        public CloudFileCollection FolderListModels
        {
            get
            {
                if (folderListModels == null)
                {
                    folderListModels = new CloudFileCollection();

                }
                return folderListModels;
            }
            set
            {
                if (folderListModels != value)
                {
                    folderListModels = value;
                }
                SetPropretyChanged(this, "FolderListModels");
            }
        }

        private System.Collections.Generic.List<CloudFileModel> noUpListModels;
        /// <summary>
        /// Created on first read and replaced without notification.
        /// </summary>
        public System.Collections.Generic.List<CloudFileModel> NoUpListModels
        {
            get
            {
                if (noUpListModels == null)
                {
                    noUpListModels = new System.Collections.Generic.List<CloudFileModel>();

                }
                return noUpListModels;
            }
            set
            {
                if (noUpListModels != value)
                {
                    noUpListModels = value;
                }
            }
        }

        //当前打开的文件
        private ViewModels.CloudFileModel currentFile;
        /// <summary>
        /// Notifies only when a different reference is assigned, so setting the same file again
        /// does not refresh bindings.
        /// </summary>
        public ViewModels.CloudFileModel CurrentFile
        {
            get
            {
                return currentFile;
            } set
            {
                if (currentFile != value)
                {
                    currentFile = value;
                    this.SetPropretyChanged(this, "CurrentFile");

                }
            }
        }
        //画板是否打开
        private bool isBoardOpen;
        public bool IsBoardOpen
        {
            get { return isBoardOpen; }
            // Notifies on every assignment, even when the value does not change.
            set { isBoardOpen = value; this.SetPropretyChanged(this, "IsBoardOpen"); }
        }
        //当前打开的书籍是否是PPT
        public bool IsPPT { get; set; }

        //网络是否异常
        private bool isNetError;
        /// <summary>
        /// Written by NegChangedHandle from EventBus events. It notifies only on an actual change,
        /// so repeated identical network events do not repeat the notification.
        /// </summary>
        public bool IsNetError
        {
            get { return isNetError; }
            set
            {
                if (isNetError != value)
                {
                    isNetError = value;
                    this.SetPropretyChanged(this, "IsNetError");

                }
            }
        }

        //Token验证
        private string token;
        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
            }
        }

        //目前窗体

        private System.Windows.Window mainWindow;
        public System.Windows.Window MainWindow
        {
            get
            {
                return mainWindow;
            }
            set
            {
                mainWindow = value;
            }
        }

        //触笔是否移入

        private bool isStylusOver;
        /// <summary>
        /// Notifies on every assignment.
        /// </summary>
        public bool IsStylusOver
        {
            get { return isStylusOver; }
            set { isStylusOver = value; this.SetPropretyChanged(this, "IsStylusOver"); }
        }

        //获取主屏幕的分辨率
        public System.Windows.Size MainScale
        {
            // Ratios of the primary screen size to a 1920x1080 base, one per axis. For example,
            // 3840x2160 gives (2.0, 2.0) and 1366x768 gives about (0.711, 0.711).
            get
            {
                double width = System.Windows.SystemParameters.PrimaryScreenWidth;
                double height = System.Windows.SystemParameters.PrimaryScreenHeight;

                double scaleX = width / 1920;
                double scaleY = height / 1080;

                return new System.Windows.Size(scaleX, scaleY);
            }
        }

        //PPT窗口弹出
        public bool IsPPTDownloadEventInited { get; set; }
        //云图窗口弹出
        public bool IsDownloadEventInited { get; set; }
        //初始化本地数据库是否完成
        public static bool IsInitSqlEnd { get; set; }


        /// <summary>
        /// 正在下载
        /// </summary>
        private System.Collections.Generic.List<CloudFileModel> filesDownloading;

        /// <summary>
        /// Created on first read. The setter accepts null, and the next read then creates a new
        /// empty list.
        /// </summary>
        public System.Collections.Generic.List<CloudFileModel> FilesDownloading
        {
            get
            {
                if (filesDownloading == null)
                {
                    filesDownloading = new System.Collections.Generic.List<CloudFileModel>();
                }
                return filesDownloading;
            }
            set { filesDownloading = value; }
        }


        static Dictionary<string, object> curParams;

        /// <summary>
        /// Backing store for SetParams and GetParams, created on first read and shared statically
        /// across the module.
        /// </summary>
        internal static Dictionary<string, object> CurParams
        {
            get
            {
                if (curParams == null)
                {
                    curParams = new Dictionary<string, object>();
                }
                return CloudGlobal.curParams;
            }
            set { CloudGlobal.curParams = value; }
        }

        /// <summary>
        /// Constructed with its cancellation flag already set. ShowPPTMsgWindow keeps polling while
        /// that flag reads true, so this value keeps the poll running.
        /// </summary>
        public CancellationToken ShowWindowToken = new CancellationToken(true);
        public CloudGlobal()
        {
            // Registration happens before the poll starts. From here on, each NetChangedEventData
            // published on the bus reaches NegChangedHandle.
            EventBus.GetInstance().Register<NetChangedEventData>(NegChangedHandle);

            ShowPPTMsgWindow(ShowWindowToken);
        }
        /// <summary>
        /// Copies the event's error flag to IsNetError. Each cached file is marked as having a
        /// network error only when the event reports an error and the file is in a transfer state:
        /// DownLoad, UpLoad, UpLoading or DownLoading. All other files are cleared. Any exception
        /// is logged and not rethrown to the event bus.
        /// </summary>
        private void NegChangedHandle(object sender, IEventData eventData)
        {
            try
            {
                NetChangedEventData netChanged = eventData as NetChangedEventData;
                if (netChanged != null)
                {
                    IsNetError = netChanged.IsError;
                    if (CloudFileModels != null)
                    {
                        // ToList iterates a separate list rather than the live collection.
                        CloudFileModels.ToList().ForEach(f =>
                        {
                            f.IsNetError = netChanged.IsError && (f.HasSync == HasSync.DownLoad || f.HasSync == HasSync.UpLoad || f.HasSync == HasSync.UpLoading || f.HasSync == HasSync.DownLoading);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Cloud NegChangedHandle", ex);
            }
        }

        /// <summary>
        /// Whitespace or empty keys are ignored. A null value removes the key instead of storing
        /// null, and any other value overwrites the existing entry. For example, SetParams("a", 1)
        /// followed by SetParams("a", null) leaves no "a" entry.
        /// </summary>
        public static void SetParams(string key, object value)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            if (value == null)
            {
                CurParams.Remove(key);
                return;
            }
            CurParams[key] = value;
        }

        /// <summary>
        /// Returns defaultValue for a whitespace key or a missing key. Because SetParams never
        /// stores null, a null result here means the key was absent and no default was given.
        /// </summary>
        public static object GetParams(string key, object defaultValue = null)
        {
            if (string.IsNullOrWhiteSpace(key)) return defaultValue;
            object charct;
            if (CurParams.TryGetValue(key, out charct))
            {
                return charct;
            }
            return defaultValue;
        }


        /// <summary>
        /// Clears IsSelect on every cached file. Only files that are currently selected are written
        /// to.
        /// </summary>
        public void ClearSelectModel()
        {
            foreach (var model in CloudFileModels)
            {
                if (model.IsSelect)
                {
                    model.IsSelect = false;
                }
            }
        }


        /// <summary>
        /// 用于处理打开PPT的一些弹出
        /// </summary>
        private void ShowPPTMsgWindow(CancellationToken token)
        {
            // Runs on a thread-pool task. It checks every 200 ms, whether or not a search is
            // armed, for as long as the token's cancellation flag is set.
            Task.Run(() =>
            {
                while (token.IsCancellationRequested)
                {
                    // The search happens only while Constants.IsCheckNUIDialog is set.
                    if (Constants.IsCheckNUIDialog)
                    {
                        // Titles are tried in a fixed order: NUIDialog windows with English and
                        // Chinese titles first, then #32770 dialog-class windows. The first handle
                        // found stops the search.
                        IntPtr dptr = WindowApi.FindWindow("NUIDialog", @"Microsoft PowerPoint Security Statement");
                        if (dptr == IntPtr.Zero)
                        {
                            dptr = WindowApi.FindWindow("NUIDialog", @"Microsoft Office Security Options");
                        }
                        if (dptr == IntPtr.Zero)
                        {
                            dptr = WindowApi.FindWindow("NUIDialog", @"Microsoft PowerPoint 安全声明");
                        }
                        if (dptr == IntPtr.Zero)
                        {
                            dptr = WindowApi.FindWindow("NUIDialog", @"Microsoft Office 安全选项");
                        }
                        if (dptr == IntPtr.Zero)
                        {
                            dptr = WindowApi.FindWindow("#32770", @"Microsoft Office PowerPoint");
                        }
                        if (dptr == IntPtr.Zero)
                        {
                            dptr = WindowApi.FindWindow("#32770", @"Microsoft PowerPoint");
                        }
                        if (dptr == IntPtr.Zero)
                        {
                            dptr = WindowApi.FindWindow("#32770", @"警告");
                        }
                        // After one dialog is brought forward, the flag is cleared. A later dialog
                        // is handled only if something sets Constants.IsCheckNUIDialog again.
                        if (dptr != IntPtr.Zero)
                        {
                            WindowApi.SetForegroundWindow(dptr);
                            dptr = IntPtr.Zero;
                            Constants.IsCheckNUIDialog = false;
                        }
                    }
                    Thread.Sleep(200);
                }
            });
        }

        private WinCloudFileOpenBox openMsg;
        /// <summary>
        /// Created on first read with a null argument. There is no setter, so all callers share
        /// this one box.
        /// </summary>
        public WinCloudFileOpenBox OpenMsg
        {
            get
            {
                if (openMsg == null)
                {
                    openMsg = new WinCloudFileOpenBox(null);
                }
                return openMsg;
            }
        }
       

    }
}
