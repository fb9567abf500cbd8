namespace PELMEDEX.ProcessAutomation.Workspace
{
    partial class ExportTemplateForm
    {
        private System.ComponentModel.IContainer components;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportTemplateForm));
            this.buttonPanel = new PELMEDEX.Windows.Forms.ButtonPanel();
            this._StandardOKButton = new PELMEDEX.Windows.Forms.ButtonPanelButton();
            this._StandardCancelButton = new PELMEDEX.Windows.Forms.ButtonPanelButton();
            this.licenseCheckbox = new System.Windows.Forms.CheckBox();
            this.licenseLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.licenseTextBox = new System.Windows.Forms.TextBox();
            this.licenseErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.imagePictureBox = new System.Windows.Forms.PictureBox();
            this.imageErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.licenseErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imagePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.Buttons.Add(this._StandardOKButton);
            this.buttonPanel.Buttons.Add(this._StandardCancelButton);
            resources.ApplyResources(this.buttonPanel, "buttonPanel");
            this.buttonPanel.Name = "buttonPanel";
            // 
            // _StandardOKButton
            // 
            this._StandardOKButton.AbsolutePosition = 0;
            this._StandardOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this._StandardOKButton, "_StandardOKButton");
            this._StandardOKButton.Name = "_StandardOKButton";
            this._StandardOKButton.Click += new System.EventHandler(this._StandardOKButton_Click);
            // 
            // _StandardCancelButton
            // 
            this._StandardCancelButton.AbsolutePosition = 2;
            this._StandardCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this._StandardCancelButton, "_StandardCancelButton");
            this._StandardCancelButton.Name = "_StandardCancelButton";
            this._StandardCancelButton.Click += new System.EventHandler(this._StandardCancelButton_Click);
            // 
            // licenseCheckbox
            // 
            resources.ApplyResources(this.licenseCheckbox, "licenseCheckbox");
            this.licenseCheckbox.Name = "licenseCheckbox";
            this.licenseCheckbox.UseVisualStyleBackColor = true;
            this.licenseCheckbox.CheckStateChanged += new System.EventHandler(this.licenseCheckbox_CheckStateChanged);
            // 
            // licenseLabel
            // 
            resources.ApplyResources(this.licenseLabel, "licenseLabel");
            this.licenseLabel.Name = "licenseLabel";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // nameTextBox
            // 
            this.nameTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.TextChanged += new System.EventHandler(this.descriptionTextBox_TextChanged);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.browseImage_Click);
            // 
            // licenseTextBox
            // 
            this.licenseTextBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            resources.ApplyResources(this.licenseTextBox, "licenseTextBox");
            this.licenseErrorProvider.SetIconAlignment(this.licenseTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("licenseTextBox.IconAlignment"))));
            this.licenseTextBox.Name = "licenseTextBox";
            this.licenseTextBox.TextChanged += new System.EventHandler(this.licenseTextBox_TextChanged);
            this.licenseTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.licenseTextBox_Validating);
            this.licenseTextBox.Validated += new System.EventHandler(this.licenseTextBox_Validated);
            // 
            // licenseErrorProvider
            // 
            this.licenseErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.licenseErrorProvider.ContainerControl = this;
            // 
            // imagePictureBox
            // 
            resources.ApplyResources(this.imagePictureBox, "imagePictureBox");
            this.imagePictureBox.Name = "imagePictureBox";
            this.imagePictureBox.TabStop = false;
            // 
            // imageErrorProvider
            // 
            this.imageErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.imageErrorProvider.ContainerControl = this;
            // 
            // ExportTemplateForm
            // 
            this.AcceptButton = this._StandardOKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._StandardCancelButton;
            this.Controls.Add(this.licenseTextBox);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.licenseLabel);
            this.Controls.Add(this.licenseCheckbox);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.imagePictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportTemplateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.ExportTemplateFormHelpButtonClicked);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OnHelpRequested);
            ((System.ComponentModel.ISupportInitialize)(this.buttonPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.licenseErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imagePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.imageErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private PELMEDEX.Windows.Forms.ButtonPanel buttonPanel;
        private PELMEDEX.Windows.Forms.ButtonPanelButton _StandardOKButton;
        private PELMEDEX.Windows.Forms.ButtonPanelButton _StandardCancelButton;
        private System.Windows.Forms.CheckBox licenseCheckbox;
        private System.Windows.Forms.Label licenseLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.TextBox descriptionTextBox;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox licenseTextBox;
        private System.Windows.Forms.ErrorProvider licenseErrorProvider;
        private System.Windows.Forms.PictureBox imagePictureBox;
        private System.Windows.Forms.ErrorProvider imageErrorProvider;
    }
}
