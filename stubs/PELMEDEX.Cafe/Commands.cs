// Stand-in for the host framework's command interfaces: commands by id, the menu bar, tool bars and
// context menus as collections of site items, positions and separators, and the host's standard
// menus and tool bar. The implementations are in Host/CommandManagerService.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using PELMEDEX.Cafe.Host;
using PELMEDEX.Cafe.Interface.Commands.Standard;
using PELMEDEX.Cafe.Interface.Services;

namespace PELMEDEX.Cafe.Interface.Commands
{
    public enum CommandState
    {
        Enabled,
        Disabled
    }

    public enum SiteSeparator
    {
        None,
        Before,
        After,
        AfterOnly,
        BeginGroup
    }

    public enum SiteControlStyle
    {
        Image,
        TextAndImage
    }

    /// <summary>A rule that makes a command unavailable; the command is available while all its rules allow it.</summary>
    public interface ICommandBehavior
    {
        bool IsAvailable { get; }
        event EventHandler AvailabilityChanged;
    }

    public interface ICommandItem
    {
        string Name { get; }
        string Title { get; set; }
        Image Icon { get; }
        CommandState State { get; set; }
        event EventHandler<CafeEventArgs<object>> Execute;
        void ApplyBehavior(ICommandBehavior behavior);
    }

    public interface ICommandItemCollection
    {
        ICommandItem this[string id] { get; }
        bool Contains(string id);
        ICommandItem Create(string id, string text, string description);
        ICommandItem Create(string id, string text, string description, Image image);
        ICommandItem Create(string id, string text, string description, Image image, string shortcut);
    }

    public interface ICommandManagerService
    {
        ICommandItemCollection Commands { get; }
        IMenuBarSite MenuBar { get; }
        IMenuBarSite ContextMenus { get; }
        IToolBarSite ToolBar { get; }
    }

    public interface IMenuBarSite
    {
        IMenuBarSiteItemCollection SiteItems { get; }
    }

    /// <summary>A menu, a group of items shown between separators, or a menu item of a command.</summary>
    public interface IMenuBarSiteItem
    {
        string Name { get; }
        ICommandItem Command { get; }
        IMenuBarSiteItemCollection Items { get; }
    }

    public interface IMenuBarSiteItemCollection
    {
        ICollection<IMenuBarSiteItem> Items { get; }
        bool Contains(string id);
        void Remove(string id);
        IMenuBarSiteItem CreateMenu(string id, string text, SitePosition position, SiteSeparator separator);
        IMenuBarSiteItem CreateGroup(string id, SitePosition position, SiteSeparator separator);
        IMenuBarSiteItem CreateMenuItem(ICommandItem command, SitePosition position, SiteSeparator separator);
    }

    public interface IToolBarSite
    {
        IToolBarCollection SiteItems { get; }
    }

    public interface IToolBarCollection
    {
        IToolBar CreateToolBar(string id, string title, SitePosition position);
    }

    public interface IToolBar
    {
        IToolBarItemCollection Items { get; }
    }

    public interface IToolBarItemCollection
    {
        IToolBarItem CreateButton(ICommandItem command, SitePosition position, SiteSeparator separator, SiteControlStyle style);
    }

    public interface IToolBarItem
    {
        IMenuBarSiteItemCollection DropDownItems { get; }
    }

    /// <summary>Where a new site item goes among its siblings.</summary>
    public sealed class SitePosition
    {
        internal enum Placement
        {
            Start,
            End,
            AfterPrevious,
            After,
            Before
        }

        private SitePosition(Placement kind, string anchor)
        {
            Kind = kind;
            Anchor = anchor;
        }

        internal Placement Kind { get; private set; }

        internal string Anchor { get; private set; }

        public static SitePosition Start()
        {
            return new SitePosition(Placement.Start, null);
        }

        public static SitePosition End()
        {
            return new SitePosition(Placement.End, null);
        }

        /// <summary>After the item created last in the same collection; at the end when there is none.</summary>
        public static SitePosition After()
        {
            return new SitePosition(Placement.AfterPrevious, null);
        }

