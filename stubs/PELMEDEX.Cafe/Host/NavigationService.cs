// Stand-in for the host framework's navigation: the explorer bar's groups with their tool bars and
// tree panes, the tree items, and the tree's selection, in-place renaming, context menu and
// double-click, which the shell (or a test) drives through NavPaneTreeProvider.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Navigation.Events;

namespace PELMEDEX.Cafe.Host
{
    public sealed class NavigationService : INavigationService
    {
        public NavigationService()
        {
            ExplorerBar = new ExplorerBar(this);
        }

        /// <summary>Raised when a group, pane, tool bar or tree item changes; possibly on another thread than the shell's.</summary>
        public event EventHandler Changed;

        /// <summary>Raised when a tree item is to be renamed in place.</summary>
        public event EventHandler<CafeEventArgs<NavTreeItem>> RenamingStarted;

        public ExplorerBar ExplorerBar { get; private set; }

        IExplorerBar INavigationService.ExplorerBar
        {
            get { return ExplorerBar; }
        }

        internal void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void OnRenamingStarted(NavTreeItem item)
        {
            EventHandler<CafeEventArgs<NavTreeItem>> handler = RenamingStarted;
            if (handler != null)
            {
                handler(this, new CafeEventArgs<NavTreeItem>(item));
            }
        }
    }

    public sealed class ExplorerBar : Registry<NavBarGroup>, IExplorerBar
    {
        internal ExplorerBar(NavigationService service)
            : base(group => group.Id)
        {
            Service = service;
        }

        internal NavigationService Service { get; private set; }

        IList<INavBarGroup> IExplorerBar.Groups
        {
            get { return new List<INavBarGroup>(Snapshot()).AsReadOnly(); }
        }

        public INavBarGroup AddNew(object tag, string id, string title, string description, Icon icon)
        {
            NavBarGroup group = Add(new NavBarGroup(this, tag, id, title, description, icon));
            Service.OnChanged();
            return group;
        }

        internal void OnChanged()
        {
            Service.OnChanged();
        }
    }

    public sealed class NavBarGroup : INavBarGroup
    {
        private readonly ExplorerBar _bar;
        private readonly Registry<NavBarGroupPane> _panes = new Registry<NavBarGroupPane>(pane => pane.Id);
        private bool _showToolBar;

        internal NavBarGroup(ExplorerBar bar, object tag, string id, string title, string description, Icon icon)
        {
            _bar = bar;
            Tag = tag;
            Id = id;
            Title = title;
            Description = description;
            Icon = icon;
            ToolBar = new SiteToolBar(bar.OnChanged, id, title);
        }

        public object Tag { get; private set; }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public Icon Icon { get; private set; }

        public SiteToolBar ToolBar { get; private set; }

        public bool ShowToolBar
        {
            get { return _showToolBar; }
            set
            {
                _showToolBar = value;
                _bar.OnChanged();
            }
        }

        public IList<NavBarGroupPane> PaneList
        {
            get { return _panes.Snapshot(); }
        }

        internal ExplorerBar Bar
        {
            get { return _bar; }
        }

        IList<INavBarGroupPane> INavBarGroup.Panes
        {
            get { return new List<INavBarGroupPane>(_panes.Snapshot()).AsReadOnly(); }
        }

        IToolBar INavBarGroup.ToolBar
        {
            get { return ToolBar; }
        }

