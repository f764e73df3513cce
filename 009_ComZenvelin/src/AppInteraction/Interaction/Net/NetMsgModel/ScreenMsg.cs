/*
 * Define the JSON shapes of a screen request and its response. The JsonProperty names fix the
 * lowercase keys Newtonsoft.Json writes and reads, and the response adds a message text.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net.NetModels;
using Newtonsoft.Json;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel
{
    class ScreenMsg
    {
        //version 1 OR 0
        [JsonProperty("transition")]
        public string Transition { get; set; }

        //请求时间戳
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }

    class ScreenResponseMsg
    {
        //version 1 OR 0
        [JsonProperty("transition")]
        public string Transition { get; set; }

        //返回时间戳
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        //msg
        [JsonProperty("message")]
        public string Message { get; set; }

        public ScreenResponseMsg()
        {

        }
    }
}
