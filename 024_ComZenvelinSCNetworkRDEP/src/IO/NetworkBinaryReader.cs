/*
 * Reads big-endian values from a stream. Fixed-size numbers go through FillMyBuffer into one
 * reused eight-byte buffer. On little-endian hosts the bytes are reversed before BitConverter
 * decodes them. Raw arrays and strings are read into fresh arrays instead. A stream that ends
 * before a value is complete raises EndOfStreamException rather than returning partial data.
 */
using System;
using System.IO;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP.IO
{

    public class NetworkBinaryReader : IDisposable
    {
        protected Stream stream;
        protected Encoding encoding;
        protected bool leaveOpen;
        /// <summary>
        /// Eight bytes fits the widest fixed type read here (double, long, ulong). Each call
        /// overwrites it from index 0.
        /// </summary>
        protected readonly byte[] buffer = new byte[8];

        public NetworkBinaryReader(Stream input, Encoding encoding, bool leaveOpen)
        {
            stream = input;
            this.encoding = encoding;
            this.leaveOpen = leaveOpen;
        }

        public NetworkBinaryReader(Stream input, Encoding encoding) : this(input, encoding, false)
        {
        }

        public NetworkBinaryReader(Stream input) : this(input, Settings.DefaultEncoding, false)
        {
        }

        /// <summary>
        /// stream stays null, so any read throws until a subclass assigns it. leaveOpen is true, so
        /// disposing never closes a stream assigned later.
        /// </summary>
        public NetworkBinaryReader(Encoding encoding)
        {
            this.encoding = encoding;
            leaveOpen = true;
        }

        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// The stream is closed only when not left open, but the reference is cleared either way.
        /// After disposal, any read fails on the null stream.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !leaveOpen && stream != null) stream.Close();
            stream = null;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDisposable Members

        public virtual byte ReadByte()
        {
            FillMyBuffer(1);
            return buffer[0];
        }

        public virtual byte[] ReadBytes(int numBytes)
        {
            // A negative count throws OverflowException when the array is allocated.
            var result = new byte[numBytes];
            var numOfBytesToRead = numBytes;
            var numBytesRead = 0;
            // Stream.Read may return fewer bytes than asked, so this loops until the count is met.
            // A zero-length request does not call Read and returns an empty array.
            while (numOfBytesToRead > 0)
            {
                var n = stream.Read(result, numBytesRead, numOfBytesToRead);
                if (n == 0) throw new EndOfStreamException("Attempted to read past the end of the stream.");
                numBytesRead += n;
                numOfBytesToRead -= n;
            }
            return result;
        }

        public virtual string ReadString(int numBytes)
        {
            // numBytes counts bytes, not characters, so a multi-byte encoding returns fewer
            // characters than requested.
            return encoding.GetString(ReadBytes(numBytes));
        }

        public virtual double ReadDouble()
        {
            FillMyBuffer(8);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 8);
            return BitConverter.ToDouble(buffer, 0);
        }

        public virtual short ReadInt16()
        {
            FillMyBuffer(2);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 2);
            return BitConverter.ToInt16(buffer, 0);
        }

        public virtual int ReadInt32()
        {
            FillMyBuffer(4);
            // Example: wire bytes 00 00 00 01 become 01 00 00 00 on a little-endian host, and
            // ToInt32 returns 1.
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 4);
            return BitConverter.ToInt32(buffer, 0);
        }

        public virtual long ReadInt64()
        {
            FillMyBuffer(8);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 8);
            return BitConverter.ToInt64(buffer, 0);
        }

        public virtual float ReadSingle()
        {
            FillMyBuffer(4);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 4);
            return BitConverter.ToSingle(buffer, 0);
        }

        public virtual ushort ReadUInt16()
        {
            FillMyBuffer(2);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 2);
            return BitConverter.ToUInt16(buffer, 0);
        }

        public virtual uint ReadUInt32()
        {
            FillMyBuffer(4);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 4);
            return BitConverter.ToUInt32(buffer, 0);
        }

        public virtual ulong ReadUInt64()
        {
            FillMyBuffer(8);
            if (BitConverter.IsLittleEndian) Array.Reverse(buffer, 0, 8);
            return BitConverter.ToUInt64(buffer, 0);
        }

        public virtual DateTime ReadDate()
        {
            // The Int64 is a millisecond offset from Settings.BaseDate, and a negative value gives
            // an earlier date. AddMilliseconds throws ArgumentOutOfRangeException if the result
            // falls outside the DateTime range.
            return Settings.BaseDate.AddMilliseconds(ReadInt64());
        }

        /// <summary>
        /// numBytes must be between 1 and 8 to fit buffer. A single byte uses Stream.ReadByte,
        /// where -1 means end of stream. Larger reads loop because Read may return fewer bytes than
        /// requested. Example: for four bytes, a Read returning 3 is followed by a Read for 1 at
        /// offset 3.
        /// </summary>
        private void FillMyBuffer(int numBytes)
        {
            var numOfBytesToRead = 0;
            var n = 0;
            if (numBytes == 1)
            {
                n = stream.ReadByte();
                if (n == -1) throw new EndOfStreamException("Attempted to read past the end of the stream.");
                buffer[0] = (byte)n;
            }
            else
            {
                do
                {
                    n = stream.Read(buffer, numOfBytesToRead, numBytes - numOfBytesToRead);
                    if (n == 0) throw new EndOfStreamException("Attempted to read past the end of the stream.");
                    numOfBytesToRead += n;
                } while (numOfBytesToRead < numBytes);
            }
        }
    }
}