        public INavItem FindNavItem(string id)
        {
            foreach (NavBarGroupPane pane in _panes.Snapshot())
            {
                NavTreeItem item = pane.Provider.Find(id);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        public INavBarGroupPane AddNew(object tag, string id, string title, string description, Icon icon)
        {
            NavBarGroupPane pane = _panes.Add(new NavBarGroupPane(this, id, title));
            _bar.OnChanged();
            return pane;
        }

        public void Remove(string paneId)
        {
            _panes.Take(paneId);
            _bar.OnChanged();
        }
    }

    public sealed class NavBarGroupPane : INavBarGroupPane
    {
        internal NavBarGroupPane(NavBarGroup group, string id, string title)
        {
            Group = group;
            Id = id;
            Title = title;
            Provider = new NavPaneTreeProvider(this);
        }

        public NavBarGroup Group { get; private set; }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public NavPaneTreeProvider Provider { get; private set; }

        INavBarGroup INavBarGroupPane.Group
        {
            get { return Group; }
        }

        object INavBarGroupPane.Provider
        {
            get { return Provider; }
        }

        public T GetProvider<T>() where T : class
        {
            return Provider as T;
        }

        internal void OnChanged()
        {
            Group.Bar.OnChanged();
        }
    }

    public sealed class NavPaneTreeProvider : INavPaneTreeProvider
    {
        private readonly object _lock = new object();
        private NavTreeItem _selected;

        internal NavPaneTreeProvider(NavBarGroupPane pane)
        {
            Pane = pane;
            Items = new NavTreeItemCollection(pane, null);
        }

        public event EventHandler SelectedItemChanged;

        public event EventHandler<NavItemHandledEventArgs<INavTreeItem>> ItemDoubleClicked;

        public event EventHandler<NavContextItemEventArgs<INavTreeItem>> ContextMenuOpen;

        public event EventHandler ContextMenuClosed;

        public event EventHandler<NavItemRenameEventArgs<INavTreeItem>> Renaming;

        public NavBarGroupPane Pane { get; private set; }

        public NavTreeItemCollection Items { get; private set; }

        /// <summary>The item whose in-place renaming was started and has not ended; null when there is none.</summary>
        public NavTreeItem RenamingItem { get; private set; }

        INavTreeItemCollection INavPaneTreeProvider.Items
        {
            get { return Items; }
        }

        public INavTreeItem GetSelectedItem()
        {
            lock (_lock)
            {
                return _selected;
            }
        }

        public void StartRenaming(string id)
        {
            NavTreeItem item = Find(id);
            if (item != null)
            {
                RenamingItem = item;
                Pane.Group.Bar.Service.OnRenamingStarted(item);
            }
        }

        /// <summary>Ends the in-place renaming with the new title (null: the user cancelled); false when a Renaming handler refused it.</summary>
        public bool Rename(NavTreeItem item, string newTitle)
        {
            RenamingItem = null;
            if (newTitle == null)
            {
                return false;
            }
            NavItemRenameEventArgs<INavTreeItem> args = new NavItemRenameEventArgs<INavTreeItem>(item, newTitle);
            EventHandler<NavItemRenameEventArgs<INavTreeItem>> handler = Renaming;
            if (handler != null)
            {
                handler(this, args);
            }
            if (args.Cancel)
            {
                return false;
            }
            item.Title = newTitle;
            return true;
        }

        /// <summary>The user double-clicked the item; true when a handler has dealt with it.</summary>
        public bool DoubleClick(NavTreeItem item)
        {
            NavItemHandledEventArgs<INavTreeItem> args = new NavItemHandledEventArgs<INavTreeItem>(item);
            EventHandler<NavItemHandledEventArgs<INavTreeItem>> handler = ItemDoubleClicked;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.Handled;
        }

        /// <summary>The context menu of the item is opening; returns the id of the context menu root to show, or null.</summary>
        public string OpenContextMenu(NavTreeItem item)
        {
            NavContextItemEventArgs<INavTreeItem> args = new NavContextItemEventArgs<INavTreeItem>(item);
            EventHandler<NavContextItemEventArgs<INavTreeItem>> handler = ContextMenuOpen;
            if (handler != null)
            {
                handler(this, args);
            }
            return args.ContextMenuId;
        }

        public void CloseContextMenu()
        {
            EventHandler handler = ContextMenuClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal NavTreeItem Find(string id)
        {
            foreach (INavTreeItem item in Items.GetAllDescendants())
            {
                if (item.Id == id)
                {
                    return (NavTreeItem)item;
                }
            }
            return null;
        }

        /// <summary>Selects the item (null for none); the view that made the selection is told of it by notifyView false.</summary>
        internal void Select(NavTreeItem item, bool selected, bool notifyView)
        {
            lock (_lock)
            {
                if (selected ? _selected == item : _selected != item)
                {
                    return;
                }
                _selected = selected ? item : null;
            }
            EventHandler handler = SelectedItemChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            if (notifyView)
            {
                Pane.OnChanged();
            }
        }
    }

    public sealed class NavTreeItem : INavTreeItem
    {
        private string _title;
        private string _description;
        private Icon _icon;
        private Image _image;
        private object _tag;
        private bool _expanded;

        internal NavTreeItem(NavBarGroupPane pane, NavTreeItem parent, string id, string title, Image image, object tag)
        {
            Pane = pane;
            Parent = parent;
            Id = id;
            _title = title;
            _image = image;
            _tag = tag;
            Items = new NavTreeItemCollection(pane, this);
        }

        public string Id { get; private set; }

        public NavBarGroupPane Pane { get; private set; }

        public NavTreeItem Parent { get; private set; }

        public NavTreeItemCollection Items { get; private set; }

        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        public Image Image
        {
            get { return _image; }
            set { Set(ref _image, value); }
        }

        public object Tag
        {
            get { return _tag; }
            set { Set(ref _tag, value); }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set { Set(ref _expanded, value); }
        }

        public bool Selected
        {
            get { return Pane.Provider.GetSelectedItem() == this; }
            set { Pane.Provider.Select(this, value, true); }
        }

        INavBarGroupPane INavTreeItem.Pane
        {
            get { return Pane; }
        }

        INavTreeItem INavTreeItem.Parent
        {
            get { return Parent; }
        }

        INavTreeItemCollection INavTreeItem.Items
        {
            get { return Items; }
        }

        public string Description
        {
            get { return _description; }
            set { Set(ref _description, value); }
        }

        public Icon Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                Image = value == null ? null : value.ToBitmap();
            }
        }

        public bool IsExpanded()
        {
            return _expanded;
        }

        public void Expand()
        {
            Expanded = true;
        }

        /// <summary>The view expanded or collapsed the item itself.</summary>
        internal void ExpandedInView(bool expanded)
        {
            _expanded = expanded;
        }

        private void Set<T>(ref T field, T value)
        {
            field = value;
            Pane.OnChanged();
        }

        public override string ToString()
        {
            return Id;
        }
    }

