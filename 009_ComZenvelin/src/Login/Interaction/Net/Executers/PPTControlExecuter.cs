/*
 * Connects the phone's PowerPoint remote commands with the show state reported by the add-in.
 * ExecuteMq maps a PPTMsg transition to a PPTActionType and sends it over the named pipe as a
 * PPT_MSG. Excute reads a TCP frame body as UTF-8 and passes it to ExecuteMq. OnPPTMsg, registered
 * once by InitEvent, turns each Info4Pipe into a new PPTMsg state kept under locker. PushState
 * then raises ExecuteMqDoneEvent with that state's JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Net;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    /// The phone's remote control of the PowerPoint show (Cast2Screen): its commands (a PPTMsg whose
    /// transition is one of PPTConstants) go to the PowerPoint add-in over the pipe, and the show's
    /// state from the add-in (Info4Pipe on the event bus) goes back to the phone as PPTState.
    /// </summary>
    [Class(2003)]
    class PPTControlExecuter : NotifyProperty, IExecuteMq, IExecuteTcp
    {
        /// <summary>
        /// Guards registered and state, which InitEvent, OnPPTMsg and PushState share.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Set once, so repeated InitEvent calls register OnPPTMsg on the event bus only once.
        /// </summary>
        private bool registered;
        /// <summary>
        /// The latest show state; it stays null until the add-in reports one, and while it is null
        /// PushState sends nothing.
        /// </summary>
        private PPTMsg state;

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// The show's state for the phone: the JSON of a PPTMsg.
        /// </summary>
        public event Action<string> ExecuteMqDoneEvent;

        /// <summary>
        /// Listens to the add-in's messages, and sends the phone the last state again.
        /// </summary>
        public void InitEvent()
        {
            lock (locker)
            {
                if (!registered)
                {
                    registered = true;
                    EventBus.GetInstance().Register<Info4Pipe>(OnPPTMsg);
                }
            }
            // Runs even when the handler is already registered, so each call sends the last known
            // state again.
            PushState();
        }

        public void ExecuteMq(string msg)
        {
            PPTMsg cmd = JsonConvert.DeserializeObject<PPTMsg>(msg);
            if (cmd == null)
            {
                return;
            }
            // A command with an empty ClientID is accepted; only a command addressed to another
            // client is dropped.
            if (!string.IsNullOrEmpty(cmd.ClientID) && cmd.ClientID != MsgInterfaces.ClientId)
            {
                Log.Debug("PPT控制：clientId不一致，不处理:" + cmd.ClientID);
                return;
            }
            // The add-in is told which presentation by MD5 alone; a null MD5 becomes "" so the
            // JSON carries a string.
            Info4Pipe info = new Info4Pipe { FullName = "", MD5 = cmd.MD5 ?? "" };
            switch (cmd.Transition)
            {
                case PPTConstants.Next:
                    info.InfoActionType = PPTActionType.Next;
                    break;
                case PPTConstants.Previous:
                    info.InfoActionType = PPTActionType.Previous;
                    break;
                // Jump and Page both move to a slide, and only they carry a page number: Jump with
                // Page 5 sends Page with CurPageIndex 5.
                case PPTConstants.Jump:
                case PPTConstants.Page:
                    info.InfoActionType = PPTActionType.Page;
                    info.CurPageIndex = cmd.Page;
                    break;
                case PPTConstants.Close:
                    info.InfoActionType = PPTActionType.StopPlay;
                    break;
                // The add-in answers RequestInfo with ResoponseInfo, which OnPPTMsg turns into a
                // Page state.
                case PPTConstants.ReSync:
                    info.InfoActionType = PPTActionType.RequestInfo;
                    break;
                // An unknown transition returns before anything is written to the pipe.
                default:
                    Log.Debug("PPT控制：不处理的指令:" + cmd.Transition);
                    return;
            }
            // The pipe message is a JSON object whose "type" is PPT_MSG and whose "PPT" is the
            // Info4Pipe.
            var dic = new Dictionary<string, object>
            {
                { "type", PipeMsgType.PPT_MSG },
                { "PPT", info }
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dic));
        }

        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            // A TCP body holds the same JSON as an MQTT command, so both paths share all of their
            // handling.
            ExecuteMq(Encoding.UTF8.GetString(mainMsg.Body));
        }

        private void OnPPTMsg(object sender, IEventData eventData)
        {
            Info4Pipe info = eventData as Info4Pipe;
            if (info == null)
            {
                return;
            }
            string transition;
            // Reduces the add-in's actions to three phone transitions: Opened, Closed and Page.
            // Any other action, such as Next or PipeConnected, leaves state unchanged and pushes
            // nothing.
            switch (info.InfoActionType)
            {
                case PPTActionType.Played:
                case PPTActionType.Opened:
                    transition = PPTConstants.Opened;
                    break;
                case PPTActionType.StopPlayed:
                case PPTActionType.Closed:
                case PPTActionType.ExceptionClosed:
                    transition = PPTConstants.Closed;
                    break;
                case PPTActionType.Paged:
                case PPTActionType.Changed:
                case PPTActionType.ResoponseInfo:
                    transition = PPTConstants.Page;
                    break;
                default:
                    return;
            }
            lock (locker)
            {
                // A new object replaces state, so PushState always serializes a complete snapshot.
                // The file name loses its folder, and a null FullName gives "".
                state = new PPTMsg
                {
                    FileName = Path.GetFileName(info.FullName ?? ""),
                    MD5 = info.MD5,
                    Page = info.CurPageIndex,
                    PageSum = info.TotalPageCount,
                    Transition = transition,
                    ClientID = MsgInterfaces.ClientId
                };
            }
            PushState();
        }

        private void PushState()
        {
            string json;
            lock (locker)
            {
                if (state == null)
                {
                    return;
                }
                // Serialized inside the lock, but the event is raised outside it, so a handler
                // never runs while holding locker.
                json = JsonConvert.SerializeObject(state);
            }
            ExecuteMqDoneEvent?.Invoke(json);
        }
    }
}
