// Issue 7: publish (J19, the PublishPrompt), deactivate (J20), debug launch (J21) and delete (J24).
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using PELMEDEX.Cafe.Host;
using PELMEDEX.IceLib.StandIn;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;
using Resources = PELMEDEX.ProcessAutomation.Workspace.Properties.Resources;

namespace Enterprise.Tests.Workspace
{
    [Collection("Workspace")]
    public class PublishAndDeleteTests
    {
        internal const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        internal const string WorkItemId = "PELMEDEX.ProcessAutomation.Workflow.WorkItem";
        private readonly HostFixture _host;

        public PublishAndDeleteTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void PublishItem_PromptsForTheClickedMemberAndPublishesItCheckedIn()
        {
            WorkspaceMember member = NewFlow(_host);
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.PublishItem].Invoke(NavItem(_host, member)));
            _host.Answer<Form>(form =>
            {
                Assert.Equal("PublishPrompt", form.GetType().Name);
                ((IButtonControl)form.AcceptButton).PerformClick();
            });
            _host.WaitFor(() => member.IsPublished && !member.IsCheckedOut);
            Assert.Equal(member.Version, member.PublishedVersion);
            Assert.Equal(string.Format(Resources.StatusBar_Item_Published, member.Name), _host.Host.StatusReporting.StatusText);
        }

        internal static WorkspaceMember NewFlow(HostFixture host)
        {
            IDesignableObject flow = host.OnUi(() => host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            host.WaitFor(() => NavItem(host, flow) != null);
            return (WorkspaceMember)host.OnUi(() => host.Workspace.GetWorkspaceMemberByRevisionedDesignableObjectId(flow.Id));
        }

        internal static NavTreeItem NavItem(HostFixture host, object item)
        {
            return host.OnUi(() => (NavTreeItem)host.Host.Navigation.ExplorerBar["ProcessAutomation.ContentGroups.Workflow"].FindNavItem(PELMEDEX.ProcessAutomation.Workspace.Workspace.GetNavItemIdFromObject(item)));
        }
    }
}
