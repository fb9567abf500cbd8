// Issue 7: publish (J19, the PublishPrompt), deactivate (J20), debug launch (J21) and delete (J24).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.Cafe.Host;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workflow.Main;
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
                Assert.Equal(new[] { member.Name }, ListedMembers(form));
                ((IButtonControl)form.AcceptButton).PerformClick();
            });
            _host.WaitFor(() => member.IsPublished && !member.IsCheckedOut && !PromptOpen());
            Assert.Equal(member.Version, member.PublishedVersion);
            Assert.True(member.IsActive);
            _host.WaitFor(() => _host.Host.StatusReporting.StatusText == string.Format(Resources.StatusBar_Item_Published, member.Name));
        }

        [Fact]
        public void PublishAll_ListsThePublishableMembersAndPublishesTheCheckedOnes()
        {
            WorkspaceMember first = NewFlow(_host);
            WorkspaceMember second = NewFlow(_host);
            WorkspaceMember skipped = NewFlow(_host);
            _host.Begin(() => _host.Workspace.PublishAll());
            _host.Answer<Form>(form =>
            {
                Assert.Subset(ListedMembers(form).ToHashSet(), new[] { first.Name, second.Name, skipped.Name }.ToHashSet());
                CheckedListBox list = form.Controls.OfType<CheckedListBox>().Single();
                list.SetItemChecked(list.Items.IndexOf(skipped), false);
                ((IButtonControl)form.AcceptButton).PerformClick();
            });
            _host.WaitFor(() => first.IsPublished && second.IsPublished && !PromptOpen());
            Assert.False(skipped.IsPublished);
            Assert.True(skipped.IsCheckedOut);
        }

        [Fact]
        public void PublishItem_OfAMemberInError_ShowsTheErrorsInsteadOfThePrompt()
        {
            WorkspaceMember member = NewFlow(_host);
            _host.OnUi(() => ((Process)member.RevisionedDesignableObject).WorkItems.Add(new WorkItem()));
            Assert.True(member.IsInError);
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            try
            {
                _host.OnUi(() => _host.Host.CommandManager.Commands[Constants.Menus.PublishItem].Invoke(NavItem(_host, member)));
                Assert.Equal(string.Format(Resources.Error_Publish_In_Error, member.Errors), message);
                Assert.False(_host.OnUi(() => PromptOpen()));
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
        }

        [Fact]
        public void Deactivate_AfterTheConfirmation_ClearsTheActiveFlagOnTheServer()
        {
            WorkspaceMember member = Published(NewFlow(_host));
            string question = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { question = text; return DialogResult.Yes; };
            try
            {
                _host.OnUi(() => _host.Workspace.ChangeActiveObject(member));
                _host.OnUi(() => _host.Host.CommandManager.Commands[Constants.Menus.Deactivate].Invoke(null));
                _host.WaitFor(() => !member.IsActive);
                Assert.Equal(string.Format(Resources.Deactivate_Warning, member.Name), question);
                Assert.True(member.IsPublished);
                Assert.False(OtherClient.Open("jdoe", "M9").Item(member.Id).PublishedActive);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
                _host.OnUi(() => _host.Workspace.ChangeActiveObject(null));
            }
        }

        [Fact]
        public void Debug_SavesAndLaunchesTheFlowAndADeleteIsThenRefusedWhileItRuns()
        {
            WorkspaceMember member = NewFlow(_host);
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.Yes; };
            try
            {
                _host.OnUi(() => _host.Workspace.ChangeActiveObject(member));
                _host.OnUi(() => _host.Host.CommandManager.Commands[Constants.Menus.Debug].Invoke(null));
                _host.WaitFor(() => _host.Host.StatusReporting.StatusText.StartsWith(member.Name, StringComparison.Ordinal) && _host.Host.StatusReporting.StatusText != string.Format(Resources.StatusBar_Item_Testing, member.Name));
                string launched = _host.OnUi(() => _host.Host.StatusReporting.StatusText);
                Assert.True(PELMEDEX.IceLib.ProcessAutomation.ProcessManager.GetInstance(_host.Session).CheckForRunningProcess(member.Id));
                Assert.Contains(launched, Enumerable.Range(1, 100).Select(id => string.Format(Resources.Debug_Process_Launch_Succeeded, member.Name, member.Version, id)));

                _host.OnUi(() => _host.Host.CommandManager.Commands[Constants.Menus.Delete].Invoke(NavItem(_host, member)));
                _host.WaitFor(() => message != null);
                Assert.Equal(string.Format(Resources.Error_Flow_Running_On_Delete, member.Name), message);
                Assert.False(member.IsDeleted);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
                _host.OnUi(() => _host.Workspace.ChangeActiveObject(null));
            }
        }

        internal static WorkspaceMember NewFlow(HostFixture host)
        {
            IDesignableObject flow = host.OnUi(() => host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            host.WaitFor(() => NavItem(host, flow) != null);
            return (WorkspaceMember)host.OnUi(() => host.Workspace.GetWorkspaceMemberByRevisionedDesignableObjectId(flow.Id));
        }

        internal static WorkspaceMember Published(WorkspaceMember member)
        {
            Assert.Equal(WorkspaceRequestResult.Success, member.Publish());
            return member;
        }

        internal static NavTreeItem NavItem(HostFixture host, object item)
        {
            return host.OnUi(() => (NavTreeItem)host.Host.Navigation.ExplorerBar["ProcessAutomation.ContentGroups.Workflow"].FindNavItem(PELMEDEX.ProcessAutomation.Workspace.Workspace.GetNavItemIdFromObject(item)));
        }

        private static bool PromptOpen()
        {
            return Application.OpenForms.OfType<Form>().Any(form => form.Visible && form.GetType().Name == "PublishPrompt");
        }

        private static string[] ListedMembers(Form form)
        {
            return form.Controls.OfType<CheckedListBox>().Single().CheckedItems.Cast<IWorkspaceMember>().Select(m => m.Name).ToArray();
        }
    }

    /// <summary>Another client of the stand-in server: a session of its own with its own flow catalogue.</summary>
    internal sealed class OtherClient
    {
        private OtherClient(Session session)
        {
            Session = session;
            Catalog = new FlowCatalog(ConfigLayerManager.GetInstance(session));
        }

        public Session Session { get; private set; }
        public FlowCatalog Catalog { get; private set; }

        public static OtherClient Open(string user, string machine)
        {
            Session session = new Session(user, machine);
            session.Connect();
            return new OtherClient(session);
        }

        public FlowItem Item(string id)
        {
            return Catalog.GetFlowItemList().GetFlowItems(FlowItemCategory.Flow).Single(item => item.Id == id);
        }
    }
}
