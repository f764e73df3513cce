using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    #region 文件传输  移动端-PC
    /// <summary>
    /// 文件传输请求信令
    /// </summary>
    internal class FileTransRequest
    {
        //文件名称
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        //文件大小
        [JsonProperty("fileSize")]
        public long FileSize { get; set; }

        //分片大小
        [JsonProperty("chunkSize")]
        public long ChunkSize { get; set; }

        //请求ID
        [JsonProperty("requestId")]
        public long RequestId { get; set; }

        //文件MD5
        [JsonProperty("md5")]
        public string MD5 { get; set; }
    }

    /// <summary>
    /// 文件传输响应
    /// </summary>
    internal class FileTransResponse
    {
        //结果码
        [JsonProperty("resultCode")]
        public int ResultCode { get; set; }

        //请求ID
        [JsonProperty("requestId")]
        public long RequestId { get; set; }

        //分片序号
        [JsonProperty("sliceIndex")]
        public int SliceIndex { get; set; }

        //分片总数
        [JsonProperty("sliceCount")]
        public int SliceCount { get; set; }
    }
    #endregion
}
