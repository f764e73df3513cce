/*
 * Groups several page messages into one event: a list of PageEventMsg that is itself IEventData,
 * with a fixed id and a creation time.
 */
using EventCore;
using System;
using System.Collections.Generic;


namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 用于处理一些列复杂的元素操作
    /// </summary>
    public class PagesEventMsg : List<PageEventMsg>, IEventData
    {
        private object eventSource = null;

        public long EventId
        {
            get { return 105L; }
        }

        public DateTime EventTime
        {
            get;
            protected set;
        }

        public object EventSource
        {
            get
            {
                return this.eventSource;
            }
            protected set
            {
                // The source is write-once: after a non-null value is stored, later assignments
                // are ignored. A null sender leaves it open to one more set.
                if (this.eventSource != null) return;
                this.eventSource = value;
            }
        }

        public PagesEventMsg() : this(null) { }

        public PagesEventMsg(object sender)
        {
            this.EventTime = DateTime.Now;
            this.EventSource = sender;
        }

    }
}
