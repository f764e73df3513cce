/*
 * Packet with major type 2 whose body is a raw byte array. MessageType reads and writes the
 * header's minor byte, and the explicit IPacket members expose the same header and body objects.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    /// <summary>
    /// 二进制数据包
    /// </summary>
    public class BinaryPacket : RdepPacket<BinaryHeader, BinaryBody>, IPacket {

        private BinaryHeader header = new BinaryHeader();
        private BinaryBody body = new BinaryBody();

        /// <summary>
        /// 创建新的BinaryPacket实例
        /// </summary>
        public BinaryPacket() { }

        /// <summary>
        /// Stored in header byte 3, so it is sent as is and restored by RdepPacketParser on
        /// receive.
        /// </summary>
        public byte MessageType {
            get { return header.MinorType; }
            set { header.MinorType = value; }
        }

        #region IPacket 成员

        public override BinaryHeader Header {
            get { return header; }
        }

        PacketHeader IPacket.Header {
            get { return this.Header; }
        }

        public override BinaryBody Body {
            get { return body; }
            set { body = value; }
        }

        IPacketBody IPacket.Body {
            get { return this.Body; }
        }

        #endregion

        /// <summary>
        /// Shows MessageType under the label MessageVersion, together with the body length.
        /// </summary>
        public override string ToString() {
            return string.Format("[BinaryPacket MessageVersion={0}, DataByteCount={1}]", this.MessageType, this.Body.ByteCount);
        }
    }

}
