/*
 * Wraps an execute action and an optional can-execute predicate as a WPF ICommand.
 */
namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// A command made of an execute action and a can-execute predicate, requeried through the
    /// CommandManager.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are attached to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// whenever it requeries commands. This class never raises the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run.
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
