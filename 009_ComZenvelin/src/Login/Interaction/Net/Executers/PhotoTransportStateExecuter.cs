/*
 * Forwards the phone's per-picture upload results to the whiteboard over the named pipe. Both
 * routes drop messages while TokenModel is empty. They then wait in 100 ms sleeps while
 * PhotoTransportExecuterTwo's matching wait flag is set, so a result never reaches the pipe before
 * the list message it belongs to. Each notice is sent with 1 as the last argument, where the list
 * messages use 0. MQ messages must carry this client's ClientID.
 */
using Com.Zenvelin.AppInteraction.Entities.NetEntities.FromApp;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using log4net;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Routers;
using Com.Zenvelin.Login.Msgs;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(2009)]
    class PhotoTransportStateExecuter :IExecuteMq, IExecute, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs synchronously, so ExecuteMq and its caller are blocked for as long as
        /// IsWaitAppTransport stays set.
        /// </summary>
        private void TransportPicsByMq(PhotoMsg msgObj)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }
            log.Debug("手机通过Mq通知上传成功图片信息：" + msgObj.FileId);
            //Execute结果发送
            string str = JsonConvert.SerializeObject(msgObj);
            while (GlobalProperty.Instance.IsWaitAppTransport)
            {
                log.Debug("等待手机待传图消息传递后在传递");
                Thread.Sleep(100);
            }
            PipeInterfaces.Instances().SendMateActionInfo(str, 1, 1);
        }

        private void TransportPicsByTcp(AppTransportPicMsgs appTransportPicMsgs)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }
            log.Debug("手机通过Tcp通知上传成功图片信息：" + appTransportPicMsgs.FileId);
            if (appTransportPicMsgs.Success)
            {
                // Only successful uploads get a full path, for example "a.jpg" becomes
                // <TcpTempFileDirPath>\a.jpg; failed notices keep the bare name.
                appTransportPicMsgs.FileName = Path.Combine(Constants.TcpTempFileDirPath,appTransportPicMsgs.FileName);
            }
            //Execute结果发送
            while (GlobalProperty.Instance.IsWaitAppTcpTransport)
            {
                log.Debug("等待手机待传图消息传递后在传递");
                Thread.Sleep(100);
            }
            // Serialization happens after the wait, so the rewritten FileName is included.
            string str = JsonConvert.SerializeObject(appTransportPicMsgs);
            PipeInterfaces.Instances().SendMateActionInfo(str, 0, 1);
        }
        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// Handles the notice on the calling thread, blocking it during the wait. No reply is sent
        /// even when ExecuteDoneEvent is subscribed.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            log.Debug("Photo Transport:ExecuteTcp:");
            var appTransportPicMsgs = JsonConvert.DeserializeObject<AppTransportPicMsgs>(System.Text.Encoding.UTF8.GetString(mainMsg.Body));
            if (appTransportPicMsgs != null)
            {
                TransportPicsByTcp(appTransportPicMsgs);
            }
            if (ExecuteDoneEvent != null)
            {
                log.Debug("有注册完成事件，完成传输...");
            }
        }

        /// <summary>
        /// 处理Mq消息
        /// </summary>
        public void ExecuteMq(string msg)
        {
            log.Debug("Photo Transport:ExecuteMq:");
            var msgObj =  JsonConvert.DeserializeObject<PhotoMsg>(msg);
            #region 处理数据
            if (msgObj != null)
            {
                // Messages with an empty ClientID, or one that differs from
                // MsgInterfaces.ClientId, are logged and dropped.
                if (!string.IsNullOrEmpty(msgObj.ClientID))
                {
                    if (msgObj.ClientID != MsgInterfaces.ClientId)
                    {
                        log.Debug(string.Format("Photo Transport:当前MsgInterfaces.ClientId：{0}和手机发来的clientID：{1}不一致，不处理", MsgInterfaces.ClientId, msgObj.ClientID));
                        return;
                    }
                    TransportPicsByMq(msgObj);
                }
                else
                {
                    log.Debug("消息中的data中的ClientID为空，不处理");
                }
            }
            #endregion
        }

        public void InitEvent()
        {
        }
    }
}