        public static SitePosition After(string siteItemId)
        {
            return new SitePosition(Placement.After, siteItemId);
        }

        public static SitePosition After(CafeStandardItem standardItem)
        {
            return After(standardItem.Id);
        }

        public static SitePosition Before(CafeStandardItem standardItem)
        {
            return new SitePosition(Placement.Before, standardItem.Id);
        }
    }

    /// <summary>The host's standard menus.</summary>
    public static class CafeMenus
    {
        private static readonly FileMenuItem _file = new FileMenuItem();
        private static readonly CafeMenu _window = new CafeMenu(StandardIds.WindowMenu);

        public static FileMenuItem File
        {
            get { return _file; }
        }

        public static CafeMenu Window
        {
            get { return _window; }
        }

        public class FileMenuItem : CafeMenu
        {
            private readonly NewOperationsItem _newOperations = new NewOperationsItem();

            internal FileMenuItem()
                : base(StandardIds.FileMenu)
            {
            }

            public NewOperationsItem NewOperations
            {
                get { return _newOperations; }
            }
        }

        public class NewOperationsItem : CafeMenu
        {
            private readonly CafeMenu _new = new CafeMenu(StandardIds.FileNewMenu);

            internal NewOperationsItem()
                : base(StandardIds.FileNewOperations)
            {
            }

            public CafeStandardItem New
            {
                get { return _new; }
            }
        }
    }

    /// <summary>The host's standard tool bar.</summary>
    public static class CafeToolBars
    {
        private static readonly StandardToolBar _standard = new StandardToolBar();

        public static StandardToolBar Standard
        {
            get { return _standard; }
        }

        public class StandardToolBar : CafeStandardItem
        {
            private readonly NewOperationsItem _newOperations = new NewOperationsItem();

            internal StandardToolBar()
                : base(StandardIds.StandardToolBar)
            {
            }

            public NewOperationsItem NewOperations
            {
                get { return _newOperations; }
            }
        }

        public class NewOperationsItem : CafeStandardItem
        {
            private readonly CafeToolBarItem _new = new CafeToolBarItem(StandardIds.StandardNewButton);

            internal NewOperationsItem()
                : base(StandardIds.StandardNewOperations)
            {
            }

            public CafeStandardItem New
            {
                get { return _new; }
            }
        }
    }

    /// <summary>The ids of the site items the host creates itself.</summary>
    internal static class StandardIds
    {
        public const string FileMenu = "Cafe.Menus.File";
        public const string FileNewOperations = "Cafe.Menus.File.NewOperations";
        public const string FileNewMenu = "Cafe.Menus.File.New";
        public const string WindowMenu = "Cafe.Menus.Window";
        public const string StandardToolBar = "Cafe.ToolBars.Standard";
        public const string StandardNewOperations = "Cafe.ToolBars.Standard.NewOperations";
        public const string StandardNewButton = "Cafe.ToolBars.Standard.New";
    }
}

namespace PELMEDEX.Cafe.Interface.Commands.Standard
{
    /// <summary>A menu, group, tool bar or tool bar item that the host creates itself, known by its id.</summary>
    public abstract class CafeStandardItem
    {
        internal CafeStandardItem(string id)
        {
            Id = id;
        }

        internal string Id { get; private set; }

        internal static CommandManagerService Service
        {
            get { return ServicesManager.Get<ICommandManagerService>(true) as CommandManagerService; }
        }
    }

    public class CafeMenu : CafeStandardItem
    {
        internal CafeMenu(string id)
            : base(id)
        {
        }

        /// <summary>The host's menu (or group) of this id in the menu bar.</summary>
        public IMenuBarSiteItem SiteItem
        {
            get { return Service.MenuBar.SiteItems.FindDeep(Id); }
        }
    }

    public class CafeToolBarItem : CafeStandardItem
    {
        internal CafeToolBarItem(string id)
            : base(id)
        {
        }

        public IToolBarItem SiteItem
        {
            get { return Service.ToolBar.FindItem(Id); }
        }
    }
}
