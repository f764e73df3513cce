/*
 * Handles a file-transfer request from the app. It parses the UTF-8 JSON body as a
 * FileTransRequest and stores it in the shared FileTransportRecorder under its RequestId. Then it
 * answers through ExecuteDoneEvent by reusing the incoming message envelope with a new body.
 * Success answers with ResultCode 0; any exception answers with ResultCode 1. The recorder entry
 * stored here is the one FileCancelExecuter later removes, and the per-request temp folder of
 * slices is filled by FileDataExecuter.
 */
using Com.Zenvelin.AppInteraction.Entities.NetEntities.FromApp;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.MsgHelpers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.Net.Helpers;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.Services;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Routers;
using log4net;
using Newtonsoft.Json;
using System;
using System.Text;
using Com.Zenvelin.Constant;
using Zenvelin.Extensions.FileExtension;
using RG.Zenvelin.ModularClient.Interaction.Net.NetMsgModel;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executors;
using System.Security.Cryptography;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(3001)]
    class FileAddExecuter : NotifyProperty, IExecuteTcp, IExecute
    {
        /// <summary>
        /// TCP文件传输请求基于RequestId
        /// </summary>
        public event Func<TCPSession,byte[],bool> ExecuteDoneEvent;

        /// <summary>
        /// Runs once per request message. The request is recorded whether or not anyone is
        /// subscribed; the reply is built only when ExecuteDoneEvent has a handler.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                var bodyString = Encoding.UTF8.GetString(mainMsg.Body);
                Log.Debug("Excute,文件传输请求:" + bodyString);
                var request = JsonConvert.DeserializeObject<FileTransRequest>(bodyString);
                //添加到文件存储变量中
                FileTransportRecorder.Instance.AddFile(request.RequestId,request);
                // With no subscriber, the request is still recorded but nothing is sent back.
                if (ExecuteDoneEvent != null)
                {
                    var execute成功Msg = new FileTransResponse
                    {
                        RequestId = request.RequestId,
                        ResultCode = 0
                    };
                    //Execute结果发送
                    string str = JsonConvert.SerializeObject(execute成功Msg);
                    Log.Debug("收到文件传输请求，返回消息:" + str);
                    // Only the body is replaced, so the header fields of the incoming message,
                    // such as RequestID, go out unchanged with the reply.
                    mainMsg.Body = Encoding.Default.GetBytes(str);
                    byte[] current = mainMsg.GetMsgStructBytes();
                    ExecuteDoneEvent(session, current);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Excute" + ex);
                #region 添加文件失败返回请求
                if (ExecuteDoneEvent != null)
                {
                    // The id comes from the message header, not the body, because the body may be
                    // what failed. For example, a body of "null" deserializes to null, and
                    // request.RequestId throws before anything is recorded.
                    var file = new FileTransResponse
                    {
                        RequestId = mainMsg.RequestID,
                        ResultCode = 1
                    };
                    mainMsg.Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(file));
                    ExecuteDoneEvent(session, mainMsg.GetMsgStructBytes());
                }
                #endregion
            }
        }
        
        public void InitEvent()
        {
        }
    }
}
