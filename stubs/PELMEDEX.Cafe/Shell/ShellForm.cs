// Stand-in for the host framework's main window: a plain Windows Forms shell showing the menu bar and
// tool bars, the explorer bar groups with their tool bars and trees (context menu, double-click,
// in-place renaming), the content groups with their availability, the active group's sidebars and
// views, and the status bar. Views that are not Windows Forms controls (e.g. WPF) are named, not shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.Cafe.Host;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Content;

namespace PELMEDEX.Cafe.Shell
{
    public sealed class ShellForm : Form
    {
        [Flags]
        private enum Areas
        {
            None = 0,
            Commands = 1,
            Navigation = 2,
            Content = 4,
            Status = 8,
            All = 15
        }

        private readonly CafeHost _host;
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly Panel _toolBars = new Panel { Dock = DockStyle.Top, Height = 0 };
        private readonly ToolStripStatusLabel _statusText = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly TabControl _explorer = new TabControl { Dock = DockStyle.Fill };
        private readonly TabControl _sidebars = new TabControl { Dock = DockStyle.Fill };
        private readonly ToolStrip _groups = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        private readonly TabControl _views = new TabControl { Dock = DockStyle.Fill };
        private readonly SplitContainer _main = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        private readonly SplitContainer _work = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
        private readonly object _lock = new object();
        private Areas _pending;
        private bool _posted;
        private bool _building;
        private TreeView _editingTree;
        private ContentGroup _shownGroup;

        public ShellForm(CafeHost host)
        {
            _host = host;
            Text = "Cafe";
            Size = new Size(1100, 750);

            _work.Panel1.Controls.Add(_sidebars);
            _work.Panel2.Controls.Add(_views);
            _work.Panel2.Controls.Add(_groups);
            _main.Panel1.Controls.Add(_explorer);
            _main.Panel2.Controls.Add(_work);
            StatusStrip status = new StatusStrip();
            status.Items.Add(_statusText);

            Controls.Add(_main);
            Controls.Add(_toolBars);
            Controls.Add(_menu);
            Controls.Add(status);
            MainMenuStrip = _menu;

            ContextMenuStrip viewMenu = new ContextMenuStrip();
            viewMenu.Items.Add("Close", null, (sender, e) => CloseSelectedView());
            _views.ContextMenuStrip = viewMenu;
            _views.SelectedIndexChanged += OnViewSelected;
            _explorer.SelectedIndexChanged += OnExplorerGroupSelected;

            _host.CommandManager.Changed += OnCommandsChanged;
            _host.Navigation.Changed += OnNavigationChanged;
            _host.Navigation.RenamingStarted += OnRenamingStarted;
            _host.ContentSpace.Changed += OnContentChanged;
            _host.StatusReporting.StatusTextChanged += OnStatusChanged;
        }

        #region Host events

        private void OnCommandsChanged(object sender, EventArgs e)
        {
            Schedule(Areas.Commands);
        }

        private void OnNavigationChanged(object sender, EventArgs e)
        {
            Schedule(Areas.Navigation);
        }

        private void OnContentChanged(object sender, EventArgs e)
        {
            Schedule(Areas.Content);
        }

        private void OnStatusChanged(object sender, EventArgs e)
        {
            Schedule(Areas.Status);
        }

        private void OnRenamingStarted(object sender, CafeEventArgs<NavTreeItem> e)
        {
            Post(() => BeginRenaming(e.Data));
        }

        #endregion

        #region Form

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            _main.SplitterDistance = 280;
            _work.SplitterDistance = 260;
            Schedule(Areas.All);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel && !_host.Application.Close())
            {
                e.Cancel = true;
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _host.CommandManager.Changed -= OnCommandsChanged;
            _host.Navigation.Changed -= OnNavigationChanged;
            _host.Navigation.RenamingStarted -= OnRenamingStarted;
            _host.ContentSpace.Changed -= OnContentChanged;
            _host.StatusReporting.StatusTextChanged -= OnStatusChanged;
            base.OnFormClosed(e);
        }

