namespace PELMEDEX.ProcessAutomation.Workspace
{
    partial class DetailsPrompt
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_ButtonToolStrip != null && !_ButtonToolStrip.IsDisposed)
                {
                    _ButtonToolStrip.Dispose();
                    _ButtonToolStrip = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DetailsPrompt));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.label1 = new System.Windows.Forms.Label();
            this._labelHelp = new System.Windows.Forms.Label();
            this.labelPreview = new System.Windows.Forms.Label();
            this.panel = new System.Windows.Forms.Panel();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this._ButtonToolStrip = new PELMEDEX.ProcessAutomation.Core.ButtonToolStrip();
            this.buttonAdd = new System.Windows.Forms.ToolStripButton();
            this.buttonRemove = new System.Windows.Forms.ToolStripButton();
            this.buttonUp = new System.Windows.Forms.ToolStripButton();
            this.buttonDown = new System.Windows.Forms.ToolStripButton();
            this.Variable = new PELMEDEX.Windows.Forms.TextAndImageColumn();
            this.ShowName = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this._buttonPanel = new PELMEDEX.Windows.Forms.ButtonPanel();
            this._StandardOKButton = new PELMEDEX.Windows.Forms.ButtonPanelButton();
            this._StandardCancelButton = new PELMEDEX.Windows.Forms.ButtonPanelButton();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this._ButtonToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._buttonPanel)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _labelHelp
            // 
            resources.ApplyResources(this._labelHelp, "_labelHelp");
            this._labelHelp.Name = "_labelHelp";
            // 
            // labelPreview
            // 
            resources.ApplyResources(this.labelPreview, "labelPreview");
            this.labelPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelPreview.Name = "labelPreview";
            // 
            // panel
            // 
            resources.ApplyResources(this.panel, "panel");
            this.panel.Controls.Add(this._ButtonToolStrip);
            this.panel.Controls.Add(this.dataGridView);
            this.panel.Name = "panel";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeColumns = false;
            this.dataGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataGridView, "dataGridView");
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Variable,
            this.ShowName});
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // _ButtonToolStrip
            // 
            resources.ApplyResources(this._ButtonToolStrip, "_ButtonToolStrip");
            this._ButtonToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._ButtonToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonAdd,
            this.buttonRemove,
            this.buttonUp,
            this.buttonDown});
            this._ButtonToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            this._ButtonToolStrip.Name = "_ButtonToolStrip";
            // 
            // buttonAdd
            // 
            this.buttonAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.buttonAdd, "buttonAdd");
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonUp
            // 
            this.buttonUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.buttonUp, "buttonUp");
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Click += new System.EventHandler(this.buttonMoveUp_Click);
            // 
            // buttonDown
            // 
            this.buttonDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.buttonDown, "buttonDown");
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Click += new System.EventHandler(this.buttonMoveDown_Click);
            // 
            // Variable
            // 
            this.Variable.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.Variable.DefaultCellStyle = dataGridViewCellStyle1;
            resources.ApplyResources(this.Variable, "Variable");
            this.Variable.Image = null;
            this.Variable.Name = "Variable";
            this.Variable.ReadOnly = true;
            this.Variable.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ShowName
            // 
            resources.ApplyResources(this.ShowName, "ShowName");
            this.ShowName.Name = "ShowName";
            // 
            // _buttonPanel
            // 
            this._buttonPanel.Buttons.Add(this._StandardOKButton);
            this._buttonPanel.Buttons.Add(this._StandardCancelButton);
            resources.ApplyResources(this._buttonPanel, "_buttonPanel");
            this._buttonPanel.Name = "_buttonPanel";
            this._buttonPanel.ShowDivider = false;
            // 
            // _StandardOKButton
            // 
            this._StandardOKButton.AbsolutePosition = 0;
            this._StandardOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._StandardOKButton, "_StandardOKButton");
            this._StandardOKButton.Name = "_StandardOKButton";
            this._StandardOKButton.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // _StandardCancelButton
            // 
            this._StandardCancelButton.AbsolutePosition = 2;
            this._StandardCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._StandardCancelButton, "_StandardCancelButton");
            this._StandardCancelButton.Name = "_StandardCancelButton";
            // 
            // DetailsPrompt
            // 
            this.AcceptButton = this._StandardOKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._StandardCancelButton;
            this.Controls.Add(this._buttonPanel);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.labelPreview);
            this.Controls.Add(this._labelHelp);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DetailsPrompt";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.OnLoad);
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.Form_HelpButtonClicked);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.Form_HelpRequested);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this._ButtonToolStrip.ResumeLayout(false);
            this._ButtonToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._buttonPanel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label _labelHelp;
        private System.Windows.Forms.Label labelPreview;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.DataGridView dataGridView;
        private PELMEDEX.ProcessAutomation.Core.ButtonToolStrip _ButtonToolStrip;
        private System.Windows.Forms.ToolStripButton buttonAdd;
        private System.Windows.Forms.ToolStripButton buttonRemove;
        private System.Windows.Forms.ToolStripButton buttonUp;
        private System.Windows.Forms.ToolStripButton buttonDown;
        private PELMEDEX.Windows.Forms.TextAndImageColumn Variable;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ShowName;
        private PELMEDEX.Windows.Forms.ButtonPanel _buttonPanel;
        private PELMEDEX.Windows.Forms.ButtonPanelButton _StandardOKButton;
        private PELMEDEX.Windows.Forms.ButtonPanelButton _StandardCancelButton;
    }
}
