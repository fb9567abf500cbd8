/*
 * A modal dialog that gathers a name, a description, an optional license suffix and a 32x32 image
 * for exporting a workspace member as a template, and exposes them through read-only properties
 * once it closes. Every input handler ends in UpdateOkButton, which recomputes whether OK may be
 * pressed. Images go through GetImage, which tries icon formats, then other image formats, and
 * scales the result to fit 32x32. _customImage owns the current bitmap and is disposed whenever it
 * is replaced. The constructor subscribes to the session's connection state, the form cancels
 * itself when the connection goes down, and Dispose unsubscribes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.Cafe.Interface.Session;
using PELMEDEX.Windows.Controls;
using PELMEDEX.ProcessAutomation.Help;

using PELMEDEX.Client.Resources;

using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public partial class ExportTemplateForm : Form
    {
        // This isn't exactly what the final user-visible string should be, but it's good
        // enough for Process Automation WS 3.0.
        private const string TEMPLATE_LICENSE_ROOT = "I3_FEATURE_TEMPLATE_";

        /// <summary>
        /// Bitmap owned by this form and shown in imagePictureBox. Whoever replaces it disposes the
        /// old one first, and Dispose releases the last one. TemplateImage returns this field
        /// directly, so null here keeps OK disabled.
        /// </summary>
        Image _customImage;
        /// <summary>
        /// The member being exported; only the constructor reads it, to seed the fields.
        /// </summary>
        IWorkspaceMember _member;

        #region Constructors

        /// <summary>
        /// Subscribes to the session before the controls are built, so Dispose must run to detach
        /// the handler again.
        /// </summary>
        public ExportTemplateForm(IWorkspaceMember member)
        {
            Guard.ArgumentNotNull(member, "member");

            ProcessAutomationEnvironment.GetInstance().Session.ConnectionStateChanged += ConnectionStateChanged;

            this._member = member;

            InitializeComponent();

            // The title loaded from resources is used as a format string, with the member name as
            // its first argument.
            this.Text = String.Format(this.Text, member.Name);

            this.nameTextBox.Text = member.Name;
            this.descriptionTextBox.Text = member.Description;

            this.nameTextBox.SelectAll();
            this.nameTextBox.Focus();

            // An existing required license marks the member as already licensed. The first
            // TEMPLATE_LICENSE_ROOT.Length (20) characters are dropped and the rest is shown, e.g.
            // I3_FEATURE_TEMPLATE_ABC (23 characters) shows ABC, and both license controls are
            // locked.
            if (!string.IsNullOrEmpty(member.RevisionedDesignableObject.ICRequirements.RequiredLicenseNoValidation))
            {
                if (member.RevisionedDesignableObject.ICRequirements.RequiredLicenseNoValidation.Length > TEMPLATE_LICENSE_ROOT.Length)
                {
                    // Checking the box raises licenseCheckbox_CheckStateChanged, which enables the
                    // text box and label, so the disabling below must come after this line.
                    this.licenseCheckbox.CheckState = CheckState.Checked;
                    // If there's a license, this code requires that it start with TEMPLATE_LICENSE_ROOT.
                    // This is kind of dumb, but the license root exists, but is not even remotely exposed to the user as token.
                    // Parsing the string without sanity checks would be a bad practice.
                    this.licenseTextBox.Text = member.RevisionedDesignableObject.ICRequirements.RequiredLicenseNoValidation.Substring(TEMPLATE_LICENSE_ROOT.Length);
                    this.licenseCheckbox.Enabled = false;
                    this.licenseTextBox.Enabled = false;

                    // The message is posted rather than shown from inside the constructor; the
                    // lambda ignores its parameter, so null is passed as the state.
                    UISyncContextResolver.Post((param) => MessageBoxHelper.SafeShowInfoMessageBox(
                        string.Format(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Info_Already_Licensed, member.Name), this), null);
                }
                else
                {
                    // A license of 20 characters or fewer is only traced: the checkbox stays
                    // unchecked and the user can still enter a suffix.
                    TraceTopics.Workspace.error("Flow has a required license, but it's not longer than the root.  This shouldn't have happened.");

                    // Don't complain to the user.  In this context, the root has no meaning to the user.
                    // This code is also only used internally.
                }
            }

            // If there's no good image already selected, use the default.
            this.SetDefaultImage();

            // Runs once here so OK starts disabled when the member's name or description is blank.
            UpdateOkButton();
        }

        /// <summary>
        /// Afterwards TemplateImage is always non-null. The picture box is cleared before the old
        /// image is released, so it never keeps a disposed image.
        /// </summary>
        private void SetDefaultImage()
        {
            if (null != this._customImage)
            {
                this._customImage.Dispose();
                this._customImage = null;

                this.imagePictureBox.Image = null;
            }

            // The icon is only needed to produce the bitmap, so it is disposed as soon as ToBitmap
            // returns.
            using (Icon icon = new Icon(PELMEDEX.Client.Resources.ProcessAutomation.General.Template.Icon32, 32, 32))
                this._customImage = icon.ToBitmap();
            this.imagePictureBox.Image = this._customImage;
        }

        #endregion

        /// <summary>
        /// Closing with Cancel when the session goes down keeps callers that check DialogResult
        /// from exporting without a connection; every other state is ignored.
        /// </summary>
        void ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State == ConnectionState.Down)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// Only an OK from the file dialog changes the image; cancelling leaves the current image
        /// in place.
        /// </summary>
        private void browseImage_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog f = new OpenFileDialog())
            {
                f.AddExtension = true;
                f.CheckPathExists = true;
                f.DereferenceLinks = true;
                f.ShowHelp = false;
                f.Title = PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Image_Title;
                f.ValidateNames = true;
                f.Filter = PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Image_Filter;

                if (f.ShowDialog() == DialogResult.OK)
                {
                    ChangeImage(f.FileName);
                }
            }
        }

        /// <summary>
        /// Recomputes the state from scratch each time, so any handler can call it in any order.
        /// Whitespace-only text counts as blank. With the license checked, a trimmed suffix such as
        /// ABC_1 passes, while A-B or A B fails the pattern.
        /// </summary>
        private void UpdateOkButton()
        {
            bool okEnabled = true;

            if (string.IsNullOrEmpty(this.nameTextBox.Text.Trim()))
            {
                okEnabled = false;
            }

            if (string.IsNullOrEmpty(this.descriptionTextBox.Text.Trim()))
            {
                okEnabled = false;
            }

            if (this.licenseCheckbox.Checked)
            {
                if (string.IsNullOrEmpty(this.licenseTextBox.Text.Trim()) ||
                    !IsValidLicenseSuffix(this.licenseTextBox.Text.Trim()))
                {
                    okEnabled = false;
                }
            }

            if (null == this.TemplateImage)
            {
                okEnabled = false;
            }

            this._StandardOKButton.Enabled = okEnabled;
        }

        private void nameTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateOkButton();
        }

        private void descriptionTextBox_TextChanged(object sender, EventArgs e)
        {
            UpdateOkButton();
        }

        /// <summary>
        /// Toggles the license controls and re-checks the OK button.
        /// </summary>
        private void licenseCheckbox_CheckStateChanged(object sender, EventArgs e)
        {
            // The label is toggled along with the box because it shows the sample license built
            // from the suffix.
            this.licenseTextBox.Enabled = this.licenseCheckbox.Checked;
            this.licenseLabel.Enabled = this.licenseCheckbox.Checked;
            UpdateOkButton();
        }

        /// <summary>
        /// Errors are checked in order, blank first and then the pattern; an empty string clears
        /// the icon. The text box upper-cases input, so typing abc gives ABC, and the sample label
        /// is refreshed even while the suffix is invalid.
        /// </summary>
        private void licenseTextBox_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.licenseTextBox.Text.Trim()))
            {
                this.licenseErrorProvider.SetError(this.licenseTextBox, PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Error_Blank_License);
            }
            else if (!IsValidLicenseSuffix(this.licenseTextBox.Text.Trim()))
            {
                this.licenseErrorProvider.SetError(this.licenseTextBox, PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Error_Invalid_License_Suffix);
            }
            else
            {
                this.licenseErrorProvider.SetError(this.licenseTextBox, "");
            }

            this.licenseLabel.Text = string.Format(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Sample_License, this.licenseTextBox.Text.Trim());

            UpdateOkButton();
        }

        /// <summary>
        /// Cancelling keeps focus in the text box until the suffix matches. An empty suffix also
        /// fails, because the pattern needs at least one character.
        /// </summary>
        private void licenseTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The validation is flawed, but the TemplateLicense property throws an exception if it encounters an error.
            // To test the conditions, something roughly compatible with the TemplateLicense property has to happen.
            // Try to keep things in sync.
            if (!IsValidLicenseSuffix(this.licenseTextBox.Text.Trim()))
            {
                e.Cancel = true;
                this.licenseErrorProvider.SetError(this.licenseTextBox, PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Error_Invalid_License_Suffix);
            }
        }

        /// <summary>
        /// Runs only when Validating did not cancel, so the error icon is cleared once the value is
        /// accepted.
        /// </summary>
        private void licenseTextBox_Validated(object sender, EventArgs e)
        {
            this.licenseErrorProvider.SetError(this.licenseTextBox, "");
        }

        /// <summary>
        /// The anchored pattern requires the whole string to be one or more ASCII letters, digits
        /// or underscores.
        /// </summary>
        bool IsValidLicenseSuffix(string text)
        {
            // NOTE: Keep this in sync with ManageWikiAttachmentsDlg's IsValidLicenseSuffix.
            return System.Text.RegularExpressions.Regex.IsMatch(text, "^[A-Za-z0-9_]+$");
        }

        #region Properties

        /// <summary>
        /// Returned untrimmed, even though UpdateOkButton judged blankness on the trimmed text.
        /// </summary>
        public string TemplateName
        {
            get { return this.nameTextBox.Text; }
        }

        public string TemplateDescription
        {
            get { return this.descriptionTextBox.Text; }
        }

        public Image TemplateImage
        {
            get { return _customImage; }
        }

        public bool IsTemplateLicensed
        {
            get { return this.licenseCheckbox.Checked; }
        }

        /// <summary>
        /// Null when the box is unchecked. Otherwise it is the root plus the trimmed suffix, e.g.
        /// ABC gives I3_FEATURE_TEMPLATE_ABC; a preloaded license is rebuilt the same way from the
        /// suffix shown.
        /// </summary>
        public string TemplateLicense
        {
            get
            {
                if (!IsTemplateLicensed)
                {
                    return null;
                }

                return TEMPLATE_LICENSE_ROOT + this.licenseTextBox.Text.Trim();
            }
        }

        #endregion

        /// <summary>
        /// Both buttons set DialogResult explicitly before closing, as well as carrying it from the
        /// designer.
        /// </summary>
        private void _StandardOKButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void _StandardCancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region Image Normalization

        /// <summary>
        /// Test if the image is valid
        /// </summary>
        /// <returns>true if it's a valid image.  false otherwise.</returns>
        public bool IsValidImageFile(string filename)
        {
            // Loads the file through GetImage only to test it and disposes the result straight
            // away; an empty name counts as valid. Failures are reported to the user here, so
            // callers don't need to show their own message.
            try
            {
                if (string.IsNullOrEmpty(filename))
                {
                    return true;
                }

                Image image = GetImage(filename);
                // The empty using block disposes the test image at once.
                using (image) ;
            }
            catch (Exception)
            {
                MessageBoxHelper.SafeShowErrorMessageBox(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Image_Load_Failed, this);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries the file as an icon first, then as any GDI+ image. Either way the result is a new
        /// bitmap scaled to fit 32x32, and the source is disposed. If both attempts fail, the icon
        /// exception is traced and the image-load exception is rethrown.
        /// </summary>
        private static Image GetImage(string fileName)
        {
            Image img = null;

            try
            {
                using (Icon ico = new Icon(fileName))
                {
                    using (Bitmap bmp = ico.ToBitmap())
                    {
                        img = ResizeImage(bmp, new Size(32, 32));
                    }
                }
            }
            catch (System.Exception ex)
            {
                TraceTopics.Workspace.status("Trying {} as an image:", fileName);

                try
                {
                    using (Image bmp = Image.FromFile(fileName))
                    {
                        img = ResizeImage(bmp, new Size(32, 32));
                    }
                }
                catch (Exception)
                {
                    TraceTopics.Workspace.exception(ex);

                    throw;
                }
            }

            return img;
        }

        /// <summary>
        /// Fits the image inside size while keeping its aspect ratio by taking the smaller ratio.
        /// With 64x128 into 32x32 the ratios are 0.5 and 0.25, so 0.25 gives 16x32. Smaller sources
        /// are enlarged, so 16x16 becomes 32x32, and sizes are truncated to whole pixels.
        /// </summary>
        private static Bitmap ResizeImage(Image imgToResize, Size size)
        {
            //get the image current width
            int sourceWidth = imgToResize.Width;
            //get the image current height
            int sourceHeight = imgToResize.Height;

            float nPercent = 0;
            float nPercentW = 0;
            float nPercentH = 0;

            //calculate  width with new desired size
            nPercentW = ((float)size.Width / (float)sourceWidth);
            //calculate height with new desired size
            nPercentH = ((float)size.Height / (float)sourceHeight);

            if (nPercentH < nPercentW)
                nPercent = nPercentH;
            else
                nPercent = nPercentW;

            //New Width
            int destWidth = (int)(sourceWidth * nPercent);
            //New Height
            int destHeight = (int)(sourceHeight * nPercent);

            // The caller owns the returned bitmap; the Graphics is disposed here once drawing is
            // done.
            Bitmap b = new Bitmap(destWidth, destHeight);
            Graphics g = Graphics.FromImage(b);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // Draw image with new width and height
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();
            return (b);
        }

        /// <summary>
        /// A null name restores the default image. Otherwise the old image is released before
        /// loading, and a failed load falls back to the default image and shows an error.
        /// </summary>
        public void UpdateImageFile(string filename)
        {
            if (null != filename)
            {
                if (null != this._customImage)
                {
                    this._customImage.Dispose();
                    this._customImage = null;
                }

                try
                {
                    this._customImage = GetImage(filename.Trim());

                    this.imagePictureBox.Image = this._customImage;
                }
                catch
                {
                    SetDefaultImage();

                    MessageBoxHelper.SafeShowErrorMessageBox(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Export_Template_Image_Load_Failed, this);
                }
            }
            else
            {
                SetDefaultImage();
            }
        }

        /// <summary>
        /// IsValidImageFile loads the file once to test it and reports its own error, then
        /// UpdateImageFile loads it again. An invalid file becomes null and resets to the default
        /// image; OK is re-evaluated because the image is one of its conditions.
        /// </summary>
        private void ChangeImage(string filename)
        {
            UpdateImageFile(IsValidImageFile(filename.Trim()) ? filename.Trim() : null);

            UpdateOkButton();
        }
        #endregion

        #region Help

        /// <summary>
        /// Falls back to the help table of contents when ShowTopic reports that the dialog's topic
        /// could not be shown.
        /// </summary>
        static void ShowHelp()
        {
            if (!PELMEDEX.Cafe.Interface.Application.HelpUtilities.ShowTopic(typeof(PELMEDEX.ProcessAutomation.Help.HelpIds), (int)PELMEDEX.ProcessAutomation.Help.HelpIds.ExportTemplateDlg))
            {
                PELMEDEX.Cafe.Interface.Application.HelpUtilities.ShowTableOfContents(typeof(PELMEDEX.ProcessAutomation.Help.HelpIds));
            }
        }

        /// <summary>
        /// Marking the event handled stops the F1 request from also reaching parent controls.
        /// </summary>
        private void OnHelpRequested(Object sender, HelpEventArgs hlpevent)
        {
            ShowHelp();
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Cancelling keeps the form out of context-help mode, so the title-bar help button opens
        /// help directly.
        /// </summary>
        private void ExportTemplateFormHelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ShowHelp();
            e.Cancel = true;
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Releases the owned image and detaches from the session event, so the session no longer
        /// references this form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._customImage != null)
                {
                    this._customImage.Dispose();
                    this._customImage = null;
                }

                ProcessAutomationEnvironment.GetInstance().Session.ConnectionStateChanged -= ConnectionStateChanged;

                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
