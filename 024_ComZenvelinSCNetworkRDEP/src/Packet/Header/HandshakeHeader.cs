/*
 * Header for handshakes: major type 0, with the HandshakeType stored in the minor byte.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header {
    /// <summary>
    /// 握手包的头部
    /// </summary>
    public class HandshakeHeader : PacketHeader {

        /// <summary>
        /// 创建新的HandshakeHeader实例
        /// </summary>
        public HandshakeHeader() : base(0) { }

        /// <summary>
        /// 创建新的HandshakeHeader实例
        /// </summary>
        /// <param name="type"></param>
        public HandshakeHeader(HandshakeType type) : this() {
            this.HandshakeType = type;
        }

        /// <summary>
        /// 获得或设置握手包的类型
        /// </summary>
        public HandshakeType HandshakeType {
            get { return (HandshakeType)this.MinorType; }
            // Convert.ToByte throws OverflowException if the enum value doesn't fit in a byte;
            // reading casts the byte back.
            set { this.MinorType = Convert.ToByte(value); }
        }
    }
}
