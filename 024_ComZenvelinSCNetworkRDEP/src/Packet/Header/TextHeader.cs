/*
 * Header for text packets: major type 0x7f, with the TextType kept in the minor byte.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header {
    /// <summary>
    /// 文本包的头部
    /// </summary>
    public class TextHeader : PacketHeader {

        /// <summary>
        /// 创建新的TextHeader实例
        /// </summary>
        public TextHeader() : base(0x7f) { }

        /// <summary>
        /// 创建新的TextHeader实例
        /// </summary>
        public TextHeader(TextType type) : this() {
            this.TextType = type;
        }

        /// <summary>
        /// 获得或设置文本数据包的类别
        /// </summary>
        public TextType TextType {
            get { return (TextType)this.MinorType; }
            // Convert.ToByte throws OverflowException when the enum value is outside 0 to 255.
            set { this.MinorType = Convert.ToByte(value); }
        }
    }

}
