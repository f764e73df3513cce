/*
 * JSON shapes for screen messages. There are two ScreenMsgBase envelopes whose "data" field holds
 * either a PPTInfo2App or a PPTMsg, and the play-state envelope also carries a "clientId".
 * PPTInfo2App itself is a small id, name and md5 record that other classes extend.
 */
using Com.Zenvelin.Login.MQTTInteraction;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.MQTTInteraction
{
    internal class PPTPlayStateMsg : ScreenMsgBase
    {
        [JsonProperty("data")]
        public PPTInfo2App PPTInfo { get; set; }

        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }

    public class PPTInfo2App
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }
    }

    internal class PPTStateMsg : ScreenMsgBase
    {
        [JsonProperty("data")]
        public Net.NetMsgModel.PPTMsg PPTInfo { get; set; }
    }
}
