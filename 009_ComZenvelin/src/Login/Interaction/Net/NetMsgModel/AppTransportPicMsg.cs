/*
 * JSON shapes for image transfer. AppTransportPicMsg describes one image by file name, id, and
 * width and height as doubles. AppTransportPicMsgs wraps a list of these under "images", together
 * with the source file's name, its id and a success flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    internal class AppTransportPicMsg
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }
    }

    internal class AppTransportPicMsgs
    {
        [JsonProperty("images")]
        public List<AppTransportPicMsg> Images { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
