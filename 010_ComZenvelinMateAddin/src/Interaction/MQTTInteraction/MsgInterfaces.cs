/*
 * Specialises the generic DataMsg message client for this add-in. The constructor builds the push
 * topic from the current user's id, and Instances fills in the client id, password and broker
 * settings before returning the base class's instance. Incoming JSON is first read as a plain
 * MqttMsg to get its CommandType: notconnected and offline messages add ids to or remove ids from
 * the global client list, and every other type is raised asynchronously on the EventBus. Once
 * connected, the client pushes an isLogin action tagged as the PC PPT app.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.MateAddin.Events;
using Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Communicator;
using Com.Zenvelin.MQTTInteraction.Model;
using EventCore;
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.MateAddin.Interaction.MQTTInteraction
{
    internal class MsgInterfaces : MsgInterfaces<DataMsg>
    {
        public MsgInterfaces()
        {
            PushTopic = string.Format("client/broadcast/{0}", GlobalProperty.Instance.UserInfo.Id);
        }
        /// <summary>
        /// 静态实例        
        /// </summary>
        /// <returns></returns>        
        public static new MsgInterfaces Instances()
        {
            // ClientId and Pwd are filled only while they are still empty, so values set before
            // the first call are kept; both read GlobalProperty, so the user info and token must
            // already be present there.
            if (string.IsNullOrEmpty(ClientId))
                ClientId = GlobalProperty.Instance.UserInfo.UserName + "_ppt";
            if (string.IsNullOrWhiteSpace(Pwd))
                Pwd = GlobalProperty.Instance.Token;
            // The broker of the token event (GET_TOKEN), as 009's LogMsgInterfaces sets it.
            MqttApp.HostName = Constants.BaseService;
            MqttApp.HostPort = Constants.MqHostPort;
            // The broker host and port are reassigned on every call, before the base class hands
            // back its instance.
            return MsgInterfaces<DataMsg>.Instances<MsgInterfaces>();
        }

        public void PushMsg(DataMsg msg)
        {
            PushMsg(msg.RequestId, msg);
        }

        /// <summary>
        /// 当收到手持端的消息时处理
        /// </summary>
        /// <param name="msg"></param>
        protected override void OnMsgReceived(string topic, string msg)
        {
            Log.Debug($"OnMsgReceived:[{topic}]-[{msg}]");
            var baseMsg = JsonConvert.DeserializeObject<MqttMsg>(msg);
            try
            {
                switch (baseMsg.CommandType)
                {
                    case MqttType.notconnected:
                        {
                            var userMsg = JsonConvert.DeserializeObject<UserMsg>(msg);
                            // The Contains check keeps a client id from being listed twice when
                            // repeated notconnected messages arrive for the same client.
                            if (!GlobalProperty.Instance.Clients.Contains(userMsg.ClientId))
                            {
                                GlobalProperty.Instance.Clients.Add(userMsg.ClientId);
                            }
                            break;
                        }
                    case MqttType.offline:
                        {
                            var userMsg = JsonConvert.DeserializeObject<UserMsg>(msg);
                            GlobalProperty.Instance.Clients.Remove(userMsg.ClientId);
                            break;
                        }
                    default:
                        {
                            // The raw JSON text, not the parsed message, is passed to the event
                            // data for subscribers.
                            var eventData = new MqttMsgEventData<DataMsg>(msg);
                            EventBus.Instance.AsycTriggerAction(eventData);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                this.Log.Error("MsgInterfaces_MsgReceived", ex);
            }
        }

        protected override void OnConnectioned(string topic)
        {
            // RequestId is set explicitly here; otherwise the DataMsg getter would generate one on
            // its first read.
            DataMsg g = new DataMsg()
            {
                Action = ActionType.isLogin,
                RequestId = Guid.NewGuid().ToString("N"),
                AppType = "app_pc_ppt"
            };
            PushMsg(g);
        }
    }
}
