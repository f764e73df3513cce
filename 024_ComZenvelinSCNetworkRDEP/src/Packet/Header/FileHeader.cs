/*
 * Header for file packets: major type 1, with the FilePacketType kept in the minor byte.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header {
    /// <summary>
    /// 文件数据包的头部
    /// </summary>
    public class FileHeader : PacketHeader {

        /// <summary>
        /// 创建新的FileHeader实例
        /// </summary>
        public FileHeader() : base(1) { }

        public FileHeader(FilePacketType type) : base(1, Convert.ToByte(type)) { }

        /// <summary>
        /// 获得或设置文件数据包的类型
        /// </summary>
        public FilePacketType PacketType {
            get { return (FilePacketType)this.MinorType; }
            // Convert.ToByte throws OverflowException for a type value outside 0 to 255.
            set { this.MinorType = Convert.ToByte(value); }
        }
    }

}
