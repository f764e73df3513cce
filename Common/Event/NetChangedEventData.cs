using EventCore;

namespace Com.Zenvelin.Event
{
    /// <summary>
    /// The network went down (IsError) or came back; raised by the login program's state.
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
