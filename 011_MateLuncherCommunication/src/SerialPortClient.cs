/*
 * Runs one serial link of framed messages. Run opens the port and starts a background thread that
 * appends incoming bytes to one buffer. DoHandle cuts that buffer into frames with TcpHead, checks
 * them and raises RegisterTypeDataEvent or JsonTypeDataEvent. Each valid frame also sets
 * Service_Index and DST_ID, which SendJson and SendRegister stamp on outgoing frames, so replies
 * go to the last sender. When the read loop ends, Close stops the loop and closes the port.
 */
using log4net;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace MateLuncher.Communication
{
    public class SerialPortClient
    {
        public SerialPort SerialPort { get; set; }
        private Thread thread;
        /// <summary>
        /// Largest slice Write passes to SerialPort.Write in one call.
        /// </summary>
        public const int WriteCount = 10240;
        /// <summary>
        /// Size of each read, and the buffered-byte limit past which DoHandle discards data it
        /// cannot parse.
        /// </summary>
        public const int ReadCount = 10240;
        /// <summary>
        /// Checked by the read loop before each pass; Close sets it to true.
        /// </summary>
        public bool Stop { get; set; } = false;
        public byte Service_Index { get; set; } = 0;
        public DevServiceId SRC_ID { get; } = DevServiceId.SCH;
        /// <summary>
        /// Starts as the constructor's value and is overwritten with the source id of each valid
        /// incoming frame.
        /// </summary>
        public DevServiceId DST_ID { get; private set; } = DevServiceId.Screen;
        public string PortName { get; }
        private ILog log = LogManager.GetLogger(typeof(SerialPortClient));
        private object objlock = new object();
        /// <summary>
        /// Read by Open; a missing key leaves the default (BaudRate 115200, everything else as a
        /// new SerialPort has it).
        /// </summary>
        private Dictionary<string, string> configSettings = new Dictionary<string, string>();
        public event Action<string> ErrorEvent;
        /// <summary>
        /// Raised on the receive thread, so a slow handler delays further reads; the same holds for
        /// JsonTypeDataEvent.
        /// </summary>
        public event Action<SerialPortClient, RegisterTypeData> RegisterTypeDataEvent;
        public event Action<SerialPortClient, JsonTypeData> JsonTypeDataEvent;
        public SerialPortClient(string portName, DevServiceId src_id, DevServiceId dst_id)
        {
            SRC_ID = src_id;
            DST_ID = dst_id;
            PortName = portName;
        }
        /// <summary>
        /// 报文识别
        /// </summary>
        /// <param name="receive"></param>
        private bool DoHandle(List<byte> receive, out bool needClose)
        {
            // Parses as many complete frames as the shared buffer holds and removes the bytes it
            // consumes. Returns false when the first frame is incomplete or invalid and its bytes
            // are kept for a later read.
            needClose = false;
            while (receive.Count > 0)
            {
                // Bytes before a 0xFE start byte cannot belong to a frame, so they are dropped.
                if (receive[0] != TcpHead.RJSYNC)
                {
                    receive.RemoveAt(0);
                    continue;
                }
                break;
            }
            if (receive.Count == 0)
            {
                log.Info($"未找到固定包头，丢弃并继续接收");
                return false;
            }
            int next = 0;
            // next is the raw index of the following 0xFE, or the buffer length if there is none.
            // Example: FE 01 FD 01 FE 22 unescapes to FE 01 FE with next 4.
            var receiveDatas = TcpHead.ReceiveTrans(receive.ToArray(), out next);
            // A short segment with another frame start after it can never be completed, so it is
            // cut off and parsing resumes at that frame.
            if (receiveDatas.Length < TcpHead.HeadByteCount && next < receive.Count) //一条不完整的报文后已有下一条，丢弃它
            {
                receive.RemoveRange(0, next);
                return DoHandle(receive, out needClose);
            }
            // A short segment at the buffer's end may still be arriving, so it is kept; only a
            // buffer grown past ReadCount is cleared.
            if (receiveDatas.Length < TcpHead.HeadByteCount)
            {
                //长度小于固定长度16，继续接收（放弃）
                if (receive.Count > ReadCount) //大于接收最大长度
                {
                    log.Info($"大于最大接收内容，清空当前接收");
                    receive.Clear(); //清空内存接收
                }
                return false;
            }
            // On failure, a frame with a later frame start after it is cut off. Otherwise the
            // bytes stay: a too-short LengthError can clear once more data arrives, and a frame
            // with a bad checksum is dropped when the next start byte shows up.
            if (TcpHead.CreateReceiveHead(receiveDatas, out TcpHead tcpHead, out string error, "") != DataCheckType.Success)
            {
                log.Error(error);
                if (next < receive.Count) //错误报文后已有下一条，丢弃错误报文
                {
                    receive.RemoveRange(0, next);
                    return DoHandle(receive, out needClose);
                }
                if (receive.Count > ReadCount) //大于接收最大长度
                {
                    log.Info($"大于最大接收内容，清空当前接收");
                    receive.Clear(); //清空内存接收
                }
                return false;
            }
            Service_Index = tcpHead.Service_Index;
            DST_ID = tcpHead.SRC_ID;
            // Wire type bytes 00 02 are stored reversed as 02 00 and read as 2 on a little-endian
            // host.
            switch (tcpHead.GetDataType())
            {
                case 1://注册
                    // Register payloads are passed on without decryption, unlike JSON payloads.
                    var registerTypeData = tcpHead.ToRegisterTypeData();
                    RegisterTypeDataEvent?.Invoke(this, registerTypeData);
                    break;
                case 2://JSON
                    var jsonData = tcpHead.ToJsonTypeData(out error);
                    if (jsonData == null)
                    {
                        log.Error(error);
                    }
                    else
                    {
                        JsonTypeDataEvent?.Invoke(this, jsonData);
                    }
                    break;
                default:
                    log.Info($"未识别的报文类型：{Common.ToHexString(tcpHead.MType)}");
                    break;
            }
            // The recursive call's result is not used, so a return of true only reports the first
            // frame.
            if (next < receive.Count) //存在下一条信息
            {
                receive.RemoveRange(0, next);
                DoHandle(receive, out needClose);
            }
            else
            {
                receive.Clear();
            }
            return true;
        }
        /// <summary>
        /// Frames split across reads are joined because the one buffer outlives each read. Sleeps
        /// 100 ms when nothing is waiting, and ends on a zero-byte read or any exception.
        /// </summary>
        private void ReceiveData(object obj)
        {
            List<byte> receive = new List<byte>();
            while (!Stop)
            {
                try
                {
                    if (SerialPort.BytesToRead > 0 && SerialPort.IsOpen)
                    {
                        byte[] read = new byte[ReadCount];
                        int count = SerialPort.Read(read, 0, read.Length);
                        if (count > 0)
                        {
                            var tempBytes = new byte[count];
                            Array.Copy(read, 0, tempBytes, 0, count);
                            receive.AddRange(tempBytes);
                            bool needClose = false;
                            DoHandle(receive, out needClose);
                            if (needClose)
                            {
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    // Read and handler exceptions end the loop and are reported through
                    // ErrorEvent.
                    log.Error(ex);
                    OnError(ex.Message);
                    break;
                }
            }
            // Runs however the loop ends, so the port is closed even without an outside call.
            Close();
        }
        /// <summary>
        /// Returns null on success or the exception message. Data of WriteCount bytes or more goes
        /// out in slices: 25000 bytes are written as 10240, 10240 and 4520.
        /// </summary>
        private string Write(byte[] data)
        {
            try
            {
                var Length = data.Length;
                if (Length < WriteCount)
                {
                    SerialPort.Write(data, 0, data.Length);
                }
                else
                {
                    int indexNum = 0;
                    byte[] bytVal = null;
                    while (indexNum < Length)
                    {
                        if (indexNum + WriteCount <= Length)
                        {
                            bytVal = new byte[WriteCount];
                            Array.Copy(data, indexNum, bytVal, 0, bytVal.Length);
                        }
                        else
                        {
                            bytVal = new byte[Length - indexNum];
                            Array.Copy(data, indexNum, bytVal, 0, bytVal.Length);
                        }
                        indexNum += bytVal.Length;
                        SerialPort.Write(bytVal, 0, bytVal.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return ex.Message;
            }
            return null;
        }
        /// <summary>
        /// Returns false with error set if Open fails; Open reports that only through error, not
        /// ErrorEvent. The background thread does not keep the process alive.
        /// </summary>
        public bool Run(out string error)
        {
            try
            {
                SerialPort = Open(out error);
                if (SerialPort == null)
                {
                    return false;
                }
                thread = new Thread(ReceiveData)
                {
                    IsBackground = true,
                    Name = PortName
                };
                thread.Start();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                log.Error(ex);
                OnError(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Any bad setting or failed open is logged and yields null with error set. GetValue uses
        /// Convert.ChangeType, so a non-numeric BaudRate also ends here.
        /// </summary>
        private SerialPort Open(out string error)
        {
            try
            {

                error = string.Empty;
                var port = new SerialPort();
                //参数设置
                port.PortName = PortName;
                port.BaudRate = configSettings.GetValue("BaudRate", 115200);
                var strParity = configSettings.GetValue("Parity", "");
                if (!string.IsNullOrEmpty(strParity))
                {
                    port.Parity = (Parity)Enum.Parse(typeof(Parity), strParity);
                }
                strParity = configSettings.GetValue("StopBits", "");
                if (!string.IsNullOrEmpty(strParity))
                {
                    // The common numeric forms map directly; any other value must be a StopBits
                    // name or number.
                    switch (strParity)
                    {
                        case "0":
                            port.StopBits = StopBits.None;
                            break;
                        case "1":
                            port.StopBits = StopBits.One;
                            break;
                        case "1.5":
                            port.StopBits = StopBits.OnePointFive;
                            break;
                        case "2":
                            port.StopBits = StopBits.Two;
                            break;
                        default:
                            port.StopBits = (StopBits)Enum.Parse(typeof(StopBits), strParity);
                            break;
                    }
                }
                // A missing key leaves the default; a present value counts as true only for "true"
                // in any case or "1".
                strParity = configSettings.GetValue<string>("DtrEnable");
                if (strParity != null)
                {
                    port.DtrEnable = strParity.ToLower() == "true" || strParity == "1";
                }
                strParity = configSettings.GetValue<string>("RtsEnable");
                if (strParity != null)
                {
                    port.RtsEnable = strParity.ToLower() == "true" || strParity == "1";
                }
                strParity = configSettings.GetValue<string>("Handshake");
                if (strParity != null)
                {
                    port.Handshake = (Handshake)Enum.Parse(typeof(Handshake), strParity);
                }
                port.Open();
                return port;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                log.Error(ex);
            }
            return null;
        }
        /// <summary>
        /// Stop is set first, so the loop exits on its next check even if the abort has no effect.
        /// Called before Run, SerialPort is null and the exception is only logged.
        /// </summary>
        public void Close()
        {
            try
            {
                Stop = true;
                SerialPort.Close();
                thread?.Abort();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        public void OnError(string info)
        {
            ErrorEvent?.Invoke(info);
        }
        /// <summary>
        /// flag becomes the Encrypt byte, so 1 encrypts the payload in ToBytes; ToBytes also
        /// reverses MType to wire order 00 02.
        /// </summary>
        public string SendJson(byte flag, string json)
        {
            var jsonbyte = Encoding.UTF8.GetBytes(json);
            var head = TcpHead.CreateSendHead(SRC_ID, DST_ID, new byte[] { 0x02, 0 }, jsonbyte, flag, Service_Index, 0, 0);
            var senddatas = head.ToBytes();
            return Write(senddatas);
        }
        public string SendRegister(byte encrypt = 0)
        {
            var head = TcpHead.CreateSendHead(SRC_ID, DST_ID, new byte[] { 0x01, 0 }, new byte[] { 0x01 }, encrypt,Service_Index,0,0);
            var senddatas = head.ToBytes();
            return Write(senddatas);
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// DisConnected shares Disconnected's value, so the two names compare equal and ToString may
    /// print either one.
    /// </summary>
    public enum ClientState
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 连接成功
        /// </summary>
        Connected,
        /// <summary>
        /// 断开连接
        /// </summary>
        Disconnected,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
        /// <summary>
        /// Connecting: RJTCPClient.RunAsync has started.
        /// </summary>
        Working,
        /// <summary>
        /// RJTCPClient.Close has begun closing the link.
        /// </summary>
        DisConnecting,
        /// <summary>
        /// The spelling RJTCPClient's users write; the same state as Disconnected.
        /// </summary>
        DisConnected = Disconnected
    }
}
