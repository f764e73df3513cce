/*
 * Routes IEventData messages to subscribers in three ways: handler classes keyed by event type,
 * callbacks keyed by event type, and callbacks keyed by EventId. On first access the singleton
 * scans the entry assembly and each Modules library. It records IEventHandler`1 implementors and
 * pre-creates empty callback lists for every IEventData type. Trigger and TriggerAction run
 * subscribers on the caller's thread. The Asyc methods queue messages that a background push
 * thread drains and, by default, posts to the dispatcher of the thread that created the bus.
 * UnInstances stops that thread and drops the singleton.
 */
using Com.Zenvelin.Utils;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace EventCore
{
    /// <summary>
    /// Every call made by the bus passes null as the sender.
    /// </summary>
    public delegate void BusEventHanlder(object sender, IEventData eventData);

    public class EventBus
    {
        /// <summary>
        /// Event type to handler classes; Trigger creates a new instance of each listed class on
        /// every call.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<Type>> eventAndHandlerMapping;
        /// <summary>
        /// EventId to callbacks, read only by the id-based queue.
        /// </summary>
        private readonly ConcurrentDictionary<long, List<BusEventHanlder>> eventAndIdMapping;
        /// <summary>
        /// Event type to callbacks, read by TriggerAction and by the action queue.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<BusEventHanlder>> eventAndActionMapping;
        /// <summary>
        /// Captured on the constructing thread; queued messages are posted here when
        /// IsNeedDispatcherSendMsgs is true, so their callbacks run only while that thread pumps
        /// its dispatcher.
        /// </summary>
        private Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Pending messages for SendActionMsgs; appends and removals happen under msg_lock.
        /// </summary>
        private readonly List<IEventData> sendActionMsgs;
        /// <summary>
        /// Pending messages for SendIdMsgs, guarded the same way.
        /// </summary>
        private readonly List<IEventData> sendIdMsgs;
        private readonly List<IEventData> sendHandlerMsgs;
        private Thread pushThread;
        /// <summary>
        /// Set by Init and cleared by Unit or by the push thread on exit; the push loop runs while
        /// it is true.
        /// </summary>
        private bool isInit;

        private static EventBus instance = null;
        /// <summary>
        /// Shared wake-up signal set by each enqueue and by Unit; being static, it outlives an
        /// instance dropped by UnInstances.
        /// </summary>
        private static AutoResetEvent a1 = new AutoResetEvent(false);

        #region public method

        /// <summary>
        /// 线程池异步发送消息
        /// handler发消息无论是否创建在主线程，都不用考虑
        /// </summary>
        public static EventBus Instance
        {
            // Creates the bus and scans assemblies on first access; Init then returns at once
            // unless isInit was cleared, in which case it starts a new push thread.
            get
            {
                if (instance == null)
                {
                    instance = new EventBus();

                    instance.MapEventToHandler(); //单机版  启动
                }
                instance.Init();
                return instance;
            }
        }

        //发送消息是否dispatcher ，默认是true.使用完后需要设定为true
        public bool IsNeedDispatcherSendMsgs { get; set; } = true;

        /// <summary>
        /// Guards appends to and removals from both pending lists.
        /// </summary>
        private readonly object msg_lock = new object();

        /// <summary>
        /// The constructor already starts the push thread through Init, so the Init calls in
        /// Instance and GetInstance normally just return.
        /// </summary>
        private EventBus()
        {
            eventAndHandlerMapping = new ConcurrentDictionary<Type, List<Type>>();
            eventAndActionMapping = new ConcurrentDictionary<Type, List<BusEventHanlder>>();
            eventAndIdMapping = new ConcurrentDictionary<long, List<BusEventHanlder>>();
            dispatcher = Dispatcher.CurrentDispatcher;
            sendActionMsgs = new List<IEventData>();
            sendIdMsgs = new List<IEventData>();
            sendHandlerMsgs = new List<IEventData>();
            Init();
        }

        /// <summary>
        /// Same lazy creation and assembly scan as the Instance property.
        /// </summary>
        public static EventBus GetInstance()
        {
            if(instance == null)
            {
                instance = new EventBus();
                instance.MapEventToHandler();
            }
            instance.Init();
            return instance;

        }

        /// <summary>
        /// After this, the next Instance or GetInstance call builds a new bus and rescans the
        /// assemblies.
        /// </summary>
        public static void UnInstances()
        {
            if (instance != null)
            {
                instance.Unit();
                instance = null;
            }
        }

        //注册事件回调
        public void Register<TEventData>(BusEventHanlder callback)  where TEventData : IEventData
        {
            LogUtil.Log.Debug(string.Format("Register<BusEventHanlder>: [{0}-{1}]", typeof(TEventData), callback.Method.Name));

            List<BusEventHanlder> list = null;
            // Delegates compare by target and method, so registering the same method of the same
            // object twice keeps one entry; IEventData types found by the scan already have a
            // list, so this branch is the usual one.
            if (eventAndActionMapping.TryGetValue(typeof(TEventData), out list))
            {               
                lock (list)
                {
                    if (!list.Contains(callback))
                    {
                        list.Add(callback);
                        eventAndActionMapping[typeof(TEventData)] = list;
                    }
                }
            }
            else
            {
                lock (eventAndActionMapping)
                {
                    // A type with no list yet, such as one from an unscanned assembly, gets a new
                    // list holding only this callback.
                    list = new List<BusEventHanlder> { callback };
                    eventAndActionMapping[typeof(TEventData)] = list;
                }
            }

            LogUtil.Log.Debug(string.Format("Register<BusEventHanlder> End: [{0}-{1}]", typeof(TEventData), callback.Method.Name));
        }

        //销毁事件回调
        public void UnRegister<TEventData>(BusEventHanlder callback)  where TEventData : IEventData
        {
            LogUtil.Log.Debug(string.Format("UnRegister<BusEventHanlder>: [{0}-{1}]", typeof(TEventData), callback.Method.Name));

            List<BusEventHanlder> list = null;
            // An unknown type or callback is ignored, and an emptied list stays in the map.
            if (eventAndActionMapping.TryGetValue(typeof(TEventData), out list))
            {
                lock (list)
                {
                    if (list.Contains(callback))
                    {
                        list.Remove(callback);
                        eventAndActionMapping[typeof(TEventData)] = list;
                    }
                }
            }

            LogUtil.Log.Debug(string.Format("UnRegister<BusEventHanlder> End: [{0}-{1}]", typeof(TEventData), callback.Method.Name));
        }


        //注册事件处理者
        /// <param name="eventHandler">eventHandler类型</param>
        public void Register<TEventData>(Type eventHandler)
        {
            // TEventData is unconstrained here, and the class is stored as given; whether it has
            // an OnHandleEvent method is only checked when Trigger runs.
            LogUtil.Log.Debug(string.Format("Register<Type>: [{0}-{1}]", typeof(TEventData), eventHandler.Name));
            lock (eventAndHandlerMapping)
            {
                List<Type> list = null;
                if (eventAndHandlerMapping.TryGetValue(typeof(TEventData), out list))
                {
                    if (!list.Contains(eventHandler))
                    {
                        list.Add(eventHandler);
                        eventAndHandlerMapping[typeof(TEventData)] = list;
                    }
                }
                else
                {
                    list = new List<Type>();
                    list.Add(eventHandler);
                    eventAndHandlerMapping[typeof(TEventData)] = list;
                }
            }
            LogUtil.Log.Debug(string.Format("Register<Type> End: [{0}-{1}]", typeof(TEventData), eventHandler.Name));

        }

        //销毁事件处理
        public void UnRegister<TEventData>(Type eventHandler)
        {
            LogUtil.Log.Debug(string.Format("UnRegister<Type>: [{0}-{1}]", typeof(TEventData), eventHandler.Name));
            lock (eventAndHandlerMapping)
            {
                List<Type> list = null;
                // Unknown types or classes are ignored.
                if (eventAndHandlerMapping.TryGetValue(typeof(TEventData), out list) && list.Contains(eventHandler)) 
                {
                    list.Remove(eventHandler);
                    eventAndHandlerMapping[typeof(TEventData)] = list;
                }
            }

            LogUtil.Log.Debug(string.Format("UnRegister<Type> End: [{0}-{1}]", typeof(TEventData), eventHandler.Name));
        }


        //注册事件回调
        /// <param name="proto_id">事件类型ID</param>
        /// <param name="callback">事件响应代理</param>
        public void Register(long proto_id,BusEventHanlder callback)
        {
            LogUtil.Log.Debug(string.Format("Register<id>: [{0}-{1}]", proto_id, callback.Method.Name));

            List<BusEventHanlder> list = null;
            // Same scheme as the type-keyed callback overload, keyed by the numeric id instead.
            if (eventAndIdMapping.TryGetValue(proto_id, out list))
            {
                lock (list)
                {
                    if (!list.Contains(callback))
                    {
                        list.Add(callback);
                        eventAndIdMapping[proto_id] = list;
                    }
                }
            }
            else
            {
                lock (eventAndIdMapping)
                {
                    list = new List<BusEventHanlder> { callback };
                    eventAndIdMapping[proto_id] = list;
                }
            }
        }
        //销毁事件回调
        public void UnRegister(long proto_id,BusEventHanlder callback)
        {
            LogUtil.Log.Debug(string.Format("UnRegister<id>: [{0}-{1}]", proto_id, callback.Method.Name));

            List<BusEventHanlder> list = null;
            if (eventAndIdMapping.TryGetValue(proto_id, out list))
            {
                lock (list)
                {
                    if (list.Contains(callback))
                    {
                        list.Remove(callback);
                        eventAndIdMapping[proto_id] = list;
                    }
                }
            }
        }
        

        //处理跨越应用程序域的事件（可以是子程序域的）
        public void Trigger<TEventData>(TEventData eventData) where TEventData : IEventData
        {
            // Looks up the compile-time TEventData, not the runtime type of eventData, so
            // Trigger<EventData>(derived) reaches only EventData handlers; the map lock is held
            // while handlers run, so Register<Type> or Trigger from other threads waits.
            lock (eventAndHandlerMapping)
            {
                List<Type> list = null;
                eventAndHandlerMapping.TryGetValue(typeof(TEventData), out list);
                if (list != null && list.Count > 0)
                {
                    lock (list)
                    {
                        Type[] snapshot = list.ToArray();
                        for (int i = 0; i < snapshot.Length; i++)
                        {
                            try
                            {
                                //调用对应事件的处理方法
                                MethodInfo mi = snapshot[i].GetMethod("OnHandleEvent");
                                // Found by name among public methods; a class without one is
                                // skipped silently, and overloads make GetMethod throw
                                // AmbiguousMatchException, which is logged below.
                                if (mi != null)
                                {
                                    // A fresh instance per call through the public parameterless
                                    // constructor, so instance fields do not carry over between
                                    // events; a class without that constructor throws and is
                                    // logged.
                                    object obj = Activator.CreateInstance(snapshot[i]);

                                    mi.Invoke(obj, new object[] { eventData });
                                }
                            }
                            catch (Exception e)
                            {
                                // A failing handler is logged and the remaining ones still run;
                                // the handler's own exception arrives wrapped in
                                // TargetInvocationException.
                                LogUtil.Log.Error("Trigger<TEventData>", e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs callbacks on the caller's thread, keyed by compile-time TEventData like Trigger;
        /// the per-type list lock is held during the calls, so Register or UnRegister for this type
        /// from another thread waits until they finish.
        /// </summary>
        public void TriggerAction<TEventData>(TEventData eventData) where TEventData : IEventData
        {
            List<BusEventHanlder> list = null;
            eventAndActionMapping.TryGetValue(typeof(TEventData), out list);
            if (list != null && list.Count > 0)
            {
                lock (list)
                {
                    BusEventHanlder[] snapshot = list.ToArray();
                    for (int i = 0; i < snapshot.Length; i++)
                    {
                        try
                        {
                            //调用对应事件的处理方法
                            //调用时没有sender的参数，直接传null
                            snapshot[i].Invoke(null, eventData);
                        }
                        catch (Exception e)
                        {
                            LogUtil.Log.Error("TriggerAction", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 该发送方法后发送消息
        /// 发送单个mark类型的消息
        /// </summary>
        public void AsycTriggerAction<TEventData>(TEventData eventData) where TEventData : IEventData
        {
            // Returns right after queueing; the push thread later looks up eventData.GetType(), so
            // a derived message reaches only callbacks registered for its own runtime class.
            LogUtil.Log.Debug("AsycTriggerAction:" + typeof(TEventData));
            lock (msg_lock)
            {
                sendActionMsgs.Add(eventData);
            }
            a1.Set();
        }

        /// <summary>
        /// 该发送方法后发送消息
        /// 发送proto_id的消息
        /// </summary>
        public void AsycTriggerId(IEventData eventData)
        {
            // Delivery uses eventData.EventId; plain EventData reports 0, so a specific id needs
            // EventData<T> built with a protoId.
            lock (msg_lock)
            {
                sendIdMsgs.Add(eventData);
            }
            a1.Set();
        }


        #endregion

        #region private method

        private void Init()
        {
            if (isInit)
            {
                return;
            }
            // Set before the thread starts, so a second call returns instead of starting another
            // push thread.
            isInit = true;
            // The returned thread is kept only so Unit can tell whether it needs to signal a1.
            pushThread = BasicUtil.SetThreads(PushThread, null);
        }

        private void Unit()
        {
            if (isInit)
            {
                // The push loop exits at its next check of isInit.
                isInit = false;
                eventAndActionMapping.Clear();
                eventAndHandlerMapping.Clear();
                if (pushThread != null)
                {
                    // Wakes a waiting push thread so it sees isInit false now rather than after
                    // the 5-second timeout.
                    a1.Set();
                }
            }
        }

        //push消息线程处理
        private void PushThread()
        {
            LogUtil.Log.Info("EventBus PushThread");
            while (isInit)
            {
                // Counts are read without msg_lock; a message added just after this check has
                // still set a1, so WaitOne returns at once.
                if (sendActionMsgs.Count < 1 && sendIdMsgs.Count < 1)
                {
                    a1.WaitOne(5000);//时间片让资源,5s
                }
                else
                {
                    // Action messages are drained fully before id messages, so order holds only
                    // within each queue.
                    SendActionMsgs();
                    SendIdMsgs();
                }
            }
            // Clearing isInit here lets a later Init on this instance start a fresh thread.
            pushThread = null;
            isInit = false;
            LogUtil.Log.Info("EventBus PushThread End");

        }
        //发送mark类型的消息
        private void SendActionMsgs()
        {
            while (sendActionMsgs.Count > 0)
            {
                // The head is processed first and removed afterwards under msg_lock; other threads
                // only append, so index 0 is still this item when it is removed.
                IEventData item = sendActionMsgs.First();
                List<BusEventHanlder> handlers = null;
                // Keyed by runtime type; a message with no callbacks is discarded.
                eventAndActionMapping.TryGetValue(item.GetType(), out handlers);
                if (handlers != null && handlers.Count > 0)
                {
                    if (IsNeedDispatcherSendMsgs)
                    {
                        // BeginInvoke returns at once, so the push thread moves on; the callbacks
                        // run later on the dispatcher thread, against the list as it is then.
                        dispatcher.BeginInvoke((Action)(() =>
                        {
                            InvokeHandlers(handlers, item);
                        }));
                    }
                    else
                    {
                        // Callbacks run on the push thread itself, and draining waits for them.
                        InvokeHandlers(handlers, item);
                    }
                }
                lock (msg_lock)
                {
                    sendActionMsgs.RemoveAt(0);
                }
            }
        }
        //发送proto_id类型的消息
        private void SendIdMsgs()
        {
            while (sendIdMsgs.Count > 0)
            {
                IEventData item = sendIdMsgs.First();
                List<BusEventHanlder> handlers = null;
                // Same head-then-remove scheme as SendActionMsgs, but keyed by EventId, so
                // messages of different types with one id share callbacks.
                eventAndIdMapping.TryGetValue(item.EventId, out handlers);
                if (handlers != null && handlers.Count > 0)
                {

                    if (IsNeedDispatcherSendMsgs) {
                        dispatcher.BeginInvoke((Action)(() =>
                        {
                            InvokeHandlers(handlers, item);
                        }));
                    }else{
                        InvokeHandlers(handlers, item);
                    }
                }
                lock (msg_lock)
                {
                    sendIdMsgs.RemoveAt(0);
                }
            }
        }

        private void InvokeHandlers(List<BusEventHanlder> handlers, IEventData item)
        {
            // The list lock is reentrant, so a callback can register or unregister for its own
            // event on this thread; the snapshot keeps the loop unaffected.
            lock (handlers)
            {
                BusEventHanlder[] snapshot = handlers.ToArray();
                for (int i = 0; i < snapshot.Length; i++)
                {
                    try
                    {
                        snapshot[i].Invoke(null, item);
                    }
                    catch (Exception e)
                    {
                        // Failures go to the console and the log, and the remaining callbacks
                        // still run.
                        Console.WriteLine(e);
                        LogUtil.Log.Error("PushThread sendActionMsgs", e);
                    }
                }
            }
        }

       private void MapEventToHandler()
        {
            try
            {
               
                // Assembly.GetEntryAssembly() 获取程序入口的程序集
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                // With no managed entry assembly, nothing is scanned and every map starts empty.
                if(entryAssembly == null)
                {
                    return;
                }
                // For the entry assembly and then each module, handler classes are mapped before
                // callback lists.
                AddHandler(entryAssembly);
                AddAction(entryAssembly);

                // Every *.dll in Modules beside the executable is loaded; a library that fails is
                // skipped and its exception is only written to the console.
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(entryAssembly.Location), "Modules"));
                if (directoryInfo.Exists)
                {
                    foreach (FileInfo fileInfo in directoryInfo.GetFiles("*.dll"))
                    {
                        try
                        {
                            MapEventHandler(fileInfo.FullName);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        //加载集合内符合条件的类
        private void MapEventHandler(string dllPath)
        {
            // Loads by exact path; a file that is not a managed assembly throws, and the Modules
            // loop catches it.
            Assembly assembly = Assembly.LoadFile(dllPath);
            if (assembly != null) {

                AddHandler(assembly);
                AddAction(assembly);
            }
               

        }
        //获取类别中继承于IEventHandler接口的类  
        private void AddHandler(Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }

            // GetTypes throws ReflectionTypeLoadException when a dependency is missing, which
            // skips that library in the Modules scan.
            foreach (Type type in assembly.GetTypes())
            {
                // Requires the non-generic IEventHandler, then reads the event type from the
                // IEventHandler`1 interface looked up by name.
                if (typeof(IEventHandler).IsAssignableFrom(type))
                {
                    Type interfaceType = type.GetInterface("IEventHandler`1");
                    if (interfaceType != null)
                    {
                        // Example: ModulesEventHandler implements IEventHandler<EventData>, so it
                        // is listed under typeof(EventData).
                        Type genericType = interfaceType.GetGenericArguments()[0];
                       
                        // Entries are appended here without the duplicate check or map lock that
                        // Register<Type> uses.
                        if (eventAndHandlerMapping.ContainsKey(genericType))
                        {
                            List<Type> list = eventAndHandlerMapping[genericType];
                            list.Add(type);
                            eventAndHandlerMapping[genericType] = list;
                        }
                        else
                        {
                            List<Type> list = new List<Type> { type };
                            eventAndHandlerMapping[genericType] = list;
                        }
                    }
                }

            }
        }
        //获取类别中继承于IEventData接口的类  
        private void AddAction(Assembly assembly)
        {
            if (assembly == null)
            {
                return;
            }

            foreach (Type type in assembly.GetTypes())
            {
                //已加载的类型不会重复加载
                if (typeof(IEventData).IsAssignableFrom(type) && !eventAndActionMapping.ContainsKey(type))
                {
                    List<BusEventHanlder> list = new List<BusEventHanlder>();
                    eventAndActionMapping[type] = list;
                }
            }
        }



        #endregion

    }
}
