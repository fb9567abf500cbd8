// Stand-in for PELMEDEX.Windows.Controls.Dialog's view model side: the base of a dialog's view model
// (its buttons as commands, help button, progress while working, closing). It does not touch WPF;
// DialogWindow shows it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PELMEDEX.Windows.Controls.Patterns.Mvvm;
using PELMEDEX.Windows.Input;

namespace PELMEDEX.Windows.Controls.Dialog
{
    /// <summary>
    /// The standard button sets of a dialog.
    /// </summary>
    public enum DialogWindowButtons
    {
        OkCancel
    }

    /// <summary>
    /// The commands shown as the dialog's buttons, left to right.
    /// </summary>
    public class DialogButtonCommandCollection : ReadOnlyCollection<RelayUICommand>
    {
        public DialogButtonCommandCollection(IEnumerable<RelayUICommand> commands)
            : base(new List<RelayUICommand>(commands))
        {
        }
    }

    /// <summary>
    /// Base of the view model of a <see cref="DialogWindow"/>.
    /// </summary>
    public abstract class DialogWindowViewModelBase : ViewModelBase
    {
        private DialogWindowButtons _dialogWindowButtons;
        private bool _helpButtonIsVisible;
        private DialogButtonCommandCollection _dialogButtonCommands;
        private bool _isWorking;
        private string _progressLabel;

        protected DialogWindowViewModelBase()
        {
            HelpCommand = new RelayUICommand("_Help", parameter => OnHelpButtonClick(), parameter => IsHelpButtonEnabled());
        }

        /// <summary>
        /// Asks the window showing the view model to close with the given result.
        /// </summary>
        internal event Action<object> CloseRequested;

        /// <summary>
        /// The standard buttons, shown when <see cref="DialogButtonCommands"/> is not set.
        /// </summary>
        public DialogWindowButtons DialogWindowButtons
        {
            get { return _dialogWindowButtons; }
            set
            {
                _dialogWindowButtons = value;
                OnPropertyChanged("DialogWindowButtons");
                OnPropertyChanged("DialogButtonCommands");
            }
        }

        public bool HelpButtonIsVisible
        {
            get { return _helpButtonIsVisible; }
            set
            {
                _helpButtonIsVisible = value;
                OnPropertyChanged("HelpButtonIsVisible");
            }
        }

        /// <summary>
        /// The commands of the dialog's buttons; when not set, those of <see cref="DialogWindowButtons"/>.
        /// </summary>
        public DialogButtonCommandCollection DialogButtonCommands
        {
            get
            {
                if (_dialogButtonCommands == null)
                {
                    _dialogButtonCommands = new DialogButtonCommandCollection(new[] { CreateOkCommand(this), CreateCancelCommand(this) });
                }
                return _dialogButtonCommands;
            }
            set
            {
                _dialogButtonCommands = value;
                OnPropertyChanged("DialogButtonCommands");
            }
        }

        /// <summary>
        /// Whether background work is running; the window then shows <see cref="ProgressLabel"/> and
        /// a progress bar.
        /// </summary>
        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                _isWorking = value;
                OnPropertyChanged("IsWorking");
            }
        }

        public string ProgressLabel
        {
            get { return _progressLabel; }
            set
            {
                _progressLabel = value;
                OnPropertyChanged("ProgressLabel");
            }
        }

        internal RelayUICommand HelpCommand { get; private set; }

        /// <summary>
        /// The OK button's command: enabled by <see cref="IsOkButtonEnabled"/>, runs
        /// <see cref="OnOkButtonClick"/>, pressed by Enter.
        /// </summary>
        public static RelayUICommand CreateOkCommand(DialogWindowViewModelBase viewModel)
        {
            return new RelayUICommand("OK", parameter => viewModel.OnOkButtonClick(), parameter => viewModel.IsOkButtonEnabled()) { IsDefault = true };
        }

        /// <summary>
        /// The Cancel button's command: closes the dialog with "Cancel", pressed by Escape.
        /// </summary>
        public static RelayUICommand CreateCancelCommand(DialogWindowViewModelBase viewModel)
        {
            return new RelayUICommand("Cancel", parameter => viewModel.Close("Cancel"), null) { IsCancel = true };
        }

        /// <summary>
        /// Closes the window showing the view model (from any thread). The dialog is accepted when
        /// the result is true or "OK".
        /// </summary>
        public void Close(object dialogResult)
        {
            Action<object> handler = CloseRequested;
            if (handler != null)
            {
                handler(dialogResult);
            }
        }

        protected virtual bool IsOkButtonEnabled()
        {
            return !IsWorking;
        }

        protected virtual bool IsHelpButtonEnabled()
        {
            return false;
        }

        /// <summary>
        /// Closes the dialog with "OK".
        /// </summary>
        protected virtual void OnOkButtonClick()
        {
            Close("OK");
        }

        protected virtual void OnHelpButtonClick()
        {
        }
    }
}
