// Stands in for System.Windows.Interactivity (TriggerAction, TriggerAction<T>), written from its
// caller in 018_RGWPFToolkit: EventCommand derives from TriggerAction<DependencyObject>, registers
// its own dependency properties and overrides Invoke.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action a trigger runs: the trigger calls Invoke with its own parameter (an event's
    /// arguments, for an event trigger).
    /// </summary>
    public abstract class TriggerAction : DependencyObject
    {
        protected abstract void Invoke(object parameter);
    }

    /// <summary>
    /// An action for elements of type T.
    /// </summary>
    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
    }
}
