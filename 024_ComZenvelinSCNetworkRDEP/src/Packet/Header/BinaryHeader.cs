namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header {
    /// <summary>
    /// 二进制数据包的头部
    /// </summary>
    public class BinaryHeader : PacketHeader {

        /// <summary>
        /// 创建新的BinaryHeader实例
        /// </summary>
        public BinaryHeader() : base(2) { }

    }

}
