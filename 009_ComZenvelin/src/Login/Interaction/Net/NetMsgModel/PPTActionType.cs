using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// The action of a PowerPoint message (Info4Pipe) from the add-in; it travels by name, as the
    /// add-in's SollaRo.Models.PPTActionType writes it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PPTActionType
    {
        Played,
        StopPlayed,
        PipeConnected = 2,
        PipePreDisconnect,
        Paged,
        Page,
        Play,
        StopPlay,
        Opened,
        Closed,
        Next,
        Previous,
        Nexted,
        Pred,
        Changed,
        RequestInfo,
        ResoponseInfo,
        ExceptionClosed,
        Active
    }
}
