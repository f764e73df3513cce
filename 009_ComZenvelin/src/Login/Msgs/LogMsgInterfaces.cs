/*
 * Connects this client to the MQTT broker, announces its connection details, and routes incoming
 * messages by command type. Construction sets the broker host and port, runs Init(), and pushes a
 * device-info reply. The same reply goes out again on each reported connection and on every
 * SearchDevice request. OnMsgReceived reads only CommandType and passes the raw JSON to a handler
 * that parses it in the shape it needs; most handlers finish by raising an event on the EventBus.
 * The second namespace holds the JSON models these messages use.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.MQTTInteraction;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Communicator;
using EventCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Login.Msgs
{
    /// <summary>
    /// MQ日志消息交互类
    /// </summary>
    internal class LogMsgInterfaces : MsgInterfaces<LogMsg>
    {
        /// <summary>
        /// Host and port are written before Init() runs, and the first reply is pushed only after
        /// Init() returns.
        /// </summary>
        public LogMsgInterfaces()
        {
            MqttApp.HostName = Constants.BaseService;
            MqttApp.HostPort = Constants.MqHostPort;
            Init();
            Reply2App();
        }
        public static LogMsgInterfaces Instances()
        {
            return Instances<LogMsgInterfaces>();
        }

        /// <summary>
        /// Pushes a SearchDeviceReply describing this machine, keyed by its KeyId, to
        /// client/broadcast/ plus the current user's Id. CurUser must already be set, also at
        /// construction time, or the Id access throws. The mirror port is a fixed 5000, LoginTime
        /// uses a 24-hour year-month-day hours:minutes:seconds format, and the inherited Timestamp
        /// stays 0.
        /// </summary>
        public void Reply2App()
        {
            ScreenResponseInfo info = new ScreenResponseInfo()
            {
                CommandType = Com.Zenvelin.MQTTInteraction.Model.MqttType.SearchDeviceReply,
                From = GlobalConfig.IsScreen == true ? AppType.APP_SCREEN.ToString() : AppType.APP_MOBILE.ToString(),
                PushTopic = "client/broadcast/" + GlobalProperty.Instance.CurUser.Id,
                TriggerCommand = (int)Com.Zenvelin.MQTTInteraction.Model.MqttType.SearchDevice,
                ClientID = MsgInterfaces.ClientId,
                Data = new InteractionInfo()
                {
                    ScrcpyPort = 5000,
                    FilePort = GlobalProperty.Instance.FileServerPort,
                    ClassName = GlobalProperty.Instance.ClassName,
                    CtrlPort = GlobalProperty.Instance.ControlServerPort,
                    DeviceName = GlobalProperty.Instance.DeviceName,
                    HostIp = GlobalProperty.Instance.CurIP,
                    SSID = GlobalProperty.Instance.CurSSID,
                    LoginTime = GlobalProperty.Instance.LoginTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    HostIps = GlobalProperty.Instance.HostIPs
                },
            };
            PushMsg(info.KeyId, info);
        }

        /// <summary>
        /// Exceptions thrown inside the switch by the handlers are caught and logged here; command
        /// types not listed are ignored.
        /// </summary>
        protected override void OnMsgReceived(string topic, string arg2)
        {
            var msg = JsonConvert.DeserializeObject<Com.Zenvelin.MQTTInteraction.Model.MqttMsg>(arg2);
            try
            {
                switch (msg.CommandType)
                {
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.GetSoftLog:
                        GetSoftLog(arg2);
                        break;
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.MobileAfterClass:
                        MobileAfterClass(arg2);
                        break;
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.SearchDevice:
                        //反馈详细设备信息
                        Reply2App();
                        ExecuterManager.Instance.InitInstanceEvent((int)Com.Zenvelin.MQTTInteraction.Model.MqttType.Cast2Screen);//强制同步最新
                        EventBus.GetInstance().AsycTriggerAction(new AppRequestedEventData());
                        break;
                    // These four types share one path: ExecuteMqCmd filters by sender and forwards
                    // the data part to the executer registered under the type's integer value.
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.Cast2Screen:
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.NoticeFromScreen:
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.HandIn:
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.InviteJoinClass:
                        ExecuteMqCmd(msg.CommandType, arg2);
                        break;
                    case Com.Zenvelin.MQTTInteraction.Model.MqttType.UserAnotherLogin:
                        EventBus.GetInstance().AsycTriggerAction(new UserAnotherLoginEventData());
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error("MsgInterfaces_MsgReceived", e);
            }
        }

        /// <summary>
        /// A message whose from key holds anything other than app_mobile is dropped, while one with
        /// no from key still goes through. The data value is turned back into text with ToString(),
        /// which for a nested JSON object gives its JSON text; without a data key nothing runs.
        /// </summary>
        private void ExecuteMqCmd(Com.Zenvelin.MQTTInteraction.Model.MqttType type, string cmd)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(cmd);
            object o = null;
            if (dic.TryGetValue("from", out o) && !Equals(o, "app_mobile"))
            {
                return;
            }
            if (dic.TryGetValue("data", out o))
            {
                ExecuterManager.Instance.Execute((int)type, o.ToString());
            }
        }

        /// <summary>
        /// Only the first 200 characters are logged: a 1,000-character payload logs characters 0 to
        /// 199, and a 50-character one is logged whole. The full payload is then wrapped with no
        /// extra converters and raised asynchronously, and failures there are logged and swallowed.
        /// </summary>
        private void GetSoftLog(string arg2)
        {
            //未检查参数
            Log.Debug(arg2.Substring(0, Math.Min(arg2.Length, 200)));
            try
            {
                var logData = new MqttMsgEventData<LogMsg>(arg2, new JsonConverter[0]);
                EventBus.GetInstance().AsycTriggerAction(logData);
            }
            catch (Exception exception)
            {
                Log.Error("OnMsgReceived", exception);
            }
        }

        private void MobileAfterClass(string arg2)
        {
            JObject data = JObject.Parse(arg2);
            if (data["data"] == null)
            {
                return;
            }
            var appType = data["data"]["appType"];
            var clientId = data["data"]["clientId"];

            // isScreen is set only for app_screen (true) or app_pc_wb (false) and stays null for
            // any other or missing appType; msgClientId stays null without a clientId.
            bool? isScreen = null;
            String msgClientId = null;
            String msgLog = "下课MQ：";

            if (appType != null)
            {
                msgLog += "AppType{ " + appType.ToString() + " }";
                switch (appType.ToString())
                {
                    case "app_screen":
                        isScreen = true;
                        break;
                    case "app_pc_wb":
                        isScreen = false;
                        break;
                    default:
                        break;
                }
            }
            if (clientId != null)
            {
                msgLog += "ClientID{ " + clientId.ToString() + " ";
                msgClientId = clientId.ToString();
            }
            Log.Debug(msgLog);
            //来源是本客户端，或未指定来源时来源类型与本客户端一致，才下课
            if (msgClientId != MsgInterfaces.ClientId &&
                (!String.IsNullOrEmpty(msgClientId) || GlobalConfig.IsScreen != isScreen))
            {
                return;
            }
            // Reached only when the message names this client's id, or names no id and its app
            // type matches GlobalConfig.IsScreen. For example, no clientId with appType app_screen
            // ends the class on a screen client, while a non-empty foreign clientId returns early
            // whatever the appType.
            EventBus.GetInstance().AsycTriggerAction(new AfterClassEventData());
        }

        /// <summary>
        /// The reply is pushed after the base handling each time a connection is reported, so peers
        /// get this device's current details.
        /// </summary>
        protected override void OnConnectioned(string topic)
        {
            base.OnConnectioned(topic);
            Reply2App();
        }
    }
}

namespace Com.Zenvelin.Login.MQTTInteraction
{
    #region MQ交互复用代码
    /// <summary>
    /// 日志接收通知
    /// </summary>
    internal class LogMsg : Com.Zenvelin.MQTTInteraction.Model.MqttMsg
    {
    }

    /// <summary>
    /// mqtt 消息父类
    /// </summary>
    internal class ScreenMsgBase : Com.Zenvelin.MQTTInteraction.Model.MqttMsg
    {
        [JsonProperty("from")]
        public string From { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }

    internal class AppRequestInfo : ScreenMsgBase
    {
    }

    /// <summary>
    /// 搜索设备
    /// </summary>
    internal class ScreenResponseInfo : ScreenMsgBase
    {
        /// <summary>
        /// 消息内容
        /// </summary>
        [JsonProperty("data")]
        public InteractionInfo Data { get; set; }
        /// <summary>
        /// 触发来源指令返回
        /// </summary>
        [JsonProperty("triggerCommand")]
        public int TriggerCommand { get; set; }

        /// <summary>
        /// 客户端id
        /// </summary>
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }

    /// <summary>
    /// Sent as the data of a SearchDevice reply; through ScreenMsgBase it also serializes from and
    /// timestamp keys, which Reply2App leaves at their defaults.
    /// </summary>
    internal class InteractionInfo : ScreenMsgBase
    {
        [JsonProperty("hostIp")]
        public string HostIp { get; set; }
        [JsonProperty("ctrlPort")]
        public int CtrlPort { get; set; }
        [JsonProperty("filePort")]
        public int FilePort { get; set; }
        /// <summary>
        /// 镜像端口
        /// </summary>
        [JsonProperty("scrcpyPort")]
        public int ScrcpyPort { get; set; }
        [JsonProperty("className")]
        public string ClassName { get; set; }
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
        [JsonProperty("ssid")]
        public string SSID { get; set; }
        [JsonProperty("loginTime")]
        public string LoginTime { get; set; }
        [JsonProperty("hostIps")]
        public List<Com.Zenvelin.Login.Interaction.Net.NetMsgModel.IpInfo> HostIps { get; set; }
    }
    #endregion MQ交互复用代码
}
