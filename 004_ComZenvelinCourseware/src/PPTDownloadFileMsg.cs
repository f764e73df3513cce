using Newtonsoft.Json;

namespace Com.Zenvelin.Courseware
{
    /// <summary>
    /// The courseware message to the PowerPoint add-in over the pipe (PipeMsgType.CoursewareEvent),
    /// with the keys the add-in reads.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PPTDownloadFileMsg
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Where the file is (or will be) on disk.
        /// </summary>
        [JsonProperty("actualPath")]
        public string ActualPath { get; set; }

        /// <summary>
        /// 1: from the resources, not from the add-in.
        /// </summary>
        [JsonProperty("iSource")]
        public int ISource { get; set; }

        [JsonProperty("request")]
        public RequestType Request { get; set; }

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        /// <summary>
        /// 1: a courseware file.
        /// </summary>
        [JsonProperty("iType")]
        public int IType { get; set; }
    }
}
