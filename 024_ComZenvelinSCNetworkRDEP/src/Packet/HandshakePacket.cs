/*
 * Handshake packet with major type 0 whose minor byte is the HandshakeType. Changing the type
 * drops the current body, and Body creates a fresh HandshakeBody on demand. Only handshake types
 * numerically above ReverseHandshake20 may be encrypted by Communicator.Send.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

using System.Security.Cryptography;
using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    /// <summary>
    /// 用于表示握手包
    /// </summary>
    public class HandshakePacket : RdepPacket<HandshakeHeader, HandshakeBody>, IPacket {

        /// <summary>
        /// 创建新的HandshakePacket实例
        /// </summary>
        public HandshakePacket() { }

        /// <summary>
        /// 创建新的HandshakePacket实例
        /// </summary>
        /// <param name="type">握手包的类型</param>
        public HandshakePacket(HandshakeType type) {
            // This works in the constructor because field initializers, including header's, run
            // before any constructor body.
            this.HandshakeType = type;
        }

        private HandshakeHeader header = new HandshakeHeader();

        /// <summary>
        /// 获得或设置握手包的类型
        /// </summary>
        public HandshakeType HandshakeType {
            get { return header.HandshakeType; }
            set {
                header.HandshakeType = value;
                // Discards the body so the next Body read starts empty for the new type.
                body = null;
            }
        }


        public override bool AllowEncrypt {
            get {
                // Compares the enum numerically, so ReverseHandshake20 and every value below it go
                // out unencrypted.
                return this.header.HandshakeType > HandshakeType.ReverseHandshake20;
            }
        }

        #region IPacket 成员

        public override HandshakeHeader Header {
            get {
                return header;
            }
        }

        PacketHeader IPacket.Header {
            get { return this.Header; }
        }

        private HandshakeBody body;
        public override HandshakeBody Body {
            get {
                if (body == null) {
                    body = new HandshakeBody();
                }
                return body;
            }
            set { body = value; }
        }

        IPacketBody IPacket.Body {
            get { return this.Body; }
        }

        #endregion
    }

}
