/*
 * Receives one slice of a file transfer. It writes the slice body to a file named by the slice
 * index inside a folder named by the request id. If a handler is subscribed to ExecuteDoneEvent,
 * it acknowledges the slice in the same envelope. The folder is created on first use, and
 * FileCancelExecuter deletes it when a transfer is cancelled.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.Net;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Login.Interaction.Net.Executers;
using Com.Zenvelin.Login.Interaction.Net.Helpers;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Utils;
using Microsoft.Win32;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Routers;
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Windows;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using System.Windows.Threading;
using Zenvelin.Extensions.FileExtension;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executors;
using System.Security.Cryptography;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(3002)]
    class FileDataExecuter : NotifyProperty, IExecuteTcp, IExecute
    {
        /// <summary>
        /// 获取临时文件存放的目录
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string GetTempFilesDir(long id)
        {
            // For example, RequestID 42 maps to <TcpTempFileDirPath>\42. Creating the folder only
            // when it is missing lets every slice of a request share it.
            var tempDir = Path.Combine(Constants.TcpTempFileDirPath, id.ToString());
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }
            return tempDir;
        }

        public event Func<TCPSession, byte[],bool> ExecuteDoneEvent;
        
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                //写到临时文件中
                string fileDir = GetTempFilesDir(mainMsg.RequestID);
                int i = mainMsg.SliceIndex;
                // Each slice gets its own file, for example slice 3 of request 42 becomes
                // <TcpTempFileDirPath>\42\3. Slices can therefore arrive in any order. A repeated
                // index writes over the same file from its start.
                using (FileStream fileStream = new FileStream(Path.Combine(fileDir, i + ""), FileMode.OpenOrCreate))
                {
                    fileStream.Write(mainMsg.Body, 0, mainMsg.Body.Length);
                }
                if (ExecuteDoneEvent != null)
                {
                    // The acknowledgement echoes the slice index and slice count taken from the
                    // incoming header.
                    var execute成功Msg = new FileTransResponse
                    {
                        RequestId = mainMsg.RequestID,
                        ResultCode = 0,
                        SliceIndex = mainMsg.SliceIndex,
                        SliceCount = mainMsg.SliceCount
                    };
                    //Execute结果发送
                    string str = JsonConvert.SerializeObject(execute成功Msg);
                    Log.Debug("收到分片数据，返回消息：" + str);
                    mainMsg.Body = Encoding.UTF8.GetBytes(str);
                    byte[] current = mainMsg.GetMsgStructBytes();
                    ExecuteDoneEvent(session, current);
                }
            }
            catch (Exception ex)
            {
                // On failure no acknowledgement is sent for that slice; the error is only logged.
                Log.Error("Excute:"+ex);
            }
        }

        public void InitEvent()
        {
        }
    }
}
