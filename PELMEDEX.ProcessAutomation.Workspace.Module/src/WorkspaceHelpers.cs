using System;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Core;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Static helpers over the workflow content group's sidebars; the Try methods return false when
    /// something is absent, and only TryGetWorkspaceMember throws.
    /// </summary>
    public class WorkspaceHelpers
    {
        // Cafe Content Space Service
        private static readonly IContentSpaceService _contentSpaceService = ServicesManager.Get<IContentSpaceService>(false);

        /// <summary>
        /// Gets the sidebar with the given name
        /// </summary>
        /// <param name="sidebarName"></param>
        /// <param name="sidebar"></param>
        /// <returns>True if successful, otherwise false</returns>
        private static bool TryGetSidebar(string sidebarName, out IContentSidebar sidebar)
        {
            sidebar = null;

            // The service is resolved once at type load and may be null; every lookup then returns
            // false instead of throwing.
            if (_contentSpaceService == null || String.IsNullOrEmpty(sidebarName))
                return false;

            IContentGroup contentGroup;
            // Sidebars are looked up only in the workflow content group, so a sidebar registered
            // under another group is never found.
            if (!_contentSpaceService.ContentGroups.TryGetValue(MyContentGroups.Workflow, out contentGroup))
                return false;

            return contentGroup.Sidebars.TryGetValue(sidebarName, out sidebar);
        }

        /// <summary>
        /// Gets the variables sidebar
        /// </summary>
        /// <param name="variablesSidebar"></param>
        /// <returns>True if successful, otherwise false</returns>
        public static bool TryGetVariablesSidebar(out IContentSidebar variablesSidebar)
        {
            return TryGetSidebar(MySidebars.DataGrid, out variablesSidebar);
        }

        /// <summary>
        /// Gets the search sidebar
        /// </summary>
        /// <param name="searchSidebar"></param>
        /// <returns>True if successful, otherwise false</returns>
        public static bool TryGetSearchSidebar(out IContentSidebar searchSidebar)
        {
            return TryGetSidebar(MySidebars.Search, out searchSidebar);
        }

        /// <summary>
        /// Gets the sidebar view
        /// </summary>
        /// <param name="sidebarName"></param>
        /// <param name="sidebarViewId"></param>
        /// <param name="sidebarView"></param>
        /// <returns>True if successful, otherwise false</returns>
        private static bool TryGetSidebarView(string sidebarName, string sidebarViewId, out ISidebarView sidebarView)
        {
            sidebarView = null;

            IContentSidebar sidebar;
            if (!TryGetSidebar(sidebarName, out sidebar))
                return false;

            // A sidebar without views, or with an empty view list, fails the lookup rather than
            // returning a default.
            if (sidebar.Views != null && sidebar.Views.Items != null && sidebar.Views.Items.Count > 0)
            {
                // Null or empty id means "first view", which is how the search sidebar view is
                // picked.
                if(String.IsNullOrEmpty(sidebarViewId))
                    sidebarView = sidebar.Views.Items[0];
                else
                {
                    foreach (ISidebarView sidebarViewItem in sidebar.Views.Items)
                    {
                        // Ids are compared with ordinal string equality, so case must match; the
                        // first matching view wins if ids repeat.
                        if (sidebarViewItem.Id == sidebarViewId)
                        {
                            sidebarView = sidebarViewItem;
                            break;
                        }
                    }
                }                    
            }

            // An id with no matching view leaves the result null, so the method reports false.
            return sidebarView != null;
        }

        /// <summary>
        /// Gets the variables sidebar view
        /// </summary>
        /// <param name="dataTabId"></param>
        /// <param name="variablesSidebarView"></param>
        /// <returns>True if successful, otherwise false</returns>
        public static bool TryGetVariablesSidebarView(string dataTabId, out ISidebarView variablesSidebarView)
        {
            return TryGetSidebarView(MySidebars.DataGrid, dataTabId, out variablesSidebarView);
        }

        /// <summary>
        /// Gets the search sidebar view
        /// </summary>
        /// <param name="searchSidebarView"></param>
        /// <returns>True if successful, otherwise false</returns>
        public static bool TryGetSearchSidebarView(out ISidebarView searchSidebarView)
        {
            // Passing null selects the first view of the search sidebar.
            return TryGetSidebarView(MySidebars.Search, null, out searchSidebarView);
        }

        /// <summary>
        /// Gets the workspace member of a rdo
        /// </summary>
        /// <param name="revisionedDesignableObject"></param>
        /// <param name="workspaceMember"></param>
        /// <returns>True if successful, otherwise false</returns>
        public static bool TryGetWorkspaceMember(IRevisionedDesignableObject revisionedDesignableObject, out IWorkspaceMember workspaceMember)
        {
            // A null object is an ordinary miss, unlike the service checks below, which throw.
            if (revisionedDesignableObject == null)
            {
                workspaceMember = null;
                return false;
            }

            IProcessAutomationService processAutomationService;
            // A missing automation service or workspace throws InvalidOperationException instead
            // of returning false, so callers must be ready for the exception.
            if (!ProcessAutomationEnvironment.GetInstance().TryGetProcessAutomationService(out processAutomationService))
            {
                throw new InvalidOperationException("The process automation service is not available.");
            }

            if (processAutomationService.Workspace == null)
            {
                throw new InvalidOperationException("The workspace is not available off of the process automation service.");
            }

            workspaceMember = processAutomationService.Workspace.GetWorkspaceMemberByRevisionedDesignableObjectId(revisionedDesignableObject.Id);

            return workspaceMember != null;
        }
    }
}
