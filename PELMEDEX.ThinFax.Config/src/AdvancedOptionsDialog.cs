/*
 * Modal editor for advanced fax settings: page header, station ID, device group, maximum
 * transmission speed, resend retries and delay, and language pack. The constructor builds the
 * controls, then fills the device group list from ConfigurationManager, the speed list from a
 * fixed set and the language combo from the registry path and the current document language. The
 * public properties convert between control state and plain values, and their setters depend on
 * those lists already being filled. The resend checkbox, both spinners and Retries share state.
 * When no language pack is installed, a warning is shown and the dialog is made taller.
 */
using System;
using System.Windows.Forms;
using PELMEDEX.ThinFax.Desktop;
using PELMEDEX.ThinFax.Config.Properties;
using PELMEDEX.Client.Common.UI.Configuration;

namespace PELMEDEX.ThinFax.Config
{
	/// <summary>
	/// Modal settings dialog. Callers set the properties before showing it and read them back after
	/// OK.
	/// </summary>
	public class AdvancedOptionsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Passed to the language combo's Fill together with the current language.
		/// </summary>
		const string _registryPath = @"SOFTWARE\Interactive Intelligence\InteractionFax\1.0\Languages";
		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private DividerPanel _buttonPanel;
		private System.Windows.Forms.Button _helpButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.Button _okButton;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ComboBox _speedCombo;
		private System.Windows.Forms.ComboBox _deviceGroupCombo;
		private System.Windows.Forms.TextBox _stationID;
		private System.Windows.Forms.TextBox _headerText;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.CheckBox _resendFaxes;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.NumericUpDown _retriesSpinner;
		private System.Windows.Forms.NumericUpDown _retryDelaySpinner;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.PictureBox pcbxLang;
		private System.Windows.Forms.Label lblLanguage;
		private System.Windows.Forms.Label label6;
		private InstalledLanguagesComboBox _languagesCombo;
		private System.Windows.Forms.PictureBox picWarning;
		private System.Windows.Forms.Label lblWarningMessage;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AdvancedOptionsDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The combos exist only after InitializeComponent. The device group list replaces the
			// single item the designer added.
			PopulateDeviceGroups();
			// The speed list is fixed at 0, 14400, 9600 and 4800, so MaxTransmissionRate can be
			// set as soon as the constructor returns.
			PopulateTransmissionSpeeds();
			// Reads ConnManager.DocSettings.Language while the dialog is being constructed, so
			// those settings must be available before the dialog is created.
			PopulateLanguages();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedOptionsDialog));
          this.label3 = new System.Windows.Forms.Label();
          this.label5 = new System.Windows.Forms.Label();
          this.label7 = new System.Windows.Forms.Label();
          this.label8 = new System.Windows.Forms.Label();
          this.label9 = new System.Windows.Forms.Label();
          this.label10 = new System.Windows.Forms.Label();
          this._speedCombo = new System.Windows.Forms.ComboBox();
          this._stationID = new System.Windows.Forms.TextBox();
          this._deviceGroupCombo = new System.Windows.Forms.ComboBox();
          this._headerText = new System.Windows.Forms.TextBox();
          this._buttonPanel = new PELMEDEX.ThinFax.Config.DividerPanel();
          this._helpButton = new System.Windows.Forms.Button();
          this._cancelButton = new System.Windows.Forms.Button();
          this._okButton = new System.Windows.Forms.Button();
          this.pictureBox1 = new System.Windows.Forms.PictureBox();
          this.pictureBox3 = new System.Windows.Forms.PictureBox();
          this._resendFaxes = new System.Windows.Forms.CheckBox();
          this.label2 = new System.Windows.Forms.Label();
          this.label11 = new System.Windows.Forms.Label();
          this.label12 = new System.Windows.Forms.Label();
          this.label13 = new System.Windows.Forms.Label();
          this._retriesSpinner = new System.Windows.Forms.NumericUpDown();
          this._retryDelaySpinner = new System.Windows.Forms.NumericUpDown();
          this.label14 = new System.Windows.Forms.Label();
          this.pcbxLang = new System.Windows.Forms.PictureBox();
          this.lblLanguage = new System.Windows.Forms.Label();
          this.label6 = new System.Windows.Forms.Label();
          this._languagesCombo = new PELMEDEX.Client.Common.UI.Configuration.InstalledLanguagesComboBox();
          this.picWarning = new System.Windows.Forms.PictureBox();
          this.lblWarningMessage = new System.Windows.Forms.Label();
          this._buttonPanel.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this._retriesSpinner)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this._retryDelaySpinner)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.pcbxLang)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
          this.SuspendLayout();
          // 
          // label3
          // 
          resources.ApplyResources(this.label3, "label3");
          this.label3.Name = "label3";
          // 
          // label5
          // 
          resources.ApplyResources(this.label5, "label5");
          this.label5.Name = "label5";
          // 
          // label7
          // 
          resources.ApplyResources(this.label7, "label7");
          this.label7.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
          this.label7.Name = "label7";
          // 
          // label8
          // 
          resources.ApplyResources(this.label8, "label8");
          this.label8.Name = "label8";
          // 
          // label9
          // 
          resources.ApplyResources(this.label9, "label9");
          this.label9.Name = "label9";
          // 
          // label10
          // 
          resources.ApplyResources(this.label10, "label10");
          this.label10.Name = "label10";
          // 
          // _speedCombo
          // 
          this._speedCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
          resources.ApplyResources(this._speedCombo, "_speedCombo");
          this._speedCombo.Name = "_speedCombo";
          // 
          // _stationID
          // 
          resources.ApplyResources(this._stationID, "_stationID");
          this._stationID.Name = "_stationID";
          // 
          // _deviceGroupCombo
          // 
          this._deviceGroupCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
          resources.ApplyResources(this._deviceGroupCombo, "_deviceGroupCombo");
          this._deviceGroupCombo.Items.AddRange(new object[] {
            resources.GetString("_deviceGroupCombo.Items")});
          this._deviceGroupCombo.Name = "_deviceGroupCombo";
          // 
          // _headerText
          // 
          resources.ApplyResources(this._headerText, "_headerText");
          this._headerText.Name = "_headerText";
          // 
          // _buttonPanel
          // 
          this._buttonPanel.BorderSide = System.Windows.Forms.Border3DSide.Top;
          this._buttonPanel.Controls.Add(this._helpButton);
          this._buttonPanel.Controls.Add(this._cancelButton);
          this._buttonPanel.Controls.Add(this._okButton);
          resources.ApplyResources(this._buttonPanel, "_buttonPanel");
          this._buttonPanel.Name = "_buttonPanel";
          // 
          // _helpButton
          // 
          resources.ApplyResources(this._helpButton, "_helpButton");
          this._helpButton.Name = "_helpButton";
          this._helpButton.Click += new System.EventHandler(this._helpButton_Click);
          // 
          // _cancelButton
          // 
          resources.ApplyResources(this._cancelButton, "_cancelButton");
          this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
          this._cancelButton.Name = "_cancelButton";
          // 
          // _okButton
          // 
          resources.ApplyResources(this._okButton, "_okButton");
          this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
          this._okButton.Name = "_okButton";
          // 
          // pictureBox1
          // 
          resources.ApplyResources(this.pictureBox1, "pictureBox1");
          this.pictureBox1.Name = "pictureBox1";
          this.pictureBox1.TabStop = false;
          // 
          // pictureBox3
          // 
          resources.ApplyResources(this.pictureBox3, "pictureBox3");
          this.pictureBox3.Name = "pictureBox3";
          this.pictureBox3.TabStop = false;
          // 
          // _resendFaxes
          // 
          this._resendFaxes.Checked = true;
          this._resendFaxes.CheckState = System.Windows.Forms.CheckState.Checked;
          resources.ApplyResources(this._resendFaxes, "_resendFaxes");
          this._resendFaxes.Name = "_resendFaxes";
          this._resendFaxes.CheckedChanged += new System.EventHandler(this._resendFaxes_CheckedChanged);
          // 
          // label2
          // 
          resources.ApplyResources(this.label2, "label2");
          this.label2.Name = "label2";
          // 
          // label11
          // 
          resources.ApplyResources(this.label11, "label11");
          this.label11.Name = "label11";
          // 
          // label12
          // 
          resources.ApplyResources(this.label12, "label12");
          this.label12.Name = "label12";
          // 
          // label13
          // 
          resources.ApplyResources(this.label13, "label13");
          this.label13.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
          this.label13.Name = "label13";
          // 
          // _retriesSpinner
          // 
          resources.ApplyResources(this._retriesSpinner, "_retriesSpinner");
          this._retriesSpinner.Maximum = new decimal(new int[] {
            12,
            0,
            0,
            0});
          this._retriesSpinner.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
          this._retriesSpinner.Name = "_retriesSpinner";
          this._retriesSpinner.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
          // 
          // _retryDelaySpinner
          // 
          this._retryDelaySpinner.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
          resources.ApplyResources(this._retryDelaySpinner, "_retryDelaySpinner");
          this._retryDelaySpinner.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
          this._retryDelaySpinner.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
          this._retryDelaySpinner.Name = "_retryDelaySpinner";
          this._retryDelaySpinner.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
          // 
          // label14
          // 
          resources.ApplyResources(this.label14, "label14");
          this.label14.Name = "label14";
          // 
          // pcbxLang
          // 
          resources.ApplyResources(this.pcbxLang, "pcbxLang");
          this.pcbxLang.InitialImage = null;
          this.pcbxLang.Name = "pcbxLang";
          this.pcbxLang.TabStop = false;
          // 
          // lblLanguage
          // 
          resources.ApplyResources(this.lblLanguage, "lblLanguage");
          this.lblLanguage.Name = "lblLanguage";
          // 
          // label6
          // 
          resources.ApplyResources(this.label6, "label6");
          this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
          this.label6.Name = "label6";
          // 
          // _languagesCombo
          // 
          this._languagesCombo.FormattingEnabled = true;
          resources.ApplyResources(this._languagesCombo, "_languagesCombo");
          this._languagesCombo.Name = "_languagesCombo";
          // 
          // picWarning
          // 
          resources.ApplyResources(this.picWarning, "picWarning");
          this.picWarning.Name = "picWarning";
          this.picWarning.TabStop = false;
          // 
          // lblWarningMessage
          // 
          resources.ApplyResources(this.lblWarningMessage, "lblWarningMessage");
          this.lblWarningMessage.Name = "lblWarningMessage";
          // 
          // AdvancedOptionsDialog
          // 
          this.AcceptButton = this._okButton;
          resources.ApplyResources(this, "$this");
          this.CancelButton = this._cancelButton;
          this.ControlBox = false;
          this.Controls.Add(this.lblWarningMessage);
          this.Controls.Add(this.picWarning);
          this.Controls.Add(this._languagesCombo);
          this.Controls.Add(this.label14);
          this.Controls.Add(this.pcbxLang);
          this.Controls.Add(this.lblLanguage);
          this.Controls.Add(this.label6);
          this.Controls.Add(this._retryDelaySpinner);
          this.Controls.Add(this._retriesSpinner);
          this.Controls.Add(this.pictureBox3);
          this.Controls.Add(this._resendFaxes);
          this.Controls.Add(this.label12);
          this.Controls.Add(this._headerText);
          this.Controls.Add(this._stationID);
          this.Controls.Add(this.label5);
          this.Controls.Add(this.label2);
          this.Controls.Add(this.label11);
          this.Controls.Add(this.label13);
          this.Controls.Add(this.pictureBox1);
          this.Controls.Add(this._buttonPanel);
          this.Controls.Add(this._deviceGroupCombo);
          this.Controls.Add(this._speedCombo);
          this.Controls.Add(this.label10);
          this.Controls.Add(this.label9);
          this.Controls.Add(this.label8);
          this.Controls.Add(this.label7);
          this.Controls.Add(this.label3);
          this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
          this.MaximizeBox = false;
          this.MinimizeBox = false;
          this.Name = "AdvancedOptionsDialog";
          this.ShowInTaskbar = false;
          this._buttonPanel.ResumeLayout(false);
          ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this._retriesSpinner)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this._retryDelaySpinner)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.pcbxLang)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
          this.ResumeLayout(false);
          this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Each call rebuilds the list from the current fax groups and selects the first entry.
		/// When there are no groups, nothing is selected and DeviceGroup returns "*".
		/// </summary>
		private void PopulateDeviceGroups()
		{
			_deviceGroupCombo.Items.Clear();

			foreach ( string faxGroup in ConfigurationManager.Instance.FaxGroups )
			{
				// Only display text is stored, so DeviceGroup returns the default group as the
				// localized string, not as "<Default Fax Group>".
				_deviceGroupCombo.Items.Add( GetLocalizedFaxGroup(faxGroup) );
			}

			// An empty list has no index 0, and setting SelectedIndex to 0 on it would throw
			// ArgumentOutOfRangeException.
			if ( _deviceGroupCombo.Items.Count > 0 )
			{
				_deviceGroupCombo.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// The match ignores case, so "&lt;default fax group&gt;" is also replaced by the localized
		/// text. Any other name is returned unchanged.
		/// </summary>
		private string GetLocalizedFaxGroup(string faxGroup)
		{
			if (string.Equals(faxGroup, "<Default Fax Group>", StringComparison.OrdinalIgnoreCase))
				return Strings.DEFAULT_FAX_GROUP;

			return faxGroup;
		}

		private void SetSelectedDeviceGroup(string deviceGroup)
		{
			// A name not in the list selects the first entry. FindStringExact ignores case.
			int position = _deviceGroupCombo.FindStringExact(deviceGroup);
			if ( position == -1 ) position = 0;

			// When the list is empty, FindStringExact returns -1 and position becomes 0. That is
			// still out of range, so no selection is made.
			if ( _deviceGroupCombo.Items.Count > 0 )
			{
				_deviceGroupCombo.SelectedIndex = position;
			}
		}

		private void PopulateTransmissionSpeeds()
		{
			_speedCombo.Items.Clear();
			// Speed 0 stands for best speed; the others are bits per second.
			_speedCombo.Items.Add ( new SpeedComboBoxItem(Strings.BEST_SPEED, 0) );
			_speedCombo.Items.Add ( new SpeedComboBoxItem("14400", 14400 ) );
			_speedCombo.Items.Add ( new SpeedComboBoxItem("9600", 9600 ) );
			_speedCombo.Items.Add ( new SpeedComboBoxItem("4800", 4800 ) );
			_speedCombo.SelectedIndex = 0;
		}

        private void PopulateLanguages()
		{			
			// The combo receives both the registry path and the current language. Its Enabled
			// state after this call is the only thing the rest of the dialog checks.
			_languagesCombo.Fill( _registryPath, ThinFax.Desktop.ConnManager.DocSettings.Language );

			if ( !_languagesCombo.Enabled )
			{
				TraceTopics.Config.verbose("No language packs were installed");
				picWarning.Visible = true;
				lblWarningMessage.Text = Strings.LANGUAGES_WARNING;
				lblWarningMessage.Visible = true;
				
				// With no language packs the warning is shown, and the dialog grows by the button
				// panel's height to make room, with the panel moved to the old bottom.
				_buttonPanel.Location = new System.Drawing.Point(0, ClientSize.Height);
				// The panel was moved using the old height, so the move must come before this
				// resize. For example, with a 300-pixel-high client area and a 40-pixel panel, the
				// panel is placed at y 300 and the client area grows to 340.
				ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + _buttonPanel.Height);
			}
			else
			{
				TraceTopics.Config.verbose("Some language packs are installed");
				picWarning.Visible = false;
				lblWarningMessage.Visible = false;
			}
		}

		private void SetSelectedSpeed ( int speed )
		{
			// fastest is the default
			int index = 0;

			// A speed not in the list falls back to index 0, which is best speed.
			foreach ( SpeedComboBoxItem item in _speedCombo.Items )
			{
				if ( item.Speed == speed )
				{
					// Items are compared by their Speed value, and the first match ends the
					// search. Every speed in the list is distinct, so at most one item can match.
					index = _speedCombo.Items.IndexOf(item);
					break;
				}
			}

			_speedCombo.SelectedIndex = index;
		}

		private void _resendFaxes_CheckedChanged(object sender, System.EventArgs e)
		{
			// The spinners follow the checkbox. The designer starts it checked, so the spinners
			// start enabled.
			_retriesSpinner.Enabled = ((CheckBox)sender).Checked;
			// Both spinners read the same checkbox state. The Retries getter also checks that
			// state, whether or not the spinners are enabled.
			_retryDelaySpinner.Enabled = ((CheckBox)sender).Checked;
		}

		/// <summary>
		/// Contains an item which we display on the Speed Combo, including its speed (baud rate).
		/// </summary>
		private class SpeedComboBoxItem
		{
			string _Id;
			int _Speed;

			public SpeedComboBoxItem(string Id, int speed)
			{
				// The Id is the text shown in the combo through ToString, so it can't be null.
				if (Id == null) 
				{
					throw new ArgumentNullException("Id");
				}

				_Id = Id;
				_Speed = speed;
			}

			public int Speed 
			{
				get
				{
					return _Speed;
				}
			}

			public string Id 
			{
				get 
				{
					return _Id;
				}
			}

			public override string ToString()
			{
				return( _Id );
			}
		};

		/// <summary>
		/// Passes the topic path for this dialog to PrimeForm.ShowHelp. Cancel and OK close the
		/// dialog through their DialogResult, so no handler is needed for them.
		/// </summary>
		private void _helpButton_Click(object sender, System.EventArgs e)
		{
			PrimeForm.ShowHelp("/hidd_Setting_Advanced_Options.htm");			
		}

		#region public properties
		/// <summary>
		/// Plain pass-through to the header text box, with no trimming or validation.
		/// </summary>
		public string PageHeader
		{
			get
			{
				return this._headerText.Text;
			}
			set
			{
				this._headerText.Text = value;
			}
		}

		public int Retries
		{
			get
			{
				// Unchecked resend always reports 0 retries, whatever the spinner shows.
				if (!_resendFaxes.Checked) return 0;

				return Convert.ToInt32(_retriesSpinner.Value);
			}
			set
			{
				// A value below the minimum of 1, for example 0, turns resend off and leaves the
				// spinner as it is. Values above 12 throw ArgumentOutOfRangeException from the
				// spinner.
				if (value < _retriesSpinner.Minimum )
				{
					_resendFaxes.Checked = false;
				}
				else
				{
					// This branch leaves the checkbox unchanged. For example, after Retries = 0
					// and then Retries = 3, the spinner shows 3 but the getter returns 0 until the
					// box is checked again.
					_retriesSpinner.Value = value;
				}
			}
		}

		public int RetryDelay
		{
			get
			{
				return Convert.ToInt32(_retryDelaySpinner.Value);
			}
			set
			{
				// Values at or below 5 are clamped to 5, and values above 300 throw from the
				// spinner. The getter reports the delay even when resend is off.
				if (value > _retryDelaySpinner.Minimum )
				{
					// For example, RetryDelay = 60 sets 60, while both RetryDelay = 5 and
					// RetryDelay = 0 end at 5.
					_retryDelaySpinner.Value = value;
				}
				else
				{
					_retryDelaySpinner.Value = _retryDelaySpinner.Minimum;
				}
			}
		}

		public string DeviceGroup
		{
			get
			{
				// "*" is returned only when nothing is selected, which means the fax group list is
				// empty.
				string rtnDG = "*";
				// The "*" default is returned only when SelectedIndex is -1. PopulateDeviceGroups
				// selects index 0 whenever there are any groups.
				if ( _deviceGroupCombo.SelectedIndex >= 0 )
				{
					rtnDG = _deviceGroupCombo.SelectedItem.ToString();
				}

				return rtnDG;
			}
			set
			{
				SetSelectedDeviceGroup(value);
			}
		}

		public string StationId
		{
			get
			{
				return _stationID.Text;
			}
			set
			{
				_stationID.Text = value;
			}
		}

		public int MaxTransmissionRate
		{
			get
			{
				// return zero if we do not yet have a selection; this will cause 'fastest' to be applied.
				int rtnSpeed = 0;
				if ( _speedCombo.SelectedIndex >= 0 )
				{
					// Only SpeedComboBoxItem instances are ever added, so this cast always
					// succeeds.
					SpeedComboBoxItem item = _speedCombo.SelectedItem as SpeedComboBoxItem;
					rtnSpeed = item.Speed;
				}

				return rtnSpeed;
			}
			set
			{
				// A speed not in the list selects best speed. For example, setting 2400 reads back
				// as 0.
				SetSelectedSpeed (value);
			}
		}

		/// <summary>
		/// Name of the language pack the user has selected.
		/// </summary>
		public System.Globalization.CultureInfo Language
		{
			get
			{
				return _languagesCombo.SelectedCulture;
			}
			set
			{
				// The setter writes SelectedItem, while the getter reads SelectedCulture from the
				// same combo.
				_languagesCombo.SelectedItem = value;
			}
		}

		/// <summary>
		/// Are any language packs installed at all?
		/// </summary>
		public bool LanguagePacks
		{
			// Filled once in the constructor, so this value stays the same for the life of the
			// dialog.
			get
			{
				// The combo's Enabled state after Fill is the signal for installed packs, the same
				// one PopulateLanguages uses.
				return _languagesCombo.Enabled;
			}
		}
		#endregion public properties
	}
}
