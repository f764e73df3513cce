/*
 * Reassembles protocol frames from raw TCP buffers and hands each parsed message to
 * ExecuterManager. AddMsg queues a session and signals a background thread started in the
 * constructor. That thread dequeues one session at a time: GetUseData joins its buffer with bytes
 * left over from earlier buffers, CutData splits off complete frames by the length in their
 * header, and each frame is parsed into a NetMainMsg and executed. Leftover bytes and the pending
 * length persist between buffers, so buffers must arrive in stream order, with one instance per
 * stream.
 */
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter;
using Com.Zenvelin.Net;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace Com.Zenvelin.AppInteraction.Interaction.Net
{
    class NetMsgProcesser : NotifyProperty
    {
        //文件传输的协议的处理

        static object locker = new object();
        /// <summary>
        /// Auto-reset, so one WaitOne consumes one Set; several AddMsg calls before a wait leave a
        /// single signal, which is why Process also checks the queue count.
        /// </summary>
        AutoResetEvent processMsg = new AutoResetEvent(false);

        /// <summary>
        /// Two independent instances, each with its own queue, thread and leftover bytes, so the
        /// file and control streams do not mix partial frames.
        /// </summary>
        static NetMsgProcesser instanceFile;
        static NetMsgProcesser instanceConrtol;

        //文件传输TCP数据Buffer
        Queue<TCPSession> msgQueue = new Queue<TCPSession>();

        #region 成员属性

        public static NetMsgProcesser InstanceFile
        {
            get
            {
                if (instanceFile == null)
                {
                    // locker is static, so both getters and both instances' queue operations share
                    // this one lock.
                    lock (locker)
                    {
                        if (instanceFile == null)
                        {
                            instanceFile = new NetMsgProcesser();
                        }
                    }
                }
                return instanceFile;
            }
        }

        public static NetMsgProcesser InstanceControl
        {
            get
            {
                if (instanceConrtol == null)
                {
                    lock (locker)
                    {
                        if (instanceConrtol == null)
                        {
                            instanceConrtol = new NetMsgProcesser();
                        }
                    }
                }
                return instanceConrtol;
            }
        }

        //剩余数据（上一次请求剩余的数据且不足以还原协议模型的数据）
        private byte[] frontData;

        //当前数据长度
        private int msgLength;

        Thread processThread;
        #endregion

        /// <summary>
        /// Private, so the only instances are the two created by the static properties; each starts
        /// its own processing thread here.
        /// </summary>
        private NetMsgProcesser()
        {
            Ini();
        }

        public void AddMsg(TCPSession session)
        {

            lock (locker)
            {
                msgQueue.Enqueue(session);
                Log.Debug("添加数据：数据长度："+session.Buffer.Length);
            }
            // Signalled after the lock is released, so the woken thread can take the lock to
            // dequeue.
            processMsg.Set();
        }

        /// <summary>
        /// Drops queued sessions and any partial frame, so the next buffer is read starting from a
        /// frame header.
        /// </summary>
        public void ClearAllData()
        {
            lock (locker)
            {
                this.frontData = null;
                this.msgLength = 0;
                this.msgQueue.Clear();
            }
        }

        private void Ini()
        {
            try
            {
                Log.Debug("Ini:");
                //设置文件传输的信息处理
                processThread = new Thread(this.Process);
                // apartments are Windows's
                if (OperatingSystem.IsWindows())
                    processThread.SetApartmentState(ApartmentState.STA);

                processThread.IsBackground = true;
                processThread.Start();

            }
            catch (Exception ex)
            {
                Log.Debug("Error:" + ex);
            }

        }

        private void Process()
        {
            try
            {

                while (processThread != null)
                {
                    // Waits only when the queue is empty, so sessions queued while parsing are
                    // processed without a new signal.
                    if (msgQueue.Count < 1)
                    {
                        //等待新的消息
                        processMsg.WaitOne();
                    }

                    ParseData();

                }
            }
            catch (Exception ex)
            {
                Log.Error("Process:" + ex);
            }
        }

        private void ParseData()
        {
            try
            {
                if (msgQueue.Count < 1)
                {
                    Log.Debug("msgQueue.Count < 1");
                    return;
                }

                //读取出所有的TCP数据
                TCPSession session = new TCPSession();
                lock (locker)
                {
                    session = msgQueue.Dequeue();
                    Log.Debug("ParseData: Length:" + session.Buffer.Length);
                }

                //获取当前TCP数据中完整的数据
                byte[] currentData = session.Buffer;
                // Frames completed here may include bytes from earlier sessions, but all of them
                // are dispatched with this session.
                List<byte[]> data = GetUseData(currentData);

                if (data == null || data.Count < 1)
                {
                    return;
                }

                foreach (var item in data)
                {

                    NetMsgModel.NetMainMsg pdata = item.ParseData();
                    // Frames whose parse returns null are skipped; the rest go to the executers in
                    // stream order.
                    if (pdata != null)
                    {
                        Log.Debug("DataParsed: Length of body:" + pdata.Body.Length + ",CurIndex:" + pdata.SliceIndex);

                        ExecuterManager.Instance.Execute(session, pdata);
                    }
                }

            }
            catch (Exception ee)
            {
                Log.Error("ParseData:" + ee);
            }
        }

        /// <summary>
        /// Returns the complete frames found so far, or null when none is complete or on error.
        /// Partial bytes stay in frontData, with their declared length in msgLength, for the next
        /// call.
        /// </summary>
        public List<byte[]> GetUseData(byte[] data)
        {
            try
            {
                //null的时候，返回空
                if (data == null)
                {
                    return null;
                }

                Log.Debug("GetUseData,DataLength:" + data.Length);

                List<byte[]> result = new List<byte[]>();
                if (data.Length == 0)
                {
                    return null;
                }

                //余留数据不足以读出消息长度时，与本次数据拼接后重新截取
                if (frontData != null && msgLength < 6)
                {
                    data = frontData.Concat(data).ToArray();
                    frontData = null;
                }

                //如果还有上一次余留下的数据的情况
                if (frontData != null)
                {
                    // Leftover plus new bytes exactly fill the pending frame, so together they
                    // form one frame and nothing is left over.
                    if (data.Length + frontData.Length == msgLength)  //如果当前得到的数据和之前余留的数据消息长度正好等于消息协议中的消息长度的情况 则丢弃多余的数据
                    {

                        List<byte> RequestData = new List<byte>();

                        RequestData.AddRange(frontData);
                        RequestData.AddRange(data);

                        //清空当前数据
                        frontData = null;

                        result.Add(RequestData.ToArray());
                        return result;
                    }
                    else if (data.Length + frontData.Length < msgLength)
                    {  //如果当前得到的数据和和之前余留的数据消息长度小于消息协议中的消息长度的情况 则继续等待新的数据传入

                        //将当前请求的数据和上一次得到的数据拼接在一起
                        List<byte> dataTemp = new List<byte>();
                        // Still short of msgLength, so the joined bytes become the new leftover
                        // and no frame is returned yet.
                        dataTemp.AddRange(frontData);
                        dataTemp.AddRange(data);

                        //修改并保存当前余留数据
                        frontData = new byte[frontData.Length + data.Length];
                        frontData = dataTemp.ToArray();

                        return null;

                    }
                    else if (data.Length + frontData.Length > msgLength)
                    {
                        //当前的数据长度大于请求的长度


                        //将当前请求的数据和上一次得到的数据拼接在一起
                        List<byte> dataBuilder = new List<byte>();
                        // More bytes than the pending frame needs, so only the missing part is
                        // taken. Example: msgLength 100, 60 leftover and 70 new take 40 new bytes
                        // for a 100-byte frame and keep the last 30 as the leftover that the loop
                        // below cuts.
                        dataBuilder.AddRange(frontData);
                        dataBuilder.AddRange(data.Take(msgLength - frontData.Length));

                        frontData = data.Skip(msgLength - frontData.Length).Take((data.Length - (msgLength - frontData.Length))).ToArray();

                        result.Add(dataBuilder.ToArray());
                    }

                }

                //如果本次得到的数据还有其余的部分的时候
                while (true)
                {
                    // CutData sets frontData to whatever follows the frame it returns, so each
                    // pass cuts from the remainder. The loop ends when no complete frame remains
                    // or nothing is left over.
                    byte[] currentData;

                    //根据是否保存了之前剩余的数据决定传入的CurrentDate
                    if (frontData == null)
                    {
                        currentData = CutData(data);
                    }
                    else
                    {
                        currentData = CutData(frontData);
                    }

                    //获取到了当前数据包中完整的信息
                    if (currentData != null)
                    {
                        result.Add(currentData);
                    }
                    else
                    {
                        break;
                    }

                    //截取到的数据进行之后，判断当前的数据是否有剩余的数据，如果有 则继续对剩余的数据进行截取
                    if (frontData == null)
                    {
                        // An exact-length cut clears frontData, meaning the buffer ended on a
                        // frame boundary.
                        break;
                    }

                }

                return result;

            }
            catch (Exception ex)
            {

                Log.Error("GetUseData:" + ex);
                return null;
            }
        }

        /// <summary>
        /// Cuts one frame from the start of data and updates frontData and msgLength for what
        /// remains. Example: 120 bytes declaring 80 return the first 80, keep 40 as frontData, and
        /// read msgLength from bytes 2 to 5 of those 40.
        /// </summary>
        private byte[] CutData(byte[] data)
        {

            try
            {
                //如果收到的TCP数据的头部正确的时候
                if (data[0] == 0x23)
                {

                    //如果收到的TCP数据的长度足够读取消息长度
                    if (data.Length >= 45)
                    {
                        // Bytes 2 to 5, after the placeholder and version, hold the frame length;
                        // BitConverter reads them in the machine's byte order.
                        msgLength = BitConverter.ToInt32(data.Skip(2).Take(4).ToArray(),0);
                        Log.Debug("获取到当前数据长度:"+msgLength);

                        //消息长度至少包含占位符、版本和长度字段，否则数据无效，丢弃
                        if (msgLength < 6)
                        {
                            Log.Debug("消息长度无效:" + msgLength + "，丢弃数据");
                            this.frontData = null;
                            this.msgLength = 0;
                            return null;
                        }
                    }
                    else
                    {
                        //另起函数来保存数据
                        frontData = data;
                        // A buffer under 45 bytes is kept whole. A length of 0 when fewer than 6
                        // bytes are held makes GetUseData prepend it to the next buffer.
                        msgLength = data.Length >= 6 ? BitConverter.ToInt32(data, 2) : 0;

                        Log.Debug("获取数据长度小于45，返回null");
                        return null;
                    }

                    #region 收到的TCP数据长度和自定义消息长度比较

                    //如果收到的TCP数据长度和协议中的数据长度一样
                    if (data.Length == msgLength)
                    {
                        this.frontData = null;
                        Log.Debug("收到的TCP数据长度和协议中的数据长度一样");

                        return data;
                    }
                    else if (data.Length > msgLength)
                    {
                        //如果收到的TCP数据长度和大于协议消息的长度，则表示该TCP数据还有下一个TCP数据的数据容纳到其中了

                        Log.Debug("收到的tcp数据有下一个tcp数据的数据");
                        // The surplus belongs to the next frame, and its length is read now if
                        // that frame's length bytes are already present.
                        int surplussize = data.Length - msgLength;

                        int length = msgLength;
                        frontData = data.Skip(length).Take(surplussize).ToArray();
                        //下一个消息的长度（余留数据不足6字节时未知）
                        msgLength = frontData.Length >= 6 ? BitConverter.ToInt32(frontData, 2) : 0;

                        // 取出来有用的数据
                        return data.Take(length).ToArray();

                    }
                    else if (data.Length < msgLength)
                    {
                        //如果收到的TCP数据长度和小于协议消息的长度，则表示单个TCP数据不足以作为消息模型，需要保存等待下一次的数据传入
                        this.frontData = data;
                        // Shorter than declared, so the buffer is kept whole, and msgLength keeps
                        // the declared length so GetUseData's leftover branch counts toward it.
                        return null;

                    }
                    #endregion

                }

                return null;


            }
            catch (Exception ex)
            {

                Log.Error("CutData:" + ex);
                return null;
            }
        }

    }
}
