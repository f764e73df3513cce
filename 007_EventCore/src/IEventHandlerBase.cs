namespace EventCore
{
    /// <summary>
    /// Marks every handler type; EventBus finds handlers by this interface, then reads the
    /// message type from their IEventHandler&lt;TEventData&gt;.
    /// </summary>
    public interface IEventHandler
    {
    }
}
