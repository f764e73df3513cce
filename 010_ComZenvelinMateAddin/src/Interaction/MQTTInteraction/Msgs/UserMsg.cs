/*
 * Models the user presence messages that MsgInterfaces reads for notconnected and offline
 * commands, mapping the JSON keys appType, userId, clientId and message onto typed properties.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs
{
    class UserMsg : MqttMsg
    {

        private long userId;
        private string clientId;
        /// <summary>
        /// Read from JSON through StringEnumConverter, so appType must match an AppType member
        /// name; an unknown name makes deserialisation throw.
        /// </summary>
        private AppType appType;
        private string message;

        public UserMsg()
        {
            // New instances start as action commands; deserialisation keeps this value only if the
            // JSON supplies no command type that the base class reads.
            CommandType = MqttType.action;
        }
        /// <summary>
        /// 用户应用程序
        /// </summary>
        [JsonProperty("appType"), JsonConverter(typeof(StringEnumConverter))]
        public AppType AppType
        {
            get { return appType; }
            set { appType = value; }
        }

        [JsonProperty("userId")]
        /// <summary>
        /// userId
        /// </summary>
        public long UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        [JsonProperty("clientId")]
        /// <summary>
        /// clientId
        /// </summary>
        public string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        [JsonProperty("message")]
        /// <summary>
        /// message
        /// </summary>
        public string Message
        {
            get { return message; }
            set { message = value; }
        }


    }
}
