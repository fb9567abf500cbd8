/*
 * Modal dialog for an import that collides with an existing flow item: the user either replaces
 * that item or imports under a new name. The constructor looks up the revisioned definition for
 * the item's category. That definition supplies both a suggested unique clone name and the
 * name-validation rules. The constructor also fills in a warning when the existing item is locked.
 * Radio and text-box events keep the OK button enabled only while the chosen option is valid, and
 * the Load handler collapses the warning area when no warning text was set.
 */
#region usings

using System;
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using Binding = System.Windows.Forms.Binding;

#endregion

namespace PELMEDEX.ProcessAutomation.Workspace
{
	public class ImportOptionsPrompt : Form
	{

		/// <summary>
		/// Set in the constructor from the existing item's category; ValidateName depends on it,
		/// and construction throws if it cannot be found.
		/// </summary>
		private IRevisionedDesignableObjectDefinition _definition = null;
		/// <summary>
		/// Resolved at field initialization, before the constructor body runs, so the service must
		/// already be registered when the dialog is created.
		/// </summary>
		private IDesignableObjectService _dos = ServicesManager.Get<IDesignableObjectService>(true);

		private System.ComponentModel.IContainer components;
		private RadioButton replaceRadio;
		private RadioButton nameRadio;
		private TextBox newNameTextBox;
		private Button buttonCancel;
		private Button buttonOK;
		private Label newNameLabel;
		private ErrorProvider errorProvider;
		private Panel warningPanel;
		private Label warningMessage;
		private PictureBox warningIcon;

		public ImportOptionsPrompt(FlowItem existingItem)
		{
			Guard.ArgumentNotNull(existingItem, "existingItem");
			InitializeComponent();
			this._definition = this._dos.GetRevisionedDefinitionByFlowItemCategory(existingItem.Category);

			// Without a definition the dialog can neither suggest nor validate names, so the
			// failure is logged and raised as an exception.
			if (this._definition == null)
			{
				TraceTopics.Workspace.error("Unable to find a definition for the following category: {}", existingItem.Category);
				throw new InvalidOperationException(String.Format("Unable to find a definition for the following category: {0}", existingItem.Category));
			}

			this.errorProvider.SetCommonErrorIcon();
			// The resource caption is used as a format string, so a {0} placeholder in it receives
			// the existing item's display name.
			this.Text = String.Format(this.Text, existingItem.DisplayName);

			// Assigning the text box here already fires newNameTextBox_TextChanged, which is why
			// _definition has to be set before this point.
			string name = this._definition.GenerateUniqueCloneName(existingItem.DisplayName);
			this.newNameTextBox.Text = name;
			this.NewName = name;

			// setup the databindings in C# due to the setter/getter logic.
			// if alot of prompts where to be built, another approach should be considered
			this.replaceRadio.DataBindings.Add(new Binding("Checked", this, "Replace", false, DataSourceUpdateMode.OnPropertyChanged));
			// OnPropertyChanged pushes every keystroke into NewName instead of waiting for focus
			// to leave the text box.
			this.newNameTextBox.DataBindings.Add(new Binding("Text", this, "NewName", false, DataSourceUpdateMode.OnPropertyChanged));
			this.replaceRadio.CheckedChanged += new EventHandler(this.replaceRadio_CheckedChanged);

			// set the warning icon
			this.warningIcon.Image = PELMEDEX.Client.Resources.Generic.Warning.Image32;

			// if the export item has a locked property warn the user
			if (existingItem.IsLocked)
			{
			    // The user comparison ignores case; a lock held by the current session's user gets
			    // a different message from a lock held by someone else.
			    if(String.Compare(existingItem.LockedUser,ProcessAutomationEnvironment.GetInstance().Session.UserId,true) == 0)
				{
                    this.warningMessage.Text = String.Format(Properties.Resources.Import_Checkout_Current_User, existingItem.DisplayName);
				}
				else
				{
                    this.warningMessage.Text = String.Format(Properties.Resources.Import_Checkout_Other_User, existingItem.DisplayName, existingItem.LockedUser, existingItem.LockedUser);
				}
			}
		}

		private void replaceRadio_CheckedChanged(object sender, EventArgs e)
		{
			// by default, the new name is enabled,
			// when the user checkmarks the name textBox
			// is disabled. OK button is enabled in either or
			if (this.replaceRadio.Checked)
			{
				// Replacing needs no name, so OK is allowed regardless of the text box contents.
				this.buttonOK.Enabled = true;
				this.newNameLabel.Enabled = false;
				this.newNameTextBox.Enabled = false;
			}
			else
			{
				this.newNameLabel.Enabled = true;
				this.newNameTextBox.Enabled = true;
				// Switching back to rename re-checks the current text, so an invalid name typed
				// earlier disables OK again.
				this.buttonOK.Enabled = this.ValidateName();
			}
		}

		public bool Replace
		{
			get { return _replace;}
			set { _replace = value;}
		}
		/// <summary>
		/// Defaults to true to match replaceRadio being checked in InitializeComponent.
		/// </summary>
		private bool _replace = true;

