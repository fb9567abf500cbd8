// Stand-in for the host framework's navigation interfaces: the explorer bar with its groups, each
// group's panes and tool bar, and the tree panes with their items, selection, in-place renaming,
// context menu and double-click. The implementations are in Host/NavigationService.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Navigation.Events;

namespace PELMEDEX.Cafe.Interface.Navigation
{
    public interface INavigationService
    {
        IExplorerBar ExplorerBar { get; }
    }

    public interface IExplorerBar
    {
        IList<INavBarGroup> Groups { get; }
        INavBarGroup AddNew(object tag, string id, string title, string description, Icon icon);
    }

    public interface INavBarGroup
    {
        string Id { get; }
        IList<INavBarGroupPane> Panes { get; }
        IToolBar ToolBar { get; }
        bool ShowToolBar { get; set; }

        /// <summary>The item of this id in any of the group's tree panes; null when there is none.</summary>
        INavItem FindNavItem(string id);

        /// <summary>Adds a pane that shows a tree (its provider is an INavPaneTreeProvider).</summary>
        INavBarGroupPane AddNew(object tag, string id, string title, string description, Icon icon);

        void Remove(string paneId);
    }

    public interface INavBarGroupPane
    {
        string Id { get; }
        INavBarGroup Group { get; }
        object Provider { get; }
        T GetProvider<T>() where T : class;
    }

    public interface INavItem
    {
        string Id { get; }
        string Title { get; }
        object Tag { get; set; }
    }

    public interface INavTreeItem : INavItem
    {
        new string Title { get; set; }
        string Description { get; set; }
        Image Image { get; set; }
        Icon Icon { get; set; }
        bool Selected { get; set; }
        bool Expanded { get; set; }
        INavTreeItemCollection Items { get; }
        INavTreeItem Parent { get; }
        INavBarGroupPane Pane { get; }
        bool IsExpanded();
        void Expand();
    }

    public interface INavTreeItemCollection
    {
        IList<INavTreeItem> Items { get; }
        int Count { get; }
        INavTreeItem AddNew(object tag, string id, string title, string description, Icon icon);
        void Sort(IComparer<INavTreeItem> comparer);
        void Remove(string id);
        IList<INavTreeItem> GetAllDescendants();
    }

    public interface INavPaneTreeProvider
    {
        INavTreeItemCollection Items { get; }
        INavTreeItem GetSelectedItem();

        /// <summary>Starts the in-place editing of the item's title; Renaming is raised when the user ends it.</summary>
        void StartRenaming(string id);

        event EventHandler SelectedItemChanged;
        event EventHandler<NavItemHandledEventArgs<INavTreeItem>> ItemDoubleClicked;
        event EventHandler<NavContextItemEventArgs<INavTreeItem>> ContextMenuOpen;
        event EventHandler ContextMenuClosed;
        event EventHandler<NavItemRenameEventArgs<INavTreeItem>> Renaming;
    }

    public class NavItemHandledEventArgs<T> : EventArgs
    {
        public NavItemHandledEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }

        /// <summary>Set by a handler that has done the work, so the host skips its default action.</summary>
        public bool Handled { get; set; }
    }

    public class NavContextItemEventArgs<T> : EventArgs
    {
        public NavContextItemEventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; private set; }

        /// <summary>The id of the root in the context menu site that the host shows; none when left null.</summary>
        public string ContextMenuId { get; set; }
    }
}

namespace PELMEDEX.Cafe.Interface.Navigation.Events
{
    public class NavItemRenameEventArgs<T> : EventArgs
    {
        public NavItemRenameEventArgs(T data, string newTitle)
        {
            Data = data;
            NewTitle = newTitle;
        }

        public T Data { get; private set; }

        public string NewTitle { get; private set; }

        /// <summary>Set by a handler that refuses the new title; the item keeps its old one.</summary>
        public bool Cancel { get; set; }
    }
}
