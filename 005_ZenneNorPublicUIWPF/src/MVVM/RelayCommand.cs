/*
 * Implements ICommand by handing Execute and CanExecute to supplied delegates; enablement is
 * refreshed through WPF's CommandManager.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace ZenneNor.PublicUI.WPF.MVVM
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> action;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> action)
            : this(action, null)
        {
        }

        public RelayCommand(Action<object> action, Predicate<object> canExecute)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            this.action = action;
            this.canExecute = canExecute;
        }

        public void RaiseExecuteChanged()
        {
            // Makes WPF requery CanExecute for every command bound through CommandManager, not
            // only this one.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always executable.
            return canExecute == null || canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-checks
            // CanExecute by itself after input and focus changes.
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            action(parameter);
        }
    }
}
