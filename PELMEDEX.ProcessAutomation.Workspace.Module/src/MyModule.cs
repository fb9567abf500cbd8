/*
 * Holds the string ids the workspace module uses to register itself and to look up its parts in
 * the host: module, category, content group, sidebar, sidebar view and toolbar. Registration and
 * lookup must use the same field, because the host matches these strings exactly. Sidebars and
 * their views have parallel names under different prefixes.
 */
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Client.Resources;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    class MyModule
    {
        public static readonly string Workflow = "ProcessAutomation.Module.Workflow";

    }

    class MyCategories
    {
        public static readonly string Workflow = "ProcessAutomation.Categories.Workflow";
    }

    class MyContentGroups
    {
        public static readonly string Workflow = "ProcessAutomation.ContentGroups.Workflow";
    }

    /// <summary>
    /// RegisterAndLayoutSidebars looks sidebars up by these same values right after registering
    /// them.
    /// </summary>
    class MySidebars
    {
        public static readonly string DataGrid = "ProcessAutomation.Sidebars.DataGrid";
        public static readonly string Properties = "ProcessAutomation.Sidebars.Properties";
        public static readonly string Toolbox = "ProcessAutomation.Sidebars.Toolbox";
        public static readonly string Outline = "ProcessAutomation.Sidebars.Outline";
        public static readonly string Search = "ProcessAutomation.Sidebars.Search";

		}
    
    /// <summary>
    /// Unlike the other id holders, this class is public.
    /// </summary>
    public class MySidebarViews
    {
        /// <summary>
        /// Each view id is registered on the sidebar with the matching name, except Variables,
        /// which goes on the DataGrid sidebar.
        /// </summary>
        public static readonly string Variables = "ProcessAutomation.SidebarViews.Variables";
        public static readonly string Properties = "ProcessAutomation.SidebarViews.Properties";
        public static readonly string Toolbox = "ProcessAutomation.SidebarViews.Toolbox";
        public static readonly string Outline = "ProcessAutomation.SidebarViews.Outline";
        public static readonly string Search = "ProcessAutomation.SidebarViews.Search";
    }

    /// <summary>
    /// Tool bar ids.
    /// </summary>
    class MyToolbar
    {
        public static readonly string IPAToolbar = "ProcessAutomation.Toolbars.IPA";
    }
}
