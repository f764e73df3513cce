/*
 * Describes a photo message read from or written to JSON: a file with its client and file ids, a
 * success flag, and a list of images with their sizes. Because serialization is OptIn, only
 * members marked JsonProperty are read or written, so PageId and sortTime never appear in the
 * JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.MsgModel
{
    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class PhotoMsg
    {
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
        [JsonProperty("fileId")]
        public string FileId { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("images")]
        public List<ImageMsg> Images { get; set; }

        [JsonProperty("success")]
        public bool Success { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class ImageMsg
    {
        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("width")]
        public double Width { get; set; }
        [JsonProperty("height")]
        public double Height { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        public string PageId { get; set; }
        public DateTime sortTime { get; set; }
    }
}
