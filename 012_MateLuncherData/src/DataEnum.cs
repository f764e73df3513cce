using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data
{
    /// <summary>
    /// Member names are protocol strings, so casing matters, as in Streaming_cmd and SetExtend; do
    /// not rename or reorder them without updating every peer.
    /// </summary>
    public enum CmdDataType
    {
        /// <summary>
        /// None is the zero value an envelope holds before Cmd is set.
        /// </summary>
        None,
        keeplive,
        /// <summary>
        /// Each *_ack member is the reply that pairs with the command just above it.
        /// </summary>
        keeplive_ack,
        sch_info,
        sch_operation,
        scc_info,
        screen_state,
        Streaming_cmd,
        Streaming_status,
        scc_streaming_status,
        window_ctrl,
        window_ctrl_ack,
        toast,
        toast_ack,
        rtsp_url,
        rtsp_url_ack,
        window_switch,
        window_switch_ack,
        video_source,
        video_source_ack,
        multi_screen,
        sim_control,
        ops_info,
        ftp_open,
        upgrade,
        upgrade_GET,
        shakehand,
        download,
        downloadreport,
        ai,
        double_track,
        SetExtend,
        uclass_control,
        uclass_operation,
        uclass_common,
        uclass_ip,
        uclass_ip_reset,
        uclass_local_sch,
        uclass_bind_info,
        on_line,
        forward_error,
        show_main,
        ComState,
        ClassroomType,
        ModuleUI,
        AppInfo,
        /// <summary>
        /// 硬笔书写 查询选粗是否开启 书写 停止书写
        /// </summary>
        wb_get_info,
        wifi_ap_open,
        wifi_ap_close,
        /// <summary>
        /// 已硬笔批注绘制开始
        /// </summary>
        wb_start,
        /// <summary>
        /// 已硬笔批注绘制结束
        /// </summary>
        wb_stop,
        /// <summary>
        /// 光栅批注开始
        /// </summary>
        turbo_start,
        /// <summary>
        /// 光栅批注结束
        /// </summary>
        turbo_stop,
        /// <summary>
        /// 光栅批注是否还在绘制
        /// </summary>
        turbo_keepalive,
        /// <summary>
        /// 光栅批注清除显示内容
        /// </summary>
        turbo_clear,
        /// <summary>
        /// 设置笔类型
        /// </summary>
        turbo_stylusType,
        /// <summary>
        /// 查询笔类型
        /// </summary>
        turbo_query,
        /// <summary>
        /// 一笔画完成
        /// </summary>
        turbo_stop_line,
        /// <summary>
        /// The writing-acceleration link (127.0.0.1:3012) speaks these names, the successors of
        /// turbo_*: start, end (turbo_stop), keepalive, query, turn_off (turbo_stop_line, sent by
        /// the service), and the light-pen clear (turbo_clear) and pen change (turbo_stylusType).
        /// </summary>
        writing_tablet_start,
        writing_tablet_end,
        writing_tablet_keepalive,
        writing_tablet_query,
        writing_tablet_turn_off,
        lightpen_penclear,
        lightpen_changepen
    }

    /// <summary>
    /// Written in lower case by StringEnumConverter; none is the zero value.
    /// </summary>
    public enum DataState
    {
        none,
        success,
        fail,
        refused
    }
    /// <summary>
    /// Explicit byte-range ids except Broadcast, which lies outside a byte so it cannot clash with
    /// a real device.
    /// </summary>
    public enum DevIdType
    {
        Ewit = 0x00,
        SCC1000 = 0x01,
        SCC800 = 0x02,
        AcceleratedWriting = 0x05,
        SIM1000 = 0x0a,
        BOX100 = 0x0b,
        SCH = 0x10,
        Uclass = 0x11,
        /// <summary>
        /// Matches the default DEVID used by COMState.
        /// </summary>
        Screen = 0x20,
        Query = 0x38,
        Broadcast = 1000
    }
}
