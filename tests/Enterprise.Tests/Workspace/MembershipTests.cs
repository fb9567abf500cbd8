// Issue 6: add existing flows (J8), remove from the workspace (J25), rename (J26), the tree's context menu and double-click (J32).
using System;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;
using Xunit.Abstractions;

namespace Enterprise.Tests.Workspace
{
    [Collection("Workspace")]
    public class MembershipTests
    {
        internal const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        internal const string WorkItemId = "PELMEDEX.ProcessAutomation.Workflow.WorkItem";
        internal const string GroupId = "ProcessAutomation.ContentGroups.Workflow";
        private readonly HostFixture _host;
        private readonly ITestOutputHelper _out;

        public MembershipTests(HostFixture host, ITestOutputHelper output)
        {
            _host = host;
            _out = output;
        }

        [Fact]
        public void Explore()
        {
            System.IO.File.WriteAllText("/tmp/i6/folder", _host.DataFolder);
            WorkspaceMember member = NewFlow(_host, "Explore");
            _out.WriteLine("member {0} v{1} co{2} new{3} loaded{4}", member.Name, member.Version, member.IsCheckedOut, member.IsNew, member.IsLoaded);
            var wi = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, member.RevisionedDesignableObject));
            _out.WriteLine("wi {0}", wi);
            CheckIn(_host, member);
            _out.WriteLine("member {0} v{1} co{2} new{3} loaded{4}", member.Name, member.Version, member.IsCheckedOut, member.IsNew, member.IsLoaded);
            _out.WriteLine(System.IO.File.ReadAllText(System.IO.Path.Combine(_host.DataFolder, "flowcatalog.xml")));
        }

        internal static WorkspaceMember NewFlow(HostFixture host, string name)
        {
            IDesignableObject process = host.OnUi(() => host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            WorkspaceMember member = null;
            host.WaitFor(() => (member = (WorkspaceMember)host.Workspace.GetWorkspaceMemberById(process.Id)) != null
                && member.IsLoaded && !host.Workspace.IsBusy && Row(host, process.Id) != null);
            host.OnUi(() => member.Name = name + " " + Guid.NewGuid().ToString("N").Substring(0, 6));
            return member;
        }

        internal static INavTreeItem Row(HostFixture host, string id)
        {
            return host.OnUi(() => host.Host.Navigation.ExplorerBar[GroupId].FindNavItem(id) as INavTreeItem);
        }

        internal static void CheckIn(HostFixture host, WorkspaceMember member)
        {
            host.OnUi(() => host.Workspace.CheckIn(member));
            host.WaitFor(() => !member.IsCheckedOut && !host.Workspace.IsBusy);
        }
    }
}
