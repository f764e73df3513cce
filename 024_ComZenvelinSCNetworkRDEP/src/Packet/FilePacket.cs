/*
 * Packet with major type 1 whose FileBody holds file content. Its minor byte is the
 * FilePacketType, and Dispose and both SaveFile overloads hand their work to the body.
 */
using System;
using System.IO;

using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    /// <summary>
    /// 文件数据包
    /// </summary>
    public class FilePacket : RdepPacket<FileHeader, FileBody>, IPacket, IDisposable {

        private FileHeader header = new FileHeader();
        private FileBody body = new FileBody();

        /// <summary>
        /// 创建新的FilePacket实例
        /// </summary>
        public FilePacket() { }

        /// <summary>
        /// 创建新的FilePacket实例
        /// </summary>
        public FilePacket(FilePacketType packetType)
            : this() {
            // Stored in the header's minor byte via FileHeader.PacketType.
            this.header.PacketType = packetType;
        }

        #region IPacket 成员

        public override FileHeader Header {
            get { return header; }
        }

        PacketHeader IPacket.Header {
            get { return this.Header; }
        }

        /// <summary>
        /// The setter swaps the body that Receive loads into; Dispose then affects only the new
        /// one.
        /// </summary>
        public override FileBody Body {
            get { return body; }
            set { body = value; }
        }

        IPacketBody IPacket.Body {
            get { return this.Body; }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Forwards to FileBody.Dispose. Receive may have given that body a TempFilePath.
        /// </summary>
        public void Dispose() {
            this.body.Dispose();
        }

        #endregion

        public void SaveFile(string filepath) {
            this.body.SaveFileDataTo(filepath);
        }

        public void SaveFile(Stream stream) {
            this.body.SaveFileDataTo(stream);
        }

        public override string ToString() {
            return string.Format("[FilePacket Body={0}]", this.body);
        }
    }

}
