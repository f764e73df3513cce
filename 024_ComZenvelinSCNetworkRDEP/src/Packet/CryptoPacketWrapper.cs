/*
 * Wraps a packet so Send can write it with cryptoLength body bytes passed through an encryptor.
 * WriteTo streams the body into a WriteEncryptStream. When that stream raises Encrypted, the
 * handler writes the header, carrying the encrypted unit count, and the adjusted body length
 * straight to the base stream, then records the total size.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.IO;

using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    /// <summary>
    /// This mark keeps RdepPacketParser from ever registering the wrapper as a receivable type.
    /// </summary>
    [PacketParserIgnore]
    public class CryptoPacketWrapper : IPacket {

        protected IPacket basePacket;
        protected ICryptoTransform ct;
        protected int cryptoLength;

        /// <summary>
        /// Stays -1 until the Encrypted handler runs, so ByteCount throws InvalidOperationException
        /// before a write.
        /// </summary>
        private int byteCount = -1;

        public CryptoPacketWrapper(IPacket p, ICryptoTransform ct, int cryptoLength) {
            if (p == null) throw new ArgumentNullException();
            this.basePacket = p;
            this.ct = ct;
            this.cryptoLength = cryptoLength;
        }

        /// <summary>
        /// Always false, so Send never wraps a wrapper again.
        /// </summary>
        public bool AllowEncrypt { get { return false; } }
        public int ByteCount {
            get {
                if (byteCount < 0)
                    throw new InvalidOperationException();

                return byteCount;
            }
        }

        public PacketHeader Header {
            get { return this.basePacket.Header; }
        }

        public IPacketBody Body {
            get { return this.basePacket.Body; }
        }

        public void WriteTo(Stream stream) {
            using (WriteEncryptStream ws = new WriteEncryptStream(ct, stream, this.cryptoLength)) {
                ws.Encrypted += new EventHandler(BufferedEncryptStream_Encrypted);
                basePacket.Body.WriteTo(ws);
            }
        }

        void BufferedEncryptStream_Encrypted(object sender, EventArgs e) {
            WriteEncryptStream ws = (WriteEncryptStream)sender;
            // Unsubscribes so the header and length are written only once per stream.
            ws.Encrypted -= new EventHandler(BufferedEncryptStream_Encrypted);
            // cryptoLength plus ChangedSize must be a whole number of 16-byte units. For example,
            // 63 + 1 = 64 gives 4, while 63 + 0 throws RdepException.
            if ((cryptoLength + ws.ChangedSize) % PacketHeader.CryptoLengthScale != 0)
                throw new RdepException(string.Format("加密后的数据长度不是{0}的整数倍", PacketHeader.CryptoLengthScale));

            this.basePacket.Header.EncryptByteCount = (byte)((this.cryptoLength + ws.ChangedSize) / PacketHeader.CryptoLengthScale);
            this.basePacket.Header.WriteTo(ws.BaseStream);
            // Reset to 0 so the caller's packet is left unmarked and Send will treat it as
            // unencrypted next time.
            this.basePacket.Header.EncryptByteCount = 0;

            // Header (4) + Int32 length (4) + body bytes + ChangedSize.
            this.byteCount = PacketHeader.ByteCount + sizeof(int) + this.basePacket.Body.ByteCount + ws.ChangedSize;

            using (NetworkBinaryWriter writer = new NetworkBinaryWriter(ws.BaseStream, Settings.DefaultEncoding, true)) {
                writer.Write(this.basePacket.Body.ByteCount + ws.ChangedSize);
            }
        }

    }

}
