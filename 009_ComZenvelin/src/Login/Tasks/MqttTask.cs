/*
 * Runs one MQTT session for the current user, shared through the lazily created Main instance.
 * StartTask sets the password and a new client id, registers a log-message handler on the event
 * bus, and subscribes to the user's log-upload and broadcast topics. StopTask undoes these steps.
 * Each received log-message event starts a log upload. Both methods share the isStart flag.
 */
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.Login.MQTTInteraction;
using EventCore;
using System;

namespace Com.Zenvelin.Login.Tasks
{
    class MqttTask : NotifyProperty
    {
        private static MqttTask main = null;

        public static MqttTask Main
        {
            get
            {
                if (main == null)
                    main = new MqttTask();
                return main;
            }
        }

        private bool isStart;

        public MqttTask()
            : base()
        { }

        public void StartTask(string name, string token)
        {
            try
            {
                Log.Debug("MqttTask StartTask:" + name + " - " + isStart);
                // The token is stored before the running check, so it is updated even when the
                // call returns early.
                MsgInterfaces.Pwd = token;
                if (isStart)
                {
                    // The client id begins with the name from the last start, so a repeat call
                    // with the same name changes nothing else.
                    if (MsgInterfaces.ClientId.StartsWith(name))
                        return;
                    StopTask();
                    System.Threading.Thread.Sleep(2000);
                }
                // The "N" format gives 32 hex digits with no hyphens.
                MsgInterfaces.ClientId = name + System.Guid.NewGuid().ToString("N");
                EventBus.GetInstance().Register<MqttMsgEventData<LogMsg>>(MqttMsgEvent);
                LogMsgInterfaces.Instances().Subscribe("client/logUpload/" + GlobalProperty.Instance.CurUser.Id, 0);
                LogMsgInterfaces.Instances().Subscribe("client/broadcast/" + GlobalProperty.Instance.CurUser.Id, 0);

                // This is set only after every step succeeds, so an exception leaves the task
                // marked as stopped.
                isStart = true;
            }
            catch (Exception ex)
            {
                Log.Error("MqttTask StartTask", ex);
            }
            finally
            {
                Log.Debug("MqttTask StartTask End:" + name);
            }
        }

        public void StopTask()
        {
            if (!isStart)
                return;
            isStart = false;

            EventBus.GetInstance().UnRegister<MqttMsgEventData<LogMsg>>(MqttMsgEvent);
            // This wildcard covers both topics subscribed in StartTask.
            LogMsgInterfaces.Instances().Unsubscribe("client/#");
            MsgInterfaces.UnInstances();
        }

        private void MqttMsgEvent(object sender, IEventData eventData)
        {
            if (!(eventData is MqttMsgEventData<LogMsg>))
                return;

            global::Zenvelin.LogUpLoad.LogUpLoadTask.Main.StartUploadLog(2, 2);
        }
    }
}
