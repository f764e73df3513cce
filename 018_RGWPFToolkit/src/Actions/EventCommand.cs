/*
 * A trigger action that calls a bound ICommand when its trigger fires. It passes the fixed
 * CommandParateter value, or, when that is null, the argument the trigger handed to Invoke. Both
 * values are dependency properties so they can be data-bound in XAML.
 */
using System.Windows.Input;
using System.Windows;
using System.Windows.Interactivity;
namespace RG.WPF.Toolkit.Actions
{
    /// <summary>  
    /// The EventCommand can be used — through attaching EventTrigger — to invoke an ICommand  
    /// </summary>  
    public class EventCommand : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventCommand), null);
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        public static readonly DependencyProperty CommandParateterProperty = DependencyProperty.Register("CommandParateter", typeof(object), typeof(EventCommand), null);
        public object CommandParateter
        {
            get
            {
                return GetValue(CommandParateterProperty);
            }
            set
            {
                SetValue(CommandParateterProperty, value);
            }
        }

        /// <summary>
        /// A non-null CommandParateter always wins over the trigger's argument. When Command is
        /// unbound or null, firing does nothing. CanExecute is not checked before Execute is
        /// called.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            if (CommandParateter != null)
            {
                parameter = CommandParateter;
            }
            if (Command != null)
            {
                Command.Execute(parameter);
            }
        }
    }
}
