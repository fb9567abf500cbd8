/*
 * WPF code-behind for the new-versioned-object dialog, linking the window to its
 * NewVersionedObjectViewModel and to the session. Once loaded, it passes itself to the model as
 * Owner. It closes itself when the session connection goes down. While closing, it unsubscribes
 * from the session and asks the model's import and create background workers to cancel. The name
 * box has its text selected after initialization, and it is focused and reselected after each
 * template change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Windows.Controls.Dialog;



namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Interaction logic for NewVersionedObject.xaml
    /// </summary>
    public partial class NewVersionedObject : DialogWindow
    {
        #region public methods

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NewVersionedObject()
        {
            CommonWpfResources.EnsureAvailable();
            InitializeComponent();
            Loaded += NewVersionedObjectLoaded;
        }

        private void NewVersionedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // DataContext may be unset or of another type; in that case no Owner is assigned.
            var model = DataContext as NewVersionedObjectViewModel;
            if (null != model)
            {
                model.Owner = this;
            }
        }

        private void SessionConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State == ConnectionState.Down)
            {
                Close();
            }
        }

        #endregion

        #region public overrides methods

        /// <summary>
        /// Override of OnIntialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            // Subscribed here and removed in OnClosing. The two must stay paired, or the session's
            // event keeps a delegate to a closed window.
            ProcessAutomationEnvironment.GetInstance().Session.ConnectionStateChanged += SessionConnectionStateChanged;

            base.OnInitialized(e);
           
            // Queued on the dispatcher rather than run directly, so the selection happens after
            // initialization has returned.
            NewObjectName.Dispatcher.BeginInvoke(new Action(() => 
            { 
                NewObjectName.SelectAll();  
            }));
        }

        /// <summary>
        /// Closes worker threads
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            ProcessAutomationEnvironment.GetInstance().Session.ConnectionStateChanged -= SessionConnectionStateChanged;

            var model = DataContext as NewVersionedObjectViewModel;

            if (null != model)
            {
                // CancelAsync only sets a pending-cancel request. The workers must check it
                // themselves, and the window does not wait for them before closing.
                model.ImportWorker.CancelAsync();
                model.CreateWorker.CancelAsync();
            }

            base.OnClosing(e);
        }

        #endregion

        private void TemplateComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Queued so focus moves to the name box after the combo box has finished handling its
            // selection change.
            NewObjectName.Dispatcher.BeginInvoke(new Action(() =>
            {
                NewObjectName.Focus();
                NewObjectName.SelectAll();
            }));
        }
    }
}
