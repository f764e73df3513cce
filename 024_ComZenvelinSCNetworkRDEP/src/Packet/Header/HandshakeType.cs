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
    }
}
