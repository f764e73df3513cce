using EventCore;
using System;

namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// A string message on the event bus, routed by its id.
    /// </summary>
    public class ModuleEventData : IEventData
    {
        public ModuleEventData(long id, string eventParams)
        {
            EventId = id;
            EventParams = eventParams;
            EventTime = DateTime.Now;
        }

        public ModuleEventData(ModuleMsgType type, string eventParams) : this((long)type, eventParams)
        {
        }

        public long EventId { get; }

        public DateTime EventTime { get; }

        public object EventSource { get; set; }

        public string EventParams { get; }
    }
}
