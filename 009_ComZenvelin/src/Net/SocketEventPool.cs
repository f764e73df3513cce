/*
 * Keeps reusable SocketAsyncEventArgs on a stack, so the args returned most recently is handed out
 * first; Push and Pop lock the stack because I/O threads call them concurrently.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace Com.Zenvelin.Net
{
    /// <summary>
    ///     Socket异步收发内存对象池
    /// </summary>
    internal class SocketEventPool
    {
        /// <summary>
        ///     SocketAsyncEventArgs 对象池
        /// </summary>
        private Stack<SocketAsyncEventArgs> pool;

        /// <summary>
        ///     初始化队列列
        /// </summary>
        /// <param name="capacity">池的最大容量</param>
        public SocketEventPool(Int32 capacity)
        {
            // The capacity only presizes the stack, so pushing more items grows it instead of
            // failing.
            this.pool = new Stack<SocketAsyncEventArgs>(capacity);
        }

        /// <summary>
        ///     添加一个对象
        /// </summary>
        /// <param name="item">对象</param>
        public void Push(SocketAsyncEventArgs item)
        {
            // Rejecting null here means Pop only ever returns args that were pushed as real
            // objects.
            if (item == null)
            {
                throw new ArgumentNullException("Items added to a SocketAsyncEventArgsPool cannot be null");
            }
            lock (pool)
            {
                this.pool.Push(item);
            }
        }

        /// <summary>
        ///     弹出第一个对象
        /// </summary>
        /// <returns>SocketAsyncEventArg对象</returns>
        public SocketAsyncEventArgs Pop()
        {
            // Popping an empty stack throws InvalidOperationException instead of returning null.
            lock (pool)
            {
                return this.pool.Pop();
            }
        }

        /// <summary>
        ///     返回池中缓存的数量
        /// </summary>
        public Int32 Count
        {
            // Count and Clear read and change the stack without taking the lock.
            get
            {
                return this.pool.Count;
            }
        }

        /// <summary>
        ///     清除所有缓存
        /// </summary>
        public void Clear()
        {
            this.pool.Clear();
        }
    }
}
