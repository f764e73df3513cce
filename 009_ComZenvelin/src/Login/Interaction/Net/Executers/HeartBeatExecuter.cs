/*
 * Answers heartbeats. Excute builds an empty-bodied message with ID 1001, the same number as the
 * class attribute, and passes its bytes with the session to ExecuteDoneEvent. With no subscriber,
 * nothing is built or passed on.
 */
using System;
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Com.Zenvelin.AppInteraction.Extentions;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(1001)]
    internal class HeartBeatExecuter : IExecuteTcp
    {
        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// The incoming mainMsg is ignored, so every heartbeat gets an identical reply.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            if (ExecuteDoneEvent != null)
            {
                var hearBeatMsg = new NetMainMsg();
                hearBeatMsg.Body = new byte[0];
                hearBeatMsg.MsgID = 1001;
                byte[] msg = hearBeatMsg.GetMsgStructBytes();
                ExecuteDoneEvent(session, msg);
            }
        }

        public void InitEvent()
        {
        }
    }
}
