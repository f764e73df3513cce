/*
 * JSON shapes for photo messages. PhotoMsg carries single and list forms of file and picture URLs,
 * the client and file ids, a success flag and a list of ImageMsg entries. Each ImageMsg is an
 * image id with a width and height. Both types use OptIn, so only JsonProperty members are
 * serialized.
 */
using Com.Zenvelin.Login.FileModel;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class PhotoMsg : EventData
    {
        [JsonProperty("fileUrl")]
        public string FileUrl { get; set; }

        /// <summary>
        /// This attribute still applies to FileUrls despite the blank line that follows it.
        /// </summary>
        [JsonProperty("fileUrls")]

        public List<string> FileUrls { get; set; }

        [JsonProperty("pictureUrl")]
        public string PictureUrl { get; set; }

        [JsonProperty("pictureUrls")]
        public List<string> PictureUrls { get; set; }

        [JsonProperty("clientId")]
        public string ClientID { get; set; }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("images")]
        public List<ImageMsg> Images { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }

    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class ImageMsg
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("width")]
        public double Width { get; set; }

        [JsonProperty("height")]
        public double Height { get; set; }
    }
}
