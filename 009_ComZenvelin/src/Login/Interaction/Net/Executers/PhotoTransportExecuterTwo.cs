/*
 * Forwards the phone's whole photo-list message to the whiteboard over the named pipe instead of
 * fetching the pictures itself. Both routes ignore messages while TokenModel is empty. Each route
 * raises a GlobalProperty wait flag, waits up to 5 seconds for the whiteboard window, and then
 * blocks until both IsWhritBoardLoad and IsModuleLoad are true. It then sends the serialized
 * message and lowers the flag. PhotoTransportStateExecuter spins on those same flags, so its
 * per-picture status notices reach the pipe only after the list message.
 */
using Com.Zenvelin.AppInteraction.Entities.NetEntities.FromApp;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Routers;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Diagnostics;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Utils.NativeBean;
using Com.Zenvelin.BaseManager.Managers;
using System.Linq;
using Com.Zenvelin.Constant;
using Com.Zenvelin.AppInteraction.Interaction.EventRespone;
using RG.Zenvelin.ModularClient.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Interaction.SendParams;
using System.Security.Cryptography;
using Zenvelin.Extensions.FileExtension;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.SC.Network.RDEP.UDServer;
using System.Windows;
using Com.Zenvelin.SC.Network.RDEP.UDClient;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Login.Interaction.Net.Helpers;
using Com.Zenvelin.Login.Interaction.Consts;
using System.Collections.Concurrent;
using Com.Zenvelin.Login.ViewPresenters.ConnectWindow;
using Com.Zenvelin.BaseManager;
using Com.Zenvelin.AppInteraction.Interaction.Net.InnerMsgModel;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Component.Common.Enums;
using System.Text;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(2008)]
    class PhotoTransportExecuterTwo : IExecuteMq, IExecute, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<string> downLoaedpics;
        private List<string> downLoadedPics
        {
            get
            {
                if (downLoaedpics == null)
                {
                    downLoaedpics = new List<string>();
                }
                return downLoaedpics;
            }
        }

        private readonly object locker = new object();

       /// <summary>
       /// 白板是否被打开
       /// </summary>
       /// <returns></returns>
        private async Task<bool> IsMateOpened()
        {
            UtilsTools.LoadingThreadAsync("2", true);
            Stopwatch sw = new Stopwatch ();
            sw.Start();
            bool rst = false;
            await Task.Run(() =>
            {
                while (true)
                {
                    if (sw.ElapsedMilliseconds > 5000)//5秒超时
                    {
                        log.Debug("5s打开白板超时...");
                        sw.Stop();
                        rst = false;
                        return;
                    }
                    if (!GlobalProperty.Instance.IsMateMin && GlobalProperty.Instance.IsMateVisible)
                    {
                        log.Debug("Mate is visable...");
                        rst = true;
                        // Raising the window happens in a separate task, so the poll loop ends
                        // without waiting for it.
                        TopmostWbWn();
                        break;
                    }
                    Thread.Sleep(200);
                }
                
                return;
            }
            );
            return rst;
        }

        /// <summary>
        /// 设置为最前端
        /// </summary>
        private void TopmostWbWn()
        {
            Task.Run(() =>
            {
                var handle = NativeMethods.FindWindow(null, "白板");
                if (handle == IntPtr.Zero)
                {
                    log.Debug("未找到白板窗口句柄...");
                    return;
                }
                IntPtr lForeThreadHWD = NativeMethods.GetForegroundWindow();
                IntPtr lThreadID = NativeMethods.GetCurrentThreadId();
                IntPtr lForegThreadID = NativeMethods.GetWindowThreadProcessId(lForeThreadHWD, IntPtr.Zero);

                // Attaching to the foreground thread's input lets SetForegroundWindow succeed from
                // this background thread; the attachment is undone at the end.
                NativeMethods.AttachThreadInput(lThreadID, lForegThreadID, 1);

                NativeMethods.ShowWindow(handle, WindowState.Normal);
                NativeMethods.ShowWindowAsync(handle, NativeMethods.SW_SHOWNORMAL);
                // TOPMOST followed by NOTOPMOST lifts the window to the front without leaving it
                // always on top.
                NativeMethods.SetWindowPos(handle, SetWindowPosAfter.TOPMOST, 0, 0, 0, 0,
                    SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.IgnoreMove);
                NativeMethods.SetWindowPos(handle, SetWindowPosAfter.NOTOPMOST, 0, 0, 0, 0,
                    SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.IgnoreMove);
                NativeMethods.SetForegroundWindow(handle);

                NativeMethods.AttachThreadInput(lThreadID, lForegThreadID, 0);
            });
        }

        #region MQ

        /// <summary>
        /// Declared async void, so ExecuteMq returns immediately. The flag handling below decides
        /// when status notices may follow.
        /// </summary>
        private async void TransportPicsByMq(PhotoMsg msgObj)
        {
            // The logged-out check comes before the flag is raised, so a dropped message never
            // leaves IsWaitAppTransport set.
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }
            // The flag is raised before any waiting, so PhotoTransportStateExecuter holds its MQ
            // notices from this point on.
            GlobalProperty.Instance.IsWaitAppTransport = true;
            log.Debug("收到Mq手机待传图数量：" + (msgObj.Images == null ? 0 : msgObj.Images.Count));
            // A null or empty image list skips both the whiteboard and the pipe, but the flag is
            // still lowered below.
            if (msgObj.Images != null && msgObj.Images.Count > 0)
            {
                bool mateOpened = await IsMateOpened();
                if (!mateOpened)
                {
                    log.Debug("Open mate Failed");
                }
                // This wait has no time limit and sleeps the thread it runs on in 100 ms steps.
                // While either load flag stays false, IsWaitAppTransport stays set and the status
                // notices keep waiting too.
                while (!GlobalProperty.Instance.IsWhritBoardLoad || !GlobalProperty.Instance.IsModuleLoad)
                {
                    log.Debug("等待白板界面和白板管道加载成功,IsWhritBoardLoad." + GlobalProperty.Instance.IsWhritBoardLoad + " IsModuleLoad:" + GlobalProperty.Instance.IsModuleLoad);
                    System.Threading.Thread.Sleep(100);
                }
                string str = JsonConvert.SerializeObject(msgObj);
                // The MQ route passes 1 as the second argument where the TCP route below passes 0.
                PipeInterfaces.Instances().SendMateActionInfo(str, 1, 0);
            }
            GlobalProperty.Instance.IsWaitAppTransport = false;
        }

        #endregion

        #region Tcp

        /// <summary>
        /// Same sequence as the MQ route, guarded by IsWaitAppTcpTransport. It does not check for
        /// an empty image list, so the message is always sent once loading completes.
        /// </summary>
        private async void TransportPicsByTcp(AppTransportPicMsgs appTransportPicMsgs)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }
            GlobalProperty.Instance.IsWaitAppTcpTransport = true;
            log.Debug("收到Tcp手机待传图数量：" + appTransportPicMsgs.Images.Count);
            bool mateOpened = await IsMateOpened();
            if (!mateOpened)
            {
                log.Debug("Open mate Failed");
            }
            while (!GlobalProperty.Instance.IsWhritBoardLoad || !GlobalProperty.Instance.IsModuleLoad)
            {
                log.Debug("等待白板界面和白板管道加载成功,IsWhritBoardLoad." + GlobalProperty.Instance.IsWhritBoardLoad + " IsModuleLoad:" + GlobalProperty.Instance.IsModuleLoad);
                System.Threading.Thread.Sleep(100);
            }
            string str = JsonConvert.SerializeObject(appTransportPicMsgs);
            PipeInterfaces.Instances().SendMateActionInfo(str, 0, 0);
            // Lowering the flag releases PhotoTransportStateExecuter's TCP notices that were
            // waiting on it.
            GlobalProperty.Instance.IsWaitAppTcpTransport = false;
        }

        #endregion
        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// Starts the TCP route without awaiting it and sends no reply; a subscribed
        /// ExecuteDoneEvent is only logged.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            log.Debug("Photo Transport:ExecuteTcp:");
            var appTransportPicMsgs = JsonConvert.DeserializeObject<AppTransportPicMsgs>(Encoding.UTF8.GetString(mainMsg.Body));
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
            // Unlike the other handlers, this one logs the whole raw message.
            log.Debug("Photo Transport:ExecuteMq: " + msg);
            var msgObj =  JsonConvert.DeserializeObject<PhotoMsg>(msg);
            #region 处理数据
            if (msgObj != null)
            {
                // An empty ClientID, or one that differs from MsgInterfaces.ClientId, ends
                // handling here.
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
