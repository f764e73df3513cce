/*
 * Presents a window of a file as a stream: BgnPosition is where the window starts in the file and
 * PartSize is its length. Length, Position, Read and Seek are overridden so callers see positions
 * from 0 to PartSize and cannot read past the window. SeekHome and the BgnPosition setter move the
 * file pointer directly. Both values start at 0, so Read returns no bytes until PartSize is set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using log4net;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    /// <summary>
    /// 非分片流
    /// 主要负责返回分片请求的流
    /// </summary>
    internal class PartialStream : FileStream
    {
        private readonly static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private long bgnPosition;
        /// <summary>
        /// Changing the value moves the file pointer forward by the new value from wherever it is
        /// now; on a fresh stream at 0, setting 4096 lands it at byte 4096.
        /// </summary>
        public long BgnPosition
        {
            get
            {
                return bgnPosition;
            }
            set
            {
                if (value != bgnPosition)
                {
                    bgnPosition = value;
                    base.Seek(bgnPosition, SeekOrigin.Current);
                }
            }
        }
        private long partSize;

        public long PartSize
        {
            get
            {
                return partSize;
            }
            set
            {
                partSize = value;
            }
        }

        public override Int64 Length
        {
            get
            {
                // The last part of a file may be shorter than PartSize: a file length of
                // 10,000,000 with BgnPosition 8,388,608 gives 1,611,392, which is below a PartSize
                // of 4,194,304.
                Int64 l = base.Length - BgnPosition;
                if (l > PartSize)
                {
                    l = PartSize;
                }
                return l;
            }
        }

        public override Int64 Position
        {
            get
            {
                return base.Position - BgnPosition;
            }
            set
            {
                ///设置读取开始的位置【BgnPosition】
                //移动流的位置
                base.Position = BgnPosition + value;
            }
        }
        [SecuritySafeCritical]
        public PartialStream(String path, FileMode mode) : base(path, mode) { }
        [SecuritySafeCritical]
        public PartialStream(String path, FileMode mode, FileAccess access) : base(path, mode, access) { }

        /// <summary>
        /// The Read Method Can return the pointed part of the file
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override Int32 Read(byte[] buffer, Int32 offset, Int32 count)
        {
            try
            {
                // Caps the read at what is left in the part: with PartSize 1000, Position 900 and
                // count 4096, it reads 100 bytes. A Position past PartSize makes the value
                // negative, and the method returns 0.
                int curPartCount = count < PartSize - Position ? count : Convert.ToInt32(PartSize - Position);
                if (curPartCount < 0)
                {
                    return 0;
                }
                return base.Read(buffer, offset, curPartCount);
            }
            catch (Exception ex)
            {
                ex.WriteToConsoleLine();
                log.Error("PartialStream Read",ex);
                throw;
            }
        }

        /// <summary>
        /// SeekOrigin.Begin = offset + BgnPosition
        /// </summary>
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            Int64 seek = 0;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    seek = BgnPosition + offset;
                    break;
                case SeekOrigin.Current:
                    // Unlike Begin and End, this adds the offset to the absolute file position;
                    // the result is then clamped to the window.
                    seek = base.Position + offset;
                    break;
                case SeekOrigin.End:
                    seek = BgnPosition + PartSize + offset;
                    break;
            }
            ///不允许越界
            //超出左边界归为左边界BgnPosition
            if (seek < BgnPosition)
            {
                seek = BgnPosition;
            }
            //超出右边界归为PartSize+BgnPosition
            else if (seek > BgnPosition + PartSize)
            {
                seek = BgnPosition + PartSize;
            }
            base.Position = seek;
            // With BgnPosition 1000 and PartSize 500, Seek(600, Begin) computes 1600, clamps it to
            // 1500, and returns the relative value 500.
            return Position;
        }

        /// <summary>
        /// 回到指针开始读取位置
        /// </summary>
        /// <param name="offset"></param>
        public void SeekHome(Int64 offset = 0)
        {
            // This bypasses the window: the offset counts from the start of the file, so the
            // default of 0 goes to byte 0 of the file, not to BgnPosition.
            base.Seek(offset, SeekOrigin.Begin);
        }
    }
}