        /// <summary>Runs the available command whose shortcut the keys are.</summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            KeysConverter converter = new KeysConverter();
            foreach (CommandItem command in _host.CommandManager.Commands.Snapshot())
            {
                if (!String.IsNullOrEmpty(command.Shortcut) && command.IsAvailable && ShortcutKeys(converter, command.Shortcut) == keyData)
                {
                    Execute(command, null);
                    return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private static Keys ShortcutKeys(KeysConverter converter, string shortcut)
        {
            try
            {
                return (Keys)converter.ConvertFromInvariantString(shortcut);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException)
            {
                return Keys.None;
            }
        }

        /// <summary>Builds everything that is pending now, on the calling (UI) thread.</summary>
        public void Flush()
        {
            Areas areas;
            lock (_lock)
            {
                areas = _pending;
                if (_editingTree != null)
                {
                    areas &= ~Areas.Navigation;
                }
                _pending &= ~areas;
                _posted = false;
            }
            _building = true;
            try
            {
                if ((areas & Areas.Commands) != 0)
                {
                    BuildCommands();
                }
                if ((areas & Areas.Navigation) != 0)
                {
                    BuildExplorer();
                }
                if ((areas & Areas.Content) != 0)
                {
                    BuildContent();
                }
                if ((areas & Areas.Status) != 0)
                {
                    _statusText.Text = _host.StatusReporting.StatusText;
                }
            }
            finally
            {
                _building = false;
            }
        }

        /// <summary>Marks the areas to build; one build runs on the UI thread for any number of changes.</summary>
        private void Schedule(Areas areas)
        {
            lock (_lock)
            {
                _pending |= areas;
                if (_posted || !IsHandleCreated)
                {
                    return;
                }
                _posted = true;
            }
            Post(Flush);
        }

        private void Post(MethodInvoker action)
        {
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The window is gone; there is nothing left to show.
            }
        }

        private void Execute(CommandItem command, object data)
        {
            if (!command.IsAvailable)
            {
                return;
            }
            try
            {
                command.Invoke(data);
            }
            catch (Exception ex)
            {
                CafeTracing.Topic.exception(ex, "Command {} failed", command.Name);
                _statusText.Text = command.Title + ": " + ex.Message;
            }
        }

        #endregion

        #region Menus and tool bars

        private void BuildCommands()
        {
            _menu.Items.Clear();
            AddMenuItems(_menu.Items, _host.CommandManager.MenuBar.SiteItems.Snapshot(), null, false);

            _toolBars.SuspendLayout();
            foreach (Control old in _toolBars.Controls.Cast<Control>().ToList())
            {
                old.Dispose();
            }
            int height = 0;
            foreach (SiteToolBar toolBar in _host.CommandManager.ToolBar.Snapshot().Reverse())
            {
                ToolStrip strip = BuildToolStrip(toolBar);
                _toolBars.Controls.Add(strip);
                height += strip.Height;
            }
            _toolBars.Height = height;
            _toolBars.ResumeLayout();
        }

        private static bool SeparatorBefore(SiteSeparator separator)
        {
            return separator == SiteSeparator.Before || separator == SiteSeparator.BeginGroup;
        }

        private static bool SeparatorAfter(SiteSeparator separator)
        {
            return separator == SiteSeparator.After || separator == SiteSeparator.AfterOnly;
        }

        /// <summary>Adds menus, groups (inline, between separators) and command items; data goes to the commands run.</summary>
        private void AddMenuItems(ToolStripItemCollection target, IList<SiteMenuItem> items, object data, bool separators = true)
        {
            foreach (SiteMenuItem item in items)
            {
                if (separators && SeparatorBefore(item.Separator))
                {
                    target.Add(new ToolStripSeparator());
                }
                switch (item.Kind)
                {
                    case SiteItemKind.Group:
                        AddMenuItems(target, item.Items.Snapshot(), data, separators);
                        break;
                    case SiteItemKind.Menu:
                        ToolStripMenuItem menu = new ToolStripMenuItem(item.Command.Title) { Enabled = item.Command.IsAvailable };
                        AddMenuItems(menu.DropDownItems, item.Items.Snapshot(), data);
                        target.Add(menu);
                        break;
                    default:
                        CommandItem command = item.Command;
                        ToolStripMenuItem menuItem = new ToolStripMenuItem(command.Title, command.Icon)
                        {
                            Enabled = command.IsAvailable,
                            ToolTipText = command.Description,
                            ShortcutKeyDisplayString = command.Shortcut
                        };
                        menuItem.Click += (sender, e) => Execute(command, data);
                        target.Add(menuItem);
                        break;
                }
                if (separators && SeparatorAfter(item.Separator))
                {
                    target.Add(new ToolStripSeparator());
                }
            }
            TidySeparators(target);
        }

        /// <summary>Drops separators at the start, at the end and next to another separator.</summary>
        private static void TidySeparators(ToolStripItemCollection items)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i] is ToolStripSeparator && (i == 0 || i == items.Count - 1 || items[i - 1] is ToolStripSeparator))
                {
                    items.RemoveAt(i);
                }
            }
        }

        private ToolStrip BuildToolStrip(SiteToolBar toolBar)
        {
            ToolStrip strip = new ToolStrip { Text = toolBar.Title, GripStyle = ToolStripGripStyle.Hidden };
            foreach (SiteToolBarItem item in toolBar.Items.Snapshot())
            {
                CommandItem command = item.Command;
                if (SeparatorBefore(item.Separator))
                {
                    strip.Items.Add(new ToolStripSeparator());
                }
                ToolStripItem button;
                IList<SiteMenuItem> dropDownItems = item.DropDownItems.Snapshot();
                if (dropDownItems.Count > 0 || item.Name == StandardIds.StandardNewButton)
                {
                    ToolStripDropDownButton dropDown = new ToolStripDropDownButton();
                    AddMenuItems(dropDown.DropDownItems, dropDownItems, null);
                    button = dropDown;
                }
                else
                {
                    button = new ToolStripButton();
                    button.Click += (sender, e) => Execute(command, null);
                }
                button.Text = command.Title;
                button.Image = command.Icon;
                button.ToolTipText = String.IsNullOrEmpty(command.Description) ? command.Title : command.Description;
                button.DisplayStyle = command.Icon == null ? ToolStripItemDisplayStyle.Text
                    : item.Style == SiteControlStyle.Image ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.ImageAndText;
                button.Enabled = command.IsAvailable;
                strip.Items.Add(button);
                if (SeparatorAfter(item.Separator))
                {
                    strip.Items.Add(new ToolStripSeparator());
                }
            }
            TidySeparators(strip.Items);
            return strip;
        }

        #endregion

        #region Explorer bar

        private void BuildExplorer()
        {
            int selected = _explorer.SelectedIndex;
            ClearPages(_explorer, false);
            foreach (NavBarGroup group in _host.Navigation.ExplorerBar.Snapshot())
            {
                TabPage page = new TabPage(group.Title) { Tag = group, ToolTipText = group.Description };
                IList<NavBarGroupPane> panes = group.PaneList;
                TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = Math.Max(1, panes.Count) };
                foreach (NavBarGroupPane pane in panes)
                {
                    layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / panes.Count));
                    layout.Controls.Add(BuildTree(pane.Provider));
                }
                page.Controls.Add(layout);
                if (group.ShowToolBar)
                {
                    page.Controls.Add(BuildToolStrip(group.ToolBar));
                }
                _explorer.TabPages.Add(page);
            }
            if (selected >= 0 && selected < _explorer.TabCount)
            {
                _explorer.SelectedIndex = selected;
            }
        }

        private TreeView BuildTree(NavPaneTreeProvider provider)
        {
            TreeView tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ShowNodeToolTips = true, Tag = provider, ImageList = new ImageList() };
            tree.ImageList.Images.Add(new Bitmap(16, 16));
            AddNodes(tree, tree.Nodes, provider.Items.Snapshot());
            tree.AfterSelect += (sender, e) =>
            {
                if (!_building && e.Node != null)
                {
                    provider.Select((NavTreeItem)e.Node.Tag, true, false);
                }
            };
            tree.AfterExpand += OnTreeExpandedOrCollapsed;
            tree.AfterCollapse += OnTreeExpandedOrCollapsed;
            tree.NodeMouseDoubleClick += (sender, e) => Guard("double-click", () => provider.DoubleClick((NavTreeItem)e.Node.Tag));
            tree.NodeMouseClick += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    ShowContextMenu(tree, e.Node, e.Location);
                }
            };
            tree.AfterLabelEdit += (sender, e) =>
            {
                tree.LabelEdit = false;
                _editingTree = null;
                e.CancelEdit = true;
                NavTreeItem item = (NavTreeItem)e.Node.Tag;
                Guard("rename", () => provider.Rename(item, e.Label));
                Schedule(Areas.Navigation);
            };
            return tree;
        }

        private void AddNodes(TreeView tree, TreeNodeCollection nodes, IList<NavTreeItem> items)
        {
            foreach (NavTreeItem item in items)
            {
                int image = 0;
                if (item.Image != null)
                {
                    tree.ImageList.Images.Add(item.Image);
                    image = tree.ImageList.Images.Count - 1;
                }
                TreeNode node = new TreeNode(item.Title, image, image) { Tag = item, ToolTipText = item.Description };
                nodes.Add(node);
                AddNodes(tree, node.Nodes, item.Items.Snapshot());
                if (item.Expanded)
                {
                    node.Expand();
                }
                if (item.Selected)
                {
                    tree.SelectedNode = node;
                }
            }
        }

        private void OnTreeExpandedOrCollapsed(object sender, TreeViewEventArgs e)
        {
            if (!_building)
            {
                ((NavTreeItem)e.Node.Tag).ExpandedInView(e.Node.IsExpanded);
            }
        }

        private void ShowContextMenu(TreeView tree, TreeNode node, Point location)
        {
            tree.SelectedNode = node;
            NavTreeItem item = (NavTreeItem)node.Tag;
            NavPaneTreeProvider provider = item.Pane.Provider;
            string menuId = null;
            Guard("context menu", () => menuId = provider.OpenContextMenu(item));
            SiteMenuItem root = menuId == null ? null : _host.CommandManager.ContextMenus.SiteItems.Find(menuId);
            if (root == null)
            {
                Guard("context menu", provider.CloseContextMenu);
                return;
            }
            ContextMenuStrip menu = new ContextMenuStrip();
            AddMenuItems(menu.Items, root.Items.Snapshot(), item);
            // Closed comes before the Click of the chosen item; the host reports the close after the command ran.
            menu.Closed += (sender, e) => Post(() =>
            {
                Guard("context menu", provider.CloseContextMenu);
                menu.Dispose();
            });
            menu.Show(tree, location);
        }

        private void BeginRenaming(NavTreeItem item)
        {
            foreach (TabPage page in _explorer.TabPages)
            {
                foreach (TreeView tree in page.Controls.OfType<TableLayoutPanel>().SelectMany(layout => layout.Controls.OfType<TreeView>()))
                {
                    TreeNode node = FindNode(tree.Nodes, item);
                    if (node != null)
                    {
                        _explorer.SelectedTab = page;
                        _editingTree = tree;
                        tree.LabelEdit = true;
                        node.BeginEdit();
                        return;
                    }
                }
            }
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, NavTreeItem item)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Tag == item ? node : FindNode(node.Nodes, item);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void OnExplorerGroupSelected(object sender, EventArgs e)
        {
            NavBarGroup group = _explorer.SelectedTab == null ? null : _explorer.SelectedTab.Tag as NavBarGroup;
            if (!_building && group != null && group.Tag is IContentGroup)
            {
                _host.ContentSpace.SetActiveContentGroup((IContentGroup)group.Tag);
            }
        }

        private void Guard(string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                CafeTracing.Topic.exception(ex, "Tree {} failed", what);
                _statusText.Text = what + ": " + ex.Message;
            }
        }

        #endregion

        #region Content groups, views and sidebars

        private void BuildContent()
        {
            ContentGroup active = (ContentGroup)_host.ContentSpace.ActiveContentGroup;

            _groups.Items.Clear();
            foreach (ContentGroup group in _host.ContentSpace.ContentGroups.Snapshot())
            {
                ContentGroup target = group;
                ToolStripButton button = new ToolStripButton(group.IsAvailable ? group.Title : group.Title + " (unavailable)")
                {
                    Enabled = group.IsAvailable,
                    Checked = group == active,
                    ToolTipText = group.Description
                };
                button.Click += (sender, e) => _host.ContentSpace.SetActiveContentGroup(target);
                _groups.Items.Add(button);
            }

            ClearPages(_views, true);
            ClearPages(_sidebars, true);
            if (active == null)
            {
                return;
            }
            if (active != _shownGroup)
            {
                _shownGroup = active;
                SidebarLayout layout = active.Sidebars.Snapshot().Select(sidebar => sidebar.Layout).FirstOrDefault();
                if (layout != null && layout.Size < _work.Width)
                {
                    _work.SplitterDistance = layout.Size;
                }
            }
            foreach (ContentView view in active.Views.Snapshot())
            {
                TabPage page = new TabPage(view.Title) { Tag = view, ToolTipText = view.Description };
                page.Controls.Add(ViewControl(view.View, view.Title));
                _views.TabPages.Add(page);
                if (view == active.ActiveView)
                {
                    _views.SelectedTab = page;
                }
            }
            foreach (ContentSidebar sidebar in active.Sidebars.Snapshot())
            {
                List<SidebarView> visible = sidebar.Views.Snapshot().Where(view => view.IsVisible).ToList();
                SidebarView front = visible.Contains(sidebar.Views.Front) ? sidebar.Views.Front : visible.LastOrDefault();
                TabPage page = new TabPage(sidebar.Registered.Title) { ToolTipText = sidebar.Registered.Description };
                page.Controls.Add(ViewControl(front == null ? null : front.View, front == null ? "(no view shown)" : front.Id));
                _sidebars.TabPages.Add(page);
                if (front != null && front == sidebar.Views.Front)
                {
                    _sidebars.SelectedTab = page;
                }
            }
        }

        /// <summary>The view itself when it is a Windows Forms control, else a label naming it.</summary>
        private static Control ViewControl(object view, string caption)
        {
            Control control = view as Control;
            if (control != null && !control.IsDisposed)
            {
                control.Dock = DockStyle.Fill;
                return control;
            }
            string text = view == null ? caption : caption + Environment.NewLine + "(" + view.GetType().FullName + ")";
            return new Label { Text = text, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
        }

        private void OnViewSelected(object sender, EventArgs e)
        {
            if (!_building && _views.SelectedTab != null)
            {
                ((ContentView)_views.SelectedTab.Tag).Show();
            }
        }

        private void CloseSelectedView()
        {
            if (_views.SelectedTab != null)
            {
                ((ContentView)_views.SelectedTab.Tag).Close();
            }
        }

        /// <summary>Removes and disposes the pages; with keepControls the (module's) controls on them are taken off first.</summary>
        private static void ClearPages(TabControl tabs, bool keepControls)
        {
            foreach (TabPage page in tabs.TabPages.Cast<TabPage>().ToList())
            {
                if (keepControls)
                {
                    page.Controls.Clear();
                }
                tabs.TabPages.Remove(page);
                page.Dispose();
            }
        }

        #endregion
    }
}
