/*
 * A WinForms dialog that edits the ordered detail items of an IDataDetails on a private working
 * manifest. OnLoad copies each existing item into that manifest and into a grid row, and drops
 * items whose data type can no longer be found. The add, remove, move and check-box handlers
 * change the manifest and the grid together at the same positions, and each change refreshes the
 * preview label and button states. Only the OK handler replaces the owner's manifest with the
 * working one; it disposes the old manifest and carries over its Parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Client.Resources;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Help;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Windows.Forms;
using Image = System.Drawing.Image;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public partial class DetailsPrompt: Form
    {

        #region Fields

        /// <summary>
        /// The object being edited. Its manifest is read in OnLoad and replaced only in
        /// buttonOK_Click.
        /// </summary>
        private IDataDetails _dataDetails = null;
        /// <summary>
        /// The working manifest. Its item order matches the grid's row order, and each row's Tag
        /// holds the matching item.
        /// </summary>
        private DetailsManifest _detailsManifest = null;
        #endregion Fields

        #region ctor
        /// <summary>
        /// Checks the argument before construction. When editable is false, the toolbar and grid
        /// are disabled, so the list can be viewed but not changed.
        /// </summary>
        public static DetailsPrompt CreateDetailsPrompt(IDataDetails dataDetails, bool editable = true)
		{
			GuardTrace.ArgumentNotNull(dataDetails, "dataDetails", TraceTopics.Workspace);

			return new DetailsPrompt(dataDetails, editable);
		}
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataDetails">The IDataDetails whose details manifest is edited</param>
        /// <param name="editable">Whether the details can be changed.</param>
        private DetailsPrompt(IDataDetails dataDetails, bool editable): this(dataDetails)
        {
            _ButtonToolStrip.Enabled = editable;
            dataGridView.Enabled = editable;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataDetails">The IDataDetails whose details manifest is edited</param>
        private DetailsPrompt(IDataDetails dataDetails)
        {
            GuardTrace.ArgumentNotNull(dataDetails, "dataDetails", TraceTopics.Workspace);

            // Must run first, because the lines below use the label and buttons that it creates.
            InitializeComponent();

            _dataDetails = dataDetails;
            // The dialog edits its own manifest, filled in OnLoad; the owner's manifest stays
            // untouched until OK.
            _detailsManifest = new DetailsManifest();

            // The help label's designer text is a format string, and the data details' display
            // type name fills its placeholder.
            _labelHelp.Text = string.Format(_labelHelp.Text, dataDetails.Definition.DisplayTypeName);

            buttonAdd.Image = Generic.Add.Image16;
            buttonRemove.Image = Generic.Delete.Image16;
            buttonUp.Image = Generic.MoveUp.Image16;
            buttonDown.Image = Generic.MoveDown.Image16;
        }
        #endregion

        #region Event Hanlders

        #region OnLoad
        private void OnLoad(object sender, EventArgs e)
        {
            //cleaned up manifest, if any datatypes have been deleted from the underlying dynamic details
            List<DetailsItem> itemsForDeletion = new List<DetailsItem>();

            // Each item is copied with its ShowName kept and its searchable flag recomputed from
            // the current data type. When the lookup yields null, IsSearchableDataType returns
            // true, because no type test matches null.
            foreach (DetailsItem item in _dataDetails.DetailsManifest)
            {
                //cleaning up the manifest
                DetailsItem copy = new DetailsItem(item.Id, item.ShowName, IsSearchableDataType(DynamicDetailsHelper.FindDataItemById(item.Id, _dataDetails)));
                _detailsManifest.AddDetailsItem(copy);

                DataGridViewRow row;
                if (TryCreateDataGridViewRow(copy, out row))
                {
                    dataGridView.Rows.Add(row);
                }
                else
                {
                    // Such items were already added to the working manifest above. They are
                    // removed after the loop, so they appear in neither the grid nor a saved
                    // manifest.
                    itemsForDeletion.Add(copy);
                }
            }

            foreach (DetailsItem item in itemsForDeletion)
            {
                _detailsManifest.RemoveDetailsItem(item);
            }

            // Attached only after the rows are added, so filling the grid does not run these
            // handlers.
            dataGridView.CurrentCellDirtyStateChanged += dataGridView_CurrentCellDirtyStateChanged;
            dataGridView.CellValueChanged += dataGridView_CellValueChanged;

            // Shows the initial preview and button states.
            UpdateFormOnChange();
        }
        #endregion

        #region dataGridView_CellValueChanged
        private void dataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Column 1 is the ShowName check box; column 0 is read-only.
            if (e.ColumnIndex == 1)
            {
                // The manifest index equals the grid row index, because every add, remove and move
                // updates both at the same position.
                DetailsItem item = _detailsManifest[dataGridView.CurrentCell.RowIndex] as DetailsItem;
                item.ShowName = (bool) dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                UpdateFormOnChange();
            }
        }
        #endregion

        #region dataGridView_CurrentCellDirtyStateChanged
        private void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A check-box cell reports its new value only once it is committed. Committing on the
            // dirty-state change makes CellValueChanged run on each click rather than when the
            // cell loses focus.
            if (dataGridView.CurrentCell.ColumnIndex == 1)
            {
                dataGridView.EndEdit(DataGridViewDataErrorContexts.Commit);
            }
        }
        #endregion

        #region TryCreateDataGridViewRow
        private bool TryCreateDataGridViewRow(DetailsItem item, out DataGridViewRow row)
        {
            // Returns false with a null row when the item's id no longer resolves to a data type
            // in the data details.
            IDataType dt = DynamicDetailsHelper.FindDataItemById(item.Id, _dataDetails);

            if (dt == null)
            {
                row = null;
                return false;
            }

            row = new DataGridViewRow();

            TextAndImageCell varCell = new TextAndImageCell();
            varCell.Image = dt.Definition.ImageContainer.Image16;
            varCell.Value = dt.PathName;

            DataGridViewCheckBoxCell showVarCell = new DataGridViewCheckBoxCell();
            showVarCell.Value = item.ShowName;

            // The cells must follow the column order: the path name with its image in column 0,
            // then the ShowName check box in column 1.
            row.Cells.Add(varCell);
            row.Cells.Add(showVarCell);
            // Links the row to its manifest item so that remove and move can find the item from
            // the row.
            row.Tag = item;

            return true;
        }
        #endregion

        #region buttonAdd_Click
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            using (DataTypes.Controls.DataItemBrowser browser = new DataTypes.Controls.DataItemBrowser
                (_dataDetails, DataTypes.Controls.DataItemBrowser.GetDataItemModifiers(true, false), true, false, null, DataTypes.DataTypeFilterHelper.CreateFilterForDynamicDetails(_dataDetails)))
            {
                if (browser.ShowDialog(this) == DialogResult.OK)
                {
                    if (browser.SelectedItem != null)
                    {
                        // Adding an id that is already in the working manifest does nothing.
                        if (_detailsManifest.Find(browser.SelectedItem.Id) == null)
                        {
                            // New items start with their name shown, and their searchable flag
                            // comes from the selected data type.
                            DetailsItem item = new DetailsItem(browser.SelectedItem.Id, true,IsSearchableDataType(browser.SelectedItem));

                            _detailsManifest.AddDetailsItem(item);

                            DataGridViewRow row;
                            if (TryCreateDataGridViewRow(item, out row))
                            {
                                dataGridView.Rows.Add(row);
                                row.Selected = true;
                            }
                        }
                    }
                }
                // Runs even when the browser is cancelled or nothing is selected.
                UpdateFormOnChange();
            }
        }
        #endregion

        #region buttonOK_Click
        private void buttonOK_Click(object sender, EventArgs e)
        {
            IDesignableObject dynamicDetailsOwner = null;
            // The old manifest's Parent is read before disposal so that the new manifest gets the
            // same owner. If reading Parent throws, the error is traced and the new manifest's
            // Parent stays null. The swap still happens in every case.
            if (_dataDetails.DetailsManifest != null)
            {
                try
                {
                    dynamicDetailsOwner = _dataDetails.DetailsManifest.Parent;
                    _dataDetails.DetailsManifest.Dispose(); //OK to call dispose here, as the it is no long any be referenced by the DynamicDetails
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                }
            }
            _detailsManifest.Parent = dynamicDetailsOwner;
            // The OK button's DialogResult closes the dialog after this handler runs. Cancel
            // leaves the owner's manifest as it was.
            _dataDetails.DetailsManifest = _detailsManifest;
        }
        #endregion

        #region UpdateFormOnChange
        private void UpdateFormOnChange()
        {
            // The preview is rebuilt from the working manifest on every change.
            labelPreview.Text = DynamicDetailsHelper.BuildDetailsPreview(_dataDetails, _detailsManifest);
            _StandardOKButton.Enabled = true; 
                
            buttonRemove.Enabled = (dataGridView.SelectedRows.Count > 0);
            // Moving needs exactly one selected row that is not at the edge it would move past.
            // For example, with 3 rows, row 0 can only move down and row 2 can only move up.
            buttonUp.Enabled = (dataGridView.SelectedRows.Count == 1 && dataGridView.SelectedRows[0].Index != 0);
            buttonDown.Enabled = (dataGridView.SelectedRows.Count == 1 && dataGridView.SelectedRows[0].Index != (dataGridView.Rows.Count - 1));
        }
        #endregion

        #region dataGridView_SelectionChanged
        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            UpdateFormOnChange();
        }
        #endregion

        #region buttonRemove_Click
        private void buttonRemove_Click(object sender, EventArgs e)
        {
            //remove all of the selected databased on on the selectec details items
            try
            {
                dataGridView.SuspendLayout();

                // Each row's Tag item is removed from the manifest along with the row, so the two
                // lists stay aligned.
                foreach (DataGridViewRow row in dataGridView.SelectedRows)
                {
                    _detailsManifest.RemoveDetailsItem(row.Tag as DetailsItem);
                    dataGridView.Rows.Remove(row);
                }

            }
            finally
            {
                dataGridView.ResumeLayout();
            }

            UpdateFormOnChange();
        }
        #endregion

        #region buttonMoveUp_Click
        private void buttonMoveUp_Click(object sender, EventArgs e)
        {
            MoveRow(true);
        }
        #endregion

        #region MoveRow
        private void MoveRow(bool bUp)
        {
            try
            {
                dataGridView.SuspendLayout();

                DataGridViewRow row = dataGridView.SelectedRows[0];
                // The target is one index above or below. For example, moving row 2 of 4 up
                // removes it and reinserts it at index 1 in both the grid and the manifest.
                int nRowNewContents = bUp ? (row.Index - 1) : (row.Index + 1);

                _detailsManifest.RemoveDetailsItem(row.Tag as DetailsItem);
                dataGridView.Rows.Remove(row);

                dataGridView.Rows.Insert(nRowNewContents, row);
                _detailsManifest.AddDetailsItem(row.Tag as DetailsItem, nRowNewContents);

                // Reselects the moved row and makes it current, so further clicks keep moving the
                // same row.
                row.Selected = true;
                dataGridView.CurrentCell = row.Cells[0];
            }
            finally
            {
                dataGridView.ResumeLayout();
            }

            UpdateFormOnChange();
        }
        #endregion

        #region buttonMoveDown_Click
        private void buttonMoveDown_Click(object sender, EventArgs e)
        {
            MoveRow(false);
        }
        #endregion
        #endregion Event Hanlders

        #region Methods/Functions
        #region IsSearchableDataType
        /// <summary>
        /// Indicates whether you can search on the specified data type.
        /// </summary>
        public static bool IsSearchableDataType(IDataType dataType)
        {
            // Date-time, date, time and duration types are the only types reported as not
            // searchable. Any other value, including null, is searchable.
            return !((dataType is DataTypes.DateTimeDataType) ||
                     (dataType is DataTypes.DateDataType) ||
                     (dataType is DataTypes.TimeDataType) ||
                     (dataType is DataTypes.DurationDataType));
        }
        #endregion
        #endregion Methods/Functions

        #region Form Events

        #region HelpButtonClicked
        private void Form_HelpButtonClicked(object sender, CancelEventArgs e)
        {
            HelpUtilities.ShowTopic(typeof(HelpIds), (int)HelpIds.TheBuildDynamicDetailsDialogBO);
            // Cancelling stops the default help-button handling after the topic is shown.
            e.Cancel = true;
        }
        #endregion

        #region HelpRequested
        private void Form_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtilities.ShowTopic(typeof(HelpIds), (int)HelpIds.TheBuildDynamicDetailsDialogBO);
            // Marks the request handled so it is not passed on after the topic is shown.
            hlpevent.Handled = true;
        }
        #endregion
        #endregion
    }
}
