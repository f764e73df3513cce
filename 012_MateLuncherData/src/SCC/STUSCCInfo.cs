using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCC
{
    /// <summary>
    /// The NA constant is the placeholder text meant for a version that is not available.
    /// </summary>
    public class SCCInfoModel
    {
        public const string NAVersion = "NA";
        public string simver { get; set; }
        public string sccver { get; set; }
        public string ownip { get; set; }
        public string subip { get; set; }
    }

    /// <summary>
    /// The converter sits on the enum itself, so every property of this type is written by name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ScreenStateModel
    {
        /// <summary>
        /// Spelled unknow; the JSON text is the member name exactly as written.
        /// </summary>
        [Description("未知")]
        unknow,
        [Description("主屏")]
        owner,
        [Description("副屏")]
        sub,
        /// <summary>
        /// 单屏
        /// </summary>
        [Description("单屏")]
        onlyone,
        /// <summary>
        /// 无box
        /// </summary>
        [Description("无Box")]
        nobox
    }

    /// <summary>
    /// 屏显状态推送模式
    /// Str or Cpy or Ext
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum StreamingModel
    {
        /// <summary>
        /// unknow is the zero value, but SCHInfoModel overrides its default to D_OPS.
        /// </summary>
        unknow,
        D_OPS,
        copy,
        extend,
        onlyone
    }

    /// <summary>
    /// 中控屏显控制
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ControlModel
    {
        /// <summary>
        /// 开关机: powoff
        /// </summary>
        powoff,
        /// <summary>
        /// 恢复或开机: recover
        /// </summary>
        recover,
    }
}
