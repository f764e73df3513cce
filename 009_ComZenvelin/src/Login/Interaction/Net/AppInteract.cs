/*
 * Starts and stops two TCP listeners, a file server and a control server, and routes what they
 * receive into two separate message processors. A singleton created on first use attaches each
 * AsyncTcpServer's events when the server is set up and detaches them when it is torn down. The
 * server objects, their ports and the current IP live in GlobalProperty, which the rest of the
 * program shares. IniTcpServers has to run before any traffic arrives. UnIstance stops both
 * servers and drops the singleton, so a later Istance call builds a fresh one. A disconnect
 * discards that server's partly parsed data and closes the download popup.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.Login.Dictionaries;
using Newtonsoft.Json.Linq;
using System;
using Com.Zenvelin.Net;
using Com.Zenvelin.Login.Model;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Login.UserControls;
using Com.Zenvelin.Login.Interaction.Net.Helpers;
using System.Net.Sockets;

namespace Com.Zenvelin.Login.Interaction.Net
{
    internal class AppInteract : NotifyProperty
    {
        /// <summary>
        /// Guards the teardown of the server references, so that two concurrent stops cannot both
        /// stop and unwire the same server. Initialization does not take this lock.
        /// </summary>
        private static readonly object locker = new object();

        #region 单例
        static AppInteract instance;
        /// <summary>
        /// The constructor is private, so this getter is the only way to obtain an instance. The
        /// instance is built on first access.
        /// </summary>
        public static AppInteract Istance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppInteract();
                }
                return instance;
            }
        }
        #endregion

        private AppInteract() { }

        /// <summary>
        /// Stops both servers through the existing instance before clearing it. If no instance was
        /// ever created, it does nothing.
        /// </summary>
        public static void UnIstance()
        {
            if (instance != null)
            {
                instance.UnInitTcpServers();
                instance = null;
            }
        }
        #region 初始化TCP
        /// <summary>
        /// 开启TCP服务端
        /// </summary>
        public void IniTcpServers()
        {
            Log.Debug("IniTcpServer:");
            // Only the first address returned is used, for both servers. If none is found, neither
            // server starts and HostIPs is left unchanged.
            var ipLst = BasicUtil.GetIP();
            if (ipLst == null || ipLst.Count <= 0)
            {
                Log.Info("IniTcpServer:未获取到IP,停止开启TCP服务");
                return;
            }
            string ip = ipLst[0];
            // ip is passed by ref, so whatever the file server's Start writes back into it is what
            // the control server then starts with.
            InitFileServer(ref ip);
            InitControlServer(ref ip);
            // Fills HostIPs from NetUtils.GetIP, which keeps only physical-adapter addresses. This
            // runs whether or not either server started.
            GlobalProperty.Instance.HostIPs = NetUtils.GetIP();
        }

        /// <summary>
        /// 取消TCP服务端
        /// </summary>
        public void UnInitTcpServers()
        {
            UnInitFileServer();
            UninitControlServer();
        }

        /// <summary>
        /// 初始化文件服务端
        /// </summary>
        /// <param name="ip"></param>
        private void InitFileServer(ref string ip)
        {
            {
                // If a file server object already exists, this step is skipped, so a second
                // IniTcpServers call does not open another listener.
                if (GlobalProperty.Instance.FileServer == null)
                {
                    GlobalProperty.Instance.FileServer = new AsyncTcpServer(5, 1048576);
                    GlobalProperty.Instance.FileServer.ClientNumberChange += FileServer_ClientNumberChange;
                    GlobalProperty.Instance.FileServer.ReceiveClientData += FileServer_ReceiveClientData;
                    GlobalProperty.Instance.FileServer.ServerStopedEvent += FileServer_ServerStopedEvent;
                    GlobalProperty.Instance.FileServer.Init();
                    // Requested port. It is passed by ref, so Start can write back a different
                    // value, and the returned value is what gets stored.
                    int port = 10033;
                    if (GlobalProperty.Instance.FileServer.Start(ref ip, ref port, 10))
                    {
                        GlobalProperty.Instance.FileServerPort = port;
                        GlobalProperty.Instance.CurIP = ip;
                    }
                    else
                    {
                        // On failure the unstarted server stays assigned, so later calls skip
                        // creation until UnInitFileServer clears it.
                        Log.Info("IniTcpServer:FileServer开启失败");
                    }
                }
            }
        }

        /// <summary>
        /// 初始化指令服务端
        /// </summary>
        /// <param name="ip"></param>
        private void InitControlServer(ref string ip)
        {
            {
                // Mirrors InitFileServer for the control channel and uses the same skip-if-present
                // rule.
                if (GlobalProperty.Instance.ControlServer == null)
                {
                    GlobalProperty.Instance.ControlServer = new AsyncTcpServer(5, 1048576);
                    GlobalProperty.Instance.ControlServer.ClientNumberChange += ControlServer_ClientNumberChange;
                    GlobalProperty.Instance.ControlServer.ReceiveClientData += ControlServer_ReceiveClientData;
                    GlobalProperty.Instance.ControlServer.ServerStopedEvent += ControlServer_ServerStopedEvent;
                    GlobalProperty.Instance.ControlServer.Init();
                    // Requested control port. The same write-back rule applies as for the file
                    // port.
                    int port = 10023;
                    if (GlobalProperty.Instance.ControlServer.Start(ref ip, ref port, 10))
                    {
                        GlobalProperty.Instance.ControlServerPort = port;
                        // Both servers write CurIP, so it ends up holding the value from whichever
                        // server started successfully last.
                        GlobalProperty.Instance.CurIP = ip;
                    }
                    else
                    {
                        Log.Info("IniTcpServer:ControlServer开启失败");
                    }
                }
            }
        }

        /// <summary>
        /// 关闭文件服务端
        /// </summary>
        private void UnInitFileServer()
        {
            // The unlocked check skips locking when nothing is running. The check inside the lock
            // is needed because another thread may have cleared the server in the meantime.
            if (GlobalProperty.Instance.FileServer != null)
            {
                lock (locker)
                {
                    if (GlobalProperty.Instance.FileServer == null)
                        return;
                    // Stop runs before the handlers are detached, so a stop event raised during
                    // Stop can still reach FileServer_ServerStopedEvent.
                    GlobalProperty.Instance.FileServer.Stop();
                    GlobalProperty.Instance.FileServer.ClientNumberChange -= FileServer_ClientNumberChange;
                    GlobalProperty.Instance.FileServer.ReceiveClientData -= FileServer_ReceiveClientData;
                    GlobalProperty.Instance.FileServer.ServerStopedEvent -= FileServer_ServerStopedEvent;
                    // Clearing the reference lets the next InitFileServer create a new server.
                    GlobalProperty.Instance.FileServer = null;
                }
            }
        }

        /// <summary>
        /// 关闭指令服务
        /// </summary>
        private void UninitControlServer()
        {
            // Same double-checked, locked teardown as UnInitFileServer, applied to the control
            // server.
            if (GlobalProperty.Instance.ControlServer != null)
            {
                lock (locker)
                {
                    if (GlobalProperty.Instance.ControlServer == null)
                        return;
                    GlobalProperty.Instance.ControlServer.Stop();
                    GlobalProperty.Instance.ControlServer.ClientNumberChange -= ControlServer_ClientNumberChange;
                    GlobalProperty.Instance.ControlServer.ReceiveClientData -= ControlServer_ReceiveClientData;
                    GlobalProperty.Instance.ControlServer.ServerStopedEvent -= ControlServer_ServerStopedEvent;
                    GlobalProperty.Instance.ControlServer = null;
                }
            }
        }
        #endregion

        #region 指令服务器事件
        private void ControlServer_ServerStopedEvent()
        {
            Log.Info("ControlServer_ServerStopedEvent");
        }

        /// <summary>
        /// Control-channel data goes to InstanceControl, and file data goes to InstanceFile, so the
        /// two streams are parsed independently.
        /// </summary>
        private void ControlServer_ReceiveClientData(TCPSession token)
        {
            Log.Debug("ControlServer_ReceiveClientData,DataLength:" + token.Buffer.Length);
            {
                TCPSession tk = token.Clone();
                NetMsgProcesser.InstanceControl.AddMsg(tk);
            }
        }

        /// <summary>
        /// A num of -1 marks a disconnect. The control processor's partly parsed data is cleared,
        /// so the next connection starts parsing fresh, and the download popup is closed. Other
        /// values are only logged.
        /// </summary>
        private void ControlServer_ClientNumberChange(int num, TCPSession token)
        {
            if (num == -1)
            {
                Log.Debug("ControlServer_ClientNumberChange：有连接断开，清空当前解析数据，重新开始解析...");
                NetMsgProcesser.InstanceControl.ClearAllData();
                DownloadStateNotifyControl.Instacne.ClosePop();
            }
            Log.Debug("ControlServer_ClientNumberChange:num:" + num + ",ip:" + token.Remote);
        }
        #endregion

        #region 文件服务器事件
        private void FileServer_ServerStopedEvent()
        {
            Log.Debug("FileServer_ServerStopedEvent:");
        }

        /// <summary>
        /// Queues a clone of the session on the file processor. The clone is what gets queued, not
        /// the token the event passed in.
        /// </summary>
        private void FileServer_ReceiveClientData(TCPSession token)
        {
            Log.Debug("FileServer_ReceiveClientData: Datalength :" + token.Buffer.Length);
            {
                TCPSession tk = token.Clone();
                NetMsgProcesser.InstanceFile.AddMsg(tk);
            }
        }

        /// <summary>
        /// Same disconnect handling as the control server, but it clears the file processor's
        /// state.
        /// </summary>
        private void FileServer_ClientNumberChange(int num, TCPSession token)
        {
            if (num == -1)
            {
                Log.Debug("FileServer_ClientNumberChange：有连接断开，清空当前解析数据，重新开始解析...");
                NetMsgProcesser.InstanceFile.ClearAllData();
                DownloadStateNotifyControl.Instacne.ClosePop();
            }
            Log.Debug("FileServer_ClientNumberChange:num:" + num + ",ip:" + token.Remote);
        }
        #endregion
    }
}
