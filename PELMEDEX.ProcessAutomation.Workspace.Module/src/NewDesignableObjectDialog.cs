using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.Windows.Forms;

namespace PELMEDEX.ProcessAutomation.Workspace
{
	/// <summary>
	/// The dialog used for creating a new or editing an existing Designable object.
	/// </summary>
	public class NewDesignableObjectDialog : Form
	{
		/// <summary>
		/// One shared environment instance is used by every dialog.
		/// </summary>
		private static readonly IProcessAutomationEnvironment ProcessAutomationEnvironment = PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.GetInstance();

		private readonly IDesignableObjectList _parentList;
		private IRevisionedDesignableObject _templateObject;
		private readonly UserControl _customControl;
		private NameCheckDelgate _nameCheck = null;
		private bool _descriptionRequired = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="NewDesignableObjectDialog"/> using the given settings.
		/// </summary>
		/// <param name="parentList">The <see cref="IDesignableObjectList"/> that the <see cref="IDesignableObject"/> will be created for.</param>
		/// <param name="text">The general text of the dialog to show in the title bar.</param>
		/// <param name="icon">The <see cref="Icon"/> for the title bar.</param>
		/// <param name="customControl">A custom control to use in the form.</param>
		private NewDesignableObjectDialog(IDesignableObjectList parentList, string text, Icon icon, UserControl customControl)
		{
			InitializeComponent();
			_errorProvider.SetCommonErrorIcon();
			// The session belongs to a process-wide instance that outlives this dialog. The
			// handler is removed in FormClosing and again in Dispose, so a dialog that is never
			// shown is still detached.
			ProcessAutomationEnvironment.Session.ConnectionStateChanged += ConnectionStateChanged;
			
			_parentList = parentList;
			Text = text;
			Icon = icon;
			_customControl = customControl;

			if (_customControl == null)
			{
				// Remove the custom panel if there is no custom control
				int previousHeight = _customPanel.Height;
				// Without a custom control the panel is removed and disposed, and the form shrinks
				// by its height so no empty gap is left. _customPanel is null from here on, so
				// later code must not touch it.
				Controls.Remove(_customPanel);
				_customPanel.Dispose();
				_customPanel = null;
				Height -= previousHeight;
			}

			else
			{
				// Grow the form if the control's size is larger than the custom panel's size
				int heightDifference = _customControl.Height - _customPanel.Height;
				int widthDifference = _customControl.Width - _customPanel.Width;
				
				// heightDifference can be negative, so the panel and form shrink as well as grow
				// to fit the control. For example, a 120 px control in an 80 px panel adds 40 px
				// to both.
				_customPanel.Height += heightDifference;
				Height += heightDifference;

				// Width only ever grows, so a narrower control keeps the form's designed width.
				if (widthDifference > 0)
				{
					Width += widthDifference;
				}

				_customPanel.Controls.Add(_customControl);

				// Update button when valid changes
				IValidity validity = _customControl as IValidity;
				// Only controls that implement IValidity can block OK; any other control is
				// treated as always valid.
				if (validity != null)
				{
					validity.PropertyChanged += CustomControl_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// The template object to shadow.
		/// </summary>
		public IRevisionedDesignableObject TemplateObject
		{
			get { return _templateObject; }
		}

		void ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			// Only the Down state closes the dialog; other state changes are ignored.
			if (e.State == ConnectionState.Down)
			{
				// Closing raises FormClosing, which detaches this handler.
				Close();
			}
		}
		
		protected override void OnShown(EventArgs e)
		{
			// Focus goes to the name box, since the name is the required input.
			_textBoxName.Focus();
			base.OnShown(e);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NewDesignableObjectDialog"/> using the given settings.
		/// </summary>
		/// <param name="designableObjectDefinition">The <see cref="IDesignableObjectDefinition"/> that the <see cref="IDesignableObject"/> will be created for.</param>
		/// <param name="parent">The parent <see cref="IDesignableObjectList"/> that the <see cref="IDesignableObject"/> will be created in.</param>
		public NewDesignableObjectDialog(IDesignableObjectDefinition designableObjectDefinition, IDesignableObjectList parent)
			: this(parent, string.Format(Properties.Resources.Object_New, designableObjectDefinition.DisplayTypeName), designableObjectDefinition.ImageContainer.Icon16, null)
		{
		}

		public NewDesignableObjectDialog(IDesignableObject designableObject)
			: this(designableObject.Parent, string.Format(Properties.Resources.Object_Edit, designableObject.Definition.DisplayTypeName), designableObject.Definition.ImageContainer.Icon16, null)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="NewDesignableObjectDialog"/> using the given settings.
        /// </summary>
        /// <param name="designableObjectDefinition">The <see cref="IDesignableObjectDefinition"/> that the <see cref="IDesignableObject"/> will be created for.</param>
        /// <param name="parent">The parent <see cref="IDesignableObjectList"/> that the <see cref="IDesignableObject"/> will be created in.</param>
        /// <param name="customControl">A custom control to use in the form.</param>
		public NewDesignableObjectDialog(IDesignableObjectDefinition designableObjectDefinition, IDesignableObjectList parent, UserControl customControl)
			: this(parent, string.Format(Properties.Resources.Object_New, designableObjectDefinition.DisplayTypeName), designableObjectDefinition.ImageContainer.Icon16, customControl)
		{
		}

		/// <summary>
		/// The name of the new designable Object.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return _textBoxName.Text;
			}
			set
			{
				_textBoxName.Text = value;
			}
		}

		/// <summary>
		/// A delegate used to check if the new Designable name is valid.
		/// </summary>
		public NameCheckDelgate IsNameValidDelegate
		{
			get
			{
				return _nameCheck;
			}
			set
			{
				_nameCheck = value;
			}
		}

		/// <summary>
		/// The description of the new Designable Object.
		/// </summary>
		public string Description
		{
			get
			{
				return _textBoxDescription.Text;
			}
			set
			{
				_textBoxDescription.Text = value;
			}
		}

		/// <summary>
		/// Whether the description is required to save.
		/// </summary>
		public bool DescriptionRequired
		{
			get
			{
				return _descriptionRequired;
			}
			set
			{
				_descriptionRequired = value;
			}
		}

		/// <summary>
		/// The custom control of the form.
		/// </summary>
		public UserControl CustomControl
		{
			get { return _customControl; }
		}

		private void OnDescriptionChanged(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void OnNameChanged(object sender, EventArgs e)
		{
			UpdateOkButton();
		}

		private void UpdateOkButton()
		{
			bool allValid = true;

			// Update name status
			if (string.IsNullOrEmpty(_textBoxName.Text.Trim()))
			{
				allValid = false;
			}

			// Update description status
			if (DescriptionRequired && string.IsNullOrEmpty(_textBoxDescription.Text.Trim()))
			{
				allValid = false;
			}

			// Update custom control status
			IValidity customControlValidity = _customControl as IValidity;
			if (customControlValidity != null && !customControlValidity.IsValid)
			{
				allValid = false;
			}

			// Update button state
			_StandardOKButton.Enabled = allValid;
		}

		private void OnOk(object sender, EventArgs e)
		{
			// Both fields are trimmed before validation so the checked and stored values match.
			// This also rewrites the text boxes and raises TextChanged, which updates the OK
			// button.
			DisplayName = DisplayName.Trim();
			Description = Description.Trim();
			string errorMessage = null;

			// Basic validation name is handled by parent list
			if (_parentList != null)
			{
				NameValidationError nameValidationError;
				_parentList.IsValidName(DisplayName, out nameValidationError, out errorMessage);
			}

			// Extended validation name handled by inheritor
			if (string.IsNullOrEmpty(errorMessage) && _nameCheck != null)
			{
				errorMessage = _nameCheck(DisplayName);
			}

			if (!string.IsNullOrEmpty(errorMessage))
			{
				MessageBoxHelper.SafeShowErrorMessageBox(errorMessage, this);
				// The error icon is placed next to the name label and stays there after the
				// message box is dismissed.
				_errorProvider.SetError(_nameLabel, errorMessage);
			}
			else
			{
				// The designer gives the OK button no DialogResult, so the dialog stays open on a
				// validation error and closes only here.
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		void CustomControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only changes to IsValid affect the OK button; other property notifications are
				// ignored.
				case "IsValid":
					UpdateOkButton();
					break;
			}
		}

		void NewDesignableObjectDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Detaching here stops a closed dialog from reacting to connection changes before it
			// is disposed. Removing the handler again in Dispose has no effect.
			ProcessAutomationEnvironment.Session.ConnectionStateChanged -= ConnectionStateChanged;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">Whether to dispose the managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IValidity validity = _customControl as IValidity;
				if (validity != null)
				{
					// This unhooks the custom control, because the dialog does not own it and it
					// may outlive the dialog.
					validity.PropertyChanged -= CustomControl_PropertyChanged;
				}

				ProcessAutomationEnvironment.Session.ConnectionStateChanged -= ConnectionStateChanged;

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewDesignableObjectDialog));
			this.buttonPanel1 = new ButtonPanel();
			this._StandardOKButton = new ButtonPanelButton();
			this._StandardCancelButton = new ButtonPanelButton();
			this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this._standardPanel = new System.Windows.Forms.Panel();
			this._textBoxName = new System.Windows.Forms.TextBox();
			this._nameLabel = new System.Windows.Forms.Label();
			this._textBoxDescription = new System.Windows.Forms.TextBox();
			this._descriptionLabel = new System.Windows.Forms.Label();
			this._customPanel = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
			this._standardPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonPanel1
			// 
			this.buttonPanel1.Buttons.Add(this._StandardOKButton);
			this.buttonPanel1.Buttons.Add(this._StandardCancelButton);
			resources.ApplyResources(this.buttonPanel1, "buttonPanel1");
			this.buttonPanel1.Name = "buttonPanel1";
			// 
			// _StandardOKButton
			// 
			this._StandardOKButton.AbsolutePosition = 0;
			resources.ApplyResources(this._StandardOKButton, "_StandardOKButton");
			this._StandardOKButton.Name = "_StandardOKButton";
			this._StandardOKButton.Click += new System.EventHandler(this.OnOk);
			// 
			// _StandardCancelButton
			// 
			this._StandardCancelButton.AbsolutePosition = 2;
			this._StandardCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this._StandardCancelButton, "_StandardCancelButton");
			this._StandardCancelButton.Name = "_StandardCancelButton";
			// 
			// _errorProvider
			// 
			this._errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this._errorProvider.ContainerControl = this;
			// 
			// _standardPanel
			// 
			this._standardPanel.Controls.Add(this._textBoxName);
			this._standardPanel.Controls.Add(this._nameLabel);
			this._standardPanel.Controls.Add(this._textBoxDescription);
			this._standardPanel.Controls.Add(this._descriptionLabel);
			resources.ApplyResources(this._standardPanel, "_standardPanel");
			this._standardPanel.Name = "_standardPanel";
			// 
			// _textBoxName
			// 
			this._textBoxName.AcceptsReturn = true;
			resources.ApplyResources(this._textBoxName, "_textBoxName");
			this._textBoxName.Name = "_textBoxName";
			this._textBoxName.TextChanged += new System.EventHandler(this.OnNameChanged);
			// 
			// _nameLabel
			// 
			resources.ApplyResources(this._nameLabel, "_nameLabel");
			this._nameLabel.Name = "_nameLabel";
			// 
			// _textBoxDescription
			// 
			resources.ApplyResources(this._textBoxDescription, "_textBoxDescription");
			this._textBoxDescription.Name = "_textBoxDescription";
			this._textBoxDescription.TextChanged += new System.EventHandler(this.OnDescriptionChanged);
			// 
			// _descriptionLabel
			// 
			resources.ApplyResources(this._descriptionLabel, "_descriptionLabel");
			this._descriptionLabel.Name = "_descriptionLabel";
			// 
			// _customPanel
			// 
			resources.ApplyResources(this._customPanel, "_customPanel");
			this._customPanel.Name = "_customPanel";
			// 
			// NewDesignableObjectDialog
			// 
			this.AcceptButton = this._StandardOKButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._StandardCancelButton;
			this.Controls.Add(this._standardPanel);
			this.Controls.Add(this._customPanel);
			this.Controls.Add(this.buttonPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewDesignableObjectDialog";
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewDesignableObjectDialog_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.buttonPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
			this._standardPanel.ResumeLayout(false);
			this._standardPanel.PerformLayout();
			this.ResumeLayout(false);

		}

		#region Controls
		private System.ComponentModel.IContainer components = null;
		private ButtonPanel buttonPanel1;
		private ErrorProvider _errorProvider;
		private ButtonPanelButton _StandardOKButton;
		private ButtonPanelButton _StandardCancelButton;
		private Panel _standardPanel;
		private TextBox _textBoxName;
		private Label _nameLabel;
		private TextBox _textBoxDescription;
		private Label _descriptionLabel;
		private Panel _customPanel;
		#endregion

		/// <summary>
		/// A delegate used to test if the name is valid.
		/// </summary>
		/// <param name="name">The name of the object to test.</param>
		public delegate string NameCheckDelgate(string name);
	}
}
