// Stand-in for PELMEDEX.Windows.Controls.Dialog.DialogWindow and CommonWpfResources: a WPF dialog
// window that shows its content above a progress line and a button row made from its
// DialogWindowViewModelBase data context (its style in Themes/Styles.xaml), and closes when the view
// model asks.
using System;
using System.Windows;
using System.Windows.Controls;
using PELMEDEX.Windows.Controls.Themes;

namespace PELMEDEX.Windows.Controls.Dialog
{
    /// <summary>
    /// Dialog window for a <see cref="DialogWindowViewModelBase"/> set as DataContext.
    /// </summary>
    public class DialogWindow : Window
    {
        private DialogWindowViewModelBase _viewModel;
        private Button _helpButton;
        private bool _closed;

        public DialogWindow()
        {
            Style = (Style)Styles.Instance[typeof(DialogWindow)];
            DataContextChanged += OnDataContextChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _helpButton = GetTemplateChild("PART_HelpButton") as Button;
            UpdateHelpButton();
        }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            if (_viewModel != null)
            {
                _viewModel.CloseRequested -= OnCloseRequested;
            }
            base.OnClosed(e);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.CloseRequested -= OnCloseRequested;
            }
            _viewModel = e.NewValue as DialogWindowViewModelBase;
            if (_viewModel != null)
            {
                _viewModel.CloseRequested += OnCloseRequested;
            }
            UpdateHelpButton();
        }

        private void UpdateHelpButton()
        {
            if (_helpButton != null)
            {
                _helpButton.Command = _viewModel != null ? _viewModel.HelpCommand : null;
            }
        }

        private void OnCloseRequested(object dialogResult)
        {
            Dispatcher.BeginInvoke(new Action(() => CloseWithResult(dialogResult)));
        }

        /// <summary>
        /// Ends ShowDialog with true for the result true or "OK", false otherwise; closes a window
        /// that was not shown modally.
        /// </summary>
        private void CloseWithResult(object dialogResult)
        {
            if (_closed)
            {
                return;
            }
            bool accepted = dialogResult is bool ? (bool)dialogResult : String.Equals(dialogResult as string, "OK", StringComparison.OrdinalIgnoreCase);
            try
            {
                DialogResult = accepted;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Makes the WPF resources available to the library's windows and controls.
    /// </summary>
    public static class CommonWpfResources
    {
        /// <summary>
        /// Creates a WPF Application when the program has none (a Windows Forms host), so that
        /// application resources and pack URIs resolve; it stays until shut down explicitly.
        /// </summary>
        public static void EnsureAvailable()
        {
            if (Application.Current == null)
            {
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            }
        }
    }
}
