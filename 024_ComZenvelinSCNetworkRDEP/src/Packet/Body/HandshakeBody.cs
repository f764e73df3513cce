namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body {
    /// <summary>
    /// 握手包的包体
    /// </summary>
    public class HandshakeBody : PacketBody {

        /// <summary>
        /// 获得或设置握手数据
        /// </summary>
        public byte[] Data {
            get { return this.bytes; }
            set { this.bytes = value; }
        }
    }
}
