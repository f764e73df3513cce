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

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    ///现在是客户端发传输取消，服务器端接收取消消息
    /// </summary>
    class FileCancelExecuter : NotifyProperty, IExecuteTcp, IExecute
    {
        public event Func<TCPSession,byte[],bool> ExecuteDoneEvent;

        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                if (ExecuteDoneEvent != null)
                {
                }
            }
            catch (Exception exception)
            {
                Log.Debug("Excute:" + exception);
            }
        }

        public void InitEvent()
        {
        }
    }
}
