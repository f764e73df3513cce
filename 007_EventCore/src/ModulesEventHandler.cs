/*
 * The bus scan maps this handler to the base EventData type; the event accessors combine callbacks
 * into a private delegate, and OnHandleEvent does nothing.
 */
namespace EventCore
{
    public class ModulesEventHandler : IEventHandler<EventData>
    {
        private BusEventHanlder handlerEvent;

        public event BusEventHanlder HandleEvent
        {
            add
            {
                handlerEvent += value;
            }
            remove
            {
                handlerEvent -= value;
            }
        }

        public void OnHandleEvent(EventData eventData)
        {
        }
    }
}
