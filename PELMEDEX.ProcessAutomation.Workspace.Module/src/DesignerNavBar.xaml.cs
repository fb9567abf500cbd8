/*
 * A WPF user control that creates one view model and binds it as the data context of itself and of
 * the back and forward drop-down menus. It re-raises the view model's item selection as its own
 * ItemSelected event, and moves focus to the title text when the view model reports a button
 * click. Dispose detaches both view-model handlers and disposes the view model.
 */
using System;
using System.Windows.Controls;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public partial class DesignerNavBar: UserControl, IDisposable
    {

        #region Fields
        /// <summary>
        /// Created once in the constructor and shared by the control and both drop-down menus.
        /// </summary>
        private readonly DesignerNavBarViewModel _viewModel;

        #endregion

        #region Events
        public event EventHandler ItemSelected;
        #endregion

        #region Constructor
        public DesignerNavBar()
        {
            _viewModel = new DesignerNavBarViewModel();
            InitializeComponent();
            // Runs after InitializeComponent, which creates the named elements. The drop-down
            // menus are given the view model directly as well as through the control.
            _backSplitButton.DropDownMenu.DataContext = _viewModel; 
            _forwardButton.DropDownMenu.DataContext = _viewModel;
            DataContext = _viewModel;
            // Copies the toolbar's background so the control's area matches the toolbar.
            Background = _toolBar.Background;
            _viewModel.ItemSelected += Notified; 
            _viewModel.buttonClicked+=unsetFocus;
        }
        #endregion

        #region Methods/Functions
        public void SetCurrentItem(IDesignableObject designableObject, Type controllerType)
        {
            _viewModel.SetCurrentItem(designableObject, controllerType);
        }

        public void Notified(object sender, EventArgs e)
        {
        // Passes the view model's sender through unchanged. Nothing happens when there are no
        // subscribers.
        if(ItemSelected!=null)
        ItemSelected(sender,e);
            return;
        }

        public void unsetFocus(object designableObject,EventArgs e)
        {
            // Runs on every view-model button click and moves keyboard focus to the title text.
            _titleText.Focus();
        }
        #endregion

        #region Event Handlers
        private void RemoveOverflowGrid(object sender, System.Windows.RoutedEventArgs e)
        {
            // Either template part may be absent. Each change is applied only when FindName
            // returns a FrameworkElement.
            if (_toolBar.Template.FindName("OverflowGrid", _toolBar) is System.Windows.FrameworkElement overflowGrid)
                overflowGrid.Visibility = System.Windows.Visibility.Collapsed;
            if (_toolBar.Template.FindName("MainPanelBorder", _toolBar) is System.Windows.FrameworkElement mainPanelBorder)
                mainPanelBorder.Margin = new System.Windows.Thickness(0);
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
           
           // The handlers are detached before the view model is disposed, so it no longer
           // references this control.
           _viewModel.ItemSelected -= Notified; 
           _viewModel.buttonClicked -= unsetFocus;
           _viewModel.Dispose();
           
        }

        #endregion
    }

}
