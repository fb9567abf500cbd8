// Stand-in for PELMEDEX.Windows.Input: commands that run delegates. CanExecuteChanged is WPF's
// CommandManager.RequerySuggested, so WPF asks CanExecute again after input or on
// CommandManager.InvalidateRequerySuggested(); only subscribing to it needs WPF.
using System;
using System.Windows.Input;

namespace PELMEDEX.Windows.Input
{
    /// <summary>
    /// A command running the given action, enabled while the given predicate holds.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// True when there is no predicate or the predicate holds for the parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    /// <summary>
    /// A command shown as a button: with its text and whether Enter (IsDefault) or Escape (IsCancel)
    /// presses it.
    /// </summary>
    public class RelayUICommand : RelayCommand
    {
        public RelayUICommand(string text, Action<object> execute, Predicate<object> canExecute)
            : base(execute, canExecute)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public bool IsDefault { get; set; }

        public bool IsCancel { get; set; }
    }
}
