/*
 * Kinds of PowerPoint actions and remote messages; Newtonsoft.Json writes and reads them as member
 * names, not numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace SollaRo.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PPTActionType
    {
        /// 播放
        Played,
        StopPlayed,
        /// 遥控器连接
        PipeConnected = 2,
        /// 遥控器断开连接之前
        PipePreDisconnect,
        Paged,
        Page,
        Play,
        StopPlay,
        Opened,
        Closed,
        Next,//本机请求下一张幻灯片的指令
        Previous,//本机请求上一张幻灯片的指令
        //为辅机抄绘（已废弃）
        Nexted,
        Pred,
        //以前的page消息反应了本机切换了页面
        Changed,
        //辅机向本机定向的请求信息
        RequestInfo,
        ResoponseInfo,
        ExceptionClosed,
        Active
    }
}
