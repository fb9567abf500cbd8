using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.DataTypes.Controls;
using PELMEDEX.ProcessAutomation.Core;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    ///<summary>
    /// Grid cell that opens a callout dialog box for editing the IValueSource held in its Tag.
    /// </summary>
    public class ValueSourceCell : DataGridViewButtonCell, PELMEDEX.ProcessAutomation.Interface.IDataGridViewCellEditerTagData
    {
        public ValueSourceCell() : base()
        { }

        /// <summary>
        /// Tells the grid that the property value is kept in Tag, which OnClick reads.
        /// </summary>
        public bool PropertyValueInTag
        {
            get
            {
                return true;
            }
        }
        ///<summary>
        /// Overrides DataGridViewCell.OnClick
        ///</summary>
        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            // A Tag that is null or not an IValueSource makes the click do nothing.
            IValueSource vs = Tag as IValueSource;
            if (vs != null)
            {
                ValueSourceEditor vsEditor = new ValueSourceEditor(vs);
                // Modal, owned by the native parent window. OnClick returns only after the dialog
                // closes.
                vsEditor.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow);
                vsEditor.Dispose();
            }
        }
    }

    /// <summary>
    /// Provides a callout dialog box for editing an IValueSource object.
    /// </summary>
    public class ValueSourceEditor : Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Initialize the Value Source editor.
        /// </summary>
        public ValueSourceEditor(IValueSource valueSource)
        {
            GuardTrace.ArgumentNotNull(valueSource, "valueSource", TraceTopics.Workspace);

            InitializeComponent() ;

            // Add a ValueSourceControl to the dialog as a child control
            ValueSourceControl vsCtl = new ValueSourceControl();
            // The ValueSourceControl fills the whole form, and the dialog holds no other controls.
            vsCtl.Setup(valueSource);
            vsCtl.Dock = System.Windows.Forms.DockStyle.Fill;
            Controls.Add( vsCtl );
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValueSourceEditor));
            this.SuspendLayout();
            // 
            // ValueSourceEditor
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ValueSourceEditor";
            this.ResumeLayout(false);

        }
    }
}
