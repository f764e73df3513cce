using System;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.Executers
{
    /// <summary>
    /// A handler of one message number (its ClassAttribute); ExecuterManager finds every class
    /// implementing it.
    /// </summary>
    interface IExecute
    {
    }

    /// <summary>
    /// Handles a frame from the app's TCP connection; a reply goes back through ExecuteDoneEvent
    /// on the same session.
    /// </summary>
    interface IExecuteTcp : IExecute
    {
        event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        void Excute(TCPSession session, NetMainMsg mainMsg);

        /// <summary>
        /// Called when the handler is made ahead of its first message.
        /// </summary>
        void InitEvent();
    }

    /// <summary>
    /// Handles the "data" of an MQTT command whose number is the handler's.
    /// </summary>
    interface IExecuteMq : IExecute
    {
        void ExecuteMq(string msg);
    }
}
