/*
 * Wraps a delegate as a WPF ICommand so view models can expose commands without writing a class
 * for each one. CanExecute is true when no predicate was given; otherwise the predicate decides.
 * CanExecuteChanged is forwarded to CommandManager.RequerySuggested, so WPF re-queries all
 * commands together, and RaiseExecuteChanged forces that re-query.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace ZenneNor.CyleVel.UI.MVVM
{
    /// <summary>
    ///     A ICommand implementation that relays the Execute to activeAction and
    ///     the PreviewExecute to an optional canExecute predicate.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> action;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action<object> action)
            : this(action, null)
        {
        }

        /// <summary>
        /// A null action is rejected here so Execute never has to check for it; a null canExecute
        /// is allowed.
        /// </summary>
        public RelayCommand(Action<object> action, Predicate<object> canExecute)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            this.action = action;
            this.canExecute = canExecute;
        }

        #region ICommand Members

        /// <summary>
        ///     Using events from CommandManager for assuring the commands fully encapsulate the CanActiveAction/CanExecuteChanged logic
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // The command stores no handlers itself; CommandManager raises them whenever it
            // suggests a re-query, for example after input or focus changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        ///     Call this to invalidate the command manager cache, causing it to for all active
        ///     RelayCommands to Re-Evaluate CanExecute
        /// </summary>
        public void RaiseExecuteChanged()
        {
            /* Gets registered as Event handler above, part of CommandManager (static, multi observer pattern) */
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        ///     Defines the method that determines whether the active command can execute in its current state.
        /// </summary>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        /// <summary>
        ///     Defines the method to be called when the active command is invoked.
        /// </summary>
        public void Execute(object parameter)
        {
            action(parameter);
        }

        #endregion
    }
}
