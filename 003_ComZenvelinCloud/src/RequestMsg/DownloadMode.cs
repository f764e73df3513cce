/*
 * The source a file is fetched from for playback; Json.NET writes each member as its name, not its
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Com.Zenvelin.Cloud.RequestMsg
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum DownloadMode
    {
        TCP,//访问内网上的FileServer播放
        CLoud,//访问外网的cloudServer播放
        ALL//先尝试内网FileServer ，再尝试外网CloudServer           
    }
}
