/*
 * Takes batches of photos from the phone and passes their local paths to the whiteboard over a
 * named pipe. MQ messages carry picture URLs that are downloaded; TCP messages name files already
 * uploaded into the TCP temp folder, which are moved. Either route first waits up to 5 seconds for
 * the whiteboard to show and brings it forward. Each picture is then handled in parallel: it is
 * placed in TempFolder, its path is appended to a shared list under a lock, and a delayed send is
 * scheduled. Each send waits one second, then sends and clears whatever the list holds, so
 * pictures finishing close together travel as one batch.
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
using System.Drawing;
using System.IO;
using System.Net;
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
    [Class(2007)]
    class PhotoTransportExecuter : IExecuteMq, IExecute, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The backing field is created lazily by downLoadedPics. Every read and write of the list
        /// goes through that property inside lock(locker).
        /// </summary>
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

        #region MQ
        /// <summary>
        /// 下载单张图片
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task<string> DownloadPhoto(string url)
        {
            #region 下载网络图片
            System.Net.WebClient mywebclient = new System.Net.WebClient();
            try
            {
                log.Debug("Begin DownloadPhoto:" + url);
                if (string.IsNullOrEmpty(url))
                {
                    return "";
                }
                string suffix = Path.GetExtension(url);
                string photoName = Guid.NewGuid().ToString() + suffix;
                string photoPath = Path.Combine(Constants.TempFolder, photoName);

                log.Debug("图片路径：" + photoPath);
                // The downloaded bytes are decoded as an image before saving. Data that is not an
                // image throws, lands in the catch and yields "".
                using (MemoryStream ms = new MemoryStream(await mywebclient.DownloadDataTaskAsync(url)))
                {
                    using (System.Drawing.Image image = System.Drawing.Image.FromStream(ms))
                    {
                        image.Save(photoPath);
                    }
                }
                return photoPath;
            }
            catch (Exception ex)
            {
                log.Error("DownloadPhoto:" + ex);
            }
            finally
            {
                // The client is disposed on every path, including the early return for an empty
                // URL.
                mywebclient.Dispose();
            }
            return "";
            #endregion
        }

       /// <summary>
       /// 白板是否被打开
       /// </summary>
       /// <returns></returns>
        private async Task<bool> IsMateOpened()
        {
            UtilsTools.LoadingThreadAsync("2", true);
            Stopwatch sw = new Stopwatch ();
            sw.Start();
            // This value is set inside the Task.Run lambda and read only after the await, so the
            // returned value is the one the loop left.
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

                // Attaching this thread's input to the foreground window's thread lets
                // SetForegroundWindow take effect from a background thread. The attachment is
                // undone at the end.
                NativeMethods.AttachThreadInput(lThreadID, lForegThreadID, 1);

                NativeMethods.ShowWindow(handle, WindowState.Normal);
                NativeMethods.ShowWindowAsync(handle, NativeMethods.SW_SHOWNORMAL);
                // Setting TOPMOST and then NOTOPMOST raises the window to the top of the z-order
                // without leaving it always on top.
                NativeMethods.SetWindowPos(handle, SetWindowPosAfter.TOPMOST, 0, 0, 0, 0,
                    SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.IgnoreMove);
                NativeMethods.SetWindowPos(handle, SetWindowPosAfter.NOTOPMOST, 0, 0, 0, 0,
                    SetWindowPosFlags.IgnoreResize | SetWindowPosFlags.IgnoreMove);
                NativeMethods.SetForegroundWindow(handle);

                NativeMethods.AttachThreadInput(lThreadID, lForegThreadID, 0);
            });
        }

        /// <summary>
        /// Declared async void, so ExecuteMq returns at once and the work goes on in the
        /// background. A failed whiteboard check is only logged; the pictures are still downloaded
        /// and sent.
        /// </summary>
        private async void TransportPicsByMq(PhotoMsg msgObj)
        {
            log.Debug("TransportPicsByMq：收到Mq传图数量：" + msgObj.PictureUrls.Count);
            //白板是否被打开
            bool mateOpened = await IsMateOpened();
            // ForAll with an async lambda returns once each lambda reaches its first await. The
            // downloads then finish independently of one another.
            msgObj.PictureUrls.AsParallel().ForAll(async p =>
             {
                 string photoPath = await DownloadPhoto(p);
                 if (string.IsNullOrEmpty(photoPath))
                 {
                     log.Debug("DownloadPhoto Failed...");
                     return;
                 }
                 if (!mateOpened)
                 {
                     log.Debug("Open Mate Failed...");
                 }
                 AddDownloadFile(photoPath);
                 // Every picture schedules its own send. For example, if three pictures land in
                 // the list within the same second, the first send carries all three and the other
                 // two find the list empty and return.
                 Send2WhiteBoard();
             }
            );

            
        }

        #endregion

        #region Tcp

        /// <summary>
        /// Guards downLoadedPics between the parallel picture handlers, which add to it, and the
        /// delayed senders, which read and clear it.
        /// </summary>
        private readonly object locker = new object();

        /// <summary>
        /// Works like the MQ route, except that each picture is moved out of the TCP temp folder by
        /// CopyTcpFile on a thread-pool thread instead of being downloaded.
        /// </summary>
        private async void TransportPicsByTcp(AppTransportPicMsgs appTransportPicMsgs)
        {
            log.Debug("TransportPicsByTcp：收到tcp传图数量：" + appTransportPicMsgs.Images.Count);
            //白板是否被打开
            bool mateOpened = await IsMateOpened();
            appTransportPicMsgs.Images.
                AsParallel().
                ForAll(async p =>
                {
                    string photoPath = await Task.Run(() =>
                    {
                        return CopyTcpFile(p);
                    });
                    if (!mateOpened)
                    {
                        log.Debug("Open Mate Failed...");
                    }
                    AddDownloadFile(photoPath);
                    Send2WhiteBoard();
                });
        }

        /// <summary>
        /// 添加到下载队列
        /// </summary>
        /// <param name="photoPath"></param>
        private void AddDownloadFile(string photoPath)
        {
            lock (locker)
            {
                downLoadedPics.Add(photoPath);
            }
        }

        /// <summary>
        /// 发送到白板
        /// </summary>
        private async void Send2WhiteBoard()
        {
            // This one-second pause is the batching window: paths added during it go out in this
            // send.
            await Task.Delay(1000); //等待下载队列1000ms
            lock (locker)
            {
                if (downLoadedPics.Count <= 0)
                {
                    return;
                }
                //Execute结果发送
                string str = JsonConvert.SerializeObject(downLoadedPics);
                PipeInterfaces.Instances().SendMateActionInfo(str, 2, 0);
                log.Debug("传图给白板数量：" + downLoadedPics.Count);
                // Clearing inside the same lock as the send means a path added afterwards waits
                // for the next scheduled send and is never sent twice.
                downLoadedPics.Clear();
            }
        }

        /// <summary>
        /// 复制文件到Temp
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private string CopyTcpFile(AppTransportPicMsg p)
        {
            try
            {
                string suffix = Path.GetExtension(p.FileName);
                string dest = Path.Combine(Constants.TempFolder, Guid.NewGuid() + suffix);
                string source = Path.Combine(Constants.TcpTempFileDirPath, p.FileName);
                // FileName comes from the phone. A name such as "..\\x.jpg" resolves outside the
                // temp folder and is refused here before any file is touched.
                if (!IsUnderDir(Constants.TcpTempFileDirPath, source))
                {
                    log.Error("CopyTcpFile: 文件不在临时目录中:" + p.FileName);
                    return "";
                }
                FileUtil.MoveFile(source, dest);
                FileUtil.DeleteFile(source);
                return dest;
            }
            catch (Exception ex)
            {
                log.Error("CopyTcpFile" + ex);
            }
            return "";
        }

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsUnderDir(string baseDir, string path)
        {
            // The root is normalised to end with exactly one separator, so a sibling folder such
            // as "TcpTemp2" does not pass as being under "TcpTemp". An empty base means the
            // current directory. The comparison ignores case, matching Windows paths.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// Starts the TCP route without waiting for it. No reply is sent even when ExecuteDoneEvent
        /// has a subscriber; that case is only logged.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            log.Debug("Photo Transport:ExecuteTcp:");
            // A body that deserializes to null, such as "null", is skipped.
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
            log.Debug("Photo Transport:ExecuteMq:");
            var msgObj =  JsonConvert.DeserializeObject<PhotoMsg>(msg);
            #region 处理数据
            if (msgObj != null)
            {
                // Messages with an empty ClientID, or one that differs from
                // MsgInterfaces.ClientId, are logged and dropped. Only a matching id reaches
                // TransportPicsByMq.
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
