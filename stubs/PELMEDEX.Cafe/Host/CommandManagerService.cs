// Stand-in for the host framework's command manager: the commands by id with their state, rules and
// handlers, and the menu bar, tool bars and context menus as ordered collections of site items.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Commands;

namespace PELMEDEX.Cafe.Host
{
    public sealed class CommandManagerService : ICommandManagerService
    {
        private readonly CommandItemCollection _commands;
        private readonly MenuSite _menuBar;
        private readonly MenuSite _contextMenus;
        private readonly ToolBarSite _toolBar;

        /// <summary>Creates the commands and sites with the host's standard File and Window menus and Standard tool bar.</summary>
        public CommandManagerService()
        {
            _commands = new CommandItemCollection(OnChanged);
            _menuBar = new MenuSite(OnChanged);
            _contextMenus = new MenuSite(OnChanged);
            _toolBar = new ToolBarSite(OnChanged);

            IMenuBarSiteItem file = _menuBar.SiteItems.CreateMenu(StandardIds.FileMenu, "&File", SitePosition.End(), SiteSeparator.None);
            IMenuBarSiteItem newOperations = file.Items.CreateGroup(StandardIds.FileNewOperations, SitePosition.Start(), SiteSeparator.AfterOnly);
            newOperations.Items.CreateMenu(StandardIds.FileNewMenu, "&New", SitePosition.Start(), SiteSeparator.None);
            _menuBar.SiteItems.CreateMenu(StandardIds.WindowMenu, "&Window", SitePosition.End(), SiteSeparator.None);

            IToolBar standard = _toolBar.CreateToolBar(StandardIds.StandardToolBar, "Standard", SitePosition.End());
            standard.Items.CreateButton(new CommandItem(OnChanged, StandardIds.StandardNewButton, "New", "New", null, null),
                SitePosition.Start(), SiteSeparator.None, SiteControlStyle.TextAndImage);
        }

        /// <summary>Raised when a command, a rule or a site item changes; possibly on another thread than the shell's.</summary>
        public event EventHandler Changed;

        public CommandItemCollection Commands
        {
            get { return _commands; }
        }

        public MenuSite MenuBar
        {
            get { return _menuBar; }
        }

        public MenuSite ContextMenus
        {
            get { return _contextMenus; }
        }

        public ToolBarSite ToolBar
        {
            get { return _toolBar; }
        }

        ICommandItemCollection ICommandManagerService.Commands
        {
            get { return _commands; }
        }

        IMenuBarSite ICommandManagerService.MenuBar
        {
            get { return _menuBar; }
        }

        IMenuBarSite ICommandManagerService.ContextMenus
        {
            get { return _contextMenus; }
        }

        IToolBarSite ICommandManagerService.ToolBar
        {
            get { return _toolBar; }
        }

        private void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public sealed class CommandItem : ICommandItem
    {
        private readonly Action _changed;
        private readonly List<ICommandBehavior> _behaviors = new List<ICommandBehavior>();
        private string _title;
        private CommandState _state = CommandState.Enabled;

        internal CommandItem(Action changed, string name, string title, string description, Image icon, string shortcut)
        {
            _changed = changed;
            Name = name;
            _title = title;
            Description = description;
            Icon = icon;
            Shortcut = shortcut;
        }

        public event EventHandler<CafeEventArgs<object>> Execute;

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Image Icon { get; private set; }

        public string Shortcut { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                _changed();
            }
        }

