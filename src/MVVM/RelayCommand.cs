/*
 * Wraps a delegate and an optional predicate as a WPF ICommand, so view models can bind controls
 * to methods.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace Garriria.RevitPlugin.MVVM {
    internal class RelayCommand : ICommand {
        private readonly Action<object> _theAction;
        private readonly Predicate<object> _thePredicate;

        public RelayCommand(Action<object> execute) : this(execute, null) {}

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) {
            if (execute == null) {
                throw new ArgumentNullException("execute");
            }
            _theAction = execute;
            _thePredicate = canExecute;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter) {
            // Without a predicate, the command is always executable.
            return _thePredicate == null || _thePredicate(parameter);
        }

        /// <summary>
        /// Handlers go to CommandManager.RequerySuggested, so WPF asks CanExecute again when it
        /// detects input or focus changes, instead of the command raising the event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter) {
            _theAction.Invoke(parameter);
        }
    }
}
