using log4net;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MateLuncher.Communication
{
    /// <summary>
    /// The TCP twin of SerialPortClient: the same TcpHead frames over a socket to a local service
    /// (the writing acceleration at 127.0.0.1:3012). JSON frames that arrive raise
    /// JsonTypeDataEvent on the receive thread; the link's state changes raise
    /// ClientStateChangedEvent.
    /// </summary>
    public class RJTCPClient
    {
        public const int ReadCount = 10240;
        private readonly ILog log = LogManager.GetLogger(typeof(RJTCPClient));
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private TcpClient client;

        public IPAddress Address { get; }
        public int Port { get; }
        public DevServiceId SRC_ID { get; }
        public DevServiceId DST_ID { get; }
        /// <summary>
        /// Taken from the last frame received, as SerialPortClient does, and sent back in ours.
        /// </summary>
        public byte Service_Index { get; private set; }

        public bool Connected
        {
            get
            {
                TcpClient c = client;
                return c != null && c.Connected;
            }
        }

        public event Action<RJTCPClient, JsonTypeData> JsonTypeDataEvent;
        public event Action<ClientState> ClientStateChangedEvent;

        public RJTCPClient(IPAddress address, int port, DevServiceId src_id, DevServiceId dst_id)
        {
            Address = address;
            Port = port;
            SRC_ID = src_id;
            DST_ID = dst_id;
        }

        /// <summary>
        /// Connects now and starts receiving; false when the service cannot be reached.
        /// </summary>
        public bool Run()
        {
            TcpClient c = new TcpClient();
            try
            {
                c.Connect(Address, Port);
            }
            catch (Exception ex)
            {
                log.Error($"{Address}:{Port} 连接失败：{ex.Message}");
                c.Close();
                OnStateChanged(ClientState.Error);
                return false;
            }
            client = c;
            Thread thread = new Thread(ReceiveData)
            {
                IsBackground = true,
                Name = $"RJTCPClient {Address}:{Port}"
            };
            thread.Start(c);
            OnStateChanged(ClientState.Connected);
            return true;
        }

        /// <summary>
        /// Connects on a worker thread; the outcome comes as ClientStateChangedEvent (Connected or
        /// Error). False when already connected.
        /// </summary>
        public bool RunAsync()
        {
            if (Connected)
            {
                return false;
            }
            OnStateChanged(ClientState.Working);
            Task.Run(() => Run());
            return true;
        }

        /// <summary>
        /// Closes the link; the receive thread then ends and raises DisConnected.
        /// </summary>
        public void Close()
        {
            TcpClient c = Interlocked.Exchange(ref client, null);
            if (c == null)
            {
                return;
            }
            OnStateChanged(ClientState.DisConnecting);
            c.Close();
        }

        /// <summary>
        /// Sends one JSON frame (type 2) to dst_id; null when written, else the error.
        /// </summary>
        public async Task<string> SendJson(int flag, DevServiceId dst_id, string json, int level, int rule)
        {
            TcpClient c = client;
            if (c == null || !c.Connected)
            {
                return "未连接";
            }
            var head = TcpHead.CreateSendHead(SRC_ID, dst_id, new byte[] { 0x02, 0 }, Encoding.UTF8.GetBytes(json), (byte)flag, Service_Index, (byte)level, (byte)rule);
            byte[] data = head.ToBytes();
            await writeLock.WaitAsync();
            try
            {
                await c.GetStream().WriteAsync(data, 0, data.Length);
                return null;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return ex.Message;
            }
            finally
            {
                writeLock.Release();
            }
        }

        private void ReceiveData(object obj)
        {
            TcpClient c = (TcpClient)obj;
            List<byte> receive = new List<byte>();
            byte[] read = new byte[ReadCount];
            try
            {
                NetworkStream stream = c.GetStream();
                int count;
                while ((count = stream.Read(read, 0, read.Length)) > 0)
                {
                    receive.AddRange(new ArraySegment<byte>(read, 0, count));
                    DoHandle(receive);
                }
            }
            catch (Exception ex)
            {
                log.Info($"{Address}:{Port} 接收结束：{ex.Message}");
            }
            Interlocked.CompareExchange(ref client, null, c);
            c.Close();
            OnStateChanged(ClientState.DisConnected);
        }

        /// <summary>
        /// Takes every complete frame off the front of receive and leaves an unfinished one there.
        /// Bytes before a SYNC, and a frame cut short by the next SYNC, are dropped.
        /// </summary>
        private void DoHandle(List<byte> receive)
        {
            while (receive.Count > 0)
            {
                int start = receive.IndexOf(TcpHead.RJSYNC);
                if (start < 0)
                {
                    receive.Clear();
                    return;
                }
                receive.RemoveRange(0, start);
                byte[] frame = TcpHead.ReceiveTrans(receive.ToArray(), out int next);
                bool complete = frame.Length >= TcpHead.HeadByteCount
                    && frame.Length >= ((frame[8] << 24) | (frame[9] << 16) | (frame[10] << 8) | frame[11]);
                if (!complete && next == receive.Count)
                {
                    return;
                }
                receive.RemoveRange(0, next);
                if (!complete)
                {
                    continue;
                }
                if (TcpHead.CreateReceiveHead(frame, out TcpHead tcpHead, out string error, Address.ToString()) != DataCheckType.Success)
                {
                    log.Error(error);
                    continue;
                }
                Service_Index = tcpHead.Service_Index;
                if (tcpHead.GetDataType() != 2)
                {
                    log.Info($"未识别的报文类型：{Common.ToHexString(tcpHead.MType)}");
                    continue;
                }
                JsonTypeData jsonData = tcpHead.ToJsonTypeData(out error);
                if (jsonData == null)
                {
                    log.Error(error);
                }
                else
                {
                    JsonTypeDataEvent?.Invoke(this, jsonData);
                }
            }
        }

        private void OnStateChanged(ClientState state)
        {
            ClientStateChangedEvent?.Invoke(state);
        }
    }
}
