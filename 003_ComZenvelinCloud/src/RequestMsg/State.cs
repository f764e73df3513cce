using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Com.Zenvelin.Cloud.RequestMsg
{
   /// <summary>
    /// 文件状态
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum State
    {
        /// <summary>
        /// Written as names; renaming a member changes what the other side reads.
        /// </summary>
        NoExist,//未存在于本地
        Exist,//已存在于本地
        Downloading,//MD5的文件[还没有下载完毕]
        Saved, //将要或已经写回文件只读区
    }
}
