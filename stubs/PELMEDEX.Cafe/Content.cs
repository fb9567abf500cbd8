// Stand-in for the host framework's content space interfaces: registered categories, content groups,
// sidebars and their views, the content groups with their views and sidebars, the sidebar layout and
// the content behaviours. The implementations are in Host/ContentSpaceService.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Modules;

namespace PELMEDEX.Cafe.Interface.Content
{
    public enum ContentGroupType
    {
        Design
    }

    public enum SidebarLocation
    {
        Left
    }

    public enum SidebarChildStyle
    {
        SplitVertical,
        Multiple
    }

    /// <summary>A rule that makes a content group unavailable; the group is available while all its rules allow it.</summary>
    public interface IContentGroupBehavior
    {
        bool IsAvailable { get; }
        event EventHandler AvailabilityChanged;
    }

    public interface IContentSpaceService
    {
        IRegisteredCategoryCollection RegisteredCategories { get; }
        IRegisteredContentGroupCollection RegisteredContentGroups { get; }
        IRegisteredSidebarCollection RegisteredSidebars { get; }
        IContentGroupCollection ContentGroups { get; }
        IContentGroup ActiveContentGroup { get; }
        event EventHandler ContentGroupActivated;
        void SetActiveContentGroup(IContentGroup group);
    }

    public interface IRegisteredCategory
    {
    }

    public interface IRegisteredCategoryCollection
    {
        IRegisteredCategory this[string id] { get; }
        IRegisteredCategory Register(ICafeModule module, string id, string title, string description, Icon icon, object parameter);
    }

    public interface IRegisteredContentGroup
    {
        string Id { get; }
        string Title { get; }
        string Description { get; }
        Icon Icon { get; }
    }

    public interface IRegisteredContentGroupCollection
    {
        IRegisteredContentGroup Register(ICafeModule module, IRegisteredCategory category, string id, string title, string description, Icon icon, object parameter);
    }

    public interface IRegisteredSidebar
    {
        ICafeModule Module { get; }
        IRegisteredSidebarViewCollection Views { get; }
    }

    public interface IRegisteredSidebarCollection
    {
        IRegisteredSidebar this[string id] { get; }
        IRegisteredSidebar Register(ICafeModule module, IRegisteredCategory category, string id, string title, string description, Icon icon);
    }

    public interface IRegisteredSidebarView
    {
    }

    public interface IRegisteredSidebarViewCollection
    {
        IRegisteredSidebarView this[string id] { get; }
        bool TryGetValue(string id, out IRegisteredSidebarView view);
        void Remove(string id);
        IRegisteredSidebarView Register(ICafeModule module, string id);
        IRegisteredSidebarView Register(ICafeModule module, string id, object parameter);
    }

    public interface IContentGroup
    {
        string Id { get; }
        string Title { get; }
        string Description { get; }
        Icon Icon { get; }
        IContentView ActiveView { get; }
        IContentViewCollection Views { get; }
        IContentSidebarCollection Sidebars { get; }
        IDefaultSidebarCollection DefaultSidebars { get; }
        void ApplyBehavior(IContentGroupBehavior behavior);
    }

    public interface IContentGroupCollection
    {
        IContentGroup this[string id] { get; }
        bool TryGetValue(string id, out IContentGroup group);
        IContentGroup AddNew(IRegisteredContentGroup registeredGroup, ContentGroupType type, string id, string title, string description, Icon icon, object parameter);
    }

    public interface IContentView
    {
        string Id { get; }
        string Title { get; set; }
        string Description { get; set; }
        int HelpTopic { get; set; }
        IContentGroup ContentGroup { get; }
        event EventHandler Activated;
        event EventHandler Deactivated;
        event EventHandler Closed;
        void Show();
        T GetView<T>() where T : class;
    }

    public interface IContentViewCollection
    {
        bool Contains(string id);
        void Remove(string id);
        IContentView AddNew<T>(string id, string title, string description, Icon icon, object parameter, T view) where T : class;
    }

    public interface IContentSidebar
    {
        ISidebarViewCollection Views { get; }
    }

    public interface IContentSidebarCollection
    {
        IContentSidebar this[string id] { get; }
        bool TryGetValue(string id, out IContentSidebar sidebar);
    }

    public interface IDefaultSidebarCollection
    {
        void Add(IRegisteredSidebar sidebar, SidebarLayout layoutGroup);
    }

    public interface ISidebarView
    {
        string Id { get; }
        void Show();
        void Hide();
        void BringToFront();
        T GetView<T>() where T : class;
    }

    public interface ISidebarViewCollection
    {
        IList<ISidebarView> Items { get; }
        bool TryGetValue(string id, out ISidebarView view);
        void Remove(string id);
        ISidebarView AddNew<T>(IRegisteredSidebarView registeredView, string id, object parameter, T view) where T : class;
    }

    /// <summary>A node of the sidebar layout: the root at one side of the window, or a named group in it.</summary>
    public class SidebarLayout
    {
        private SidebarLayout(SidebarLayout parent, string name, SidebarLocation location, int size, SidebarChildStyle style)
        {
            Parent = parent;
            Name = name;
            Location = location;
            Size = size;
            Style = style;
        }

        public SidebarLayout Parent { get; private set; }

        public string Name { get; private set; }

        public SidebarLocation Location { get; private set; }

        public int Size { get; private set; }

        public SidebarChildStyle Style { get; private set; }

        public static SidebarLayout Root(SidebarLocation location, int size, SidebarChildStyle style)
        {
            return new SidebarLayout(null, location.ToString(), location, size, style);
        }

        public SidebarLayout AddGroup(string name, SidebarChildStyle style)
        {
            return new SidebarLayout(this, name, Location, Size, style);
        }
    }

    public static class ContentBehaviors
    {
        /// <summary>The command is unavailable while another content group than the given one is active.</summary>
        public static ICommandBehavior UnavailableForOtherContentGroups(string contentGroupId)
        {
            return new Host.ActiveContentGroupBehavior(contentGroupId);
        }
    }
}
