// The module starts as its host starts it: register, service and design environment, connect, lock and load,
// menus, tool bars and command states, and the service API.
using System.Linq;
using System.Xml;
using PELMEDEX.Cafe.Host;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;

namespace Enterprise.Tests.Workspace
{
    /// <summary>
    /// Checks the state the shared host fixture is in after the module started: registered module,
    /// content group and sidebars, services in ServicesManager, the workspace lock held on the
    /// server for this computer, and the built menus, tool bars and command states. Most tests only
    /// read that state. The lock-conflict test edits workspaces.xml under the server's lock to
    /// simulate another computer, then clears the lock and reconnects in finally so the fixture is
    /// loaded again.
    /// </summary>
    [Collection("Workspace")]
    public class StartTests
    {
        /// <summary>
        /// Definition ids appended to menu prefixes to form command and menu ids.
        /// </summary>
        private const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        private const string WorkItemId = "PELMEDEX.ProcessAutomation.Workflow.WorkItem";
        private readonly HostFixture _host;

        public StartTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void Initialize_RegistersTheModuleAndItsSidebarsAndTheLicenceKeepsTheGroupUnavailable()
        {
            CafeHost host = _host.Host;
            Assert.NotNull(host.Application.RegisteredModules["ProcessAutomation.Module.Workflow"]);
            Assert.NotNull(host.ContentSpace.RegisteredCategories["ProcessAutomation.Categories.Workflow"]);
            var group = host.ContentSpace.ContentGroups["ProcessAutomation.ContentGroups.Workflow"];
            Assert.False(group.IsAvailable);
            // Assert.Equal on sequences compares in order, so the sidebar order is checked too.
            Assert.Equal(new[] { "ProcessAutomation.Sidebars.Toolbox", "ProcessAutomation.Sidebars.DataGrid", "ProcessAutomation.Sidebars.Search" },
                group.Sidebars.Snapshot().Select(sidebar => sidebar.Registered.Id));
            Assert.NotNull(host.Navigation.ExplorerBar["ProcessAutomation.ContentGroups.Workflow"]);
        }

        [Fact]
        public void ApplicationStarted_RegistersTheServiceAndLoadsTheDesignEnvironment()
        {
            ProcessAutomationService service = _host.Service;
            // The service in ServicesManager is the fixture's instance, and its dependencies are
            // the same instances the manager returns.
            Assert.Same(service, ServicesManager.Get<IProcessAutomationService>());
            Assert.Same(service.Workspace, _host.Workspace);
            Assert.Same(ServicesManager.Get<IApplicationService>(), service.ApplicationService);
            Assert.Same(ServicesManager.Get<IStatusReportingService>(), service.StatusReportingService);
            Assert.NotNull(service.DesignableObjectService.GetRevisionedDefinitionById(ProcessId));
            Assert.NotNull(ServicesManager.Get<IFlowCache>());
            Assert.NotNull(PELMEDEX.ProcessAutomation.DataTypes.StringDataType.DESIGNABLE_OBJECT_DEFINITION);
            Assert.False(service.IsTemplateDeveloper);
            // Without template developer rights the Export_Template menu item is never added.
            Assert.Null(_host.Host.CommandManager.MenuBar.SiteItems.FindDeep(Constants.Menus.Export_Template));
        }

        [Fact]
        public void Connect_LocksTheWorkspaceOnTheServerForThisMachineAndLoadsIt()
        {
            Assert.True(_host.Workspace.IsLoaded);
            // M1 is the computer name this host connects with.
            Assert.Equal("M1", WorkspaceLock());
        }

        [Fact]
        public void Connect_WhenAnotherMachineHoldsTheLock_ShowsTheErrorAndDropsTheSession()
        {
            string message = null;
            // Captures the error text instead of showing a dialog.
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return System.Windows.Forms.DialogResult.OK; };
            try
            {
                _host.OnUi(() => _host.Session.Disconnect());
                _host.WaitFor(() => !_host.Workspace.IsLoaded);
                // Written while disconnected, so the following Connect finds the lock held by
                // another computer.
                SetWorkspaceLock("OTHER");
                _host.OnUi(() => _host.Session.Connect());
                _host.WaitFor(() => _host.Session.ConnectionState == ConnectionState.Down);
                Assert.Equal(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Error_Locking_Workspace, message);
                Assert.False(_host.Workspace.IsLoaded);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
                // Clearing the lock lets the reconnect load the workspace for the later tests.
                SetWorkspaceLock(string.Empty);
                _host.OnUi(() => _host.Session.Connect());
                _host.WaitFor(() => _host.Workspace.IsLoaded);
            }
        }

        [Fact]
        public void AddCommands_BuildsTheMenusAndToolBarsAndALoadedWorkspaceEnablesTheNewCommands()
        {
            CommandManagerService commands = _host.Host.CommandManager;
            Assert.NotNull(commands.MenuBar.SiteItems.FindDeep(Constants.Menus.New_Prefix + ProcessId));
            Assert.NotNull(commands.MenuBar.SiteItems.FindDeep(Constants.Menus.File_Open + ProcessId));
            Assert.NotNull(commands.MenuBar.SiteItems.FindDeep(Constants.Menus.Import));
            Assert.NotNull(commands.MenuBar.SiteItems.FindDeep(Constants.Menus.Export));
            Assert.NotNull(commands.MenuBar.SiteItems.Find(Constants.Menus.Process));
            Assert.NotNull(commands.ToolBar.Find("ProcessAutomation.Toolbars.IPA"));
            Assert.True(commands.Commands.Contains(ProcessId + ".Validate"));
            var groupToolBar = _host.Host.Navigation.ExplorerBar["ProcessAutomation.ContentGroups.Workflow"].ToolBar;
            // The group tool bar uses a different prefix from the menu bar for the same kind of
            // New command.
            Assert.NotNull(groupToolBar.Items.Find(Constants.Menus.New_Prefix_With_New_Text + WorkItemId));

            _host.OnUi(() =>
            {
                _host.Workspace.ChangeActiveObject(null);
                // With no active object, New and Open stay enabled on a loaded workspace while
                // Save is disabled.
                _host.Workspace.UpdateCommands(false);
            });
            Assert.Equal(CommandState.Enabled, commands.Commands[Constants.Menus.New_Prefix + ProcessId].State);
            Assert.Equal(CommandState.Enabled, commands.Commands[Constants.Menus.File_Open + ProcessId].State);
            Assert.Equal(CommandState.Disabled, commands.Commands[Constants.Menus.Save].State);
        }

        private static string WorkspaceLock()
        {
            XmlElement workspace = (XmlElement)Server.LoadXml("workspaces.xml").DocumentElement.SelectSingleNode("workspace[@user='jdoe']");
            return workspace.GetAttribute("lockedComputer");
        }

        private static void SetWorkspaceLock(string computer)
        {
            // The load, modify and save of workspaces.xml happen under Server.SyncRoot, so they do
            // not interleave with other access to that file guarded by the same lock.
            lock (Server.SyncRoot)
            {
                XmlDocument workspaces = Server.LoadXml("workspaces.xml");
                ((XmlElement)workspaces.DocumentElement.SelectSingleNode("workspace[@user='jdoe']")).SetAttribute("lockedComputer", computer);
                workspaces.Save(Server.PathOf("workspaces.xml"));
            }
        }
    }
}
