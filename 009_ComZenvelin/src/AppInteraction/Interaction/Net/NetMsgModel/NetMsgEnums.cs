namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel
{
    // The header bytes these enums type. The parser accepts the ranges below; no code names a
    // single value, so the enums name none.

    /// <summary>
    /// 消息类型: header byte 6, 0 to 3.
    /// </summary>
    public enum MsgType : byte
    {
    }

    /// <summary>
    /// 主体表示协议: header byte 7, 0 to 2.
    /// </summary>
    public enum BodyProtocol : byte
    {
    }

    /// <summary>
    /// 安全校验类型: header byte 20, 0 to 2.
    /// </summary>
    public enum SecurityType : byte
    {
    }
}