    public sealed class NavTreeItemCollection : Registry<NavTreeItem>, INavTreeItemCollection
    {
        private readonly NavBarGroupPane _pane;
        private readonly NavTreeItem _parent;

        internal NavTreeItemCollection(NavBarGroupPane pane, NavTreeItem parent)
            : base(item => item.Id)
        {
            _pane = pane;
            _parent = parent;
        }

        IList<INavTreeItem> INavTreeItemCollection.Items
        {
            get { return new List<INavTreeItem>(Snapshot()).AsReadOnly(); }
        }

        public int Count
        {
            get { return Snapshot().Count; }
        }

        public INavTreeItem AddNew(object tag, string id, string title, string description, Icon icon)
        {
            NavTreeItem item = Add(new NavTreeItem(_pane, _parent, id, title, icon == null ? null : icon.ToBitmap(), tag));
            item.Description = description;
            _pane.OnChanged();
            return item;
        }

        public void Sort(IComparer<INavTreeItem> comparer)
        {
            Reorder(items => items.Sort(comparer.Compare));
            _pane.OnChanged();
        }

        /// <summary>Removes the item with its children; a selected one among them is unselected.</summary>
        public void Remove(string id)
        {
            NavTreeItem item = Take(id);
            if (item == null)
            {
                return;
            }
            NavTreeItem selected = (NavTreeItem)_pane.Provider.GetSelectedItem();
            if (selected == item || (selected != null && item.Items.GetAllDescendants().Contains(selected)))
            {
                _pane.Provider.Select(selected, false, false);
            }
            _pane.OnChanged();
        }

        /// <summary>All items below this collection's owner, depth first.</summary>
        public IList<INavTreeItem> GetAllDescendants()
        {
            List<INavTreeItem> all = new List<INavTreeItem>();
            foreach (NavTreeItem item in Snapshot())
            {
                all.Add(item);
                all.AddRange(item.Items.GetAllDescendants());
            }
            return all;
        }
    }
}
