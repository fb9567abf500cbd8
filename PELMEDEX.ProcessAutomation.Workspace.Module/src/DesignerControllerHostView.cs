namespace PELMEDEX.ProcessAutomation.Workspace
{
    using System;

    /// <summary>
    /// View used for hosting the designer controller within the CAFE host.
    /// </summary>
    public partial class DesignerControllerHostView : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Raised when an item is selected in the navigation bar.
        /// </summary>
        public EventHandler _NavBarItemSelected;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignerControllerHostView"/> class.
        /// </summary>
        public DesignerControllerHostView()
        {
            // The named navigation bar exists only after InitializeComponent, so the subscription
            // must follow it.
            InitializeComponent();
            _navbar.ItemSelected += this.NavBarItemSelected;
        }

        /// <summary>
        /// Forwards the navigation bar selection.
        /// </summary>
        /// <param name="sender">The selected item.</param>
        /// <param name="e">The event data.</param>
        protected void NavBarItemSelected(object sender, EventArgs e)
        {
            if (_NavBarItemSelected != null)
            {
                // The selected history entry is forwarded as the sender, which the host unboxes as
                // a KeyValuePair.
                _NavBarItemSelected.Invoke(sender, e);
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // Unsubscribes before disposing the bar so no selection reaches this view during
            // teardown.
            _navbar.ItemSelected -= this.NavBarItemSelected;
            _navbar.Dispose();
        }
        #endregion
    }
}
