/*
 * A user control that holds a single label laid out from its resources. Dispose releases the
 * designer component container if one exists, then hands cleanup to the base control.
 */
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public partial class EmptyPaneControl : UserControl
    {
        public EmptyPaneControl()
        {
            InitializeComponent();
        }

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
