using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Com.Zenvelin.Cloud.RequestMsg
{
    /// <summary>
    ///请求类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType
    {
        /// <summary>
        /// Sent as names by StringEnumConverter, so renaming a member changes the message.
        /// </summary>
        IsFileExist,//文件是否存在
        RequestFileInfo,//文件信息请求
        IsCloudOpened,//查询云盘是否已打开
        RequestPlay,//请求播放
        Active,//活动信号            
    }
}
