/*
 * Holds one block of an open file and decodes it to text. Setting ReadBgnSeek to a block index
 * seeks to that block and reads it into a reused buffer, and Length records how many bytes were
 * read. Text decodes the block on its own, and GetText decodes it through a decoder the caller
 * passes.
 */
using System;
using System.IO;
using System.Text;

namespace Com.Zenvelin.OpenFile
{
    class Bytes
    {
        private FileStream _readStream = null;
        private System.Text.Encoding _encoding = null;

        /// <summary>
        /// Block size in bytes, so block index n starts at byte n * 1024.
        /// </summary>
        public const int blockCount = 1024;

        public string Text
        {
            get
            {
                return _encoding.GetString(readBuffer, 0, this.Length);
            }
        }

        /// <summary>
        /// The block's text when the blocks before it went through the same decoder, which
        /// carries a character split at a block edge on into this block.
        /// </summary>
        public string GetText(Decoder decoder)
        {
            var chars = new char[decoder.GetCharCount(readBuffer, 0, this.Length)];
            decoder.GetChars(readBuffer, 0, this.Length, chars, 0);
            return new string(chars);
        }

        private long readBgnSeek = -1;
        public long ReadBgnSeek
        {
            get
            {
                return readBgnSeek;
            }
            set
            {
                // Setting the current index again does nothing, so the block is not reread, and a
                // negative index is stored without reading anything.
                if (readBgnSeek != value)
                {
                    readBgnSeek = value;
                    if (readBgnSeek >= 0)
                    {
                        // For example, index 3 seeks to byte 3072.
                        _readStream.Seek(readBgnSeek * blockCount, SeekOrigin.Begin);
                        Array.Clear(readBuffer, 0, readBuffer.Length);
                        // Near the end of the file this can be less than 1024, and only that many
                        // bytes are decoded.
                        Length = _readStream.Read(readBuffer, 0, blockCount);
                    }
                }
            }
        }

        private byte[] readBuffer = null;
        private int length = 0;
        public int Length
        {
            get
            {
                return length;
            }
            private set
            {
                length = value;
            }
        }

        public Bytes()
        {
            readBuffer = new byte[1025];
        }
        public Bytes(FileStream readStream, System.Text.Encoding encoding) : this()
        {
            _readStream = readStream;
            _encoding = encoding;
        }
    }
}
