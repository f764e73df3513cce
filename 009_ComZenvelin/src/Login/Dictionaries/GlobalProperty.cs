/*
 * Lazily created singleton that holds the login session and app-wide flags for binding. The
 * constructor first loads key/value settings from iibMate.ini in Constants.ConfigFolder, then
 * restores the last login phone and any saved refresh token, then creates a shortcut. Assigning
 * TokenModel writes LoginUser and RefreshToken back to the ini and publishes a LoginEventData on
 * the EventBus. Assigning CurUser sends logout and login dot events, stores the user id in
 * GlobalConfig and publishes a UserEventData. Changes are reported through SetPropretyChanged
 * under the property names that bindings read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Management;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Event;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Net;
using Com.Zenvelin.Net.DataModel;
using Com.Zenvelin.Protoc;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using EventCore;

namespace Com.Zenvelin.Login.Dictionaries
{
    public class GlobalProperty : NotifyProperty
    {
        /// <summary>
        /// Fixed program type returned by AppType; being const, it cannot change at runtime.
        /// </summary>
        private const AppType appType = AppType.Class;
        /// <summary>
        /// Backing field for Instance; it is filled on the first read of Instance, and that read
        /// runs the constructor's ini loading.
        /// </summary>
        private static GlobalProperty instance;
        private BLLCloudFile bllCloudFile;

        /// <summary>
        ///     配置文件字典
        /// </summary>
        private Dictionary<string, string> configs;

        /// <summary>
        /// Starts as AccessToken.Empty so IsLogin can read TokenModel.Token without a null check.
        /// </summary>
        private AccessToken tokenModel = AccessToken.Empty;
        private UserModel curUser = UserModel.Empty;
        private string password;

        private string phone = "";

        private ObservableCollection<UserInfo> loginPhone;

        private bool isNetError;
        private string manufacturer;

        private List<Stage> stages;

        /// <summary>
        ///     写字板列表
        /// </summary>
        private HashSet<WhiteboardType> whiteboards;

        public bool IsWaitAppTransport = false;
        public bool IsWaitAppTcpTransport = false;
        /// <summary>
        /// Order matters: configs must exist before InitConfigFiles, because GetConfis keeps this
        /// empty dictionary when the ini file is missing or cannot be parsed.
        /// </summary>
        private GlobalProperty()
        {
            configs = new Dictionary<string, string>();
            InitConfigFiles();
            InitEventHanlder();
        }

        public static GlobalProperty Instance
        {
            get
            {
                // Created on first access, so the ini is read when something first asks for
                // Instance.
                if (instance == null)
                {
                    instance = new GlobalProperty();
                }
                return instance;
            }
        }

        /// <summary>
        ///     获得程序类型
        /// </summary>
        public AppType AppType
        {
            get { return appType; }
        }

        /// <summary>
        ///     本地课件管理
        /// </summary>
        public BLLCloudFile BllCloudFile
        {
            get
            {
                if (bllCloudFile == null)
                {
                    bllCloudFile = new BLLCloudFile(true);
                }
                return bllCloudFile;
            }
        }

        /// <summary>
        ///     当前用户
        /// </summary>
        public UserModel CurUser
        {
            // A null field is replaced by UserModel.Empty, so callers can always dereference
            // CurUser.
            get
            {
                if (curUser == null)
                {
                    curUser = UserModel.Empty;
                }
                return curUser;
            }
            set
            {
                if (curUser != value)
                {
                    // Null is normalised to UserModel.Empty, so logging out is done by assigning
                    // null or Empty.
                    if (value == null)
                    {
                        value = UserModel.Empty;
                    }

                    // The logout dot is sent while the previous user is still current, before the
                    // field is replaced.
                    if (curUser != UserModel.Empty)
                    {
                        GernerMethod.SendDotModel(DotOperaType.Login_Out);
                    }

                    curUser = value;
                    // The new user's id, including the empty user's id on logout, is pushed to
                    // GlobalConfig before any event fires.
                    GlobalConfig.SetParams("UserId", curUser.Id);

                    if (curUser != UserModel.Empty)
                    {
                        // Copies the user's phone into Phone, which later goes into the ini as
                        // LoginUser when a token is saved.
                        Phone = curUser.Phone;

                        GernerMethod.SendDotModel(DotOperaType.Login);
                    }

                    // Listeners get the new user asynchronously, after the field and Phone have
                    // already been updated.
                    UserEventData e = new UserEventData(curUser, null);
                    EventBus.GetInstance().AsycTriggerAction(e);

                    SetPropretyChanged(this, "CurUser");
                }
            }
        }

        public AccessToken TokenModel
        {
            get { return tokenModel; }

            set
            {
                // Null becomes AccessToken.Empty, so TokenModel is never null and IsLogin stays
                // valid.
                if (value == null)
                    value = AccessToken.Empty;

                if (tokenModel != value)
                {
                    tokenModel = value;

                    // IsLogin is derived from the token, so its binding is told to re-read; no
                    // notification is raised under the name TokenModel.
                    SetPropretyChanged(this, "IsLogin");

                    // Every accepted change is persisted and announced; this also runs during
                    // construction when a saved refresh token is restored.
                    UpdateTokens(value);
                }
            }
        }

        public string Password
        {
            get
            {
                // Null, empty or whitespace-only passwords all read back as "".
                if (string.IsNullOrWhiteSpace(password))
                {
                    return "";
                }
                return password;
            }

            set
            {
                password = value;
                SetPropretyChanged(this, "Password");
                // Also raises a notification for IsAllow, so anything bound to it re-reads when
                // the password changes.
                SetPropretyChanged(this, "IsAllow");
            }
        }

        public string Phone
        {
            get
            {
                if (phone == null)
                    phone = "";
                return phone;
            }

            set
            {
                phone = value;

                SetPropretyChanged(this, "Phone");
            }
        }

        public string HeadBgColor
        {
            // Falls back to the colour #3196fa when no user is logged in.
            get { return CurUser.IsEmpty() ? "#3196fa" : CurUser.HeadBgColor; }
        }

        /// <summary>
        /// 登录列表
        /// </summary>
        public ObservableCollection<UserInfo> LoginPhone
        {
            get
            {
                if (loginPhone == null)
                {
                    // The saved user list is reversed before caching, so the collection order is
                    // the opposite of what GetOldUserInfo returns; later reads reuse the cache
                    // until the setter replaces it.
                    var phones = LoginTask.Instance().GetOldUserInfo();
                    phones.Reverse();
                    loginPhone = new ObservableCollection<UserInfo>(phones);
                }
                return loginPhone;
            }
            set { loginPhone = value; }
        }

        public DateTime LoginTime { get; set; }

        private bool isAutoStart;
        public bool IsAutoStart
        {
            get { return isAutoStart; }
            set
            {
                isAutoStart = value;
            }
        }

        /// <summary>
        /// 大屏自动显示二维码
        /// </summary>
        public bool CanShowQrCode
        {
            get
            {
                // All three must hold: screen mode, auto start, and the auto-show-QR-code setting.
                return GlobalConfig.IsScreen == true && isAutoStart && GlobalConfig.IsAutoShowQrCode;
            }
        }
        /// <summary>
        /// 网络异常
        /// </summary>
        public bool IsNetError
        {
            get { return isNetError; }
            set
            {
                if (isNetError != value)
                {
                    // GlobalNotifyProperty is updated before the local field and notifications,
                    // and the NetChangedEventData is triggered synchronously, unlike the async
                    // triggers used for login and user events.
                    GlobalNotifyProperty.NetError = value;
                    isNetError = value;
                    SetPropretyChanged(this, "IsNetError");

                    EventBus.GetInstance()
                        .TriggerAction(new NetChangedEventData(isNetError, null));
                }
            }
        }
        public bool IsLogin
        {
            // Logged in means the access token string is non-empty; a token restored with only a
            // RefreshToken does not count.
            get { return !string.IsNullOrEmpty(TokenModel.Token); }
        }
        public bool IsShowMainPopupUser
        {
            get { return IsLogin && GlobalConfig.IsScreen == true; }
        }
        /// <summary>
        /// 学生演示模式   0 演示模式  1 大屏模式
        /// </summary>
        private int screenMode = -1;
        public int ScreenMode
        {
            get { return screenMode; }
            set
            {
                screenMode = value;
            }
        }

        public List<Stage> Stages
        {
            get { return stages; }
            set
            {
                stages = value;
                SetPropretyChanged(this, "Stages");
            }
        }

        /// <summary>
        /// 通用-文件传输服务端
        /// </summary>
        public AsyncTcpServer FileServer { get; set; }

        /// <summary>
        /// 控制服务-服务端
        /// </summary>
        public AsyncTcpServer ControlServer { get; set; }
        public int FileServerPort { get; set; }
        public int ControlServerPort { get; set; }
        public string CurIP { get; set; }
        public string CurSSID { get; set; }
        public List<Interaction.Net.NetMsgModel.IpInfo> HostIPs { get; set; }
        public string DeviceName
        {
            // Returns "大屏" on a screen, otherwise the manufacturer followed by "电脑"; this may
            // trigger the WMI query in Manufacturer.
            get { return GlobalConfig.IsScreen == true ? "大屏" : Manufacturer + "电脑"; }
        }
        public string ClassName
        {
            get { return Environment.MachineName; }
        }
        public string Manufacturer
        {
            get
            {
                // A WMI query on Win32_ComputerSystem runs only while nothing non-empty has been
                // cached; the first instance's Manufacturer is cached and returned.
                if (string.IsNullOrEmpty(manufacturer))
                {
                    var mManagementClass = new ManagementClass("Win32_ComputerSystem");
                    //获取计算机中所有系统元素集合
                    if (mManagementClass.GetInstances().Count > 0)
                    {
                        foreach (ManagementObject mManagementObject in mManagementClass.GetInstances())
                        {
                            var result = mManagementObject["Manufacturer"].ToString();
                            this.manufacturer = result;
                            return result;
                        }
                    }

                    // With no instances the empty result is not cached, so the next read queries
                    // WMI again.
                    return "";
                }

                return manufacturer;
            }
        }

        /// <summary>
        ///     Mate加载标识
        /// </summary>
        public bool MateAddinPipeConnected { get; set; }

        /// <summary>
        ///  所有打开的白板类型
        /// </summary>
        public HashSet<WhiteboardType> Whiteboards
        {
            get
            {
                // Created on first read, so callers can add to the set without a null check.
                if (whiteboards == null)
                    whiteboards = new HashSet<WhiteboardType>();
                return whiteboards;
            }
        }

        /// <summary>
        ///     白板显示状态
        /// </summary>
        public bool IsWhiteboardsVisible
        {
            // Reads the field directly, so checking visibility does not create the set; null and
            // empty both mean hidden.
            get { return whiteboards != null && whiteboards.Count > 0; }
        }

        #region 发送相关

        /// <summary>
        ///     Mate显示状态
        /// </summary>
        public bool IsMateVisible { get; set; }

        /// <summary>
        ///     Mate最小化状态
        /// </summary>
        public bool IsMateMin { get; set; }

        /// <summary>
        ///     PPT是否已经启动
        /// </summary>
        public bool IsPPTStart { get; set; }

        #endregion 发送相关

        #region 首次加载设置

        /// <summary>
        ///     写字板初始化标识
        /// </summary>
        public bool IsWhritBoardLoad { get; set; }

        /// <summary>
        ///     功能模块-屏幕锁、课堂测试、保护模式初始化标识
        /// </summary>
        public bool IsModuleLoad { get; set; }

        #endregion
        #region 配置相关

        /// <summary>
        ///     获取配置
        /// </summary>
        public string GetConfig(string key)
        {
            string val = null;
            if (configs.TryGetValue(key, out val))
            {
                return val;
            }

            // A missing key reads as "", never null.
            return "";
        }

        /// <summary>
        ///     设置配置
        /// </summary>
        public bool SetConfig(string key, string value)
        {
            // Each single-key set rewrites the whole dictionary to the ini file.
            Log.Info($"SetConfig:[{key}] = [{value}]");
            configs[key] = value;
            InsertConfig();

            // Returns true even when the write fails, because InsertConfig only logs exceptions.
            return true;
        }

        /// <summary>
        ///     设置配置
        /// </summary>
        public bool SetConfigs(Dictionary<string, string> dic)
        {
            foreach (var item in dic)
            {
                // All keys are merged first so the ini file is written once for the batch;
                // existing keys are overwritten.
                configs[item.Key] = item.Value;
            }
            InsertConfig();

            return true;
        }

        private void InitEventHanlder()
        {
        }

        #endregion 配置相关

        #region INI配置相关

        /// <summary>
        ///     初始化配置文件
        /// </summary>
        private void InitConfigFiles()
        {
            GetConfis();

            // A missing key sets phone to null, which the Phone getter later turns into "".
            configs.TryGetValue("LoginUser", out phone);

            string value = null;
            configs.TryGetValue("RefreshToken", out value);

            if (!string.IsNullOrEmpty(value))
            {
                // Only the refresh token is restored here, so IsLogin stays false; this assignment
                // goes through the setter and rewrites the ini and raises the login event.
                TokenModel = new AccessToken { RefreshToken = value };
            }

            UtilsTools.CreateShortcut(GlobalConfig.IsScreen == true);
        }

        /// <summary>
        ///     获取本地配置
        /// </summary>
        private void GetConfis()
        {
            // The file, when present, replaces the configs dictionary wholesale; a missing file
            // leaves the empty dictionary from the constructor.
            var filePath = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            try
            {
                if (File.Exists(filePath))
                {
                    configs = FileUtil.GetSysIni(filePath, Constants.SectionName);
                }
                else
                {
                    Log.Info("Path:" + filePath + " Is Not Exists");
                }
            }
            catch (ArgumentException)
            {
            }
            catch (Exception e)
            {
                Log.Error("InitConfigFiles Init", e);
            }
        }

        private void InsertConfig()
        {
            try
            {
                var filePath = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                // The full in-memory dictionary is written under Constants.SectionName; failures
                // are logged and otherwise ignored.
                FileUtil.WriteSysIni(configs, filePath, Constants.SectionName);
            }
            catch (Exception e)
            {
                Log.Error("SetConfig", e);
            }
        }

        private void UpdateTokens(AccessToken token)
        {
            Log.Info(Phone + " SetToken");

            // Saves the current Phone together with the refresh token, so the phone restored at
            // next start is whatever Phone holds when the token is set.
            SetConfigs(new Dictionary<string, string>
            {
                {"LoginUser", Phone},
                {"RefreshToken", token.RefreshToken}
            });

            // The login event goes out after the ini write, carrying the new token.
            LoginEventData e = new LoginEventData(token, null);
            EventBus.GetInstance().AsycTriggerAction(e);
        }


        #endregion INI配置相关
    }
}
