using Com.Zenvelin.Constant;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Communicator;
using EventCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Com.Zenvelin.Mate.Msgs
{
    /// <summary>
    /// The whiteboard's MQTT connection, on the broadcast topic of the signed-in user: the page
    /// and shape edits made on the user's other devices arrive here and go to the event bus as
    /// MqttMsgEventData&lt;TextMsg&gt;, read by TextMsgConverter into PageMsg, ShapeMsg or BatchMsg
    /// (page attributes stay a plain TextMsg). WhiteBoardSync publishes the board's own changes
    /// through it.
    /// The topic follows the user, who may arrive after the token. In VelriVan it is the second
    /// connection of the process, beside the host's, so it has a client id of its own.
    /// </summary>
    public class MqttInterfaces : MsgInterfaces<TextMsg>
    {
        public MqttInterfaces()
        {
            PushTopic = UserTopic();
            OwnClientId = MateGlobal.Instance.UserInfo.UserName + "_" + Guid.NewGuid().ToString("N");
            MateGlobal.Instance.PropertyChanged += MateGlobal_PropertyChanged;
        }

        private static string UserTopic()
        {
            return "client/broadcast/" + MateGlobal.Instance.UserInfo.Id;
        }

        private void MateGlobal_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserInfo" && PushTopic != UserTopic())
            {
                Unsubscribe(PushTopic);
                PushTopic = UserTopic();
                Subscribe(PushTopic, 1);
            }
        }

        /// <summary>
        /// The running connection, started on the server and port of the token event with the
        /// token as password.
        /// </summary>
        public static new MqttInterfaces Instances()
        {
            MqttApp.HostName = Constants.BaseService;
            MqttApp.HostPort = Constants.MqHostPort;
            Pwd = MateGlobal.Instance.Token;
            return Instances<MqttInterfaces>();
        }

        /// <summary>
        /// Closes the whiteboard's connection; the host's stays.
        /// </summary>
        public static new void UnInstances()
        {
            UnInstances<MqttInterfaces>();
        }

        protected override void OnMsgReceived(string topic, string payload)
        {
            EventBus.GetInstance().AsycTriggerAction(new MqttMsgEventData<TextMsg>(payload, new JsonConverter[] { new TextMsgConverter() }));
        }
    }
}
