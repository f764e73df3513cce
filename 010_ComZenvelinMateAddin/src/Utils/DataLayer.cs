/*
 * Connects the add-in's login state and phone-app operations to the rest of the program, working
 * from JSON strings and MQTT replies. The single instance comes from Instance, and Initial must
 * run first so that LoginEvent and MqttMsgEvent receive bus events. On the login side, GetToken
 * stores the token and server settings, GetUserInfo stores the user and raises LoginEventData, and
 * LoginEvent then sends the login state to PowerPoint and opens SQLite once. On the phone side,
 * SendOperaMsg publishes a request and shows a waiting box kept in myMsg. MqttMsgEvent routes the
 * replies to background download workers, and the global IsCancel flag lets the user stop them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.Login;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.MateAddin.Events;
using Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Properties;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SQLite;
using EventCore;
using log4net;
using Newtonsoft.Json;
using Com.Zenvelin.Utils;
using Com.Zenvelin.SC.Network.RDEP;
using System.Drawing;
using Com.Zenvelin.Web.Model;
using Constants = Com.Zenvelin.Constant.Constants;
using System.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using System.Windows.Forms;

namespace Com.Zenvelin.MateAddin.Utils
{
    /// <summary>
    /// 数据处理类，
    /// </summary>
    public class DataLayer
    {
        /// <summary>
        /// Backing field for Instance, created on the first read; nothing in this class resets it.
        /// </summary>
        private static DataLayer instance;
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Phone number of the current user. GetUserInfo sets it when the user id changes, and
        /// ReceiveLogout and TokenInvalid clear it. IsLogin depends only on this field, not on the
        /// token.
        /// </summary>
        private string loginUser;
        /// <summary>
        /// Makes LoginEvent set the SQLite connection string on the first login event only,
        /// although that event is raised on every login, logout, token loss and user refresh.
        /// </summary>
        private bool isSqilteInied = false;
        /// <summary>
        /// Download prompt window; every use checks it for null before closing it.
        /// </summary>
        private DownloadAppBox downloadApp;
        /// <summary>
        /// Waiting box from the latest SendOperaMsg call. OperaCancle, ReciveImages and ReciveText
        /// update or close whichever box it holds when they run.
        /// </summary>
        private MyMessageBox myMsg;
        /// <summary>
        /// Creates the instance lazily; the private constructor makes every caller go through here.
        /// </summary>
        public static DataLayer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }

        private bool IsLogin
        {
            get
            {
                return !string.IsNullOrEmpty(loginUser);
            }
        }

        private DataLayer()
        {
        }

        /// <summary>
        /// Without these subscriptions, login changes never reach PowerPoint or open SQLite, and
        /// phone replies are ignored.
        /// </summary>
        public void Initial()
        {
            EventBus.Instance.Register<LoginEventData>(new BusEventHanlder(LoginEvent));
            EventBus.Instance.Register<MqttMsgEventData<DataMsg>>(new BusEventHanlder(MqttMsgEvent));
        }

        /// <summary>
        /// Tears down the singletons of the event bus, the named pipe and the login message
        /// interface; this class's own instance and fields are left unchanged.
        /// </summary>
        public void UnInitial()
        {
            EventBus.UnInstances();
            PipeInterfaces.UnInstances();
            Com.Zenvelin.Login.Msgs.MsgInterfaces.UnInstances();
        }

        /// <summary>
        /// 取出Token并保存，名称和接收web端保持一致
        /// </summary>
        /// <param name="msgParams"></param>
        public void GetToken(string msgParams)
        {
            System.Collections.Generic.Dictionary<String, Object> results = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object tokenObj = null;
            if (results.TryGetValue("Token", out tokenObj))
            {
                string token = tokenObj?.ToString() ?? "";
                // The port is prefixed with "0" so that a missing or empty value parses to 0
                // instead of throwing: "1883" becomes "01883" and parses to 1883. Service and port
                // are stored even when the token then turns out to be empty.
                Constants.BaseService = results.GetValue("service")?.ToString() ?? "";
                Constants.MqHostPort = int.Parse((("0" + results.GetValue("port", 0)?.ToString())));

                // An empty token is handled as a lost session. TokenInvalid acts only if a token
                // was already held, and the old token stays in GlobalProperty.
                if (string.IsNullOrEmpty(token))
                {
                    TokenInvalid();
                    return;
                }
                // The token is kept globally and also passed to the web interface.
                GlobalProperty.Instance.Token = token;
                Interaction.WebInteraction.MateWebInterfaces.Main.SetToken(token);
            }
        }

        public void ReceiveLogout()
        {
            // Acts only while a token is held. It clears the user in memory and in the persisted
            // config, then raises LoginEventData so that LoginEvent sends the logged-out state.
            // The token is not removed.
            if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                loginUser = null;
                GlobalProperty.Instance.UserInfo = null;
                GlobalConfig.SetParams("UserInfo", null);
                EventBus.Instance.AsycTriggerAction<LoginEventData>(new LoginEventData());
            }
        }

        public void TokenInvalid()
        {
            // Same steps as ReceiveLogout, except that the persisted UserInfo entry is kept.
            if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                loginUser = null;
                GlobalProperty.Instance.UserInfo = null;
                EventBus.Instance.AsycTriggerAction<LoginEventData>(new LoginEventData());
            }
        }

        public bool GetUserInfo(string userInfo)
        {
            System.Collections.Generic.Dictionary<String, Object> results = JsonConvert.DeserializeObject<Dictionary<string, Object>>(userInfo);
            object loginUserObj = null;
            if (results.TryGetValue("LoginUser", out loginUserObj))
            {
                // The LoginUser entry holds a nested JSON string, so it is deserialized a second
                // time into UserModel.
                var user = JsonConvert.DeserializeObject<UserModel>(loginUserObj?.ToString() ?? "");
                // A different user id counts as a new login. The user is stored and persisted, and
                // loginUser takes the phone number so IsLogin becomes true. For a non-empty user,
                // three background jobs then fetch the smartCircle and oneStroke settings and sync
                // the one-stroke switch. The same id only refreshes the user in memory and raises
                // the event, leaving loginUser unchanged.
                if (GlobalProperty.Instance.UserInfo.Id != user.Id)
                {
                    GlobalProperty.Instance.UserInfo = user;
                    GlobalConfig.SetParams("UserInfo", user);
                    loginUser = user.Phone;
                    EventBus.Instance.AsycTriggerAction<LoginEventData>(new LoginEventData());
                    if (!user.IsEmpty())
                    {
                        BasicUtil.SetThreads(InitUserPointConfig, "smartCircle");
                        BasicUtil.SetThreads(InitUserPointConfig, "oneStroke");
                        BasicUtil.SetThreads(SyncOneStrokeConfig);
                    }
                }
                else
                {
                    GlobalProperty.Instance.UserInfo = user;
                    EventBus.Instance.AsycTriggerAction<LoginEventData>(new LoginEventData());
                }
            }
            // Returns true on every path that does not throw, including when LoginUser is absent.
            return true;
        }

        public void AddImgToWhriteBoard(string msgParams)
        {
            System.Collections.Generic.Dictionary<String, Object> results = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object resourceImgMsgObj = null;
            if (results.TryGetValue("ResourceImgMsg", out resourceImgMsgObj))
            {
                // The raw ResourceImgMsg value is passed on as a string; the ImageEventData
                // handler interprets it.
                ImageEventData imageEvent = new ImageEventData(resourceImgMsgObj.ToString());
                EventBus.Instance.AsycTriggerAction<ImageEventData>(imageEvent);
            }
        }

        /// <summary>
        /// 从Web设置单机画一笔等开启状态,因为被废弃不再使用，不作7.6出按钮开启的同步更新其设置
        /// </summary>
        /// <param name="msgParams"></param>
        public void SetUserConfig(string msgParams)
        {
            try
            {
                System.Collections.Generic.Dictionary<String, Object> results = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                object value = null;
                //只允许Web端设置了涂
                if (results.TryGetValue("oneStroke", out value) && !GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    // The key is "oneStroke" followed by the user id, the same key that
                    // InitUserPointConfig("oneStroke") fills. Once it is set here, that method no
                    // longer fetches the value from the server.
                    GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id.ToString(), value);
                }
            }
            catch (Exception e)
            {
                log.Error("SetUserConfig:" + e);
            }
        }

        /// <summary>
        /// 设置白板是否处于打开状态
        /// </summary>
        /// <param name="msgParams"></param>
        public void SetWhriteBoardBackground(string msgParams)
        {
            System.Collections.Generic.Dictionary<String, Object> results = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object objValue;
            // Stays 0 when IsOpen is missing, empty or not an integer, so all of those cases count
            // as open.
            int isOpenValue = 0;
            if (results.TryGetValue("IsOpen", out objValue) && !string.IsNullOrEmpty(objValue.ToString()))
            {
                
               
                int isOpendKey = 0;
                if (int.TryParse(objValue.ToString(), out isOpendKey))
                {
                    isOpenValue = isOpendKey;
                }
            }

            // 0 means the board is open and any other number means closed: IsOpen "0" sets
            // IsBoardOpend to true, while "1" or "2" sets it to false.
            if (isOpenValue == 0)
            {
                Constants.IsBoardOpend = true;
            }
            else
            {
                Constants.IsBoardOpend = false;
            }
            //如果不是PPT打开白板时不作背景是否是透明的处理
            if (results.TryGetValue("IsPPT", out objValue) && !string.IsNullOrEmpty(objValue.ToString()) && !(bool)objValue)
            {
                // Reached only when IsPPT is present and false. The value must arrive as a JSON
                // boolean for the cast above to succeed.
                return;
            }
            // The background is "#01FFFFFF", white with alpha 1 in #AARRGGBB form, unless IsOpen
            // is exactly 1, which gives "Transparent". So IsOpen 2 marks the board closed but
            // keeps the nearly transparent white.
            var bg = "#01FFFFFF";
            if (isOpenValue == 1)
            {
                bg = "Transparent";
            }
            var eventBackGroundEvent = new BackgroundEventData(bg);
            EventBus.Instance.AsycTriggerAction<BackgroundEventData>(eventBackGroundEvent);
        }

        public void RefleshLoginStatus()
        {
            // Builds the login model sent to PowerPoint. The label, tooltip and avatar file are
            // filled only when logged in.
            PPTLoginModel pptLoginModel = new PPTLoginModel();

            if (this.IsLogin)
            {
                log.Info($"RefleshLoginStatus:{GlobalProperty.Instance.UserInfo.Phone} Is Login");

                SendDotModel(DotOperaType.LoadLoginLadyUserUserId, GlobalProperty.Instance.UserInfo.Id);
                pptLoginModel.IsLogin = true;
                var showContent = GlobalProperty.Instance.UserInfo.ImgName;
                // Names longer than 6 characters are cut to 6 plus "...", so "Alexander" becomes
                // "Alexan...". The screen tip, the full name, is set only when the name is cut.
                if (showContent.Length > 6)
                {
                    pptLoginModel.LabelName = showContent.Substring(0, 6) + "...";
                    pptLoginModel.ScreenTip = showContent;
                }
                else
                {
                    pptLoginModel.LabelName = showContent;
                }
                // The avatar is rebuilt on every refresh. An existing file for this user id is
                // deleted, and IsReLoadImage tells the receiver to reload it.
                var path = GetHeadFilePath(GlobalProperty.Instance.UserInfo.Id.ToString());
                if (File.Exists(path))
                {
                    pptLoginModel.IsReLoadImage = true;
                    File.Delete(path);
                }
                if (!string.IsNullOrEmpty(showContent))
                {
                    if (GlobalProperty.Instance.UserInfo.HasName)
                    {
                        // The avatar text is the last two characters of the name, so "Alexander"
                        // gives "er". A one-character name gives itself, because Math.Max keeps
                        // the start index at 0. Without HasName, an empty path is sent.
                        UtilTools.CreateImage(showContent.Substring(Math.Max(0, showContent.Length - 2)), path, GlobalProperty.Instance.UserInfo.HeadBgColor);
                        pptLoginModel.HeadFilePath = path;
                    }
                    else
                    {
                        pptLoginModel.HeadFilePath = string.Empty;
                    }
                }

                // The line break is added after the length check, so it never counts toward the
                // six characters.
                pptLoginModel.LabelName += "\r\n";
            }
            else
            {
                log.Info($"RefleshLoginStatus: Is UnLogin");
                pptLoginModel.IsLogin = false;
                if (downloadApp != null)
                {
                    downloadApp.Close();
                }
            }
            // The model is sent in both branches, so the receiver gets either logged-in details or
            // IsLogin false.
            PPTMsgDeal.Instance.SendMateMsgToPPT(string.Empty, MateAddinToPPTMsgTypes.InitSetLoginInfoMsg, pptLoginModel.ToString());
        }

        private void BtnInsertResouce_Click()
        {
        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
        }
        #region 挪过来的方法
        public void Login()
        {
            log.Info("GetLogin Msg");
            // Asks the pipe peer to open its login window only when no user is known, then always
            // asks LoginTask for the login info.
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                PipeInterfaces.Instances().SendIsPPTOpenLoginWindow();
            }
            LoginTask.GetLoginTaskInt().GetLoginInfo();
        }
        public void PPTLogOut()
        {
            log.Info("LogOutBtn_Click:" + GlobalProperty.Instance.UserInfo.Phone);

            // PowerPoint is told first, then the pipe peer, and then any download window is
            // closed.
            PPTMsgDeal.Instance.SendMateMsgToPPT(string.Empty, MateAddinToPPTMsgTypes.LogOutMsg, string.Empty);
            SendLogout();
            if (downloadApp != null)
            {
                downloadApp.Close();
            }
            log.Info("LogOutBtn_Click End");
        }

        public void SendLogout()
        {
            log.Info("SendLogout Msg");
            PipeInterfaces.Instances().SendLogout(null, true);
            // The short pause gives the logout message a lead over the login-window message that
            // follows it; the note on the next call explains why that order is needed.
            Thread.Sleep(20);
            PipeInterfaces.Instances().SendIsPPTOpenLoginWindow();//如果先关闭这个窗口会导致登录页面打开后点击登录页面的关闭按钮后就直接关闭ppt了,
        }
        #endregion

        #region 事件

        private void LoginEvent(object sender, IEventData eventData)
        {
            // Runs for every LoginEventData, whichever of login, logout, token loss or user
            // refresh raised it.
            if (eventData is LoginEventData)
            {
                RefleshLoginStatus();
                //加载Sqlite数据库
                if (!isSqilteInied)
                {
                    RGSQlite.SetConnectionString(Constants.DatabaseFile, false);
                    isSqilteInied = true;
                }
                // The cloud layer's login user is reset to an empty string on every event.
                GlobalProperty.Instance.BLLCloud.UpdateLoginUser("");
            }
        }
        #endregion

        #region 私有方法



        private string GetHeadFilePath(string userid = "userHead")
        {
            // Produces HeadFolder + id + ".png": id 42 gives HeadFolder + "42.png", and with no
            // argument the name is "userHead.png".
            return PPTConstants.HeadFolder + userid.ToString() + ".png";

        }

        /// <summary>
        /// 用户登录状态下获取用户的单机画一笔设置项,如果有则覆盖本地配置，如果没有则默认开启
        /// </summary>
        private void SyncOneStrokeConfig()
        {
            try
            {
                // Blocks this background thread until the web call finishes.
                var resultTask = Interaction.WebInteraction.MateWebInterfaces.Main.GetUserConfig();
                resultTask.Wait();
                ResultBase<Dictionary<string, object>> result = resultTask.Result;
                if (result.Success)
                {
                    var dic = result.Content;
                    // With oneStrokeOn present: if the server has false and the local switch is
                    // on, the local true is pushed to the server; if the server has true, the
                    // local switch is turned on; if both are false, nothing changes. When the key
                    // is absent, the local value is uploaded. A non-boolean value makes the cast
                    // throw, and the error is logged.
                    if (dic.ContainsKey("oneStrokeOn"))
                    {
                        // 首次登录设置了单机画一笔开关的,ContainsKey是否可以理解为是否第一次登录
                        if (!(bool)dic["oneStrokeOn"] && GlobalNotifyProperty.IsEnableOneStroke)
                        {
                            Com.Zenvelin.MateAddin.Interaction.WebInteraction.MateWebInterfaces.Main.SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                            return;
                        }
                        if ((bool)dic["oneStrokeOn"])
                        {
                            GlobalNotifyProperty.IsEnableOneStroke = true;
                        }
                    }
                    else
                    {
                        // 如果没有设置该项，保持和本地选择一致
                        Com.Zenvelin.MateAddin.Interaction.WebInteraction.MateWebInterfaces.Main.SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("SyncOneStrokeConfig:" + e);
            }
        }


        /// <summary>
        /// 如果Web端的配置和本地的没有覆盖本地的
        /// </summary>
        private void InitUserPointConfig(string pointKey)
        {

            try
            {
                // Per-user key, e.g. "smartCircle" with user id 42 gives "smartCircle42".
                string mKey = $"{pointKey}{GlobalProperty.Instance.UserInfo.Id}";
                // Only a missing local value triggers the server query; an existing value, even
                // false, is kept.
                if (GlobalConfig.GetParams(mKey) == null)
                {
                    var resultTask = Interaction.WebInteraction.MateWebInterfaces.Main.GetUserConfig();
                    resultTask.Wait();
                    ResultBase<Dictionary<string, object>> result = resultTask.Result;

                    if (result.Success)
                    {
                        var dic = result.Content;
                        // The server value is used when present. Otherwise false is stored locally
                        // and written back to the server, so both sides start disabled.
                        if (dic.ContainsKey(pointKey))
                        {
                            GlobalConfig.SetParams(mKey, dic[pointKey]);
                        }
                        else
                        {
                            GlobalConfig.SetParams(mKey, false);
                            Com.Zenvelin.MateAddin.Interaction.WebInteraction.MateWebInterfaces.Main.SetUserConfig(pointKey, false).Wait();
                        }

                    }
                    else
                    {
                        // A failed request still stores false, so later calls for this key do not
                        // query the server again.
                        GlobalConfig.SetParams(mKey, false);
                    }
                }
            }
            catch (System.Exception e)
            {
                log.Error("InitUserPointConfig:" + e);
            }
            finally
            {
                // Runs even after an exception or when nothing was fetched, and only for
                // smartCircle, raising a ConfigurationChange module event carrying the key.
                if (pointKey.Equals("smartCircle"))
                {
                    ModuleEventData moduleData = new ModuleEventData((int)ModuleEventTypes.ConfigurationChange, pointKey);
                    EventBus.GetInstance().AsycTriggerId(moduleData);
                }
            }
        }

        /// <summary>
        /// APP端是否登录了账号
        /// </summary>
        private void JudgePhoneOnline()
        {
            // Publishes an isLogin query with a fresh request id; the reply comes back through
            // MqttMsgEvent.
            DataMsg data = new DataMsg()
            {
                Action = ActionType.isLogin,
                RequestId = System.Guid.NewGuid().ToString("N"),
                AppType = "app_pc_ppt"
            };
            PushMsg(data);
        }



        private void MqttMsgEvent(object sender, IEventData eventData)
        {
            var msgEventData = eventData as MqttMsgEventData<DataMsg>;
            if (msgEventData != null)
            {             
                var dataMsg = msgEventData.MqttMsg;
                // isLogin replies only update phone presence. The flag is OR-ed, so within this
                // class a false reply never clears an earlier true.
                if (dataMsg.Action == ActionType.isLogin)
                {
                    GlobalProperty.Instance.IsPhoneOnline |= dataMsg.Data.IsLogin;
                    if (dataMsg.Data.IsLogin && downloadApp != null)
                    {
                        downloadApp.Close();
                    }
                    return;
                }

                // Once the user presses OK on the waiting box, every later operation reply is
                // dropped until the next SendOperaMsg resets the flag.
                if (GlobalProperty.Instance.IsCancel)
                {
                    return;
                }
                log.Info(string.Format("MqttMsgEvent:{0} - {1}", dataMsg.Action, dataMsg.Data.IsCancel));
                // A payload IsCancel means the phone cancelled. Otherwise the download runs on a
                // background thread so this handler returns at once. Actions outside the four
                // listed are ignored.
                if (!dataMsg.Data.IsCancel)
                {
                    switch (dataMsg.Action)
                    {
                        case ActionType.album:
                        case ActionType.takePhoto:
                        case ActionType.scan:
                            BasicUtil.SetThreads(ReciveImages, dataMsg);
                            break;
                        case ActionType.recognizeWords:
                            BasicUtil.SetThreads(ReciveText, dataMsg);
                            break;
                    }
                }
                else
                {
                    OperaCancle(dataMsg);
                }
            }
        }

        private void Init()
        {
        }

        private void DownloadECDict()
        {
        }

        private void OperaCancle(DataMsg dataMsg)
        {
            // TakePhotoCancel is the fallback for any action that is not listed below.
            DotOperaType dotType = DotOperaType.TakePhotoCancel;
            switch (dataMsg.Action)
            {

                case ActionType.album:
                    dotType = DotOperaType.AlbumCancel;
                    break;
                case ActionType.takePhoto:
                    dotType = DotOperaType.TakePhotoCancel;
                    break;
                case ActionType.recognizeWords:
                    dotType = DotOperaType.RecognitionCancel;
                    break;
                case ActionType.scan:
                    dotType = DotOperaType.ScanCancel;
                    break;
            }
            SendDotModel(dotType, GlobalProperty.Instance.UserInfo.Id);
            // Closes the waiting box that SendOperaMsg opened for this request.
            myMsg.Close(myMsg);
           
        }

        private void ReciveImages(DataMsg dataMsg)
        {

            // Reuses the waiting box from SendOperaMsg to show receiving progress.
            myMsg.UpdateMsg(myMsg, "正在接收中...", Resources.ico_jiazaizhong, true);

            System.Net.WebClient web = new System.Net.WebClient();
            try
            {
                int totalCount = 1;
                int receiveCount = dataMsg.Data.PictureUrls.Count;
                // Images are downloaded one at a time with one WebClient. The cancel flag is
                // checked after each download, so the image just fetched is discarded and the rest
                // are skipped.
                foreach (string url in dataMsg.Data.PictureUrls)
                {
                    // A fresh GUID name keeps each saved file distinct within the download folder.
                    string filePath = Constants.DownloadFolder + System.Guid.NewGuid().ToString("N") + ".jpg";
                    byte[] data = web.DownloadData(url);
                    if (GlobalProperty.Instance.IsCancel)
                    {
                        break;
                    }
                    // The bytes are decoded with System.Drawing and saved under the .jpg name, and
                    // each saved file is announced separately through ImageEventData.
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
                    {
                        using (Image img = Image.FromStream(ms))
                        {
                            img.Save(filePath);
                        }
                    }
                    EventBus.Instance.AsycTriggerAction(new ImageEventData(filePath));
                    totalCount++;
                }
            }
            catch (Exception e)
            {
                log.Error("下载手机相册图片：" + e.ToString());
                // On any failure the error is logged and no success event is sent; the finally
                // block still disposes the client and closes the box.
                return;
            }
            finally
            {
                web.Dispose();
                myMsg.Close(myMsg);
            }
            // Reached after a full run or a cancel break, so a cancelled transfer still reports
            // success for its action. TakePhotoCancel is only the fallback for actions outside the
            // three image types, which the dispatcher never routes here.
            DotOperaType dotType = DotOperaType.TakePhotoCancel;
            switch (dataMsg.Action)
            {

                case ActionType.album:
                    dotType = DotOperaType.AlbumSucc;
                    break;
                case ActionType.takePhoto:
                    dotType = DotOperaType.TakePhotoSucc;
                    break;
                case ActionType.scan:
                    dotType = DotOperaType.ScanSucc;
                    break;
            }
            SendDotModel(dotType, GlobalProperty.Instance.UserInfo.Id);
        }

        private void ReciveText(DataMsg dataMsg)
        {
            myMsg.UpdateMsg(myMsg, "正在接收中...", Resources.ico_jiazaizhong, true);

            System.Net.WebClient web = new System.Net.WebClient();
            try
            {
                // Each text file is saved under a GUID .txt name and read back as UTF-8. Cancel is
                // checked after each download, as in ReciveImages.
                foreach (string url in dataMsg.Data.FileUrls)
                {
                    string file = Constants.DownloadFolder + System.Guid.NewGuid().ToString("N") + ".txt";
                    web.DownloadFile(url, file);
                    if (GlobalProperty.Instance.IsCancel)
                    {
                        break;
                    }
                    if (File.Exists(file))
                    {
                        string content = "";
                        using (FileStream f = new FileStream(file, FileMode.Open))
                        {
                            using (StreamReader s = new StreamReader(f, Encoding.UTF8))
                            {
                                content = s.ReadToEnd();
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(content))
                        {
                            string replaceChar = "\n";
                            // Line feeds become CR LF, so "a\nb" becomes "a\r\nb".
                            content = content.Replace(replaceChar, "\r\n");
                        }
                    }
                    else
                    {
                        // A missing file is only logged, and the loop moves on to the next URL.
                        log.Info(string.Format("未找到文件{0},终止操作...", file));
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("读取识别的文字：", e);
                return;
            }
            finally
            {
                web.Dispose();
                myMsg.Close(myMsg);
            }
            // Text recognition has one success event, sent only when the loop ends without an
            // exception.
            DotOperaType dotType = DotOperaType.RecognitionSucc;
            SendDotModel(dotType, GlobalProperty.Instance.UserInfo.Id);
        }

        /// <summary>
        /// 进行埋点操作
        /// </summary>
        /// <param name="operaType"></param>
        /// <param name="userId"></param>
        private void SendDotModel(DotOperaType operaType, long userId)
        {
            GernerMethod.SendDotModel(operaType, userId);
        }
        /// <summary>
        /// 发起I操作请求，照相，扫描，文字识别，返回手机端是否存在链接
        /// </summary>
        /// <param name="actionType"></param>
        /// <returns></returns>
        internal bool SendOperaMsg(ActionType actionType)
        {
            // Not logged in: starts the login flow and returns false without sending anything.
            if (!IsLogin)
            {
                Login();
                return false;
            }

            // Phone not known to be online: BtnPhone_Click sends a fresh isLogin query, whose
            // reply may set IsPhoneOnline for the next attempt, and false is returned.
            if (!GlobalProperty.Instance.IsPhoneOnline)
            {
                log.Info($"SendOperaMsg IsPhoneOnline is False");
                BtnPhone_Click();
                return false;
            }
            // album keeps the default AlbumBegin.
            DotOperaType dotType = DotOperaType.AlbumBegin;
            switch (actionType)
            {
                case ActionType.takePhoto:
                    dotType = DotOperaType.TakePhotoBegin;
                    break;
                case ActionType.scan:
                    dotType = DotOperaType.ScanBegin;
                    break;
                case ActionType.recognizeWords:
                    dotType = DotOperaType.RecognitionBegin;
                    break;
                case ActionType.album:

                    break;
            }
            SendDotModel(dotType, GlobalProperty.Instance.UserInfo.Id);
            // Reset before publishing, so MqttMsgEvent does not drop the replies to this request.
            GlobalProperty.Instance.IsCancel = false;
            DataMsg data = new DataMsg()
            {
                Action = actionType,
                RequestId = System.Guid.NewGuid().ToString("N"),
                AppType = "app_pc_ppt"
            };
            PushMsg(data);
            
            // Each request replaces myMsg with a new box. The local copy keeps the lambda tied to
            // this box even if a later call replaces myMsg.
            myMsg = new MyMessageBox();
            MyMessageBox box = myMsg;
            // Shown through the box's dispatcher without waiting, so this method returns true at
            // once. Pressing OK sets IsCancel, which stops the downloads and drops later replies.
            box.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (box.Show("请在手机上操作", "", Resources.ico_jiazaizhong, box) == System.Windows.MessageBoxResult.OK)
                {
                    GlobalProperty.Instance.IsCancel = true;
                }
            }));

            return true;
           
        }

        #endregion

        #region 事件

        private void BtnPhone_Click()
        {
            log.Info("BtnPhone_Click  :" + Instance.IsLogin);
            // Without a login, only the login flow runs and no presence query is sent.
            if (!Instance.IsLogin)
            {
                Instance.Login();
                return;
            }

            DataMsg data = new DataMsg()
            {
                Action = ActionType.isLogin,
                RequestId = System.Guid.NewGuid().ToString("N"),
                AppType = "app_pc_ppt"
            };
            PushMsg(data);

            // IsPhoneOnline is read right after publishing, before any reply to this query can be
            // handled.
            if (!GlobalProperty.Instance.IsPhoneOnline && downloadApp != null)
            {
                downloadApp.Close();
            }
            log.Info("BtnPhone_Click End");
        }

        private void PushMsg(DataMsg msg)
        {
            // All outgoing phone requests in this class go through the MQTT message interface
            // singleton.
            Interaction.MQTTInteraction.MsgInterfaces.Instances().PushMsg(msg);
        }
        #endregion
    }
}
