/*
 * Registers the workspace module with the host application, together with its design content group
 * and sidebars. Service startup waits until the application reports that it has started. Run
 * registers in order: module, category, content group definition and instance, then the sidebars
 * attached to that group. Each step uses objects created by the step before it. On
 * ApplicationStarted it adds the content group to the explorer bar, builds the process automation
 * service from the current session, registers it under both its concrete and interface types and
 * loads it. Load and Unload connect and disconnect that service, so they need that event to have
 * fired first.
 */
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.Cafe.Interface.Application.Availability;
using PELMEDEX.Cafe.Interface.Application.Availability.Scope;
using PELMEDEX.Cafe.Interface.Application.Availability.Entity;
using PELMEDEX.Cafe.Interface.Access;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Collections;
using PELMEDEX.Cafe.Interface.Command;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Modules;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Client.Resources;
using PELMEDEX.ProcessAutomation.DataTypes.Commands;
using PELMEDEX.ProcessAutomation.Interface;
using System;
using PELMEDEX.Cafe.Interface.Connection;
using System.Drawing;

using PELMEDEX.Cafe.Interface.Session;
namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class ModuleController
    {
        /// <summary>
        /// Host services are resolved when the controller is constructed, so they must already be
        /// registered when Module.Initialize creates it.
        /// </summary>
        readonly IApplicationService _ApplicationService = ServicesManager.Get<IApplicationService>();
        readonly INavigationService _NavigationService = ServicesManager.Get<INavigationService>();
        readonly ICommandManagerService _CMS = ServicesManager.Get<ICommandManagerService>();
        readonly IContentSpaceService _ContentSpaceService = ServicesManager.Get<IContentSpaceService>();
        private ICafeModule _RegisteredModule;
        private IRegisteredCategory _RegisteredCategory;
        private IContentGroup _ContentGroup;

        /// <summary>
        /// Null until ApplicationStarted fires; Load and Unload dereference it.
        /// </summary>
        private ProcessAutomationService _processAutomationService;
        
        public void Run()
        {
            //register the new module
            this.RegisterModuleAndCreateContentGroup();
            // Must follow RegisterModuleAndCreateContentGroup, since sidebar registration and
            // layout use the registered module, category and content group.
            this.RegisterAndLayoutSidebars();
            
            //attach handler for services to be created
            _ApplicationService.ApplicationStarted += _ApplicationService_ApplicationStarted;
        }

        void _ApplicationService_ApplicationStarted(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler run at most once per subscription made in Run.
            _ApplicationService.ApplicationStarted -= _ApplicationService_ApplicationStarted;

            // When there is no navigation service or explorer bar, only the explorer entry is
            // skipped; the content group itself remains registered.
            if (_NavigationService != null && _NavigationService.ExplorerBar != null) 
            {
                _NavigationService.ExplorerBar.AddNew(this._ContentGroup, this._ContentGroup.Id, this._ContentGroup.Title, this._ContentGroup.Description, this._ContentGroup.Icon);
            }
            
            var ss = ServicesManager.Get(typeof(IICSessionService), true) as IICSessionService;

            
            //register service: put it in the container
            _processAutomationService = new ProcessAutomationService(ss.Session, false);
            // Registered under both types so lookups by the concrete class and by
            // IProcessAutomationService return the same instance.
            ServicesManager.Add<ProcessAutomationService>(_processAutomationService);
            ServicesManager.Add<IProcessAutomationService>(_processAutomationService);
                      
            //Load the process automation server
            _processAutomationService.Load();
        }

        public void Unload()
        {
            _processAutomationService.Disconnect(false, string.Empty, false);
        }

	    public void Load()
        {
            _processAutomationService.Connect();
        }

        /// <summary>
        /// Builds the registration chain: the module, a category under it, a content group
        /// definition under both, and a design-type content group instance. That instance becomes
        /// unavailable when access for the given license descriptor is denied.
        /// </summary>
        private void RegisterModuleAndCreateContentGroup()
        {
            // The same resource string is passed as both title and description of the module.
            _RegisteredModule = _ApplicationService.RegisteredModules.Register(
                MyModule.Workflow, 
                Resources.Module_Name, 
                Resources.Module_Name, 
                PELMEDEX.Client.Resources.ProcessAutomation.General.Application.Icon);
	

            // The category, the content group definition and the instance all reuse the module's
            // title, description and icon.
            _RegisteredCategory = _ContentSpaceService.RegisteredCategories.Register(
                _RegisteredModule, 
                MyCategories.Workflow, 
                _RegisteredModule.Title, 
                _RegisteredModule.Description, 
                _RegisteredModule.Icon,
                null);

            //the following code registers a content group
            var previewGroup = _ContentSpaceService.RegisteredContentGroups.Register(
                _RegisteredModule, 
                _RegisteredCategory, 
                MyContentGroups.Workflow, 
                _RegisteredModule.Title, 
                _RegisteredModule.Description,
				_RegisteredModule.Icon, 
                null);

            //below registers an actual instance of the content group - i.e. content space
            _ContentGroup = _ContentSpaceService.ContentGroups.AddNew(previewGroup, ContentGroupType.Design, previewGroup.Id, previewGroup.Title, previewGroup.Description, previewGroup.Icon, null);
            //set availability
            _ContentGroup.ApplyBehavior(AccessBehaviors.ContentGroupUnavailableWhenAccessDenied(new LicenseAccessDescriptor("I3_ACCESS_IPA_DESIGNER")));
        }
        
        /// <summary>
        /// Registers three sidebars, then builds a left root layout split vertically with 300
        /// passed as its size and adds all three to one "Upper" group as defaults of the content
        /// group.
        /// </summary>
        private void RegisterAndLayoutSidebars()
        {
            //register our sidebars and the related instances
            RegisterToolboxSidebar();
            RegisterDataGridSidebar();
			// This registers the Search sidebar id, the third one placed in the group below.
			RegisterUsageSidebar();

            //layout the sidebars
			var layout = SidebarLayout.Root(SidebarLocation.Left, 300, SidebarChildStyle.SplitVertical);     // make left sidebar

            var upperleft = layout.AddGroup("Upper", SidebarChildStyle.Multiple);
		

            // Sidebars are looked up by the ids used when registering them, so every id added here
            // must have been registered above.
            _ContentGroup.DefaultSidebars.Add(_ContentSpaceService.RegisteredSidebars[MySidebars.Toolbox], upperleft);
            _ContentGroup.DefaultSidebars.Add(_ContentSpaceService.RegisteredSidebars[MySidebars.DataGrid], upperleft);
            _ContentGroup.DefaultSidebars.Add(_ContentSpaceService.RegisteredSidebars[MySidebars.Search], upperleft);

        }

        private Icon ImageToIcon(Bitmap image)
        {
            return Icon.FromHandle(image.GetHicon());
        }

        private void RegisterToolboxSidebar()
        {
            var s = _ContentSpaceService.RegisteredSidebars.Register(
				_RegisteredModule, _RegisteredCategory, MySidebars.Toolbox, Properties.Resources.View_Toolbox_Title,
				string.Empty, PELMEDEX.Client.Resources.ProcessAutomation.Workspace.Toolbox.Icon);
            // Each sidebar gets one view registered under the module; the sidebar id comes from
            // MySidebars and the view id from MySidebarViews.
            s.Views.Register(_RegisteredModule, MySidebarViews.Toolbox);
        }

        private void RegisterUsageSidebar()
        {
            // The Search sidebar is shown with the Outline icon resource.
            var s = _ContentSpaceService.RegisteredSidebars.Register(
                _RegisteredModule, _RegisteredCategory, MySidebars.Search, Resources.View_Search_Title,
                string.Empty, PELMEDEX.Client.Resources.ProcessAutomation.Workspace.Outline.Icon);
            s.Views.Register(_RegisteredModule, MySidebarViews.Search);
        }

        private void RegisterPropertiesSidebar()
        {
            // Registered without an icon.
            var s = _ContentSpaceService.RegisteredSidebars.Register(
                _RegisteredModule, _RegisteredCategory, MySidebars.Properties, Resources.View_Properties_Title,
                string.Empty, null);
            s.Views.Register(_RegisteredModule, MySidebarViews.Properties);
        }

        private void RegisterDataGridSidebar()
        {
            // Titled with the Variables resource string and paired with the Variables view id
            // rather than a DataGrid view.
            var s = _ContentSpaceService.RegisteredSidebars.Register(
				_RegisteredModule, _RegisteredCategory, MySidebars.DataGrid, Resources.Variables,
				string.Empty,
				PELMEDEX.Client.Resources.ProcessAutomation.General.Data.Icon);
            s.Views.Register(_RegisteredModule, MySidebarViews.Variables);
        }

        private void RegisterOutlineSidebar()
        {
            // Unlike the other sidebars, this one supplies a description resource.
            var s = _ContentSpaceService.RegisteredSidebars.Register(
				_RegisteredModule, _RegisteredCategory, MySidebars.Outline, Resources.Outline_Title,
				Resources.Outline_Description, PELMEDEX.Client.Resources.ProcessAutomation.Workspace.Outline.Icon);
            s.Views.Register(_RegisteredModule, MySidebarViews.Outline);
        }

    }

}
