using System;
using Newtonsoft.Json;

namespace Com.Zenvelin.MQTTInteraction.Model
{
    /// <summary>
    /// The command of an MQTT message. It is written as its number; a name is read too.
    /// The four phone commands the sign-in program hands to its executers by number are those
    /// executers' numbers: Cast2Screen 2003 (the PowerPoint control), then NoticeFromScreen,
    /// HandIn and InviteJoinClass, in the order it lists them, 2007 to 2009 (the photo
    /// executers). The numbers of the others are not known from the parts.
    /// </summary>
    public enum MqttType
    {
        // whiteboard page and shape sync (005)
        Page,
        Shape,
        PageAttr,

        // phone and PowerPoint add-in (010)
        action,
        notconnected,
        offline,

        // sign-in program and classroom screen (009)
        GetSoftLog,
        MobileAfterClass,
        SearchDevice,
        SearchDeviceReply,
        UserAnotherLogin,
        PPTState,
        Cast2Screen = 2003,
        NoticeFromScreen = 2007,
        HandIn = 2008,
        InviteJoinClass = 2009,

        // the whiteboard's receiver names the page and shape commands so
        PageMsg = Page,
        ShapeMsg = Shape
    }

    /// <summary>
    /// Base of every MQTT message: {"commandType": n, ...the subclass's fields}.
    /// </summary>
    public class MqttMsg
    {
        private string keyId;

        [JsonProperty("commandType")]
        public MqttType CommandType { get; set; }

        /// <summary>
        /// The topic to publish this message on; without it the sender's own topic is used.
        /// </summary>
        [JsonIgnore]
        public string PushTopic { get; set; }

        /// <summary>
        /// The key of the message in the send queue: a newer message with the same key replaces
        /// one not sent yet. By default every message has its own.
        /// </summary>
        [JsonIgnore]
        public virtual string KeyId
        {
            get
            {
                if (keyId == null)
                {
                    keyId = Guid.NewGuid().ToString("N");
                }
                return keyId;
            }
        }
    }
}
