/*
 * A typed handler contract whose type argument the bus assembly scan uses as the event key.
 */
namespace EventCore
{
    /// <summary>
    /// 用于定义模块处理事件的接口 
    /// </summary>
    public interface IEventHandler<TEventData> : IEventHandler where TEventData : IEventData
    {
        void OnHandleEvent(TEventData eventData);
    }

}
