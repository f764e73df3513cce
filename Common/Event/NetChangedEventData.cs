using EventCore;

namespace Com.Zenvelin.Event
{
    /// <summary>
    /// The network went down (IsError) or came back; raised in each program by its web clients'
    /// network check (HttpInterfaces), in LoginMain also by its GlobalProperty.IsNetError.
    /// </summary>
    public class NetChangedEventData : EventData
    {
        public NetChangedEventData(bool isError, object sender) : base(sender, null)
        {
            IsError = isError;
        }

        public bool IsError { get; }
    }
}
