/*
 * Defines the message contract the bus routes: an id for id-keyed delivery, a creation time and a
 * source. The base class stamps EventTime at construction and makes EventSource and the private
 * target write-once. TargetCheckTrue starts false for a non-null target and turns true when
 * CheckedTarget receives that same reference. The generic subclass adds content and an id.
 */
using System;

namespace EventCore
{
    //定义事件接口
    public interface IEventData
    {
        /// <summary>
        /// 事件ID
        /// </summary>
        long EventId { get; }

        /// <summary>
        /// 时间
        /// </summary>
        DateTime EventTime { get; }

        /// <summary>
        /// 事件来源
        /// 来源不一定对应sender
        /// </summary>
        Object EventSource { get; }

    }

    /// <summary>
    /// 基础事件类
    /// </summary>
    public class EventData : IEventData
    {
        /// <summary>
        /// Plain EventData reports 0, so id-based delivery reaches the callbacks registered for id
        /// 0.
        /// </summary>
        virtual public long EventId {
            get { return 0; }
        }

        public DateTime EventTime { get; protected set; }
        private Object eventSource;
        public Object EventSource 
        {
            get {
                return eventSource;
            }
            protected set
            {
                // Later values are ignored once a non-null source is stored; this lets the sender
                // constructor of EventData<T> fill it after the base constructor stored null.
                if(eventSource == null)
                {
                    eventSource = value;
                }
            }
        }

        //事件关键目标对象
        private Object target;
        protected Object Target
        {
            set
            {
                if(target == null)
                {
                    target = value;
                    // target was null before, so this is true only for a null value: new
                    // EventData(obj) gives false until CheckedTarget(obj).
                    TargetCheckTrue = (target==null);
                }
            }
        }

        private bool targetCheckTrue = true;
        public bool TargetCheckTrue {
            get { return targetCheckTrue; }
            private set
            {
                targetCheckTrue = value;
            }
        }

        /// <summary>
        /// target -  消息目标
        /// </summary>
        public EventData() : this(null) { }
        public EventData(Object target) : this(null,target) { }
        public EventData(Object sender, Object target)
        {
            EventTime = DateTime.Now;
            EventSource = sender;
            Target = target;
        }

        public void CheckedTarget(Object hitTarget)
        {
            // Compares references; another object leaves the flag as it is, and nothing resets it
            // to false.
            if (target == hitTarget)
            {
                TargetCheckTrue = true;
            }
        }

    }



    /// <summary>
    /// 自定义标识事件消息
    /// </summary>
    public class EventData<T> : EventData
    {
        private long eventId;
        override public long EventId
        {
            get { return eventId; }
        }
 
        public virtual T Content { get; set; }

        public EventData() { }

        public EventData(long protoId,T content) : this()
        {
            // The id AsycTriggerId routes on; the sender overload leaves it at 0.
            this.eventId = protoId;
            this.Content = content;
        }

        public EventData(Object sender, T content) : this()
        {
            this.EventSource = sender;
            this.Content = content;
        }


    }
}
