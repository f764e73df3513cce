using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.MQTTInteraction.Communicator;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.Utils;
using log4net;
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Msgs
{
    /// <summary>
    /// An MQTT connection of one kind (a subclass of MsgInterfaces&lt;T&gt;), one per kind in a
    /// process (VelriVan holds its own and the whiteboard's), to the broker in MqttApp, as ClientId
    /// (or the kind's own OwnClientId) with the token Pwd as password. Once connected it subscribes
    /// its own PushTopic and every topic given to Subscribe, again after each reconnect, then calls
    /// OnConnectioned; a client is not sent back what it published itself. Messages pushed wait in
    /// a queue, keyed, until the broker has them; received ones go to OnMsgReceived.
    /// </summary>
    public class MsgInterfaces
    {
        private const int ReconnectDelay = 5000;

        private static readonly object instanceLock = new object();
        private static readonly List<MsgInterfaces> instances = new List<MsgInterfaces>();
        private static MsgInterfaces idle;

        private readonly List<KeyValuePair<string, MqttApplicationMessage>> pushing = new List<KeyValuePair<string, MqttApplicationMessage>>();
        private readonly Dictionary<string, int> topics = new Dictionary<string, int>();
        private readonly SemaphoreSlim pushSignal = new SemaphoreSlim(0);
        private IMqttClient client;
        private CancellationTokenSource cancel;
        private volatile bool ready;

        protected MsgInterfaces()
        {
        }

        public static string ClientId { get; set; }

        /// <summary>
        /// The client id of this kind's connection when it shares the process with another kind;
        /// null uses ClientId.
        /// </summary>
        protected string OwnClientId { get; set; }

        /// <summary>
        /// The sign-in token, the password of the connection; a new one is used from the next
        /// connect on.
        /// </summary>
        public static string Pwd { get; set; }

        /// <summary>
        /// The topic this client listens on and publishes to by default.
        /// </summary>
        protected string PushTopic { get; set; }

        protected ILog Log
        {
            get { return LogUtil.Log; }
        }

        public bool IsInit { get; private set; }

        /// <summary>
        /// The first running connection of the process; while none runs, an idle one that sends
        /// nothing.
        /// </summary>
        public static MsgInterfaces Instances()
        {
            lock (instanceLock)
            {
                if (instances.Count > 0)
                {
                    return instances[0];
                }
                if (idle == null)
                {
                    idle = new MsgInterfaces();
                }
                return idle;
            }
        }

        /// <summary>
        /// The running connection of the kind TI, made and started when none runs.
        /// </summary>
        public static TI Instances<TI>() where TI : MsgInterfaces, new()
        {
            lock (instanceLock)
            {
                TI result = (TI)instances.FirstOrDefault(i => i.GetType() == typeof(TI));
                if (result == null)
                {
                    result = new TI();
                    instances.Add(result);
                }
                result.Init();
                return result;
            }
        }

        /// <summary>
        /// Closes every connection of the process and drops what they had not sent.
        /// </summary>
        public static void UnInstances()
        {
            List<MsgInterfaces> old;
            lock (instanceLock)
            {
                old = instances.ToList();
                instances.Clear();
            }
            old.ForEach(i => i.UnInit());
        }

        /// <summary>
        /// Closes the connection of the kind TI and drops what it had not sent.
        /// </summary>
        public static void UnInstances<TI>() where TI : MsgInterfaces
        {
            MsgInterfaces old;
            lock (instanceLock)
            {
                old = instances.FirstOrDefault(i => i.GetType() == typeof(TI));
                instances.Remove(old);
            }
            old?.UnInit();
        }

        /// <summary>
        /// Starts connecting (tried again every 5 seconds while not connected) and the sender.
        /// </summary>
        public void Init()
        {
            if (IsInit)
            {
                return;
            }
            IsInit = true;
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            IMqttClient mqtt = new MqttClientFactory().CreateMqttClient();
            mqtt.ApplicationMessageReceivedAsync += ClientMessageReceived;
            mqtt.DisconnectedAsync += e => ClientDisconnected(token, e);
            client = mqtt;
            Task.Run(() => ConnectLoop(mqtt, token));
            Task.Run(() => PushLoop(mqtt, token));
        }

        public void UnInit()
        {
            if (!IsInit)
            {
                return;
            }
            IsInit = false;
            ready = false;
            cancel.Cancel();
            lock (pushing)
            {
                pushing.Clear();
            }
            IMqttClient old = client;
            old.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None)
                .ContinueWith(t => old.Dispose());
        }

        /// <summary>
        /// Listens on topic (now if connected, and after every reconnect).
        /// </summary>
        public void Subscribe(string topic, int qos)
        {
            lock (topics)
            {
                topics[topic] = qos;
            }
            if (ready)
            {
                SubscribeAsync(client, topic, qos, CancellationToken.None).ContinueWith(LogFault, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        public void Unsubscribe(string topic)
        {
            lock (topics)
            {
                topics.Remove(topic);
            }
            if (ready)
            {
                client.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder().WithTopicFilter(topic).Build(), CancellationToken.None)
                    .ContinueWith(LogFault, TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Queues msg (JSON, or a string as it is) for its PushTopic, else this client's. A message
        /// still queued under the same key is replaced.
        /// </summary>
        public void PushMsg(string key, object msg)
        {
            if (!IsInit)
            {
                Log.Warn("MQTT 未启动，消息未发送:" + key);
                return;
            }
            string topic = (msg as MqttMsg)?.PushTopic;
            if (string.IsNullOrEmpty(topic))
            {
                topic = PushTopic;
            }
            if (string.IsNullOrEmpty(topic))
            {
                Log.Error("MQTT 消息没有主题:" + key);
                return;
            }
            MqttApplicationMessage message = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(msg as string ?? JsonConvert.SerializeObject(msg))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            key = key ?? Guid.NewGuid().ToString("N");
            lock (pushing)
            {
                pushing.RemoveAll(p => p.Key == key);
                pushing.Add(new KeyValuePair<string, MqttApplicationMessage>(key, message));
            }
            pushSignal.Release();
        }

        /// <summary>
        /// True while a message queued on one of the process's connections has a key that
        /// contains id (a shape or page id).
        /// </summary>
        public bool CheckIsPushing(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            List<MsgInterfaces> all;
            lock (instanceLock)
            {
                all = instances.ToList();
            }
            return all.Any(i =>
            {
                lock (i.pushing)
                {
                    return i.pushing.Any(p => p.Key.Contains(id));
                }
            });
        }

        protected virtual void OnMsgReceived(string topic, string payload)
        {
            Log.Debug("MQTT 收到 [" + topic + "]:" + payload);
        }

        /// <summary>
        /// Called after each (re)connect, once the topics are subscribed, with PushTopic.
        /// </summary>
        protected virtual void OnConnectioned(string topic)
        {
            Log.Info("MQTT 已连接:" + (OwnClientId ?? ClientId) + " " + topic);
        }

        /// <summary>
        /// Connects, and checks every 5 seconds that the connection is still there.
        /// </summary>
        private async Task ConnectLoop(IMqttClient mqtt, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    if (!mqtt.IsConnected)
                    {
                        await ConnectAsync(mqtt, token).ConfigureAwait(false);
                    }
                    await Task.Delay(ReconnectDelay, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task ConnectAsync(IMqttClient mqtt, CancellationToken token)
        {
            if (string.IsNullOrEmpty(MqttApp.HostName) || MqttApp.HostPort <= 0)
            {
                Log.Warn("MQTT 服务地址未设置");
                return;
            }
            try
            {
                string clientId = OwnClientId ?? ClientId;
                MqttClientOptionsBuilder options = new MqttClientOptionsBuilder()
                    .WithTcpServer(MqttApp.HostName, MqttApp.HostPort)
                    .WithClientId(clientId ?? string.Empty)
                    .WithCleanSession();
                if (!string.IsNullOrEmpty(Pwd))
                {
                    options.WithCredentials(clientId, Pwd);
                }
                await mqtt.ConnectAsync(options.Build(), token).ConfigureAwait(false);
                await SubscribeAllAsync(mqtt, token).ConfigureAwait(false);
                ready = true;
                OnConnectioned(PushTopic);
                pushSignal.Release();
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                Log.Error("MQTT 连接失败 " + MqttApp.HostName + ":" + MqttApp.HostPort, ex);
                if (mqtt.IsConnected)
                {
                    await mqtt.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None).ConfigureAwait(false);
                }
            }
        }

        private async Task SubscribeAllAsync(IMqttClient mqtt, CancellationToken token)
        {
            List<KeyValuePair<string, int>> all;
            lock (topics)
            {
                all = topics.ToList();
            }
            if (!string.IsNullOrEmpty(PushTopic) && !all.Any(t => t.Key == PushTopic))
            {
                all.Add(new KeyValuePair<string, int>(PushTopic, (int)MqttQualityOfServiceLevel.AtLeastOnce));
            }
            foreach (KeyValuePair<string, int> topic in all)
            {
                await SubscribeAsync(mqtt, topic.Key, topic.Value, token).ConfigureAwait(false);
            }
        }

        private Task SubscribeAsync(IMqttClient mqtt, string topic, int qos, CancellationToken token)
        {
            return mqtt.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(topic, (MqttQualityOfServiceLevel)qos, true)
                .Build(), token);
        }

        private async Task PushLoop(IMqttClient mqtt, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await pushSignal.WaitAsync(1000, token).ConfigureAwait(false);
                    while (ready)
                    {
                        KeyValuePair<string, MqttApplicationMessage> next;
                        lock (pushing)
                        {
                            if (pushing.Count == 0)
                            {
                                break;
                            }
                            next = pushing[0];
                        }
                        try
                        {
                            MqttClientPublishResult result = await mqtt.PublishAsync(next.Value, token).ConfigureAwait(false);
                            if (!result.IsSuccess)
                            {
                                Log.Error("MQTT 消息被拒绝:" + next.Key + " " + result.ReasonCode);
                            }
                        }
                        catch (Exception ex) when (!token.IsCancellationRequested)
                        {
                            // Kept in the queue; sent again once the connection is back.
                            Log.Error("MQTT 发送失败:" + next.Key, ex);
                            break;
                        }
                        lock (pushing)
                        {
                            pushing.Remove(next);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private Task ClientMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            string topic = e.ApplicationMessage.Topic;
            try
            {
                OnMsgReceived(topic, e.ApplicationMessage.ConvertPayloadToString());
            }
            catch (Exception ex)
            {
                Log.Error("MQTT OnMsgReceived [" + topic + "]", ex);
            }
            return Task.CompletedTask;
        }

        private Task ClientDisconnected(CancellationToken token, MqttClientDisconnectedEventArgs e)
        {
            if (!token.IsCancellationRequested && e.ClientWasConnected)
            {
                ready = false;
                Log.Warn("MQTT 连接断开:" + e.Reason);
            }
            return Task.CompletedTask;
        }

        private void LogFault(Task task)
        {
            Log.Error("MQTT", task.Exception);
        }
    }
}
