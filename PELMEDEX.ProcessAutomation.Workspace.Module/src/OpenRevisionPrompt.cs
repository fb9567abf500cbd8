/*
 * Dialog for picking a major revision number with a NumericUpDown, capped at the member's latest
 * major version. On OK, the number n becomes Version n.0.0.0 and is checked in the flow cache. A
 * version that exists is stored in Revision and closes the dialog with OK. Otherwise the dialog
 * stays open and shows a message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class OpenRevisionPrompt : OpenBaseRevisionPrompt
    {
        #region Fields

        private IContainer components;
        private Button buttonCancel;
        private Button buttonOK;
        private Label labelName;
        private NumericUpDown numericUpDown;

        #endregion

        #region Constructor

        public OpenRevisionPrompt(OpenPrompt openPrompt) : base(openPrompt)
        {
            InitializeComponent();
            // Two-way binding to Revision, pushed on every value change, with formatting enabled
            // for the decimal-to-property conversion.
            numericUpDown.DataBindings.Add("Value", this, "Revision", true, DataSourceUpdateMode.OnPropertyChanged);
            // Only the major part counts: a latest version of 3.2 gives a maximum of 3.
            numericUpDown.Maximum = Convert.ToDecimal(_selectedMember.LatestVersion.Major);
            // Starts on the newest major revision, so OK without changes opens the latest.
            numericUpDown.Value = numericUpDown.Maximum;
            buttonOK.Click += OnOK;
        }

        #endregion

        #region Private Methods

        private void OnOK(object sender, EventArgs e)
        {
            using (new ApplicationWaitCursor())
            {
                Version versionNumber = new Version(Decimal.ToUInt16(numericUpDown.Value), 0, 0, 0);
                VersionKey flowKey = new VersionKey(_selectedMember.Category, _selectedMember.Id, versionNumber);
                if (_FlowCache.DoesFlowItemExistByVersion(flowKey))
                {
                    Revision = versionNumber;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // Overrides the button's own DialogResult of OK, so the form stays open for
                    // another choice.
                    DialogResult = DialogResult.None;
                    MessageBoxHelper.SafeShowInfoMessageBox(Properties.Resources.Open_Error_Revision_Does_Not_Exist,
                                                            this);
                }
            }
        }

        private void CleanupComponent()
        {
            buttonOK.Click -= OnOK;
        }
        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            CleanupComponent();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Detaches the base handler that InitializeComponent attached to FormClosed.
            FormClosed -= OpenBaseRevisionPrompt_FormClosed;
        }

        #endregion

        #region Designer Generated Code

        /// <summary>
        /// Sets the control's minimum and starting value; the constructor later overrides the
        /// maximum and the current value.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var componentResourceManager = new ComponentResourceManager(typeof (OpenRevisionPrompt));
            buttonCancel = new Button();
            buttonOK = new Button();
            labelName = new Label();
            numericUpDown = new NumericUpDown();
            var errorProvider = new ErrorProvider(components);
            ((ISupportInitialize) errorProvider).BeginInit();
            ((ISupportInitialize) numericUpDown).BeginInit();
            SuspendLayout();
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            componentResourceManager.ApplyResources(buttonCancel, "buttonCancel");
            buttonCancel.CausesValidation = false;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseVisualStyleBackColor = true;
            componentResourceManager.ApplyResources(buttonOK, "buttonOK");
            buttonOK.CausesValidation = false;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Name = "buttonOK";
            buttonOK.UseVisualStyleBackColor = true;
            componentResourceManager.ApplyResources(labelName, "labelName");
            labelName.Name = "labelName";
            componentResourceManager.ApplyResources(numericUpDown, "numericUpDown");
            numericUpDown.Minimum = new Decimal(new Int32[] {1, 0, 0, 0});
            numericUpDown.Name = "numericUpDown";
            numericUpDown.Value = new Decimal(new Int32[] {1, 0, 0, 0});
            AcceptButton = buttonOK;
            componentResourceManager.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            Controls.Add(numericUpDown);
            Controls.Add(labelName);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "OpenRevisionPrompt";
            ShowIcon = false;
            ShowInTaskbar = false;
            FormClosed += OpenBaseRevisionPrompt_FormClosed;
            ((ISupportInitialize) errorProvider).EndInit();
            ((ISupportInitialize) numericUpDown).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
