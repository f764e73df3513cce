/*
 * Adapts two delegates to ICommand, so a view model can bind a button without writing a command
 * class.
 */
using System;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Actions
{
    /// <summary>
    /// A command made of two delegates. With no canExecute it can always run.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Func<object, bool> canExecute;
        private readonly Action<object> execute;

        public SimpleCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            // The handler is attached to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute after input, with no change event of its own.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // A command built with a null execute runs nothing.
            execute?.Invoke(parameter);
        }
    }
}
