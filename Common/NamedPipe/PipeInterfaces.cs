using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SC.Network.RDEP.Handshake;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// The named-pipe link between LoginMain (the server of "LoginMainPipe") and its client
    /// processes. Each message is a JSON object {"type": PipeMsgType, ...} carried as an RDEP
    /// Json text packet, after the RDEP version handshake. A server serves any number of
    /// clients; a client waits for the server and connects again when the link drops.
    /// </summary>
    public class PipeInterfaces
    {
        private const int AnswerFlag = (int)PipeMsgType.EXIT;

        private static PipeInterfaces instance;
        private static readonly object instanceLocker = new object();

        private readonly List<Communicator> peers = new List<Communicator>();
        private readonly List<NamePipeHandler> handlers = new List<NamePipeHandler>();
        private readonly List<string> pending = new List<string>();
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private string pipeName;
        private bool started;

        protected PipeInterfaces() { }

        public static PipeInterfaces Instances()
        {
            lock (instanceLocker)
            {
                if (instance == null)
                {
                    instance = new PipeInterfaces();
                }
                return instance;
            }
        }

        public static void UnInstances()
        {
            lock (instanceLocker)
            {
                instance?.Stop();
                instance = null;
            }
        }

        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<ConnectedEventArgs> DisConnected;

        /// <summary>
        /// True while at least one peer is connected.
        /// </summary>
        public bool IsConnected
        {
            get { lock (peers) return peers.Count > 0; }
        }

        /// <summary>
        /// Serves (isServer) or connects to the pipe on a background thread. Later calls on a
        /// started instance do nothing, since a client already reconnects by itself.
        /// </summary>
        public void Start(string name, bool isServer)
        {
            lock (peers)
            {
                if (started || stopping.IsCancellationRequested)
                    return;
                started = true;
                pipeName = name;
            }
            Thread thread = new Thread(isServer ? (ThreadStart)Serve : Connect) { IsBackground = true, Name = "Pipe " + name };
            thread.Start();
        }

        /// <summary>
        /// Ends the link without raising DisConnected.
        /// </summary>
        protected void Stop()
        {
            Communicator[] closing;
            lock (peers)
            {
                stopping.Cancel();
                closing = peers.ToArray();
                peers.Clear();
            }
            foreach (Communicator comm in closing)
            {
                comm.Close();
            }
        }

        public void Register(NamePipeHandler handler)
        {
            lock (handlers)
            {
                if (!handlers.Contains(handler))
                    handlers.Add(handler);
            }
        }

        public void UnRegister(NamePipeHandler handler)
        {
            lock (handlers) handlers.Remove(handler);
        }

        protected virtual void OnConnected(Communicator comm)
        {
            Connected?.Invoke(this, new ConnectedEventArgs());
        }

        protected virtual void OnDisConnected(Communicator comm)
        {
            DisConnected?.Invoke(this, new ConnectedEventArgs());
        }

        private void Serve()
        {
            while (!stopping.IsCancellationRequested)
            {
                NamedPipeServerStream server = null;
                try
                {
                    server = new NamedPipeServerStream(pipeName, PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    server.WaitForConnectionAsync(stopping.Token).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    server?.Dispose();
                    if (!stopping.IsCancellationRequested)
                    {
                        LogUtil.Log.Error("Pipe " + pipeName + " wait for connection", e);
                        Thread.Sleep(1000);
                    }
                    continue;
                }
                new Thread(() => Run(server, HandshakeRole.Receiver)) { IsBackground = true, Name = "Pipe peer " + pipeName }.Start();
            }
        }

        private void Connect()
        {
            while (!stopping.IsCancellationRequested)
            {
                var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                try
                {
                    // waits until the server exists
                    client.ConnectAsync(stopping.Token).GetAwaiter().GetResult();
                    Run(client, HandshakeRole.Initiator);
                }
                catch (Exception)
                {
                    client.Dispose();
                }
                stopping.Token.WaitHandle.WaitOne(500);
            }
        }

        /// <summary>
        /// Handshakes, then reads and dispatches messages from one peer until the link ends.
        /// </summary>
        private void Run(Stream stream, HandshakeRole role)
        {
            var comm = new Communicator(stream, true);
            try
            {
                var handshake = new DefaultHandshakeProcessor(comm, role);
                while (!handshake.Completed)
                {
                    handshake.Handle(comm.Receive());
                }
                lock (peers)
                {
                    if (stopping.IsCancellationRequested)
                        return;
                    peers.Add(comm);
                    // messages kept while no peer was connected go out first
                    foreach (string msg in pending)
                    {
                        comm.Send(new TextPacket(TextType.Json) { Body = new TextBody(msg) });
                    }
                    pending.Clear();
                }
                Raise(OnConnected, comm);
                while (true)
                {
                    TextPacket packet = comm.Receive() as TextPacket;
                    if (packet != null)
                        Dispatch(comm, packet.Body.Text);
                }
            }
            catch (Exception e)
            {
                if (!stopping.IsCancellationRequested)
                    LogUtil.Log.Info("Pipe " + pipeName + " closed: " + e.Message);
            }
            finally
            {
                bool left;
                lock (peers) left = peers.Remove(comm);
                comm.Close();
                if (left)
                    Raise(OnDisConnected, comm);
            }
        }

        private void Raise(Action<Communicator> raise, Communicator comm)
        {
            try
            {
                raise(comm);
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("Pipe " + pipeName + " event handler", e);
            }
        }

        /// <summary>
        /// Hands the message to every handler. A handler's non-empty result goes back to the
        /// sender as the answer, its type marked with 0x1000; an answer is never answered.
        /// </summary>
        private void Dispatch(Communicator comm, string msg)
        {
            int type;
            try
            {
                type = JObject.Parse(msg).Value<int?>("type") ?? 0;
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("Pipe " + pipeName + " message is not JSON: " + msg, e);
                return;
            }
            NamePipeHandler[] current;
            lock (handlers) current = handlers.ToArray();
            foreach (NamePipeHandler handler in current)
            {
                try
                {
                    string answer = handler(comm, type, msg);
                    if (!string.IsNullOrEmpty(answer) && (type & AnswerFlag) == 0)
                    {
                        JObject json = JObject.Parse(answer);
                        json["type"] = (json.Value<int?>("type") ?? type) | AnswerFlag;
                        SendMsg(json.ToString(Formatting.None), comm, false);
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Log.Error("Pipe " + pipeName + " handler of type " + type, e);
                }
            }
        }

        /// <summary>
        /// Sends msg to comm, or with no comm to every peer. With no peer connected, a message
        /// for every peer is kept when isResend and sent as soon as a peer connects.
        /// </summary>
        public virtual void SendMsg(string msg, Communicator comm = null, bool isResend = true)
        {
            Communicator[] targets;
            lock (peers)
            {
                targets = comm != null ? new[] { comm } : peers.ToArray();
                if (targets.Length == 0)
                {
                    if (isResend && !stopping.IsCancellationRequested)
                        pending.Add(msg);
                    return;
                }
            }
            foreach (Communicator target in targets)
            {
                try
                {
                    target.Send(new TextPacket(TextType.Json) { Body = new TextBody(msg) });
                }
                catch (Exception e)
                {
                    LogUtil.Log.Warn("Pipe " + pipeName + " send failed: " + e.Message);
                }
            }
        }

        private void Send(PipeMsgType type, Communicator comm, params (string Key, object Value)[] values)
        {
            var msg = new Dictionary<string, object> { { "type", (int)type } };
            foreach (var value in values)
            {
                msg[value.Key] = value.Value;
            }
            SendMsg(JsonConvert.SerializeObject(msg), comm);
        }

        public void SendLogin(Communicator comm = null) => Send(PipeMsgType.LOGIN, comm);
        public void SendLogout(Communicator comm, bool needToShowLoginWindow) => Send(PipeMsgType.LOGOUT, comm, ("NeedToShowLoginWindow", needToShowLoginWindow ? 1 : 0));
        public void SendToken(string token, Communicator comm = null) => Send(PipeMsgType.GET_TOKEN, comm, ("Token", token), ("service", Constants.BaseService), ("port", Constants.MqHostPort));
        public void SendUserInfo(string userInfo, Communicator comm = null) => Send(PipeMsgType.SEND_USER_INFO, comm, ("LoginUser", userInfo));
        public void PushTokenInvalid(string token, Communicator comm) => Send(PipeMsgType.RECHECK_TOKEN, comm, ("Token", token));
        public void SendExit() => Send(PipeMsgType.LOGIN_EXIT, null);

        /// <summary>
        /// Without a version this asks LoginMain for it; LoginMain answers with the new version,
        /// empty when there is none.
        /// </summary>
        public void CheckVersion(string version = null, Communicator comm = null)
        {
            if (version == null)
                Send(PipeMsgType.CHECK_VERSION, comm);
            else
                Send(PipeMsgType.CHECK_VERSION, comm, ("version", version));
        }

        public void ShowUpdateWindow(Communicator comm, UpdateWindowStartLocation location, int handle = 0) => Send(PipeMsgType.SHOW_NEW_VERSION, comm, ("startlocation", (int)location), ("Handle", handle));
        public void ShowAboutWindow(Communicator comm, AboutWindowStartLocation location, int handle = 0) => Send(PipeMsgType.ABOUT_MATE, comm, ("startlocation", (int)location), ("Handle", handle));
        public void SendPrimaryScreen(double height, double width, Communicator comm = null) => Send(PipeMsgType.PrimaryScreenSize, comm, ("PrimaryScreenHeight", height), ("PrimaryScreenWidth", width));

        /// <summary>
        /// The screen mode changed in the settings: the clients reload their settings.
        /// </summary>
        public void SendIsScreenSwitch() => Send(PipeMsgType.APPLIATION_LANGUAGE_CHANGED, null);

        /// <summary>
        /// Passes a play-mutex request on to comm (every client with null); "From" names where
        /// the request came from, and from is used when the request does not say.
        /// </summary>
        public void SendPPTPlyedMuetex(Communicator comm, int from, string msgParams)
        {
            JObject msg = string.IsNullOrEmpty(msgParams) ? new JObject() : JObject.Parse(msgParams);
            msg["type"] = (int)PipeMsgType.QUERY_PPT_PLAY_MUETEX;
            if (msg["From"] == null)
                msg["From"] = from;
            SendMsg(msg.ToString(Formatting.None), comm);
        }

        public void SendGetUserConfig(string key, object value, Communicator comm) => Send(PipeMsgType.GET_USER_CONFIG, comm, (key, value));
        public void SendSetUserConfig(string key, object value, Communicator comm = null) => Send(PipeMsgType.SET_USER_CONFIG, comm, (key, value));

        /// <summary>
        /// Opens (on "my resources" for a cloud whiteboard) or closes the resource window of the
        /// whiteboard with this handle.
        /// </summary>
        public void SendWhiteOpenResource(bool isOpen, int handle, bool handWriteStatus, object startPointX, object startPointY, bool isCloud = false) => SendWhiteResource(isOpen ? (isCloud ? 2 : 0) : 1, handle, handWriteStatus, startPointX, startPointY, false, null);
        public void SendWhiteCloseResource(bool isOpen, int handle, bool handWriteStatus, double startPointX, double startPointY, bool isPPT, Communicator comm = null) => SendWhiteResource(isOpen ? 0 : 1, handle, handWriteStatus, startPointX, startPointY, isPPT, comm);

        private void SendWhiteResource(int open, int handle, bool handWriteStatus, object startPointX, object startPointY, bool isPPT, Communicator comm)
        {
            Send(PipeMsgType.OpenResource, comm, ("Handle", handle), ("HandWriteStatus", handWriteStatus ? 1 : 0), ("IsOpen", open),
                ("StartPointX", startPointX), ("StartPointY", startPointY), ("IsPPT", isPPT));
        }

        /// <summary>
        /// Answers a WHITEBOARD_LOGIN: the login panel opened for that whiteboard is hidden again.
        /// </summary>
        public void SendWhiteLoginHided(int handle, bool handWriteStatus) => Send((PipeMsgType)(AnswerFlag | (int)PipeMsgType.WHITEBOARD_LOGIN), null, ("Handle", handle), ("HandWriteStatus", handWriteStatus ? 1 : 0));

        /// <summary>
        /// Pictures from the phone for the whiteboard: transportType 0 TCP, 1 MQ, 2 paths;
        /// transportState 0 a finished picture, 1 a transfer state.
        /// </summary>
        public void SendMateActionInfo(string info, int transportType, int transportState) => Send(PipeMsgType.AppPhotoDisplayInWb, null, ("AppPicPath", info), ("TransportType", transportType), ("TransportState", transportState));
        public void SendNotifyIconVisible(bool isVisible) => Send(PipeMsgType.NOTIFYICON_STATE_CHANGED, null, ("IsVisible", isVisible));
        public void SendModulesIsLoad(bool isLoad) => Send(PipeMsgType.PPT_ISLOAD_MSG, null, ("IsLoad", isLoad));
        public void SendWhiteBoardIsLoad(bool isLoad) => Send(PipeMsgType.WB_ISLOAD_MSG, null, ("IsLoad", isLoad));
        public void SendCloseResourceLoginWindow() => Send(PipeMsgType.RESOURCE_CLOSE, null);
        public void SendResourceLogin(int handle, int parentHandle, double left, double top, Communicator comm = null) => Send(PipeMsgType.RESOURCE_LOGIN, comm, ("Handle", handle), ("PHandle", parentHandle), ("StartPointX", left), ("StartPointY", top));

        /// <summary>
        /// PowerPoint wants a sign-in: LoginMain opens the whiteboard for the show once signed in.
        /// </summary>
        public void SendIsPPTOpenLoginWindow() => Send(PipeMsgType.REGISTER_AUTOSTART, null);
        public void SendPPTSaveToCloud(string fileName) => Send(PipeMsgType.SendSaveToCloud, null, ("fileName", fileName));
        public void SendImgResourceToWhiteBoard(string resourceImg) => Send(PipeMsgType.BRING_IMG_2_WHITEBOARD, null, ("ResourceImgMsg", resourceImg));
    }
}