		public string NewName
		{
			get { return _name;}
			set { _name = value;}
		}
		private string _name = String.Empty;

		/// <summary>
		/// Focusing and selecting the whole suggested name lets the user overwrite it just by
		/// typing.
		/// </summary>
		private void nameRadio_CheckedChanged(object sender, EventArgs e)
		{
			//when rename is checked, set the focus on the textbox
			this.newNameTextBox.Focus();
			this.newNameTextBox.SelectAll();
		}

		private void newNameTextBox_TextChanged(object sender, EventArgs e)
		{
			this.buttonOK.Enabled = this.ValidateName();
		}

		/// <summary>
		/// Delegates to the definition's IsValidName; on failure the returned message is shown
		/// beside the text box through the error provider, on success any earlier error is cleared.
		/// </summary>
		private bool ValidateName()
		{
			NameValidationError error = NameValidationError.None;
			string message = String.Empty;
			
			if (this._definition.IsValidName(this.newNameTextBox.Text, out error, out message))
			{
				this.errorProvider.Clear();
				return true;
			}

			this.errorProvider.SetError(this.newNameTextBox, message);
			return false;
		}

		/// <summary>
		/// The constructor sets warning text only for locked items, so an empty label here means
		/// there is nothing to warn about.
		/// </summary>
		private void ImportOptionsPrompt_Load(object sender, EventArgs e)
		{
			//check to see if the warningPanel is empty
			if (String.IsNullOrEmpty(this.warningMessage.Text))
			{
				//no warning exists, shrink the size of the dialog and hide for open space
				int panelHeight =  this.warningPanel.Height;

				// The panel height was captured before zeroing so the form can shrink by the same
				// amount, e.g. a 60-pixel panel on a 250-pixel form leaves a 190-pixel form.
				this.warningPanel.Height = 0;
				this.warningPanel.Visible = false;

				this.warningIcon.Height = 0;
				this.warningIcon.Visible = false;
				
				this.warningMessage.Height = 0;
				this.warningMessage.Visible = false;


				//shrink dialog size
				this.Size = new System.Drawing.Size(this.Width, (this.Height - panelHeight));

			}
			else
			{
				this.warningPanel.Visible = true;
			}			
		}

		/// <summary>
		/// The components container owns the error provider, so disposing it releases that provider
		/// too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout, text and sizes come from the form's resources through ApplyResources. Default
		/// state is set in code: replace checked, OK as the accept button and Cancel as the cancel
		/// button.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportOptionsPrompt));
			this.replaceRadio = new RadioButton();
			this.nameRadio = new RadioButton();
			this.newNameTextBox = new TextBox();
			this.buttonCancel = new Button();
			this.buttonOK = new Button();
			this.newNameLabel = new Label();
			this.errorProvider = new ErrorProvider(this.components);
			this.warningPanel = new Panel();
			this.warningMessage = new Label();
			this.warningIcon = new PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.warningPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.warningIcon)).BeginInit();
			this.SuspendLayout();
			// 
			// replaceRadio
			// 
			resources.ApplyResources(this.replaceRadio, "replaceRadio");
			this.replaceRadio.Checked = true;
			this.replaceRadio.Name = "replaceRadio";
			this.replaceRadio.TabStop = true;
			this.replaceRadio.UseVisualStyleBackColor = true;
			// 
			// nameRadio
			// 
			resources.ApplyResources(this.nameRadio, "nameRadio");
			this.nameRadio.Name = "nameRadio";
			this.nameRadio.UseVisualStyleBackColor = true;
			this.nameRadio.CheckedChanged += new EventHandler(this.nameRadio_CheckedChanged);
			// 
			// newNameTextBox
			// 
			resources.ApplyResources(this.newNameTextBox, "newNameTextBox");
			this.newNameTextBox.Name = "newNameTextBox";
			this.newNameTextBox.TextChanged += new EventHandler(this.newNameTextBox_TextChanged);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.CausesValidation = false;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// newNameLabel
			// 
			resources.ApplyResources(this.newNameLabel, "newNameLabel");
			this.newNameLabel.Name = "newNameLabel";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// warningPanel
			// 
			resources.ApplyResources(this.warningPanel, "warningPanel");
			this.warningPanel.Controls.Add(this.warningMessage);
			this.warningPanel.Controls.Add(this.warningIcon);
			this.warningPanel.Name = "warningPanel";
			// 
			// warningMessage
			// 
			resources.ApplyResources(this.warningMessage, "warningMessage");
			this.warningMessage.Name = "warningMessage";
			// 
			// warningIcon
			// 
			resources.ApplyResources(this.warningIcon, "warningIcon");
			this.warningIcon.Name = "warningIcon";
			this.warningIcon.TabStop = false;
			// 
			// ImportOptionsPrompt
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.warningPanel);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.newNameTextBox);
			this.Controls.Add(this.newNameLabel);
			this.Controls.Add(this.nameRadio);
			this.Controls.Add(this.replaceRadio);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportOptionsPrompt";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new EventHandler(this.ImportOptionsPrompt_Load);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.warningPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.warningIcon)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
	
}
