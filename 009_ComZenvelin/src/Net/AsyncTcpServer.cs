/*
 * Accepts TCP clients with SocketAsyncEventArgs, keeps a list of live sessions and passes each
 * chunk of received data to ReceiveClientData subscribers. Calls must go in this order: the
 * constructor, then Init, which fills the pool with args that each carry a TCPSession token and a
 * buffer, then Start and finally Stop. A semaphore sized to the connection limit is taken before
 * each accept is posted and given back when a client closes or an accept fails, which bounds
 * pending accepts plus live clients. Each accepted client loops through receive, handler and the
 * next receive until it gets zero bytes or an error. CloseClientSocket then removes the session,
 * raises ClientNumberChange with -1, frees the slot and returns the args to the pool.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Com.Zenvelin.Utils;
using log4net;

namespace Com.Zenvelin.Net
{

    /// <summary>
    ///     异步Tcp服务器
    /// </summary>
    public class AsyncTcpServer
    {
        /// <summary>
        ///     每个连接的收发操作数
        /// </summary>
        private const Int32 opsToAlloc = 2;

        /// <summary>
        ///     最大连接数
        /// </summary>
        private readonly Int32 maxConnectNum;

        /// <summary>
        ///     每个服务端Socket的缓存大小
        /// </summary>
        private readonly Int32 revBufferSize;

        /// <summary>
        ///     日志管理对象，用于保存程序日志
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     收发数据时SocketAsyncEvent的Buffer管理对象，此对象大小尽可能大些，使其满足即可
        /// </summary>
        private BufferManager bufferManager;

        /// <summary>
        ///     服务端监听执行流
        /// </summary>
        private Socket listenSocket;

        /// <summary>
        ///     当前客户端数量
        /// </summary>
        private Int32 clientCount;

        /// <summary>
        ///     最大客户端连接数对象
        /// </summary>
        private Semaphore maxNumberAcceptedClients;

        /// <summary>
        ///     Socket收发异步池，当接收到数据或需要发送数据是，将主动调用此处Pool里的对象
        /// </summary>
        private SocketEventPool pool;

        /// <summary>
        ///     所有会话
        /// </summary>
        private List<TCPSession> sessions;

        /// <summary>
        /// Args popped for the most recently accepted client; ProcessAccept overwrites it on every
        /// accept, and Stop unhooks it because these args may still belong to a live client instead
        /// of sitting in the pool.
        /// </summary>
        private SocketAsyncEventArgs listenEventArgs;

        /// <summary>
        /// Set by Stop before the listening socket is shut down and closed, so a finished accept
        /// does not start another one.
        /// </summary>
        private volatile Boolean stopping;

        /// <summary>
        ///     得到所有会话
        /// </summary>
        public List<TCPSession> SessionList
        {
            get
            {
                // Returns the live list itself, not a copy, so it changes as clients connect and
                // disconnect, and it is null before Init and after Stop.
                return sessions;
            }
        }

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="numConnections">同时最大连接数</param>
        /// <param name="receiveBufferSize">服务端receiveBufferSize</param>
        /// <remarks>
        ///     1.初始化BufferManager
        ///     2.创建并初始化SocketAsyncEventArgs
        ///     3.初始化Semaphore
        /// </remarks>
        public AsyncTcpServer(Int32 numConnections, Int32 receiveBufferSize)
        {
            clientCount = 0;
            maxConnectNum = numConnections;
            revBufferSize = receiveBufferSize;

            // The first argument is receiveBufferSize × numConnections × opsToAlloc, for example
            // 1048576 × 5 × 2 = 10485760 bytes; receiveBufferSize itself is passed as the second
            // argument.
            bufferManager = new BufferManager(receiveBufferSize * numConnections * opsToAlloc, receiveBufferSize);
            pool = new SocketEventPool(numConnections);
            // The initial and maximum counts are both the connection limit, so every slot starts
            // free; StartAccept takes one before each accept, and a closed client or a failed
            // accept gives it back.
            maxNumberAcceptedClients = new Semaphore(numConnections, numConnections);
        }

        #region 事件

        /// <summary>
        ///     新建数据包代理
        /// </summary>
        /// <param name="token">Socket异步对象</param>
        public delegate void OnReceiveData(TCPSession token);

        /// <summary>
        ///     当前连接数变化代理，num为1代表新增连接，为-1代表减少连接
        /// </summary>
        /// <param name="num">代表新增连接，为-1代表减少连接</param>
        /// <param name="token">Socket异步对象</param>
        public delegate void OnClientNumberChange(Int32 num, TCPSession token);

        /// <summary>
        ///     服务停止代理
        /// </summary>
        public delegate void StopedDel();

        /// <summary>
        ///     服务停止时系统提供事件
        /// </summary>
        public event StopedDel ServerStopedEvent;

        /// <summary>
        ///     客户端数量变化事件里
        /// </summary>
        public event OnClientNumberChange ClientNumberChange;

        /// <summary>
        ///     收到客户端发送数据时提供的事件
        /// </summary>
        public event OnReceiveData ReceiveClientData;

        #endregion

        /// <summary>
        /// Sends on a new SocketAsyncEventArgs that wraps the caller's array directly, so the array
        /// must stay unchanged until the send finishes. The result is SendAsync's own: true while
        /// the send is still pending and false when it finished at once. It is also false when the
        /// session has no connected socket or the call threw, and the exception is only logged.
        /// </summary>
        public Boolean SendMessage(TCPSession session, Byte[] message)
        {
            Boolean isError = false;
            if (session == null || session.Socket == null || !session.Socket.Connected)
            {
                return isError;
            }
            try
            {
                SocketAsyncEventArgs sendArgs = new SocketAsyncEventArgs();
                sendArgs.UserToken = session;
                sendArgs.SetBuffer(message, 0, message.Length);
                isError = session.Socket.SendAsync(sendArgs);

                log.Debug("SendMessage: To:\t" + session.Remote + "\tMsgLength:" + message.Length + "\t isSuccess:" +
                    isError);
            }
            catch (Exception ex)
            {
                log.Error("SendMessage - Error:" + ex.Message);
            }
            return isError;
        }

        /// <summary>
        ///     初始化服务器 - 生成SocketAsyncEventArgs对象池
        /// </summary>
        /// <remarks>
        ///     1.分配BufferManager缓存
        ///     2.生成反复申请使用的SocketAsyncEventArgs对象池
        /// </remarks>
        public void Init()
        {
            // Must run after the constructor and before Start, because Start clears the sessions
            // list created here; calling Start first fails inside its try block and returns false.
            this.bufferManager.InitBuffer();
            this.sessions = new List<TCPSession>();

            // 预分配一系列SocketAsyncEventArgs对象，供Socket异步收发数据时调用。
            // 这样可以避免每个SOCKET链接都新建和撤销此对象，从而提高效率
            SocketAsyncEventArgs readWriteEventArg;
            // Creates one args per allowed connection, each with IO_Completed attached, an empty
            // TCPSession as token and a buffer assigned by the buffer manager; ProcessAccept pops
            // them and CloseClientSocket pushes them back.
            for (Int32 i = 0; i < maxConnectNum; i++)
            {
                readWriteEventArg = new SocketAsyncEventArgs();
                readWriteEventArg.Completed += IO_Completed;
                readWriteEventArg.UserToken = new TCPSession();

                this.bufferManager.SetBuffer(readWriteEventArg);

                this.pool.Push(readWriteEventArg);
            }
        }

        /// <summary>
        ///     启动服务
        /// </summary>
        /// <param name="localEndPoint">服务端本地IP及监听端口</param>
        /// <returns>启动状态--成功或失败</returns>
        /// <remarks>
        ///     1.创建用于监听的Socket
        ///     2.对此Socket进行绑定和监听(Bind &amp; Listen)
        ///     3.对监听的Socket调用Start，监听客户端的接入
        /// </remarks>
        public Boolean Start(IPEndPoint localEndPoint)
        {
            try
            {
                this.sessions.Clear();
                this.listenSocket = new Socket(localEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                this.listenSocket.Bind(localEndPoint);
                // The connection limit also serves as the backlog of pending connections that the
                // listener may queue.
                this.listenSocket.Listen(maxConnectNum);
                // Cleared before the first accept is posted so that ProcessAccept keeps re-arming
                // accepts; any failure in creating, binding or listening is logged and reported as
                // false.
                stopping = false;
                // 等待下一个异步连接进来
                StartAccept(null);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Tcp Start Error:" + ex);
                return false;
            }
        }

        /// <summary>
        ///     启动服务
        /// </summary>
        /// <param name="ip">服务端本地IP</param>
        /// <param name="port">监听端口</param>
        /// <param name="retryCount">端口被占用后的重试次数</param>
        /// <returns>启动状态--成功或失败</returns>
        public Boolean Start(ref String ip, ref int port, Int32 retryCount = 10)
        {
            try
            {
                // A negative count fails at once, and a count of zero skips the loop, so ip is
                // cleared and false is returned.
                if (retryCount < 0)
                    return false;

                // Tries consecutive ports from the given one: with port 10023 and retryCount 10 it
                // tries 10023 through 10032, and on success port holds the port actually bound.
                for (Int32 i = 0; i < retryCount; i++)
                {
                    IPAddress addr;
                    if (!IPAddress.TryParse(ip, out addr))
                    {
                        // An address that does not parse stops the attempts without trying other
                        // ports and clears ip for the caller.
                        ip = "";
                        return false;
                    }
                    var localEndPoint = new IPEndPoint(addr, port);
                    if (Start(localEndPoint))
                        return true;
                    // Any failure of Start moves on to the next port, not only a port that is
                    // already in use.
                    port = port + 1;
                }
                // When every attempt fails, port is left one past the last port tried, which is
                // 10033 in the example above.
                ip = "";
                return false;
            }
            catch (Exception ex)
            {
                log.Error("Start Error:" + ex);
                return false;
            }
        }

        /// <summary>
        ///     获取本机IP
        /// </summary>
        /// <returns></returns>
        public List<String> GetIp()
        {
            return BasicUtil.GetIP();
        }

        /// <summary>
        ///     停止服务
        /// </summary>
        public void Stop()
        {
            stopping = true;
            // Works on a snapshot because shutting a client down can finish its receive and remove
            // the session from the list on another thread while this loop runs.
            TCPSession[] ss = sessions.ToArray();
            for (Int32 i = 0; i < ss.Length; i++)
            {
                try
                {
                    // Shutting down both directions makes the client's pending receive complete,
                    // which leads to CloseClientSocket for it; a failure on one socket is logged
                    // and the loop goes on.
                    ss[i].Socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception ex)
                {
                    log.Error("Socket.Shutdown Error:" + ex);
                }
            }

            try
            {
                // The listening socket is shut down only while sessions remain, but it is closed
                // in the finally block in every case, which ends the pending accept with
                // OperationAborted.
                if (sessions.Count > 0)
                {
                    listenSocket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (Exception ex)
            {
                log.Error("ListenSocket.Shutdown Error:" + ex);
            }
            finally
            {
                if (listenSocket != null)
                {
                    listenSocket.Close();
                    listenSocket = null;
                }

                // Subscribers are told that the server stopped before the pool, buffers and
                // semaphore are torn down.
                if (ServerStopedEvent != null)
                {
                    ServerStopedEvent();
                }

                lock (sessions)
                {
                    sessions.Clear();
                    Int32 sessionCount = pool.Count;

                    // Only args that are currently in the pool are unhooked and stripped of their
                    // buffer; args still held by connected clients are not reached by this loop.
                    for (int i = 0; i < sessionCount; i++)
                    {
                        SocketAsyncEventArgs readWriteEventArg = this.pool.Pop();
                        readWriteEventArg.Completed -= IO_Completed;
                        readWriteEventArg.UserToken = null;
                        readWriteEventArg.SetBuffer(null, 0, 0);
                        readWriteEventArg = null;
                    }

                    // The args of the last accepted client may still have a receive pending, so their
                    // buffer is left alone.
                    if (listenEventArgs != null)
                    {
                        listenEventArgs.Completed -= IO_Completed;
                        listenEventArgs.UserToken = null;
                        listenEventArgs = null;
                    }

                    // Only the constructor creates these objects and Init does not recreate them,
                    // so Init and Start cannot set this instance up again after Stop.
                    this.bufferManager.Dispose();
                    this.bufferManager = null;
                    this.pool = null;
                    maxNumberAcceptedClients.Close();
                    maxNumberAcceptedClients.Dispose();
                    maxNumberAcceptedClients = null;
                }
                sessions = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        ///     开始监听
        /// </summary>
        /// <param name="acceptEventArg">代理</param>
        private void StartAccept(SocketAsyncEventArgs acceptEventArg)
        {
            // A null argument comes only from Start, which creates the single accept args reused
            // for the server's life; later calls pass it back with AcceptSocket cleared, so
            // AcceptAsync creates a new socket instead of reusing the previous client's.
            if (acceptEventArg == null)
            {
                acceptEventArg = new SocketAsyncEventArgs();
                acceptEventArg.Completed += AcceptEventArg_Completed;
            }
            else
            {
                // 重用前进行对象清理
                acceptEventArg.AcceptSocket = null;
            }

            // Blocks the calling thread, which after the first accept is the thread that finished
            // the previous accept, until a slot is free; at the limit no new accept is posted
            // until some client closes.
            maxNumberAcceptedClients.WaitOne();
            // AcceptAsync returns false when it finished synchronously, and then Completed is not
            // raised, so the result is processed here directly.
            if (!listenSocket.AcceptAsync(acceptEventArg))
            {
                ProcessAccept(acceptEventArg);
            }
        }

        /// <summary>
        ///     代理实现
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">SocketAsyncEventArgs</param>
        private void AcceptEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {
            ProcessAccept(e);
        }

        /// <summary>
        ///     监听Socket接受处理
        /// </summary>
        /// <param name="e">SocketAsyncEventArg associated with the completed accept op.</param>
        private void ProcessAccept(SocketAsyncEventArgs e)
        {
            if (e == null || e.AcceptSocket == null || e.AcceptSocket.RemoteEndPoint == null)
            {
                // A failed accept takes no client slot; accepting goes on unless the server is
                // stopping or the listening socket was closed.
                if (e != null && !stopping && e.SocketError != SocketError.OperationAborted)
                {
                    // Gives back the slot that StartAccept took for the failed attempt, just
                    // before StartAccept takes a new one for the next attempt.
                    maxNumberAcceptedClients.Release();
                    StartAccept(e);
                }
                return;
            }
            try
            {
                // Counted before the args are taken; CloseClientSocket decrements it again,
                // including when the setup below fails.
                Interlocked.Increment(ref clientCount);

                // 把监听Socket接受到的Socket封装到SocketAsyncEventArgs对象中以便使用
                // SocketAsyncEventArgs 对象会被传送到工作线程，然后会判断状态。
                // 此时SocketAsyncEventArgs 对象里为空对象，需要手动传送一个以便对象调用其属性
                listenEventArgs = pool.Pop();

                // The pooled token is filled in place, and the new Guid string gives each
                // connection a distinct Username.
                TCPSession accessToken = (TCPSession) listenEventArgs.UserToken;
                accessToken.Username = Guid.NewGuid().ToString();
                accessToken.Socket = e.AcceptSocket;
                // 开启长连接 (the keep-alive times can be set this way on Windows only)
                if (OperatingSystem.IsWindows())
                    accessToken.Socket.IOControl(IOControlCode.KeepAliveValues, GetKeepAliveData(), null);
                accessToken.Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                accessToken.ConnectTime = DateTime.Now;
                accessToken.Remote = e.AcceptSocket.RemoteEndPoint;
                // The cast holds because the listener is created from an IPEndPoint, so accepted
                // sockets report IP endpoints.
                accessToken.IPAddress = ((IPEndPoint) e.AcceptSocket.RemoteEndPoint).Address;
                // The list is changed only under its own lock, as it also is in CloseClientSocket
                // and Stop.
                lock (sessions)
                {
                    sessions.Add(accessToken);
                }
                // Subscribers see the new session before its first receive is posted, so they
                // already know it when ReceiveClientData first fires for it.
                if (ClientNumberChange != null)
                {
                    ClientNumberChange(1, accessToken);
                }

                // The first receive uses the pooled args and their buffer; a synchronous
                // completion is processed here because Completed is not raised for it.
                if (!e.AcceptSocket.ReceiveAsync(listenEventArgs))
                {
                    ProcessReceive(listenEventArgs);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // A client whose setup failed is closed, which returns its args, slot and count;
                // args still holding an earlier client, as when taking them failed, are left alone.
                // A close that Stop overtakes may fail, as on a disconnect.
                try
                {
                    if (((TCPSession) listenEventArgs.UserToken).Socket == e.AcceptSocket)
                        CloseClientSocket(listenEventArgs);
                }
                catch (Exception closeEx)
                {
                    Console.WriteLine(closeEx.Message);
                }
            }
            finally // 错误处理
            {
                // Accepting is re-armed after every outcome, including caught errors, except once Stop
                // has begun or on OperationAborted, which closing the listening socket produces.
                if (!stopping && e.SocketError != SocketError.OperationAborted)
                    StartAccept(e);
            }
        }

        /// <summary>
        /// Builds the 12-byte input for the Windows keep-alive control code from three 4-byte
        /// unsigned values: on/off at offset 0, idle time at offset 4 and probe interval at offset
        /// 8. With 3000 and 500, an idle connection is probed after 3000 ms and then every 500 ms.
        /// </summary>
        private byte[] GetKeepAliveData()
        {
            Int32 size = Marshal.SizeOf(0u);
            Byte[] input = new Byte[size * 3];

            // 是否启用Keep-Alive
            Byte[] onOff = BitConverter.GetBytes(1u);
            // 开始首次探测前的TCP空闭时间
            Byte[] keepAliveTime = BitConverter.GetBytes(3000u);
            // 两次探测间的时间间隔
            Byte[] keepAliveInterval = BitConverter.GetBytes(500u);

            onOff.CopyTo(input, 0);
            keepAliveTime.CopyTo(input, size);
            keepAliveInterval.CopyTo(input, size * 2);
            return input;
        }

        /// <summary>
        ///     收发对象统一事件代理
        /// </summary>
        /// <param name="sender">对象</param>
        /// <param name="e">SocketAsyncEventArg</param>
        private void IO_Completed(Object sender, SocketAsyncEventArgs e)
        {
            // Raised only for the pooled args, which carry receives and sends; the accept args use
            // AcceptEventArg_Completed instead.
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    ProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(e);
                    break;
                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        /// <summary>
        ///     处理收到请求
        /// </summary>
        /// <param name="e">SocketAsyncEventArg</param>
        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            try
            {
                // Zero bytes with Success means the peer closed its sending side; that case or any
                // socket error closes the client, and exceptions thrown here are only logged.
                TCPSession accessToken = (TCPSession) e.UserToken;
                // 检查远程主机是否关闭连接
                if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
                {
                    // Copies only the bytes of this receive into a new array: 300 bytes arriving
                    // in a 1 MiB slice give a 300-byte Buffer, and the next receive into the
                    // shared slice does not overwrite it.
                    Byte[] recvBuf = new Byte[e.BytesTransferred];
                    Buffer.BlockCopy(e.Buffer, e.Offset, recvBuf, 0, e.BytesTransferred);
                    lock (accessToken.Buffer)
                    {
                        accessToken.Buffer = recvBuf;
                    }

                    if (ReceiveClientData != null)
                    {
                        try
                        {
                            // Handlers run on the completion thread, and the next receive is
                            // posted only after they return, so a slow handler delays further data
                            // from this client.
                            ReceiveClientData(accessToken);
                        }
                        catch (Exception x)
                        {
                            // A failing data handler ends the connection as a disconnect does,
                            // since no further receive is posted for it.
                            log.Error("ProcessReceive:" + x);
                            CloseClientSocket(e);
                            return;
                        }
                    }

                    //为下一次异步接收做准备
                    if (!accessToken.Socket.ReceiveAsync(e))
                    {
                        // A synchronous completion is handled by calling this method again, since
                        // Completed is not raised for it.
                        ProcessReceive(e);
                    }
                }
                else
                {
                    //连接已关闭，准备关闭socket
                    CloseClientSocket(e);
                }
            }
            catch (Exception x)
            {
                log.Error("ProcessReceive:" + x);
            }
        }

        /// <summary>
        ///     处理发送
        /// </summary>
        /// <param name="e">SocketAsyncEventArg</param>
        private void ProcessSend(SocketAsyncEventArgs e)
        {
            // After a successful send on pooled args, the same args go back to receiving; a failed
            // send closes the client.
            if (e.SocketError == SocketError.Success)
            {
                TCPSession accessToken = (TCPSession) e.UserToken;
                if (!accessToken.Socket.ReceiveAsync(e))
                {
                    ProcessReceive(e);
                }
            }
            else
            {
                CloseClientSocket(e);
            }
        }

        /// <summary>
        ///     关闭客户端
        /// </summary>
        /// <param name="e">SocketAsyncEventArg</param>
        private void CloseClientSocket(SocketAsyncEventArgs e)
        {
            // Undoes ProcessAccept's setup in order: drops the session, notifies subscribers with
            // -1, shuts down and closes the socket, lowers the count, frees the slot and returns
            // the args to the pool.
            TCPSession token = e.UserToken as TCPSession;
            SessionList.Remove(token);
            lock (sessions)
            {
                sessions.Remove(token);
            }
            if (ClientNumberChange != null)
            {
                ClientNumberChange(-1, token);
            }
            try
            {
                // Shutting down the send side before Close lets the peer see an orderly end of
                // data.
                token.Socket.Shutdown(SocketShutdown.Send);
            }
                // throws if client process has already closed            
            catch (Exception)
            {
            }
            token.Socket.Close();

            //使用原子操作，减少客户端计数，无需加锁
            Interlocked.Decrement(ref clientCount);
            // Freeing the slot can unblock an accept that is waiting in StartAccept.
            maxNumberAcceptedClients.Release();

            // SocketAsyncEventArgs 对象会被传送到工作线程，然后会判断状态。
            // 此时SocketAsyncEventArgs 对象里为空对象，需要手动传送一个以便对象调用其属性
            e.UserToken = new TCPSession();
            // The fresh token set just above keeps the closed session object, which subscribers
            // may still hold, from being reused for the next client.
            pool.Push(e);
        }


        /// <summary>
        ///     是否为私有IP
        /// </summary>
        /// <param name="ipv4Address">IP</param>
        /// <returns>私有IP</returns>
        private Boolean IsPrivateNetwork(IPAddress ipv4Address)
        {
            Byte[] ip = ipv4Address.GetAddressBytes();
            if (ip[0] == 10)
            {
                // Class A from 10.0.0.0 to 10.255.255.255
                return true;
            }
            if (ip[0] == 172 && ip[1] >= 16 && ip[1] <= 31)
            {
                // Class B from 172.16.0.0 to 172.31.255.255
                return true;
            }
            if (ip[0] == 192 && ip[1] == 168)
            {
                // Class C from 192.168.0.0 to 192.168.255.255
                return true;
            }
            return false;
        }
    }
}
