/*
 * Packet body whose content is the inherited byte array, exposed through Data.
 */
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body {
    /// <summary>
    /// 二进制数据包的包体
    /// </summary>
    public class BinaryBody : PacketBody {
        #region PacketBody members

        /// <summary>
        /// 创建新的BinaryBody实例
        /// </summary>
        public BinaryBody() { }


        /// <summary>
        /// 获得或设置数据包体的字节数组
        /// </summary>
        public byte[] Data {
            // Returns and stores the array itself without copying; null makes ByteCount 0.
            get { return this.bytes; }
            set { this.bytes = value; }
        }
        #endregion
    }
}
