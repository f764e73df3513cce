/*
 * Hands out fixed-size slices of one byte array to SocketAsyncEventArgs, one slice per call, in
 * order. InitBuffer must run before SetBuffer.
 */
using System;
using System.Net.Sockets;

namespace Com.Zenvelin.Net
{
    /// <summary>
    ///     收发缓存管理：一块大缓存，按每个SocketAsyncEventArgs一段分出去
    /// </summary>
    internal class BufferManager : IDisposable
    {
        private readonly Int32 totalBytes;
        private readonly Int32 bufferSize;
        private Byte[] buffer;
        private Int32 currentIndex;

        public BufferManager(Int32 totalBytes, Int32 bufferSize)
        {
            this.totalBytes = totalBytes;
            this.bufferSize = bufferSize;
        }

        /// <summary>
        ///     分配整块缓存
        /// </summary>
        public void InitBuffer()
        {
            buffer = new Byte[totalBytes];
            currentIndex = 0;
        }

        /// <summary>
        ///     给args分一段缓存；缓存已分完时返回false
        /// </summary>
        public Boolean SetBuffer(SocketAsyncEventArgs args)
        {
            // The next slice must end within the array. Example: with 4096 total bytes and 1024
            // per slice, offsets 0, 1024, 2048 and 3072 fit, and at 4096 the test 3072 < 4096
            // fails.
            if (totalBytes - bufferSize < currentIndex)
            {
                return false;
            }
            args.SetBuffer(buffer, currentIndex, bufferSize);
            // Slices are never returned, so the count is fixed until InitBuffer starts over.
            currentIndex += bufferSize;
            return true;
        }

        public void Dispose()
        {
            buffer = null;
            currentIndex = 0;
        }
    }
}
