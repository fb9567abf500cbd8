/*
 * Windows Forms dialog that lists the flows in one definition's category, taken from the flow
 * cache, and lets the user pick one or more to add to the workspace. The rows and the search box
 * stay in step. Selecting rows writes their names into the box, quoted when there are several.
 * Typing resolves the names against the flow items again and clears the row selection when the
 * text and rows disagree. Open, a double click or the first menu entry checks the picks against
 * the workspace; if anything is left to add, the dialog closes with OK and exposes it through
 * NewWorkspaceMembers. The second menu entry first asks for a revision. Column clicks re-sort
 * through ListViewItemComparer and draw sort arrows in the native header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Cafe.Interface.Localization;
using Point = System.Drawing.Point;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public partial class OpenPrompt : Form
    {
        /// <summary>
        /// Supplies the display type name for the title and label, and the category used to fetch
        /// flows in OnLoad.
        /// </summary>
        private IRevisionedDesignableObjectDefinition _Definition;

        /// <summary>
        /// Candidates chosen from rows or typed text. They are rebuilt on every selection change
        /// and every search-box edit, and are only checked against the workspace when opening.
        /// </summary>
        private List<IWorkspaceMember> _SelectedObjects = new List<IWorkspaceMember>();
        /// <summary>
        /// Filled only by CheckAgainstExistingMembers; after an OK close it holds the members the
        /// caller should add.
        /// </summary>
        private Collection<IWorkspaceMember> _NewWorkspaceMembers = new Collection<IWorkspaceMember>();
        /// <summary>
        /// Stays null until OnLoad runs; AttemptToSelectProcessByTypedText checks for that before
        /// matching names.
        /// </summary>
        private ReadOnlyCollection<FlowItem> _flowItems;
        private IFlowCache _FlowCache;

        /// <summary>
        /// Non-zero while a deselection triggered by typed text is in progress.
        /// ListView_SelectionChanged then leaves the Open button enabled, and the counter tracks
        /// the rows still selected until it drops back to zero.
        /// </summary>
        private int _textChangedDeselect;

        /// <summary>
        /// Entry order matters: index 1 is the previous-revision entry, which
        /// ListView_SelectionChanged enables or disables.
        /// </summary>
        ContextMenuStrip openButton_menu = new ContextMenuStrip();

        /// <summary>
        /// The field has the same name as the Core type, so code that needs the type itself spells
        /// out the full namespace.
        /// </summary>
        private IProcessAutomationEnvironment ProcessAutomationEnvironment = PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.GetInstance();

        #region Windows Form Design Members

        private IContainer components;

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox searchBox;
        private System.Windows.Forms.ListView listView;
        private PELMEDEX.ProcessAutomation.Workspace.SplitButton buttonOpen;
        /// <summary>
        /// Overload that passes the header item by reference, used for HDM_SETITEM in
        /// ShowHeaderIcon.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr Handle, int msg, int wParam, ref HDITEM lParam);



        #endregion

        public OpenPrompt(IRevisionedDesignableObjectDefinition definition)
        {
            InitializeComponent();

            // A null definition is rejected here because the title, label and OnLoad all read it.
            if (definition == null)
            {
                throw new ArgumentException("definition is null!");
            }

            _Definition = definition;

            // Resolved once here. OnLoad reads the category's flows from it.
            _FlowCache =
              PELMEDEX.Cafe.Interface.Services.ServicesManager.Get(typeof(PELMEDEX.ProcessAutomation.Interface.IFlowCache)) as
              PELMEDEX.ProcessAutomation.Interface.IFlowCache;
            // Unsubscribed in OpenPrompt_FormClosing.
            ProcessAutomationEnvironment.Session.ConnectionStateChanged += ConnectionStateChanged;

            // Kept off until a row is selected or text is typed.
            buttonOpen.Enabled = false;

            Text = String.Format(Resources.Open_Title, _Definition.DisplayTypeName);
            labelName.Text = string.Format(Resources.Open_Name, _Definition.DisplayTypeName);
            // Moves the search box to start 10 pixels right of the label, which now holds its
            // final text, and shrinks it by the same amount so its right edge stays put. Example:
            // left 80, label right 120 gives left 130 and a width 50 smaller.
            int originalLeft = searchBox.Left;
            searchBox.Left = labelName.Right + 10;
            searchBox.Width -= searchBox.Left - originalLeft;
        }

        private void ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.State == PELMEDEX.IceLib.Connection.ConnectionState.Down)
            {
                Close();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Index 0 opens the current selection; index 1 asks for a revision first.
            openButton_menu.Items.Add(Resources.Menu_Add, null, OnOpenClick);
            openButton_menu.Items.Add(Resources.Menu_Add_Previous_Revision, null, OnOpenRevisionClick);
            buttonOpen.ContextMenuStrip = openButton_menu;

            // OnOpenClick is shared by the button, a double click and menu entry 0.
            buttonOpen.Click += OnOpenClick;

            // Wire Open menu
            listView.DoubleClick += OnOpenClick;
            listView.SelectedIndexChanged += ListView_SelectionChanged;
            listView.ColumnClick += OnColumnClick;

            // Images go in ArrowType order, so ShowHeaderIcon can use an ArrowType value directly
            // as the image index.
            listView.SmallImageList = new ImageList();
            listView.SmallImageList.Images.Add(GetArrowBitmap(ArrowType.Ascending));
            listView.SmallImageList.Images.Add(GetArrowBitmap(ArrowType.Descending));

            var flowColumnHeader = new ColumnHeader();
            flowColumnHeader.Text = Resources.Open_Column_Name;
            flowColumnHeader.Width = 250;

            var revisionColumnHeader = new ColumnHeader();
            revisionColumnHeader.Text = Resources.Open_Column_Head_Revision;
            revisionColumnHeader.Width = 100;

            var statusColumnHeader = new ColumnHeader();
            statusColumnHeader.Text = Resources.Open_Column_Status;
            // The status column takes the width left after the other two columns and a scrollbar
            // allowance. Example: a 600-pixel list with a 17-pixel scrollbar gives 600 - 22 - 350
            // = 228.
            statusColumnHeader.Width = listView.Width -
                (SystemInformation.VerticalScrollBarWidth + 5) -
                    (flowColumnHeader.Width + revisionColumnHeader.Width);

            listView.Columns.Add(flowColumnHeader);
            listView.Columns.Add(revisionColumnHeader);
            listView.Columns.Add(statusColumnHeader);

            listView.UseWaitCursor = true;
            // The default comparer sorts column 0 ascending, which matches the list's Sorting and
            // the arrow drawn at the end of OnLoad.
            listView.ListViewItemSorter = new ListViewItemComparer();

            var autoCompleteCollection = new AutoCompleteStringCollection();

            _flowItems = _FlowCache.GetPublicallyVisibleFlowItemsByCategory(_Definition.Category);

            listView.SuspendLayout();

            // Each row keeps its FlowItem in Tag. The selection handler and name matching read it
            // back from there.
            foreach (FlowItem flowItem in _flowItems)
            {
                ListViewItem item = listView.Items.Add(flowItem.DisplayName);
                item.Text = flowItem.DisplayName;
                item.Tag = flowItem;

                // Shows the published version as published unless a different checked-in version
                // exists, in which case that version is shown as unpublished. Example: published
                // 1.0, checked in 1.2 gives "1.2" and the unpublished state.
                Version version = flowItem.PublishedVersion;
                string state = Resources.Flow_State_Published;

                if (flowItem.CheckedInVersion != null && flowItem.CheckedInVersion != version)
                {
                    version = flowItem.CheckedInVersion;
                    state = Resources.Flow_State_Unpublished;
                }

                // A lock replaces only the state text; the version chosen above is kept.
                if (flowItem.LockedUser != String.Empty)
                {
                    state = String.Format(Resources.Flow_State_Unpublished_Locked, flowItem.LockedUser);
                }

                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, version.ToString()));
                item.SubItems.Add(new ListViewItem.ListViewSubItem(item, state));

                autoCompleteCollection.Add(flowItem.DisplayName);
            }

            // The handler is attached only after the rows exist, so typed text is resolved against
            // a loaded _flowItems.
            searchBox.TextChanged += SearchBoxTextChanged;
            searchBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
            searchBox.AutoCompleteCustomSource = autoCompleteCollection;
            searchBox.AutoCompleteSource = AutoCompleteSource.CustomSource;

            listView.ResumeLayout();
            listView.UseWaitCursor = false;

            // Draws the initial arrow on the name column to match the default sort.
            ShowHeaderIcon(0, SortOrder.Ascending);
        }

        #region public members

        /// <summary>
        /// Each call wraps the live list in a new read-only view, so later changes to the selection
        /// show through it.
        /// </summary>
        public ReadOnlyCollection<IWorkspaceMember> SelectedObjects
        {
            get { return new ReadOnlyCollection<IWorkspaceMember>(_SelectedObjects); }
        }

        public ReadOnlyCollection<IWorkspaceMember> NewWorkspaceMembers
        {
            get { return new ReadOnlyCollection<IWorkspaceMember>(_NewWorkspaceMembers); }
        }

        #endregion

        #region private members

        /// <summary>
        /// Fires whenever there is a selection change in the listview.
        /// </summary>
        /// <param name="sender">Expected to be of system type </param>
        /// <param name="args"></param>
        private void ListView_SelectionChanged(object sender, EventArgs args)
        {
            // Real selection changes rebuild the candidates. Changes caused by typed-text
            // deselection (counter non-zero) fall through to the else branch instead.
            if (listView.SelectedItems.Count > 0 && _textChangedDeselect == 0)
            {
                buttonOpen.Enabled = true;

                _SelectedObjects.Clear();

                foreach (ListViewItem item in listView.SelectedItems)
                {
                    // Row picks always start at revision 0; OnOpenRevisionClick may replace the
                    // first one.
                    _SelectedObjects.Add(new WorkspaceMember(item.Tag as FlowItem, 0));
                }

                if (_SelectedObjects.Count > 1)
                {
                    // Picking a revision applies only to a single flow, so that entry is disabled
                    // for multiple rows.
                    openButton_menu.Items[1].Enabled = false;

                    var names = new List<string>();
                    foreach (var obj in _SelectedObjects)
                    {
                        names.Add(obj.Name);
                    }

                    // Example: rows A and B give "A" "B" with the quotes included, which
                    // AttemptToSelectProcessByTypedText splits back apart. Setting Text raises
                    // SearchBoxTextChanged, which revalidates against these same rows.
                    searchBox.Text = string.Format("\"{0}\"", string.Join("\" \"", names.ToArray()));
                }
                else
                {
                    openButton_menu.Items[1].Enabled = true;
                    searchBox.Text = _SelectedObjects[0].Name;
                }
            }
            else
            {
                // During a text-driven deselection, the counter follows the remaining selected
                // rows and returns to 0 once none are left. The Open button is left as the text
                // handler set it.
                if (_textChangedDeselect > 0)
                {
                    _textChangedDeselect = listView.SelectedItems.Count;
                }
                else
                {
                    buttonOpen.Enabled = false;
                }             
            }
        }

        /// <summary>
        /// Fires whenever a header column is clicked.
        /// </summary>
        /// <param name="o">Expected to be of system type </param>
        /// <param name="e"></param>
        private void OnColumnClick(object o, ColumnClickEventArgs e)
        {
            // One direction is shared by all columns, so clicking a different column also flips
            // the order. Example: name ascending, then a revision click, sorts revisions
            // descending.
            if (listView.Sorting == SortOrder.Ascending)
            {
                listView.Sorting = SortOrder.Descending;
            }
            else
            {
                listView.Sorting = SortOrder.Ascending;
            }

            // Assigning a new sorter re-sorts the rows straight away.
            listView.ListViewItemSorter = new ListViewItemComparer(e.Column, listView.Sorting);

            // Only the sorted column shows an arrow.
            for (int column = 0; column < listView.Columns.Count; column++)
            {
                ShowHeaderIcon(column, column == e.Column ? listView.Sorting : SortOrder.None);
            }
        }

        private void OnOpenRevisionClick(object sender, EventArgs e)
        {
            // Reached when neither rows nor typed text resolved to a flow.
            if (_SelectedObjects.Count <= 0)
            {
                MessageBoxHelper.SafeShowWarningMessageBox(
                    string.Format(Resources.Open_Error_Process_Does_Not_Exist, 
                        searchBox.Text), this);
                return;
            }

            OpenBaseRevisionPrompt dlg;

            // The environment decides which revision dialog is shown; both derive from
            // OpenBaseRevisionPrompt and provide Revision.
            if (PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.GetInstance().IsPASv2)
            {
                dlg = new OpenPasV2RevisionPrompt(this);
            }
            else
            {
                dlg = new OpenRevisionPrompt(this);
            }

            var result = dlg.ShowDialog(this);

            if (result == DialogResult.OK)
            {
                var member = _SelectedObjects[0];

                // Only the first candidate gets the chosen revision. Multiple selection disables
                // this path through menu entry 1.
                _SelectedObjects[0] = new WorkspaceMember(_SelectedObjects[0].Category, _SelectedObjects[0].Id, dlg.Revision);

                if (CheckAgainstExistingMembers() && _NewWorkspaceMembers.Count > 0)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    // If the check fails or nothing is left to add, the original revision-0 member
                    // is put back so a later Open is not affected.
                    _SelectedObjects[0] = member;
                }
            }
            dlg.Dispose();
        }

        /// <summary>
        /// Check to see if the selected objects already exist in the workspace.
        /// </summary>
        private bool CheckAgainstExistingMembers()
        {
            // Rebuilt from scratch on every check, so declined or stale members from an earlier
            // attempt never remain.
            _NewWorkspaceMembers.Clear();

            var service = ServicesManager.Get<IProcessAutomationService>(true);

            // Walks backwards, so new members end up in reverse selection order.
            for (int i = _SelectedObjects.Count - 1; i >= 0; i--)
            {
                IWorkspaceMember existing = service.Workspace.GetWorkspaceMemberById(_SelectedObjects[i].Id);

                if (existing != null)
                {
                    // The same version is already present. The whole check fails at once, even if
                    // other candidates were fine.
                    if (existing.Version == _SelectedObjects[i].Version)
                    {
                        MessageBoxHelper.SafeShowWarningMessageBox(
                            string.Format(
                                Resources.Open_Warning_Member_Exists,
                                existing.Name, existing.Version),
                            this);

                        return false;
                    }
                    
                    // A checked-out member cannot be replaced, so the whole check fails.
                    if (existing.IsCheckedOut)
                    {
                        MessageBoxHelper.SafeShowWarningMessageBox(
                            string.Format(
                                Resources.Open_Warning_Member_Checked_Out,
                                existing.Name), 
                            this);

                        return false;
                    }
                    
                    // The member exists in another version. It is added only if the user agrees to
                    // replace it; declining just skips it.
                    if (MessageBoxHelper.SafeShowQuestionMessageBox(
                        string.Format(
                            Resources.Open_Warning_Replace_Member_Exists, 
                                existing.Name, existing.Version, existing.Version, _SelectedObjects[i].Version),
                            this) == DialogResult.Yes)
                    {
                        _NewWorkspaceMembers.Add(_SelectedObjects[i]);
                    }
                }
                else
                {
                    _NewWorkspaceMembers.Add(_SelectedObjects[i]);
                }
            }

            // True can still leave the collection empty when every replacement was declined;
            // callers then keep the dialog open.
            return true;
        }

        /// <summary>
        /// Fires whenever user presses OK button (or double-clicks a listview item)
        /// </summary>
        /// <param name="sender">Expected to be of system type </param>
        /// <param name="e"></param>
        private void OnOpenClick(object sender, EventArgs e)
        {
            // Open is enabled for any non-empty text, so unmatched text is caught here with a
            // warning.
            if (_SelectedObjects.Count <= 0)
            {
                MessageBoxHelper.SafeShowWarningMessageBox(  
                    string.Format(Resources.Open_Error_Process_Does_Not_Exist, 
                    searchBox.Text), this);
                return;
            }

            // Closes with OK only when at least one member is left to add.
            if (CheckAgainstExistingMembers() && _NewWorkspaceMembers.Count > 0)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Attempt to open flow from typed text
        /// </summary>
        private void AttemptToSelectProcessByTypedText()
        {
            // Cleared first, so unmatched text leaves no candidates behind.
            _SelectedObjects.Clear();
            if (searchBox.Text.Length > 0 && _flowItems != null)
            {
                string name = searchBox.Text;
                bool selectionValidated = false;

                // Check for quotes.
                string[] strList = Regex.Split(name, "(?<=\") (?=\")");
                if (strList.Length > 0)
                {
                    for (int idx = 0; idx < strList.Length; ++idx)
                    {
                        // Outer quotes are stripped only from parts longer than two characters.
                        // Example: "A" in quotes becomes A, while two quotes on their own stay as
                        // they are.
                        if (strList[idx].Length > 2)
                        {
                            if (strList[idx][0] == '"')
                            {
                                strList[idx] = strList[idx].Remove(0, 1);
                            }

                            if (strList[idx][strList[idx].Length - 1] == '"')
                            {
                                strList[idx] = strList[idx].Remove(strList[idx].Length - 1, 1);
                            }
                        }
                    }

                    // Every typed name must agree with the selected rows.
                    selectionValidated = true;
                    // Empty parts are skipped. Each non-empty part must match a flow that is also
                    // among the selected rows, otherwise the selection is not validated.
                    foreach (string current in strList)
                    {
                        if (!String.IsNullOrEmpty(current))
                        {
                            bool validated = false;
                            // Every flow whose name matches without regard to case becomes a
                            // candidate, selected or not. Selection only decides whether the part
                            // counts as validated.
                            foreach (FlowItem flowItem in _flowItems)
                            {
                                if (String.Compare(flowItem.DisplayName, current, true) == 0)
                                {
                                    _SelectedObjects.Add(new WorkspaceMember(flowItem, 0));

                                    foreach (ListViewItem item in listView.SelectedItems)
                                    {
                                        var flow = item.Tag as FlowItem;
                                        if (flow != null && flow.Id == flowItem.Id)
                                        {
                                            validated = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (!validated)
                            {
                                selectionValidated = false;
                            }
                        }
                    }
                }

                // Text that disagrees with the rows clears them. Setting the counter first makes
                // the resulting selection events keep the Open button as it is.
                if (!selectionValidated)
                {
                    if (listView.SelectedItems.Count > 0)
                    {
                        _textChangedDeselect = listView.SelectedItems.Count;

                        listView.SuspendLayout();
                        listView.SelectedItems.Clear();
                        listView.ResumeLayout(false);
                    }
                }
            }
        }

        /// <summary>
        /// Fired whenever text has changed in the search box
        /// </summary>
        /// <param name="sender">Expected to be of system type </param>
        /// <param name="args"></param>
        private void SearchBoxTextChanged(object sender, EventArgs args)
        {                 
            AttemptToSelectProcessByTypedText();

            // Open follows the text alone; whether the text resolves is checked when Open is
            // pressed.
            if (searchBox.Text.Length == 0)
            {
                buttonOpen.Enabled = false;
            }
            else
            {
                buttonOpen.Enabled = true;
            }
        }

        #endregion

        #region PInvoke Overloads

        /// <summary>
        /// Managed mirror of the Win32 header item used with HDM_SETITEM. Sequential layout and
        /// field order must match the native struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct HDITEM
        {
            public Int32 mask;
            public Int32 cxy;
            [MarshalAs(UnmanagedType.LPTStr)]
            public String pszText;
            public IntPtr hbm;
            public Int32 cchTextMax;
            public Int32 fmt;
            public Int32 lParam;
            public Int32 iImage;
            public Int32 iOrder;
            internal uint type;
            internal IntPtr pvFilter;
        }
        //http://msdn.microsoft.com/library/default.asp?url=/library/en-us/shellcc/platform/commctls/listview/structures/hditem.asp

        public const int HDI_FORMAT = 0x0004;
        public const int HDI_IMAGE = 0x0020;

        public const int HDF_LEFT = 0;
        public const int HDF_RIGHT = 1;
        public const int HDF_CENTER = 2;
        public const int HDF_IMAGE = 0x0800;
        public const int HDF_BITMAP_ON_RIGHT = 0x1000;
        public const int HDF_STRING = 0x4000;

        /// <summary>
        /// Message codes are offsets from the Win32 list-view and header message ranges.
        /// </summary>
        public const int LVM_FIRST = 0x1000;
        public const int LVM_GETHEADER = LVM_FIRST + 31;
        public const int HDM_FIRST = 0x1200;
        public const int HDM_SETITEM = HDM_FIRST + 12;

        /// <summary>
        /// Overload with plain integer arguments, used to fetch the header control's handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        protected void ShowHeaderIcon(int iColumnIndex, SortOrder sortOrder)
        {
            // Out-of-range columns are ignored. Reading listView.Handle below requires the native
            // control to exist.
            if (iColumnIndex < 0 || iColumnIndex >= listView.Columns.Count) return;
            ColumnHeader objColumn = listView.Columns[iColumnIndex];

            HDITEM lvi = new HDITEM();
            // The mask tells the header to apply only the format and image fields.
            lvi.mask = HDI_FORMAT | HDI_IMAGE;
            // fmt replaces the whole header format, so the string flag is kept to leave the column
            // text visible, and alignment is copied from the column.
            lvi.fmt = HDF_BITMAP_ON_RIGHT | HDF_STRING;

            if (objColumn.TextAlign == HorizontalAlignment.Left)
                lvi.fmt |= HDF_LEFT;
            else if (objColumn.TextAlign == HorizontalAlignment.Center)
                lvi.fmt |= HDF_CENTER;
            else
                lvi.fmt |= HDF_RIGHT;

            // SortOrder.None sets no image flag, which removes any arrow from that column.
            if (sortOrder == SortOrder.Ascending)
            {
                lvi.fmt |= HDF_IMAGE;
                lvi.iImage = (int)ArrowType.Ascending;
            }
            else if (sortOrder == SortOrder.Descending)
            {
                lvi.fmt |= HDF_IMAGE;
                lvi.iImage = (int)ArrowType.Descending;
            }

            //Retrieve column header control:
            IntPtr objHeader = (IntPtr)SendMessage(listView.Handle, LVM_GETHEADER, 0, 0);
            //Set column's sort order type:
            SendMessage(objHeader, HDM_SETITEM, iColumnIndex, ref lvi);
        }

        #endregion

        #region Draw Column Header Arrow Bitmap

        protected enum ArrowType
        {
            Ascending,
            Descending
        }

        /// <summary>
        /// Returns a new 16x16 bitmap holding a filled triangle; the caller takes ownership. Here
        /// it goes into the list's image list.
        /// </summary>
        protected Bitmap GetArrowBitmap(ArrowType type)
        {
            Bitmap bitmap = new Bitmap(16, 16);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Starts from a fully transparent bitmap so only the triangle shows over the
                // header.
                g.FillRectangle(Brushes.Transparent, 0, 0, 16, 16);

                var points = new Point[4];

                // Ascending points up (apex at y 3, base at y 8) and descending points down (apex
                // at y 8, base at y 4). Each polygon repeats its first point to close.
                if (type == ArrowType.Ascending)
                {
                    points[0] = new Point(7, 3);
                    points[1] = new Point(12, 8);
                    points[2] = new Point(2, 8);
                    points[3] = new Point(7, 3);
                }
                else if (type == ArrowType.Descending)
                {
                    points[0] = new Point(7, 8);
                    points[1] = new Point(3, 4);
                    points[2] = new Point(11, 4);
                    points[3] = new Point(7, 8);
                }

                g.FillPolygon(SystemBrushes.ControlDark, points);
            }

            return bitmap;
        }

        #endregion Draw Column Header Arrow Bitmap

        #region Form Closing

        private void OpenPrompt_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removes the session subscription added in the constructor, so the closed form no
            // longer reacts to connection changes.
            ProcessAutomationEnvironment.Session.ConnectionStateChanged -= ConnectionStateChanged;
        }

        #endregion
    }

    /// <summary>
    /// Columns 0 and 2 compare as text; column 1, the revision, compares as versions, so "9.0.0.0"
    /// comes before "10.0.0.0". Descending order negates the result.
    /// </summary>
    internal class ListViewItemComparer : IComparer
    {
        /// <summary>
        /// Index into SubItems: 0 is the name, 1 the revision, 2 the status.
        /// </summary>
        private int col;
        private SortOrder order;

        /// <summary>
        /// Column 0 ascending, matching the list's initial Sorting.
        /// </summary>
        public ListViewItemComparer()
        {
            col = 0;
            order = SortOrder.Ascending;
        }

        public ListViewItemComparer(int column, SortOrder order)
        {
            col = column;
            this.order = order;
        }

        public int Compare(object x, object y)
        {
            int returnVal = -1;

            if (col == 0 || col == 2)
            {
                returnVal = string.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
            }
            else
            {
                // Revision text is parsed as Version, so parts compare numerically rather than as
                // characters.
                returnVal = new Version(((ListViewItem)x).SubItems[col].Text).CompareTo(new Version(((ListViewItem)y).SubItems[col].Text));
            }

            if (order == SortOrder.Descending)
                returnVal *= -1;
            return returnVal;
        }
    }
}
