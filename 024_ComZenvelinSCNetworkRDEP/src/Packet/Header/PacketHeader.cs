/*
 * Fixed 4-byte header: flag 0xFF, encrypted unit count, major type, minor type. All four are held
 * in one array and written verbatim. Subclasses fix the major type in their constructor.
 * RdepPacketParser builds a type code from the first and third bytes and later restores the other
 * two.
 */
using System;
using System.IO;

using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.IO;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header {
    /// <summary>
    /// 数据包的头，占4个字节
    /// 依次为：
    ///   标志：1个字节，用于确定是不是一个RDEP的数据包，固定值255
    ///   数据包加密长度：1个字节，如果该值不为0时，它表示整个数据包被加密后的总字节数除以16的结果，加密仅针对包体，头部（包含自己）、包体长度域不会被加密
    ///   大类型：于描述数据包的分类
    ///   小类型：同样用于描述数据包的分类，但细分了更小具体的类别
    /// </summary>
    public abstract class PacketHeader : IMessage {
        public const int CryptoLengthScale = 16;
        public const int ByteCount = 4;

        private readonly byte[] bytes;

        /// <summary>
        /// 创建新的PacketHeader实例
        /// </summary>
        /// <param name="majorType">大类型</param>
        protected PacketHeader(byte majorType) {
            this.bytes = new byte[ByteCount];
            bytes[0] = 0xff;
            bytes[2] = majorType;
        }

        /// <summary>
        /// 创建新的PacketHeader实例
        /// </summary>
        /// <param name="majorType">大类型</param>
        /// <param name="minorType">小类型</param>
        protected PacketHeader(byte majorType, byte minorType) : this(majorType) {
            bytes[3] = minorType;
        }

        /// <summary>
        /// 获得或设置数据包的加密长度，它等于加密后的总长度除以16后向上取整的结果
        /// </summary>
        public byte EncryptByteCount {
            get { return bytes[1]; }
            set {
                // Limited to 0..127, so at most 127 * 16 = 2032 encrypted bytes can be announced;
                // larger values throw ArgumentOutOfRangeException.
                if (value > 127)
                    throw new ArgumentOutOfRangeException();

                bytes[1] = value;
            }
        }

        /// <summary>
        /// Declared protected internal so RdepPacketParser, in the same assembly, can copy a
        /// received minor byte in.
        /// </summary>
        protected internal byte MinorType {
            get { return bytes[3]; }
            set { bytes[3] = value; }
        }

        public void WriteTo(Stream stream) {
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Always 4, whatever the content.
        /// </summary>
        int IMessage.ByteCount {
            get { return PacketHeader.ByteCount; }
        }

    }

}
