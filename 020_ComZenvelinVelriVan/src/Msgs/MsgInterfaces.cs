using Com.Zenvelin.Constant;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Communicator;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using System;

namespace Com.Zenvelin.VelriVan.Msgs
{
    /// <summary>
    /// VelriVan's MQTT connection, on the broadcast topic of the signed-in user: it carries the
    /// messages the modules put on the bus (ModuleMsgTask). The token (Pwd) is set by PipeMsgTask.
    /// </summary>
    internal class MsgInterfaces : MsgInterfaces<MqttMsg>, ITask
    {
        public MsgInterfaces()
        {
            PushTopic = "client/broadcast/" + GlobalProperty.Instance.UserInfo.Id;
        }

        /// <summary>
        /// The running connection, started on the server and port LoginMain sent.
        /// </summary>
        public static new MsgInterfaces Instances()
        {
            MqttApp.HostName = Constants.BaseService;
            MqttApp.HostPort = Constants.MqHostPort;
            if (string.IsNullOrEmpty(ClientId))
            {
                ClientId = GlobalProperty.Instance.UserInfo.UserName + "_" + Guid.NewGuid().ToString("N");
            }
            return Instances<MsgInterfaces>();
        }

        public void PushMsg(MqttMsg msg)
        {
            PushMsg(msg.KeyId, msg);
        }
    }
}
