/*
 * Anything serializable to a stream that can report its serialized size beforehand.
 */
using System.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public interface IMessage
    {
        /// <summary>
        /// 序列化后的字节数量
        /// </summary>
        int ByteCount { get; }

        void WriteTo(Stream stream);
    }
}
