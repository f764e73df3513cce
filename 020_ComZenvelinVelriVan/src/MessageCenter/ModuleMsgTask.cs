/*
 * Connects the app's event bus to its module channels. Init subscribes one handler to MQTT message
 * events, which hands each message's content to MsgInterfaces. It subscribes another handler to
 * event id 10, which passes a ModuleEventData's parameters to the named pipe. Outgoing token and
 * user data go the other way through SendToModel, which raises a ModuleEventData on the bus
 * asynchronously. The instance comes from Instances(), Init must run before either handler
 * receives anything, and UnInit removes both subscriptions.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.TaskCenter;

using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace Com.Zenvelin.VelriVan.MessageCenter
{
    /// <summary>
    /// 模块消息处理
    /// </summary>
    internal class ModuleMsgTask : MyTask
    {
        static ModuleMsgTask main;
        public bool IsDispose { get { return false; } }

        public ModuleMsgTask()
        {

        }

        public override void Dispose()
        {

        }

        public override void Init()
        {
            // The IsInit guard keeps a second Init from registering the same two handlers again.
            if (IsInit)
            {
                return;
            }
            base.Init();
            EventBus.GetInstance().Register<EventData<MQTTInteraction.Model.MqttMsg>>(MqttMsgHandler);
            EventBus.GetInstance().Register(10, NamePipeMsgHandler);
        }


        public override void UnInit()
        {
            // Unsubscribes only when Init has run, so a repeated or early UnInit call does
            // nothing.
            if (IsInit)
            {
                base.UnInit();
                EventBus.GetInstance().UnRegister<EventData<MQTTInteraction.Model.MqttMsg>>(MqttMsgHandler);
                EventBus.GetInstance().UnRegister(10, NamePipeMsgHandler);
            }
        }

        public static ModuleMsgTask Instances()
        {
            if (main == null)
            {
                main = new ModuleMsgTask();
            }
            return main;
        }

        public static bool UnInstances()
        {
            if (main == null)
            {
                return true;
            }
            main.Dispose();
            return true;
        }

        public void SendToken(string token)
        {
            // The token itself is never logged: a blank token logs as empty and any other token as
            // three asterisks.
            Log.Info("SendToken:" + (string.IsNullOrWhiteSpace(token) ? null : "***"));
            // The JSON sent to the module carries the token together with the base service and the
            // MQ host port, under the keys Token, service and port.
            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                { "Token",token },
                { "service",Constants.BaseService },
                { "port",Constants.MqHostPort }
            };
            string msg = JsonConvert.SerializeObject(dict);
            SendTokenToModule(msg);
        }

        public void SendTokenToModule(string moduleMsg)
        {
            SendToModel((long)EventId.ModuleInfo, moduleMsg);
        }

        public void SendUserToModule(string moduleMsg)
        {
            // Only the first 20 characters are logged: a 50-character message logs characters 0 to
            // 19, and a 5-character one logs whole.
            Log.Info("SendUserToModule:" + (string.IsNullOrWhiteSpace(moduleMsg) ? null : moduleMsg.Substring(0, Math.Min(20, moduleMsg.Length))));
            SendToModel((long)EventId.UserModel, moduleMsg);
        }

        public void SendToModel(long msgType, string moduleMsg)
        {
            EventBus.GetInstance().AsycTriggerId(new ModuleEventData(msgType, moduleMsg));
        }

        private void MqttMsgHandler(object sender, IEventData eventData)
        {
            var data = eventData as EventData<MQTTInteraction.Model.MqttMsg>;
            if (data != null)
            {
                Msgs.MsgInterfaces.Instances().PushMsg(data.Content);
            }
        }

        private void NamePipeMsgHandler(object sender, IEventData eventData)
        {
            ModuleEventData data = eventData as ModuleEventData;
            if (data == null)
            {
                return;
            }
            NamedPipe.PipeInterfaces.Instances().SendMsg(data.EventParams);
        }
    }
}
