using Com.Zenvelin.MQTTInteraction.Model;
using EventCore;

namespace Com.Zenvelin.MQTT.Msgs
{
    /// <summary>
    /// A program's MQTT connection whose messages are T. Unless a subclass handles them itself,
    /// received messages go to the event bus as MqttMsgEventData&lt;T&gt;.
    /// </summary>
    public class MsgInterfaces<T> : Com.Zenvelin.Login.Msgs.MsgInterfaces where T : MqttMsg
    {
        protected override void OnMsgReceived(string topic, string payload)
        {
            EventBus.GetInstance().AsycTriggerAction(new MqttMsgEventData<T>(payload));
        }
    }
}
