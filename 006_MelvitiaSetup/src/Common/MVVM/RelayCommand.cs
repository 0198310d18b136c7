/*
 * Adapts delegates to WPF's ICommand so view models can bind controls to methods; Execute and
 * CanExecute pass the command parameter straight to the stored delegates.
 */
using System;
using System.Windows.Input;

namespace Melvitia.Setup.Common.MVVM
{
    /// <summary>
    /// Command over delegates; CanExecute is asked again whenever WPF re-queries commands
    /// (CommandManager.InvalidateRequerySuggested).
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            // A null action is rejected here, so Execute never has to check it.
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager, so this class never raises the event
            // itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
