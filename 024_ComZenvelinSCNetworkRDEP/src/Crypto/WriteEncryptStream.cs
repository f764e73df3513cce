/*
 * Write-only stream wrapper that buffers the first encryptLength bytes written, encrypts them as
 * one final block, and passes every later byte to the wrapped stream unencrypted. Wrap must be
 * called before writing; it resets the wrapper for a new stream and reuses the internal buffer.
 * When the prefix is encrypted, the Encrypted event fires before the ciphertext reaches the
 * wrapped stream. ChangedSize then reports how much longer the ciphertext is than the plaintext
 * prefix.
 */
using System;
using System.Security.Cryptography;
using System.IO;
namespace Com.Zenvelin.SC.Network.RDEP.Crypto
{
    public class WriteEncryptStream : Stream
    {
        protected ICryptoTransform encryptor;
        protected Stream baseStream;
        /// <summary>
        /// Number of leading bytes to encrypt, set by Wrap.
        /// </summary>
        protected int encryptLength;
        protected MemoryStream ms;

        /// <summary>
        /// Ciphertext length minus encryptLength, meaningful only once hasEncrypted is true.
        /// </summary>
        protected int changedSize = 0;
        protected bool hasEncrypted = false;

        public WriteEncryptStream(ICryptoTransform encryptor)
        {
            if (encryptor == null)
            {
                throw new ArgumentNullException();
            }
            this.encryptor = encryptor;
        }

        public WriteEncryptStream(ICryptoTransform encryptor, Stream stream, int encryptLength)
            : this(encryptor)
        {
            Wrap(stream, encryptLength);
        }

        internal Stream BaseStream
        {
            get { return baseStream; }
        }

        /// <summary>
        /// Throws until the prefix has been encrypted, so an Encrypted handler can read it but
        /// earlier callers cannot.
        /// </summary>
        public int ChangedSize
        {
            get
            {
                if (!hasEncrypted) throw new InvalidOperationException();
                return changedSize;
            }
        }

        public event EventHandler Encrypted;

        protected void OnEncrypted(EventArgs e)
        {
            if (Encrypted != null)
            {
                Encrypted(this, e);
            }
        }

        /// <summary>
        /// Resets the size and encryption state so one instance can wrap successive streams.
        /// </summary>
        public void Wrap(Stream stream, int encryptLength)
        {
            if (stream == null)
            {
                throw new ArgumentNullException();
            }
            baseStream = stream;
            this.encryptLength = encryptLength;
            changedSize = 0;
            hasEncrypted = false;

            if (ms == null)
            {
                ms = new MemoryStream();
            }
            else
            {
                ms.SetLength(0);
            }
        }

        #region Stream 实现
        public override bool CanRead
        {
            get { return baseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return baseStream.CanWrite; }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (ms != null)
            {
                ms.Dispose();
            }
            ms = null;
            baseStream = null;
            base.Dispose(disposing);
        }

        public override void Flush()
        {
            baseStream.Flush();
        }


        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }


        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (baseStream == null) throw new InvalidOperationException();
            int writeLength = 0;
            if (!hasEncrypted)
            {
                // Takes only what still fits in the prefix. For example, with encryptLength 16 and
                // 10 bytes already buffered, a 20-byte write buffers 6, encrypts, and then passes
                // the remaining 14 through from offset+6.
                writeLength = Math.Min(encryptLength - (int)ms.Length, count);
                ms.Write(buffer, offset, writeLength);
                if (ms.Length == encryptLength)
                {
                    byte[] data = encryptor.TransformFinalBlock(ms.ToArray(), 0, encryptLength);
                    // Padding can make the ciphertext longer than encryptLength; the growth is
                    // recorded before the event fires.
                    changedSize = data.Length - encryptLength;
                    hasEncrypted = true;
                    OnEncrypted(EventArgs.Empty);
                    baseStream.Write(data, 0, data.Length);
                }

                // Either every byte went into the buffer, or the prefix is not yet full.
                if (writeLength == count) return;
            }

            baseStream.Write(buffer, offset + writeLength, count - writeLength);
        }
        #endregion
    }
}
