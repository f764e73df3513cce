using EventCore;

namespace Com.Zenvelin.Event
{
    /// <summary>
    /// The network went away (IsError) or came back, as the sign-in program's network check saw.
    /// </summary>
    public class NetChangedEventData : EventData
    {
        public NetChangedEventData(bool isError, object sender)
        {
            IsError = isError;
            EventSource = sender;
        }

        public bool IsError { get; }
    }
}
