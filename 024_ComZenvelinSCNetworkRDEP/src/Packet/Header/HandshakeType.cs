/*
 * Handshake packet type codes: keep-alive, then the request/response and authority
 * request/response pairs that AESHandshakeProcessor exchanges.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    public enum HandshakeType
    {
        /// <summary>
        /// 保持连接包
        /// </summary>
        KeepAlive = 0x0,

        KeepAliveRequest = 0x1,

        HandshakeRequest = 0x3,

        HandshakeResponse = 0x4,

        AuthorityRequest = 0x5,

        AuthorityResponse = 0x6,

        /// <summary>
        /// 0x20及以下保留给握手包，这些包不加密
        /// </summary>
        ReverseHandshake20 = 0x20,
    }
}
