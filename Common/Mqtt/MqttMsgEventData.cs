using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.MQTT.Msgs
{
    /// <summary>
    /// A received MQTT message on the event bus, read from its JSON.
    /// </summary>
    public class MqttMsgEventData<T> : EventData
    {
        public MqttMsgEventData(string json) : this(json, new JsonConverter[0])
        {
        }

        public MqttMsgEventData(string json, JsonConverter[] converters)
        {
            MqttMsg = JsonConvert.DeserializeObject<T>(json, converters);
        }

        public T MqttMsg { get; private set; }
    }
}
