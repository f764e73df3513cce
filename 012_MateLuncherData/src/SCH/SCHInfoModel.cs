/*
 * Snapshot of SCH state: own and sub IPs, SCH, SCC and SIM versions, peer IPs with on/off states,
 * screen and streaming modes, an FTP root, a tool path, the IP-setting source and a multi-screen
 * URL. The enum properties are written by name. StreamingModel has no converter on its property,
 * but its enum type carries StringEnumConverter, so it is also written by name.
 */
using MateLuncher.Data.SCC;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCH
{
    /// <summary>
    /// Only four properties have initializers: OtherUclassState starts at Off, ScreenState at
    /// unknow, StreamingModel at D_OPS and SetIPSourceType at None. Every other enum starts at its
    /// zero member and every string at null.
    /// </summary>
    public class SCHInfoModel
    {

        /// <summary>
        /// OwnIP and SubIP match the same-named fields in UClassBindModel and UClassIPModel.
        /// </summary>
        public string OwnIP { get; set; }

        public string SubIP { get; set; }

        /// <summary>
        /// SCH版本号
        /// </summary>
        public string SCHVersion { get; set; }

        /// <summary>
        /// SCH版本号发布时间
        /// </summary>
        public string SCHVersionTime { get; set; }

        /// <summary>
        /// SCC版本号
        /// </summary>
        public string SCCVersion { get; set; }

        /// <summary>
        /// SIM版本号
        /// </summary>
        public string SIMVersion { get; set; }

        /// <summary>
        /// SIMIP
        /// </summary>
        public string SIMIP { get; set; }

        /// <summary>
        /// SIM状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType SIMState { get; set; }

        /// <summary>
        /// SCCIP
        /// </summary>
        public string SCCIP { get; set; }

        /// <summary>
        /// SCC状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType SCCState { get; set; }

        /// <summary>
        /// Uclass状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType UClassState { get; set; }

        /// <summary>
        /// 其他Uclass客户端的在线状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType OtherUclassState { get; set; } = OnOffStateType.Off;

        /// <summary>
        /// 屏显状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SCC.ScreenStateModel ScreenState { get; set; } = SCC.ScreenStateModel.unknow;

        /// <summary>
        /// FTP根路径
        /// </summary>
        public string FTPRoot { get; set; }

        /// <summary>
        /// 推流模式
        /// </summary>
        public StreamingModel StreamingModel { get; set; } = StreamingModel.D_OPS;

        /// <summary>
        /// wlspro路径
        /// </summary>
        public string WLSProPath { get; set; }

        /// <summary>
        /// SetIP设置源
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SetIPSourceType SetIPSourceType { get; set; } = SCH.SetIPSourceType.None;

        /// <summary>
        /// 多窗口模式URL
        /// </summary>
        public string MultiScreenURL { get; set; }
    }

    /// <summary>
    /// None is the zero member, so SIMState, SCCState and UClassState start as None, which differs
    /// from an explicit Off. Only OtherUclassState starts at Off.
    /// </summary>
    public enum OnOffStateType
    {
        None,
        On,
        Off,
    }

    /// <summary>
    /// UClassBindModel also uses this enum, and there None is both the zero member and the explicit
    /// default.
    /// </summary>
    public enum SetIPSourceType
    {
        None,
        SCC1000,
        UClass,
    }
}
