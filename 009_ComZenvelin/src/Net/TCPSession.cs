/*
 * Holds per-connection state that the server fills in on accept and passes to event subscribers,
 * including the bytes of the latest receive in Buffer.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Com.Zenvelin.Net
{
    /// <summary>
    ///     Tcp会话
    /// </summary>
    public class TCPSession
    {
        /// <summary>
        ///     ip
        /// </summary>
        public IPAddress IPAddress { get; set; }

        /// <summary>
        ///     远程主机
        /// </summary>
        public EndPoint Remote { get; set; }

        /// <summary>
        ///     当前连接
        /// </summary>
        public Socket Socket { get; set; }
        
        /// <summary>
        ///     接收连接时间
        /// </summary>
        public DateTime ConnectTime { get; set; }

        /// <summary>
        ///     收到的报文数据
        /// </summary>
        public Byte[] Buffer { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; }

        public TCPSession()
        {
            // Starts Buffer as an empty array so a new session has a non-null Buffer before its
            // first receive.
            Buffer = new byte[0];
        }

        /// <summary>
        /// Copies property by property, so the clone shares the same Socket and the same Buffer
        /// array instead of duplicating them.
        /// </summary>
        public TCPSession Clone()
        {
            return new TCPSession()
            {
                IPAddress = this.IPAddress,
                Buffer = this.Buffer,
                ConnectTime = this.ConnectTime,
                Remote = this.Remote,
                Socket = this.Socket,
                Username = this.Username,
            };
        }
    }
}
