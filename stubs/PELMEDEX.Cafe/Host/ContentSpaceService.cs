// Stand-in for the host framework's content space: registered categories, content groups and sidebars
// (with their views), the content groups with their availability, views and sidebars, and the active
// content group. Views are kept as plain objects: the host never looks into them (they may be WPF).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Modules;

namespace PELMEDEX.Cafe.Host
{
    /// <summary>Items by id in the order they were added.</summary>
    public class Registry<T> where T : class
    {
        private readonly Func<T, string> _idOf;
        private readonly List<T> _items = new List<T>();

        internal Registry(Func<T, string> idOf)
        {
            _idOf = idOf;
        }

        /// <summary>The item of this id; null when there is none.</summary>
        public T this[string id]
        {
            get
            {
                T item;
                TryGetValue(id, out item);
                return item;
            }
        }

        public bool TryGetValue(string id, out T item)
        {
            lock (_items)
            {
                item = _items.Find(i => _idOf(i) == id);
            }
            return item != null;
        }

        public bool Contains(string id)
        {
            return this[id] != null;
        }

        /// <summary>Changes the order of the items.</summary>
        internal void Reorder(Action<List<T>> reorder)
        {
            lock (_items)
            {
                reorder(_items);
            }
        }

        public IList<T> Snapshot()
        {
            lock (_items)
            {
                return _items.ToArray();
            }
        }

        /// <summary>Removes the item of this id and returns it; null when there is none.</summary>
        internal T Take(string id)
        {
            lock (_items)
            {
                T item = _items.Find(i => _idOf(i) == id);
                _items.Remove(item);
                return item;
            }
        }

        /// <summary>Adds the item; an id that is taken already is refused.</summary>
        internal T Add(T item)
        {
            lock (_items)
            {
                if (_items.Exists(i => _idOf(i) == _idOf(item)))
                {
                    throw new ArgumentException("The id " + _idOf(item) + " is taken already.", "id");
                }
                _items.Add(item);
            }
            return item;
        }
    }

    internal static class Views
    {
        /// <summary>The view object as T, or else its data context (the view model of a view) as T; read by reflection, so no view type is loaded.</summary>
        internal static T As<T>(object view) where T : class
        {
            T result = view as T;
            if (result == null && view != null)
            {
                PropertyInfo dataContext = view.GetType().GetProperty("DataContext", BindingFlags.Public | BindingFlags.Instance);
                if (dataContext != null && dataContext.GetIndexParameters().Length == 0)
                {
                    result = dataContext.GetValue(view, null) as T;
                }
            }
            return result;
        }
    }

    public sealed class ContentSpaceService : IContentSpaceService
    {
        private readonly RegisteredCategoryCollection _categories = new RegisteredCategoryCollection();
        private readonly RegisteredContentGroupCollection _registeredGroups = new RegisteredContentGroupCollection();
        private readonly RegisteredSidebarCollection _registeredSidebars = new RegisteredSidebarCollection();
        private readonly ContentGroupCollection _groups;
        private readonly object _activeLock = new object();
        private ContentGroup _active;

        public ContentSpaceService()
        {
            _groups = new ContentGroupCollection(this);
        }

        public event EventHandler ContentGroupActivated;

        /// <summary>Raised when a group, its availability, views or sidebars change; possibly on another thread than the shell's.</summary>
        public event EventHandler Changed;

        public IRegisteredCategoryCollection RegisteredCategories
        {
            get { return _categories; }
        }

        public IRegisteredContentGroupCollection RegisteredContentGroups
        {
            get { return _registeredGroups; }
        }

        public IRegisteredSidebarCollection RegisteredSidebars
        {
            get { return _registeredSidebars; }
        }

        public ContentGroupCollection ContentGroups
        {
            get { return _groups; }
        }

        IContentGroupCollection IContentSpaceService.ContentGroups
        {
            get { return _groups; }
        }

        public IContentGroup ActiveContentGroup
        {
            get { lock (_activeLock) { return _active; } }
        }

        /// <summary>Activates the group; an unavailable group is refused and the active group stays.</summary>
        public void SetActiveContentGroup(IContentGroup group)
        {
            ContentGroup next = (ContentGroup)group;
            if (next != null && !next.IsAvailable)
            {
                CafeTracing.Topic.note("Content group {} is unavailable and is not activated", next.Id);
                return;
            }
            Activate(next);
        }

