/*
 * Base body that keeps its content in one byte array. It reads that array from a stream in growing
 * chunks and writes it back unchanged.
 */
using System;
using System.IO;
using Com.Zenvelin.SC.Network.RDEP.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body {
    /// <summary>
    /// 数据包的包体
    /// </summary>
    public abstract class PacketBody : IPacketBody {
        protected byte[] bytes;

        #region IPacketBody 成员

        public virtual int ByteCount {
            get {
                return bytes == null ? 0 : this.bytes.Length;
            }
        }

        public virtual void LoadFrom(Stream stream, int count) {
            if (count < 0)
                throw new ArgumentOutOfRangeException("count");

            byte[] buffer;
            // An existing array of exactly the requested length is refilled in place, so holders
            // of that array see the new data. Otherwise reading starts with at most 81920 bytes.
            if (this.bytes != null && this.bytes.Length == count) {
                buffer = this.bytes;
            } else {
                buffer = new byte[Math.Min(count, 81920)];
            }

            int readed = 0;
            while (readed < count) {
                // A full buffer doubles, capped at count. For 200000 bytes the sizes go 81920,
                // 163840, 200000.
                if (readed == buffer.Length) {
                    Array.Resize(ref buffer, (int)Math.Min((long)count, (long)buffer.Length * 2));
                }
                int temp = stream.Read(buffer, readed, buffer.Length - readed);
                // End of stream stops reading early, and the array is then trimmed to the bytes
                // actually read. A count of 0 leaves an empty array.
                if (temp == 0) {
                    break;
                }
                readed += temp;
            }

            if (readed != buffer.Length) {
                Array.Resize(ref buffer, readed);
            }
            this.bytes = buffer;
        }

        public virtual void WriteTo(Stream stream) {
            if (this.bytes != null && this.bytes.Length != 0) {
                stream.Write(this.bytes, 0, this.bytes.Length);
            }
        }

        #endregion
    }

}
