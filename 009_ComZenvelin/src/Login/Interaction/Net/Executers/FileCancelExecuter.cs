/*
 * Handles the app's cancel message for a file transfer. It reads the RequestId from the JSON body
 * and removes the temp folder that FileDataExecuter filled with that request's slices. If a
 * handler is subscribed, it sends a ResultCode 0 reply in the same envelope. It then drops the
 * FileTransportRecorder entry that FileAddExecuter created.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Login.Interaction.Net.Executers;
using Com.Zenvelin.Login.Interaction.Net.Helpers;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.Services;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Routers;
using log4net;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    ///现在是客户端发传输取消，服务器端接收取消消息
    /// </summary>
    [Class(3004)]
    class FileCancelExecuter : NotifyProperty, IExecuteTcp, IExecute
    {
        public event Func<TCPSession,byte[],bool> ExecuteDoneEvent;

        /// <summary>
        /// The app gave up a transfer ({requestId}): its slices and its record go, and the app is
        /// answered as for the other file messages.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                // The body is read as a FileTransResponse, and only its RequestId is used.
                var request = JsonConvert.DeserializeObject<FileTransResponse>(Encoding.UTF8.GetString(mainMsg.Body));
                Log.Debug("取消文件传输:" + request.RequestId);
                // This is the same per-request folder that FileDataExecuter writes into. For
                // example, RequestId 42 removes <TcpTempFileDirPath>\42 together with every slice
                // file in it.
                FileUtil.DelectDir(Path.Combine(Constants.TcpTempFileDirPath, request.RequestId.ToString()), true);
                if (ExecuteDoneEvent != null)
                {
                    mainMsg.Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new FileTransResponse { RequestId = request.RequestId, ResultCode = 0 }));
                    ExecuteDoneEvent(session, mainMsg.GetMsgStructBytes());
                }
                // The recorder entry is removed only after the reply is sent. If deleting the
                // folder or sending the reply throws, the entry stays.
                FileTransportRecorder.Instance.DeleteFile(request.RequestId);
            }
            catch (Exception exception)
            {
                // Failures are only logged at Debug level. Unlike FileAddExecuter, no failure
                // reply goes to the app.
                Log.Debug("Excute:" + exception);
            }
        }

        public void InitEvent()
        {
        }
    }
}
