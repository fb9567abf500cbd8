/*
 * Dialog that lists the stored versions of the selected member in a ListBox. The constructor
 * builds the controls, fetches the versions through the flow catalog, binds the list to them and
 * preselects the member's latest version. On OK, the chosen version is checked in the flow cache.
 * If it exists, it goes into Revision and the dialog closes with OK. Otherwise the dialog stays
 * open and shows a message.
 */
using System;
using System.Collections.Generic;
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
    public class OpenPasV2RevisionPrompt : OpenBaseRevisionPrompt
    {
        #region Fields

        private IContainer components;
        private Button buttonCancel;
        private Button buttonOK;
        private Label labelName;
        /// <summary>
        /// Filled by GetAllVersions; it stays unset if the catalog call throws
        /// InvalidOperationException.
        /// </summary>
        private List<Version> _revisions;
        private ListBox listBox1;

        #endregion

        #region Constructor

        public OpenPasV2RevisionPrompt(OpenPrompt openPrompt) : base(openPrompt)
        {
            InitializeComponent();
            // Must run before the DataSource assignment, because it is what builds Revisions.
            GetAllVersions();
            listBox1.DataSource = Revisions;
            // Highlights the newest version as the default choice whenever the list contains it.
            listBox1.SelectedItem = _selectedMember.LatestVersion;
            // buttonOK.DialogResult is OK, so a click would close the form; OnOK resets
            // DialogResult to None to keep it open on failure.
            buttonOK.Click += OnOK;
        }

        #endregion
        public List<Version> Revisions
        {
            get { return _revisions; }
            set { _revisions = value; }
        }

        #region Private Methods

        private void OnOK(object sender, EventArgs e)
        {
            using (new ApplicationWaitCursor())
            {
                // No selection, for example when the list is empty, gets the same "does not exist"
                // message as an unknown version.
                if (listBox1.SelectedItem == null)
                {
                    DialogResult = DialogResult.None;
                    MessageBoxHelper.SafeShowInfoMessageBox(
                        Properties.Resources.Open_Error_Revision_Does_Not_Exist, this);
                    return;
                }
                Version versionNumber = listBox1.SelectedItem as Version;
                // Category and Id identify the member; the selected Version picks the exact
                // revision to check.
                VersionKey flowKey = new VersionKey(_selectedMember.Category, _selectedMember.Id, versionNumber);
                if (_FlowCache.DoesFlowItemExistByVersion(flowKey))
                {
                    Revision = versionNumber;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    DialogResult = DialogResult.None;
                    MessageBoxHelper.SafeShowInfoMessageBox(Properties.Resources.Open_Error_Revision_Does_Not_Exist, this);
                }
            }
        }

        private void GetAllVersions()
        {
            GetVersionedFlowItemsRequest request = new GetVersionedFlowItemsRequest();
            // The request names the item by this key, which carries a default Version; the results
            // come back keyed per version.
            VersionKey versionKey = new VersionKey(_selectedMember.Category, _selectedMember.Id, new Version());
            // Only the version keys are read, so the flow XML, inputs/outputs and events are not
            // requested.
            VersionedFlowItemInfo itemInfo = new VersionedFlowItemInfo(versionKey)
                                                 {
                                                     IncludeFlowXml = false,
                                                     IncludeInputsOutputs = false,
                                                     IncludeEvents = false
                                                 };
            request.Add(itemInfo);
            GetVersionedFlowItemsResults results = null;
            try
            {
                results = _FlowCache.FlowCatalog.GetMultipleVersionedFlowItems(request);
                // Remove the unversioned flow item from the list if it's there.
                results.DeleteKey(versionKey);
                // Create a versions only list of the remaining versions.
                Revisions = new List<Version>();
                // The list order is the order in which GetKeys returns the keys.
                foreach (VersionKey resultsVersionKey in results.GetKeys())
                {
                    Revisions.Add(resultsVersionKey.Version);
                }
            }
            catch (InvalidOperationException ex)
            {
                // The exception is logged and swallowed, so the dialog still opens, with whatever
                // Revisions held before.
                TraceTopics.Workspace.exception(ex);
            }
        }

        private void CleanupComponent()
        {
            // Called from Dispose to detach the OK handler wired in the constructor.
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
            // Also detaches the base class's FormClosed handler, which InitializeComponent
            // attached.
            FormClosed -= OpenBaseRevisionPrompt_FormClosed;
        }

        #endregion

        #region Designer Generated Code

        private void InitializeComponent()
        {
            components = new Container();
            var componentResourceManager = new ComponentResourceManager(typeof(OpenPasV2RevisionPrompt));
            buttonCancel = new Button();
            buttonOK = new Button();
            labelName = new Label();
            listBox1 = new ListBox();
            var errorProvider = new ErrorProvider(components);
            ((ISupportInitialize)errorProvider).BeginInit();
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
            listBox1.FormattingEnabled = true;
            componentResourceManager.ApplyResources(listBox1, "listBox1");
            listBox1.Name = "listBox1";
            AcceptButton = buttonOK;
            componentResourceManager.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            Controls.Add(listBox1);
            Controls.Add(labelName);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "OpenPasV2RevisionPrompt";
            ShowIcon = false;
            ShowInTaskbar = false;
            FormClosed += OpenBaseRevisionPrompt_FormClosed;
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
