/*
 * Sends and receives RDEP packets over one stream. Receive reads the 4-byte header, asks
 * RdepPacketParser for a matching packet, and reads the Int32 body length. It then lets the packet
 * body load itself, through a ReadDecryptStream when the header reports encrypted bytes and a
 * Decryptor is set. Send writes a packet directly, or wraps it in CryptoPacketWrapper when an
 * Encryptor applies. Send and Receive each check the shared disposed flag and throw
 * ObjectDisposedException after Close or Dispose.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;

using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.IO;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
namespace Com.Zenvelin.SC.Network.RDEP {
    public class Communicator : IDisposable {

        private Stream stream;
        private bool streamOwner;
        /// <summary>
        /// These are two independent lock objects, so one thread can block in Receive while another
        /// sends; calls of the same kind wait for each other.
        /// </summary>
        private readonly byte[] sendLocker = new byte[0];
        private readonly byte[] receiveLocker = new byte[0];
        private bool disposed = false;

        /// <summary>
        /// Caps how many body bytes Send hands to CryptoPacketWrapper for encryption; zero or a
        /// negative value turns encryption off in Send.
        /// </summary>
        private int maxEnryptoSize = 63;
        /// <summary>
        /// A file body longer than this (20 * 1024 * 1024 = 20,971,520 bytes) is given a temp file
        /// path during Receive.
        /// </summary>
        private int minimizTempFileSize = 1024 * 1024 * 20;

        public Communicator(Stream stream, bool owner) {
            this.stream = stream;
            this.streamOwner = owner;
        }

        public ICryptoTransform Decryptor { get; set; }
        public ICryptoTransform Encryptor { get; set; }

        public int MaxEncryptoSize {
            get { return maxEnryptoSize; }
            set { maxEnryptoSize = value; }
        }

        public int MinimizTempFileSize {
            get { return minimizTempFileSize; }
            set {
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                minimizTempFileSize = value;
            }
        }


        /// <summary>
        /// Raised from Receive, under the receive lock, when an incoming file body exceeds
        /// MinimizTempFileSize; a handler may set FilePath to choose where it goes.
        /// </summary>
        public event Packet.PacketTempFileEventHandle RequestTempFile;
        protected virtual void OnRequestTempFile(Packet.PacketTempFileEventArgs e) {
            if (RequestTempFile != null)
                RequestTempFile(this, e);
        }

        public event EventHandler Closed;
        protected virtual void OnClosed(EventArgs e) {
            if (Closed != null)
                Closed(this, e);
        }

        public void Close() {
            this.Dispose(true);
        }

        /// <summary>
        /// Runs once: the disposed flag makes repeated calls return at once. Closed is raised while
        /// the stream reference is still set. The stream is closed only when this instance owns it,
        /// but the reference is dropped either way.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposed)
                return;
            disposed = true;

            OnClosed(EventArgs.Empty);
            if (this.streamOwner) {
                stream.Close();
                stream.Dispose();
                this.streamOwner = false;
            }
            stream = null;
        }


        #region IDisposable 成员

        public void Dispose() {
            this.Dispose(true);
        }

        #endregion

        public IPacket Receive() {
            lock (receiveLocker) {

                if (disposed)
                    throw new ObjectDisposedException(this.GetType().Name);
                NetworkBinaryReader reader = null;
                try {
                    reader = new NetworkBinaryReader(this.stream, Settings.DefaultEncoding, true);
                    byte[] headerBytes = reader.ReadBytes(PacketHeader.ByteCount);
                    // This is a sliding-window resync. When the 4 bytes form no known header, the
                    // first byte is dropped and one more is read, until a match appears or the
                    // instance is disposed. Example: 00 FF 00 00 fails, then FF 00 00 plus the
                    // next byte is tried.
                    while (!disposed) {

                        IPacket packet = RdepPacketParser.TryParse(headerBytes);
                        if (packet == null) {
                            Array.Copy(headerBytes, 1, headerBytes, 0, headerBytes.Length - 1);
                            headerBytes[headerBytes.Length - 1] = reader.ReadByte();

                            continue;
                        }

                        // The body length follows the header. A negative value is treated as a
                        // protocol error rather than resynced.
                        int count = reader.ReadInt32();
                        if (count < 0)
                            throw new RdepException("数据包长度无效");

                        // temp file
                        FileBody fileBody = packet.Body as FileBody;
                        if (fileBody != null) {
                            // Only file bodies strictly larger than the threshold get a temp path.
                            // A handler's FilePath wins; otherwise the system temp file name is
                            // used.
                            if (count > minimizTempFileSize) {
                                PacketTempFileEventArgs eventArgs = new PacketTempFileEventArgs(count);
                                OnRequestTempFile(eventArgs);
                                if (eventArgs.FilePath != null) {
                                    fileBody.TempFilePath = eventArgs.FilePath;
                                } else {
                                    fileBody.TempFilePath = Path.GetTempFileName();
                                }
                            }
                        }

                        // EncryptByteCount counts 16-byte units, so a header byte of 4 means 64
                        // bytes are read through the decryptor. The length passed to the body is
                        // adjusted by the stream's ChangedSize.
                        if (Decryptor != null && packet.Header.EncryptByteCount > 0) {
                            ReadDecryptStream ds = ReadDecryptStream.Create(this.stream,
                                packet.Header.EncryptByteCount * PacketHeader.CryptoLengthScale, this.Decryptor);
                            packet.Body.LoadFrom(ds, count + ds.ChangedSize);
                        } else {

                            packet.Body.LoadFrom(this.stream, count);
                        }

                        return packet;
                    }
                } finally {
                    if (reader != null) {
                        reader.Close();
                        reader = null;
                    }
                }

                // This is reached only if the instance was disposed while resyncing.
                return null;

            }
        }

        public void Send(IPacket packet) {
            if (packet == null)
                throw new ArgumentNullException();

            lock (sendLocker) {
                if (disposed)
                    throw new ObjectDisposedException(this.GetType().Name);

                // Packets already marked encrypted, or that refuse encryption, go out unchanged.
                // Example: with MaxEncryptoSize 63, a 200-byte body is wrapped with cryptoLength
                // 63, and a 10-byte body with 10.
                if (this.Encryptor != null && maxEnryptoSize > 0 && packet.AllowEncrypt && packet.Header.EncryptByteCount == 0) {
                    CryptoPacketWrapper wrappedPacket = new CryptoPacketWrapper(packet, this.Encryptor, Math.Min(maxEnryptoSize, packet.Body.ByteCount));
                    wrappedPacket.WriteTo(this.stream);

                } else {
                    packet.WriteTo(this.stream);
                }
            }
        }


    }

}