        public CommandState State
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    _changed();
                }
            }
        }

        /// <summary>Enabled and allowed by all its rules.</summary>
        public bool IsAvailable
        {
            get
            {
                if (_state != CommandState.Enabled)
                {
                    return false;
                }
                lock (_behaviors)
                {
                    return _behaviors.TrueForAll(behavior => behavior.IsAvailable);
                }
            }
        }

        public void ApplyBehavior(ICommandBehavior behavior)
        {
            lock (_behaviors)
            {
                _behaviors.Add(behavior);
            }
            behavior.AvailabilityChanged += (sender, e) => _changed();
            _changed();
        }

        /// <summary>Runs the command's handlers with the data of the place it was invoked from (e.g. a tree item).</summary>
        public void Invoke(object data)
        {
            EventHandler<CafeEventArgs<object>> handler = Execute;
            if (handler != null)
            {
                handler(this, new CafeEventArgs<object>(data));
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class CommandItemCollection : ICommandItemCollection
    {
        private readonly Action _changed;
        private readonly Dictionary<string, CommandItem> _items = new Dictionary<string, CommandItem>();

        internal CommandItemCollection(Action changed)
        {
            _changed = changed;
        }

        /// <summary>The command of this id; null when there is none.</summary>
        public CommandItem this[string id]
        {
            get
            {
                CommandItem command;
                lock (_items)
                {
                    _items.TryGetValue(id, out command);
                }
                return command;
            }
        }

        ICommandItem ICommandItemCollection.this[string id]
        {
            get { return this[id]; }
        }

        public bool Contains(string id)
        {
            lock (_items)
            {
                return _items.ContainsKey(id);
            }
        }

        public IList<CommandItem> Snapshot()
        {
            lock (_items)
            {
                return new List<CommandItem>(_items.Values);
            }
        }

        public ICommandItem Create(string id, string text, string description)
        {
            return Create(id, text, description, null, null);
        }

        public ICommandItem Create(string id, string text, string description, Image image)
        {
            return Create(id, text, description, image, null);
        }

        /// <summary>Creates the command; an id that is taken already is refused.</summary>
        public ICommandItem Create(string id, string text, string description, Image image, string shortcut)
        {
            CommandItem command = new CommandItem(_changed, id, text, description, image, shortcut);
            lock (_items)
            {
                if (_items.ContainsKey(id))
                {
                    throw new ArgumentException("A command with the id " + id + " exists already.", "id");
                }
                _items.Add(id, command);
            }
            _changed();
            return command;
        }
    }

    /// <summary>An ordered list of site items with unique names, placed by SitePosition.</summary>
    public class SiteList<T> where T : class
    {
        private readonly Func<T, string> _nameOf;
        private readonly List<T> _items = new List<T>();
        private T _last;

        internal SiteList(Action changed, Func<T, string> nameOf)
        {
            Changed = changed;
            _nameOf = nameOf;
        }

        internal Action Changed { get; private set; }

        /// <summary>A copy of the items in their order.</summary>
        public IList<T> Snapshot()
        {
            lock (_items)
            {
                return _items.ToArray();
            }
        }

        public bool Contains(string id)
        {
            return Find(id) != null;
        }

        public T Find(string id)
        {
            lock (_items)
            {
                return _items.Find(item => _nameOf(item) == id);
            }
        }

        public void Remove(string id)
        {
            lock (_items)
            {
                T item = _items.Find(i => _nameOf(i) == id);
                if (item == null)
                {
                    return;
                }
                _items.Remove(item);
                if (_last == item)
                {
                    _last = null;
                }
            }
            Changed();
        }

        /// <summary>Inserts the item, or returns the one of the same name that is there already.</summary>
        internal T Insert(T item, SitePosition position)
        {
            lock (_items)
            {
                T existing = _items.Find(i => _nameOf(i) == _nameOf(item));
                if (existing != null)
                {
                    return existing;
                }
                _items.Insert(IndexFor(position), item);
                _last = item;
            }
            Changed();
            return item;
        }

        private int IndexFor(SitePosition position)
        {
            switch (position.Kind)
            {
                case SitePosition.Placement.Start:
                    return 0;
                case SitePosition.Placement.AfterPrevious:
                    return _last == null ? _items.Count : _items.IndexOf(_last) + 1;
                case SitePosition.Placement.After:
                case SitePosition.Placement.Before:
                    int anchor = _items.FindIndex(i => _nameOf(i) == position.Anchor);
                    if (anchor < 0)
                    {
                        return _items.Count;
                    }
                    return position.Kind == SitePosition.Placement.After ? anchor + 1 : anchor;
                default:
                    return _items.Count;
            }
        }
    }

    public enum SiteItemKind
    {
        Menu,
        Group,
        Item
    }

    /// <summary>A menu (its command carries its text and state), a group of items, or the menu item of a command.</summary>
    public sealed class SiteMenuItem : IMenuBarSiteItem
    {
        internal SiteMenuItem(Action changed, SiteItemKind kind, string name, CommandItem command, SiteSeparator separator)
        {
            Kind = kind;
            Name = name;
            Command = command;
            Separator = separator;
            Items = new SiteMenuItemCollection(changed);
        }

        public SiteItemKind Kind { get; private set; }

        public string Name { get; private set; }

        public CommandItem Command { get; private set; }

        public SiteSeparator Separator { get; private set; }

        public SiteMenuItemCollection Items { get; private set; }

        ICommandItem IMenuBarSiteItem.Command
        {
            get { return Command; }
        }

        IMenuBarSiteItemCollection IMenuBarSiteItem.Items
        {
            get { return Items; }
        }
    }

    public sealed class SiteMenuItemCollection : SiteList<SiteMenuItem>, IMenuBarSiteItemCollection
    {
        internal SiteMenuItemCollection(Action changed)
            : base(changed, item => item.Name)
        {
        }

        ICollection<IMenuBarSiteItem> IMenuBarSiteItemCollection.Items
        {
            get { return new List<IMenuBarSiteItem>(Snapshot()).AsReadOnly(); }
        }

        public IMenuBarSiteItem CreateMenu(string id, string text, SitePosition position, SiteSeparator separator)
        {
            CommandItem command = new CommandItem(Changed, id, text, text, null, null);
            return Insert(new SiteMenuItem(Changed, SiteItemKind.Menu, id, command, separator), position);
        }

        public IMenuBarSiteItem CreateGroup(string id, SitePosition position, SiteSeparator separator)
        {
            return Insert(new SiteMenuItem(Changed, SiteItemKind.Group, id, null, separator), position);
        }

        public IMenuBarSiteItem CreateMenuItem(ICommandItem command, SitePosition position, SiteSeparator separator)
        {
            return Insert(new SiteMenuItem(Changed, SiteItemKind.Item, command.Name, (CommandItem)command, separator), position);
        }

        /// <summary>The menu, group or item of this id at any depth; null when there is none.</summary>
        public SiteMenuItem FindDeep(string id)
        {
            foreach (SiteMenuItem item in Snapshot())
            {
                SiteMenuItem found = item.Name == id ? item : item.Items.FindDeep(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class MenuSite : IMenuBarSite
    {
        internal MenuSite(Action changed)
        {
            SiteItems = new SiteMenuItemCollection(changed);
        }

        public SiteMenuItemCollection SiteItems { get; private set; }

        IMenuBarSiteItemCollection IMenuBarSite.SiteItems
        {
            get { return SiteItems; }
        }
    }

    public sealed class SiteToolBarItem : IToolBarItem
    {
        internal SiteToolBarItem(Action changed, CommandItem command, SiteSeparator separator, SiteControlStyle style)
        {
            Command = command;
            Separator = separator;
            Style = style;
            DropDownItems = new SiteMenuItemCollection(changed);
        }

        public string Name
        {
            get { return Command.Name; }
        }

        public CommandItem Command { get; private set; }

        public SiteSeparator Separator { get; private set; }

        public SiteControlStyle Style { get; private set; }

        public SiteMenuItemCollection DropDownItems { get; private set; }

        IMenuBarSiteItemCollection IToolBarItem.DropDownItems
        {
            get { return DropDownItems; }
        }
    }

    public sealed class SiteToolBarItemCollection : SiteList<SiteToolBarItem>, IToolBarItemCollection
    {
        internal SiteToolBarItemCollection(Action changed)
            : base(changed, item => item.Name)
        {
        }

        public IToolBarItem CreateButton(ICommandItem command, SitePosition position, SiteSeparator separator, SiteControlStyle style)
        {
            return Insert(new SiteToolBarItem(Changed, (CommandItem)command, separator, style), position);
        }
    }

    public sealed class SiteToolBar : IToolBar
    {
        internal SiteToolBar(Action changed, string name, string title)
        {
            Name = name;
            Title = title;
            Items = new SiteToolBarItemCollection(changed);
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public SiteToolBarItemCollection Items { get; private set; }

        IToolBarItemCollection IToolBar.Items
        {
            get { return Items; }
        }
    }

    public sealed class ToolBarSite : SiteList<SiteToolBar>, IToolBarSite, IToolBarCollection
    {
        internal ToolBarSite(Action changed)
            : base(changed, toolBar => toolBar.Name)
        {
        }

        IToolBarCollection IToolBarSite.SiteItems
        {
            get { return this; }
        }

        public IToolBar CreateToolBar(string id, string title, SitePosition position)
        {
            return Insert(new SiteToolBar(Changed, id, title), position);
        }

        /// <summary>The tool bar item of this name in any tool bar; null when there is none.</summary>
        public SiteToolBarItem FindItem(string name)
        {
            foreach (SiteToolBar toolBar in Snapshot())
            {
                SiteToolBarItem item = toolBar.Items.Find(name);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