        private void Activate(ContentGroup next)
        {
            ContentGroup previous;
            lock (_activeLock)
            {
                previous = _active;
                if (previous == next)
                {
                    return;
                }
                _active = next;
            }
            if (previous != null && previous.ActiveView != null)
            {
                previous.ActiveView.Raise(ContentViewEvent.Deactivated);
            }
            if (next != null && next.ActiveView != null)
            {
                next.ActiveView.Raise(ContentViewEvent.Activated);
            }
            EventHandler handler = ContentGroupActivated;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
            OnChanged();
        }

        /// <summary>Activates the first available group when none is active.</summary>
        internal void ActivateFirstAvailable()
        {
            if (ActiveContentGroup == null)
            {
                ContentGroup first = _groups.Snapshot().FirstOrDefault(group => group.IsAvailable);
                if (first != null)
                {
                    Activate(first);
                }
            }
        }

        internal void OnAvailabilityChanged(ContentGroup group)
        {
            if (!group.IsAvailable && ActiveContentGroup == group)
            {
                Activate(null);
            }
            OnChanged();
        }

        internal void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public sealed class RegisteredCategory : IRegisteredCategory
    {
        internal RegisteredCategory(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public sealed class RegisteredCategoryCollection : Registry<RegisteredCategory>, IRegisteredCategoryCollection
    {
        internal RegisteredCategoryCollection()
            : base(category => category.Id)
        {
        }

        IRegisteredCategory IRegisteredCategoryCollection.this[string id]
        {
            get { return this[id]; }
        }

        public IRegisteredCategory Register(ICafeModule module, string id, string title, string description, Icon icon, object parameter)
        {
            return Add(new RegisteredCategory(id));
        }
    }

    public sealed class RegisteredContentGroup : IRegisteredContentGroup
    {
        internal RegisteredContentGroup(string id, string title, string description, Icon icon)
        {
            Id = id;
            Title = title;
            Description = description;
            Icon = icon;
        }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public Icon Icon { get; private set; }
    }

    public sealed class RegisteredContentGroupCollection : Registry<RegisteredContentGroup>, IRegisteredContentGroupCollection
    {
        internal RegisteredContentGroupCollection()
            : base(group => group.Id)
        {
        }

        public IRegisteredContentGroup Register(ICafeModule module, IRegisteredCategory category, string id, string title, string description, Icon icon, object parameter)
        {
            return Add(new RegisteredContentGroup(id, title, description, icon));
        }
    }

    public sealed class RegisteredSidebar : IRegisteredSidebar
    {
        internal RegisteredSidebar(ICafeModule module, string id, string title, string description)
        {
            Module = module;
            Id = id;
            Title = title;
            Description = description;
            Views = new RegisteredSidebarViewCollection();
        }

        public ICafeModule Module { get; private set; }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public RegisteredSidebarViewCollection Views { get; private set; }

        IRegisteredSidebarViewCollection IRegisteredSidebar.Views
        {
            get { return Views; }
        }
    }

    public sealed class RegisteredSidebarCollection : Registry<RegisteredSidebar>, IRegisteredSidebarCollection
    {
        internal RegisteredSidebarCollection()
            : base(sidebar => sidebar.Id)
        {
        }

        IRegisteredSidebar IRegisteredSidebarCollection.this[string id]
        {
            get { return this[id]; }
        }

        public IRegisteredSidebar Register(ICafeModule module, IRegisteredCategory category, string id, string title, string description, Icon icon)
        {
            return Add(new RegisteredSidebar(module, id, title, description));
        }
    }

    public sealed class RegisteredSidebarView : IRegisteredSidebarView
    {
        internal RegisteredSidebarView(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public override string ToString()
        {
            return Id;
        }
    }

    public sealed class RegisteredSidebarViewCollection : Registry<RegisteredSidebarView>, IRegisteredSidebarViewCollection
    {
        internal RegisteredSidebarViewCollection()
            : base(view => view.Id)
        {
        }

        IRegisteredSidebarView IRegisteredSidebarViewCollection.this[string id]
        {
            get { return this[id]; }
        }

        public bool TryGetValue(string id, out IRegisteredSidebarView view)
        {
            view = this[id];
            return view != null;
        }

        public void Remove(string id)
        {
            Take(id);
        }

        public IRegisteredSidebarView Register(ICafeModule module, string id)
        {
            return Register(module, id, null);
        }

        public IRegisteredSidebarView Register(ICafeModule module, string id, object parameter)
        {
            return Add(new RegisteredSidebarView(id));
        }
    }

    public sealed class ContentGroup : IContentGroup
    {
        private readonly ContentSpaceService _space;
        private readonly List<IContentGroupBehavior> _behaviors = new List<IContentGroupBehavior>();
        private ContentView _activeView;

        internal ContentGroup(ContentSpaceService space, string id, string title, string description, Icon icon)
        {
            _space = space;
            Id = id;
            Title = title;
            Description = description;
            Icon = icon;
            Views = new ContentViewCollection(this);
            Sidebars = new ContentSidebarCollection();
            DefaultSidebars = new DefaultSidebarCollection(this);
        }

        public string Id { get; private set; }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public Icon Icon { get; private set; }

        public ContentViewCollection Views { get; private set; }

        public ContentSidebarCollection Sidebars { get; private set; }

        public DefaultSidebarCollection DefaultSidebars { get; private set; }

        public ContentView ActiveView
        {
            get { return _activeView; }
        }

        /// <summary>Allowed by all its rules.</summary>
        public bool IsAvailable
        {
            get
            {
                lock (_behaviors)
                {
                    return _behaviors.TrueForAll(behavior => behavior.IsAvailable);
                }
            }
        }

        internal bool IsActive
        {
            get { return _space.ActiveContentGroup == this; }
        }

        internal ContentSpaceService Space
        {
            get { return _space; }
        }

        IContentView IContentGroup.ActiveView
        {
            get { return _activeView; }
        }

        IContentViewCollection IContentGroup.Views
        {
            get { return Views; }
        }

        IContentSidebarCollection IContentGroup.Sidebars
        {
            get { return Sidebars; }
        }

        IDefaultSidebarCollection IContentGroup.DefaultSidebars
        {
            get { return DefaultSidebars; }
        }

        public void ApplyBehavior(IContentGroupBehavior behavior)
        {
            lock (_behaviors)
            {
                _behaviors.Add(behavior);
            }
            behavior.AvailabilityChanged += (sender, e) => _space.OnAvailabilityChanged(this);
            _space.OnAvailabilityChanged(this);
        }

        /// <summary>Makes the view the group's active one; Activated and Deactivated are raised while the group is active.</summary>
        internal void SetActiveView(ContentView view)
        {
            ContentView previous = _activeView;
            if (previous == view)
            {
                return;
            }
            _activeView = view;
            if (IsActive)
            {
                if (previous != null)
                {
                    previous.Raise(ContentViewEvent.Deactivated);
                }
                if (view != null)
                {
                    view.Raise(ContentViewEvent.Activated);
                }
            }
            _space.OnChanged();
        }

        public override string ToString()
        {
            return Id;
        }
    }

    public sealed class ContentGroupCollection : Registry<ContentGroup>, IContentGroupCollection
    {
        private readonly ContentSpaceService _space;

        internal ContentGroupCollection(ContentSpaceService space)
            : base(group => group.Id)
        {
            _space = space;
        }

        IContentGroup IContentGroupCollection.this[string id]
        {
            get { return this[id]; }
        }

        public bool TryGetValue(string id, out IContentGroup group)
        {
            group = this[id];
            return group != null;
        }

        public IContentGroup AddNew(IRegisteredContentGroup registeredGroup, ContentGroupType type, string id, string title, string description, Icon icon, object parameter)
        {
            ContentGroup group = Add(new ContentGroup(_space, id, title, description, icon));
            _space.OnChanged();
            return group;
        }
    }

    internal enum ContentViewEvent
    {
        Activated,
        Deactivated,
        Closed
    }

    public sealed class ContentView : IContentView
    {
        private readonly object _view;

        internal ContentView(ContentGroup group, string id, string title, string description, object view)
        {
            Group = group;
            Id = id;
            Title = title;
            Description = description;
            _view = view;
        }

        public event EventHandler Activated;

        public event EventHandler Deactivated;

        public event EventHandler Closed;

        public ContentGroup Group { get; private set; }

        public string Id { get; private set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int HelpTopic { get; set; }

        /// <summary>The view object as the module handed it over.</summary>
        public object View
        {
            get { return _view; }
        }

        IContentGroup IContentView.ContentGroup
        {
            get { return Group; }
        }

        public void Show()
        {
            Group.SetActiveView(this);
        }

        /// <summary>Closes the view as the user does: it leaves its group, then Closed is raised.</summary>
        public void Close()
        {
            Group.Views.Remove(Id);
            Raise(ContentViewEvent.Closed);
        }

        public T GetView<T>() where T : class
        {
            return Views.As<T>(_view);
        }

        internal void Raise(ContentViewEvent which)
        {
            EventHandler handler = which == ContentViewEvent.Activated ? Activated : which == ContentViewEvent.Deactivated ? Deactivated : Closed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public sealed class ContentViewCollection : Registry<ContentView>, IContentViewCollection
    {
        private readonly ContentGroup _group;

        internal ContentViewCollection(ContentGroup group)
            : base(view => view.Id)
        {
            _group = group;
        }

        /// <summary>Removes the view; when it was the active one, the last remaining view becomes active.</summary>
        public void Remove(string id)
        {
            ContentView view = Take(id);
            if (view == null)
            {
                return;
            }
            if (_group.ActiveView == view)
            {
                IList<ContentView> rest = Snapshot();
                _group.SetActiveView(rest.Count > 0 ? rest[rest.Count - 1] : null);
            }
            _group.Space.OnChanged();
        }

        public IContentView AddNew<T>(string id, string title, string description, Icon icon, object parameter, T view) where T : class
        {
            ContentView contentView = Add(new ContentView(_group, id, title, description, view));
            _group.Space.OnChanged();
            return contentView;
        }
    }

    public sealed class ContentSidebar : IContentSidebar
    {
        internal ContentSidebar(ContentSpaceService space, RegisteredSidebar registered, SidebarLayout layout)
        {
            Registered = registered;
            Layout = layout;
            Views = new SidebarViewCollection(space);
        }

        public RegisteredSidebar Registered { get; private set; }

        public string Id
        {
            get { return Registered.Id; }
        }

        public SidebarLayout Layout { get; private set; }

        public SidebarViewCollection Views { get; private set; }

        ISidebarViewCollection IContentSidebar.Views
        {
            get { return Views; }
        }
    }

    public sealed class ContentSidebarCollection : Registry<ContentSidebar>, IContentSidebarCollection
    {
        internal ContentSidebarCollection()
            : base(sidebar => sidebar.Id)
        {
        }

        IContentSidebar IContentSidebarCollection.this[string id]
        {
            get { return this[id]; }
        }

        public bool TryGetValue(string id, out IContentSidebar sidebar)
        {
            sidebar = this[id];
            return sidebar != null;
        }
    }

    /// <summary>The sidebars a content group shows by default, each placed in a group of the sidebar layout.</summary>
    public sealed class DefaultSidebarCollection : IDefaultSidebarCollection
    {
        private readonly ContentGroup _group;

        internal DefaultSidebarCollection(ContentGroup group)
        {
            _group = group;
        }

        public void Add(IRegisteredSidebar sidebar, SidebarLayout layoutGroup)
        {
            _group.Sidebars.Add(new ContentSidebar(_group.Space, (RegisteredSidebar)sidebar, layoutGroup));
            _group.Space.OnChanged();
        }
    }

    public sealed class SidebarView : ISidebarView
    {
        private readonly SidebarViewCollection _owner;
        private readonly object _view;

        internal SidebarView(SidebarViewCollection owner, string id, object view)
        {
            _owner = owner;
            Id = id;
            _view = view;
        }

        public string Id { get; private set; }

        public object View
        {
            get { return _view; }
        }

        public bool IsVisible { get; private set; }

        public void Show()
        {
            IsVisible = true;
            _owner.Space.OnChanged();
        }

        public void Hide()
        {
            IsVisible = false;
            _owner.Space.OnChanged();
        }

        public void BringToFront()
        {
            IsVisible = true;
            _owner.Front = this;
            _owner.Space.OnChanged();
        }

        public T GetView<T>() where T : class
        {
            return Views.As<T>(_view);
        }
    }

    public sealed class SidebarViewCollection : Registry<SidebarView>, ISidebarViewCollection
    {
        internal SidebarViewCollection(ContentSpaceService space)
            : base(view => view.Id)
        {
            Space = space;
        }

        internal ContentSpaceService Space { get; private set; }

        /// <summary>The view brought to the front last; null when none was.</summary>
        public SidebarView Front { get; internal set; }

        IList<ISidebarView> ISidebarViewCollection.Items
        {
            get { return new List<ISidebarView>(Snapshot()).AsReadOnly(); }
        }

        public bool TryGetValue(string id, out ISidebarView view)
        {
            view = this[id];
            return view != null;
        }

        public void Remove(string id)
        {
            if (Take(id) == Front)
            {
                Front = null;
            }
            Space.OnChanged();
        }

        public ISidebarView AddNew<T>(IRegisteredSidebarView registeredView, string id, object parameter, T view) where T : class
        {
            SidebarView sidebarView = Add(new SidebarView(this, id, view));
            Space.OnChanged();
            return sidebarView;
        }
    }
}
