/*
 * Packet with major type 0x7f whose TextBody holds text; the constructor overload stores a
 * TextType in the minor byte.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    /// <summary>
    /// 文本包
    /// </summary>
    public class TextPacket : RdepPacket<TextHeader, TextBody>, IPacket {

        private TextHeader header = new TextHeader();
        private TextBody body = new TextBody();

        /// <summary>
        /// 创建新的TextPacket实例
        /// </summary>
        public TextPacket() { }

        /// <summary>
        /// 创建新的TextPacket实例
        /// </summary>
        public TextPacket(TextType type) : this() {
            this.header.TextType = type;
        }

        #region IPacket 成员

        public override TextHeader Header {
            get { return header; }
        }

        PacketHeader IPacket.Header {
            get { return this.Header; }
        }

        public override TextBody Body {
            get { return body; }
            set { body = value; }
        }

        IPacketBody IPacket.Body {
            get { return this.Body; }
        }

        #endregion

        /// <summary>
        /// Formats with the body's own ToString.
        /// </summary>
        public override string ToString() {
            return string.Format("[TextPacket Body={0}]", this.body);
        }
    }

}
