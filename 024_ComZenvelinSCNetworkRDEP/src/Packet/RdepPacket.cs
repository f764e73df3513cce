/*
 * Generic base for concrete packets, giving them a typed header and body plus shared size and
 * serialization logic. AllowEncrypt defaults to true.
 */
using System.IO;

using Com.Zenvelin.SC.Network.RDEP.IO;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    public abstract class RdepPacket<H, B> where H : PacketHeader where B : IPacketBody {

        /// <summary>
        /// 数据包的头部
        /// </summary>
        public abstract H Header { get; }

        /// <summary>
        /// 数据包的包体
        /// </summary>
        public abstract B Body { get; set; }

        #region IMessage 成员
        /// <summary>
        /// 消息是否允许被加密
        /// </summary>
        public virtual bool AllowEncrypt {
            get { return true; }
        }

        /// <summary>
        /// 获得整个数据包的字节数
        /// </summary>
        public int ByteCount {
            get {
                // Header, Int32 length field, then body: a 10-byte body gives 4 + 4 + 10 = 18.
                return PacketHeader.ByteCount + sizeof(int) + this.Body.ByteCount;
            }
        }

        /// <summary>
        /// 将数据包写入指定的流
        /// </summary>
        /// <param name="stream"></param>
        public virtual void WriteTo(Stream stream) {
            // The wire order is header, body length, body, which is the order Communicator.Receive
            // reads them in.
            this.Header.WriteTo(stream);
            using (NetworkBinaryWriter writer = new NetworkBinaryWriter(stream, Settings.DefaultEncoding, true)) {
                writer.Write(this.Body.ByteCount);
            }
            this.Body.WriteTo(stream);
        }

        #endregion
    }

}
