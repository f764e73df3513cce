/*
 * Routes TCP and MQ messages to handler objects chosen by integer message id. A lazily created
 * singleton caches handlers by id. On a miss it scans the executing assembly for a class that
 * implements IExecute and whose ClassAttribute carries that id, creates it, wires its completion
 * events and caches it. A TCP handler's done event sends reply bytes back through the control
 * server, and the PPT control handler's MQ done event is republished as a PPT state message.
 * Exceptions in lookup and in both Execute methods are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.MQTTInteraction;
using Com.Zenvelin.Login.Interaction.Net.Executers;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.Net;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.Executers
{
    class ExecuterManager
    {
        #region 鍗曚緥妯″紡
        private static ExecuterManager instance;
        private static readonly object locker = new object();
        public static ExecuterManager Instance
        {
            get
            {
                // The outer check skips locking once the instance exists; the inner one keeps two
                // threads that both saw null from each constructing one.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new ExecuterManager();
                    }
                }
                return instance;
            }
        }
        #endregion
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Handler per message id, filled lazily by TryGetExecuter and never emptied, so every
        /// message with a given id reaches the same handler instance.
        /// </summary>
        Dictionary<int, IExecute> executers;
        private ExecuterManager()
        {
            executers = new Dictionary<int, IExecute>();
        }

        /// <summary>
        /// Checks the cache first, then falls back to reflection. Only handlers that are found get
        /// cached, so an id with no handler rescans the assembly on every call. Any exception is
        /// logged and reported as false.
        /// </summary>
        private bool TryGetExecuter(int msgID, out IExecute executer)
        {
            executer = null;
            try
            {
                if (executers.ContainsKey(msgID))
                {
                    executer = executers[msgID];
                    return true;
                }

                executer = GetInterface(msgID);
                if (executer != null)
                {
                    executers[msgID] = executer;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                log.Error("TryGetExecuter:"+ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Returns a new instance of the first type, in GetTypes order, that implements IExecute
        /// and whose ClassAttribute MsgId equals msgId, with its done events wired to this manager;
        /// null if nothing matches or reflection throws.
        /// </summary>
        private IExecute GetInterface(int msgId)
        {
            IExecute executeObj = null;
            try
            {
                Type[] pluginInterfaceTypes;
                Assembly imageAssembly = Assembly.GetExecutingAssembly();

                try
                {
                    pluginInterfaceTypes = imageAssembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // a type that cannot load (its base's assembly is missing) hides no executer
                    pluginInterfaceTypes = Array.FindAll(e.Types, t => t != null);
                }

                foreach (Type nextInterfaceType in pluginInterfaceTypes)
                {
                    if (nextInterfaceType.GetInterface("IExecute") == null)
                    {
                        continue;
                    }
                    object[] objAttrs = nextInterfaceType.GetCustomAttributes(true);

                    foreach (object objAttr in objAttrs)
                    {
                        ClassAttribute aa = objAttr as ClassAttribute;
                        if (aa != null && aa.MsgId == msgId)
                        {
                            // The false argument allows only a public parameterless constructor; a
                            // type without one throws here, and the outer catch turns that into
                            // null.
                            object obj = Activator.CreateInstance(nextInterfaceType, false);
                            executeObj = obj as IExecuteTcp;
                            if (executeObj is IExecuteTcp)
                                (executeObj as IExecuteTcp).ExecuteDoneEvent += Executer_ExecuteDoneEvent;
                            // Only PPTControlExecuter has its MQ completions republished; other MQ
                            // handlers get no subscription.
                            if (obj is PPTControlExecuter)
                                (obj as PPTControlExecuter).ExecuteMqDoneEvent += ExecuterManager_ExecuteMqDoneEvent;
                            executeObj = obj as IExecuteMq;
                            return obj as IExecute;
                        }
                    }
                }

                // Reached only when no type matched, so executeObj is still null here.
                return executeObj;
            }
            catch (Exception ex)
            {
                log.Error("GetInterface:" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Wraps the PPT handler's JSON result in a PPTState message. From is CLIENT when
        /// GlobalConfig.IsScreen is true and PAD otherwise; the topic appends the current user's
        /// id, so a user with id 42 publishes to client/broadcast/42.
        /// </summary>
        private void ExecuterManager_ExecuteMqDoneEvent(string obj)
        {
            
            PPTStateMsg pptMsg = new PPTStateMsg()
            {
                CommandType = MqttType.PPTState,
                From = (Com.Zenvelin.Constant.GlobalConfig.IsScreen == true ? AppType.CLIENT : AppType.PAD).ToString(),
                PushTopic = "client/broadcast/" + GlobalProperty.Instance.CurUser.Id.ToString(),
                PPTInfo = JsonConvert.DeserializeObject<PPTMsg>(obj)
            };
            MsgInterfaces.Instances().PushMsg(pptMsg.KeyId, pptMsg);

        }

        /// <summary>
        /// Sends a TCP handler's reply bytes to the session it came from and hands SendMessage's
        /// result back to the handler.
        /// </summary>
        private bool Executer_ExecuteDoneEvent(TCPSession session, byte[] obj)
        {
            return GlobalProperty.Instance.ControlServer.SendMessage(session, obj);
        }

        #region 鍏紑鏂规硶
        /// <summary>
        /// Ids with no handler, and handlers that do not implement IExecuteTcp, are skipped without
        /// any log entry.
        /// </summary>
        public void Execute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                IExecute executer;

                if (TryGetExecuter(mainMsg.MsgID, out executer))
                {
                    IExecuteTcp e = executer as IExecuteTcp;
                    if (e != null)
                        e.Excute(session, mainMsg);
                }
            }
            catch (Exception ex)
            {
                log.Error("ExecuterManager.Execute:" + ex.ToString());
            }

        }
        #endregion

        #region 鍏紑鏂规硶
        /// <summary>
        /// MQ counterpart: the handler must implement IExecuteMq, and the raw message string is
        /// passed through unchanged.
        /// </summary>
        public void Execute(int msgId,string msg)
        {
            try
            {
                IExecute executer;

                if (TryGetExecuter(msgId, out executer))
                {
                    IExecuteMq e = executer as IExecuteMq;
                    if (e != null)
                        e.ExecuteMq(msg);
                }
            }
            catch (Exception ex)
            {
                log.Error("ExecuterManager.Execute:" + ex.ToString());
            }

        }
        #endregion

        #region 鍒濆鍖栨敹娑堟伅浜嬩欢

        /// <summary>
        /// Creates or reuses the handler for an id before messages arrive and lets a TCP handler
        /// set up its events; this method has no catch, so an exception from InitEvent reaches the
        /// caller.
        /// </summary>
        public void InitInstanceEvent(int msgID) 
        {
            IExecute executer;

            if (TryGetExecuter(msgID, out executer))
            {
                IExecuteTcp e = executer as IExecuteTcp;
                if (e != null)
                    e.InitEvent();                
            }
        }      
        #endregion
    }
}
