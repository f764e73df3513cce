/*
 * Defines the base MQTT text message and a converter that picks its concrete subtype when reading.
 * Each message stamps its sender id and creation time when it is constructed; only the owner and a
 * non-null tag are added to the JSON here, and subclasses add their own marked members. On
 * reading, TextMsgConverter first parses a plain TextMsg to learn CommandType, then parses the
 * same JSON again as a PageMsg, ShapeMsg or BatchMsg.
 */
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Mate.Msgs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TextMsg : MqttMsg
    {
        private string id;

        [JsonProperty("tag", NullValueHandling = NullValueHandling.Ignore, Order = 3)]
        private dynamic tag;

        /// <summary>
        /// Taken from the clock once at construction and not serialized, so a received or cloned
        /// message carries its own local creation time.
        /// </summary>
        private readonly long time = BasicUtil.ConvertDateTimeToLong(DateTime.Now);

        [JsonProperty("owner")]
        private string owner;

        private Dictionary<string, string> upFiles;

        public virtual string Id { get => id; }

        public dynamic Tag { get => tag; set => tag = value; }

        public string Owner { get => owner; set => owner = value; }

        public Dictionary<string, string> UpFiles
        {
            get
            {
                // Created on first read, so callers can add entries without a null check.
                if (upFiles == null)
                {
                    upFiles = new Dictionary<string, string>();
                }

                return upFiles;
            }
            set => upFiles = value;
        }

        public TextMsg()
        {
            // 设置发送者id，默认为自己。在消息接收端，可以得知该消息来自哪个发送者。
            Owner = Dictionaries.MateGlobal.Instance.UserInfo.Id.ToString() ?? "";
        }

        public virtual string GetJsonText()
        {
            return JsonConvert.SerializeObject(this);
        }

        public virtual TextMsg Clone()
        {
            return JsonConvert.DeserializeObject<TextMsg>(JsonConvert.SerializeObject(this));
        }
    }

    // TextMsg父类转换器，根据CommandType，转换成对应消息对象
    public class TextMsgConverter : JsonConverter
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(TextMsg).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// existingValue is ignored; a new object is always built from the loaded JObject.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // 加载JSON对象
            Newtonsoft.Json.Linq.JObject info = Newtonsoft.Json.Linq.JObject.Load(reader);
            // 读取TextMsg对象类型，转换成对应的消息对象
            var textMsg = info.ToObject<TextMsg>();

            switch (textMsg.CommandType)
            {
                // 页面消息
                case MqttType.Page:
                    {
                        textMsg = info.ToObject<PageMsg>();
                    }
                    break;
                // 形状消息
                case MqttType.Shape:
                    {
                        Console.WriteLine(info["type"]);
                        // A missing "type" becomes an empty string, so the message falls through
                        // to ShapeMsg; only the exact, case-sensitive text "batch" selects
                        // BatchMsg.
                        if (((info["type"]?.ToString()) ?? "").Equals("batch"))
                        {
                            textMsg = info.ToObject<BatchMsg>();
                            break;
                        }
                        textMsg = info.ToObject<ShapeMsg>();
                    }
                    break;
                // Any other command type, including PageAttr, returns the plain TextMsg, which
                // loses the subclass members.
                default:
                    break;
            }
            return textMsg;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
