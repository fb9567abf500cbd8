// Publish (the PublishPrompt), deactivate, debug launch and delete.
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
    /// <summary>
    /// Same collection as MembershipTests, so these tests never run alongside them on the shared
    /// host.
    /// </summary>
    [Collection("Workspace")]
    public class PublishAndDeleteTests : IDisposable
    {
        internal const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        internal const string WorkItemId = "PELMEDEX.ProcessAutomation.Workflow.WorkItem";
        private readonly HostFixture _host;

        public PublishAndDeleteTests(HostFixture host)
        {
            _host = host;
        }

        public void Dispose()
        {
            // xUnit disposes each test's class instance after the test, so every test leaves the
            // workspace settled for the next one.
            Settle(_host);
        }

        [Fact]
        public void PublishItem_PromptsForTheClickedMemberAndPublishesItCheckedIn()
        {
            WorkspaceMember member = NewFlow(_host);
            // Waits for the work started by creating the flow, since Run and Invoke act on an idle
            // workspace.
            _host.WaitFor(() => WorkspaceTask.TaskCount == 0);
            // Without a row and without an active member (the shortcut) there is nothing to publish.
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(null));
            // Run passes no row, and no object is active, so the command has nothing to publish
            // and no prompt opens.
            Run(_host, Constants.Menus.PublishItem, null);
            Assert.False(_host.OnUi(() => PromptOpen()));
            // Started with Begin because the prompt it opens is answered next.
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.PublishItem].Invoke(NavItem(_host, member)));
            // The prompt's type is matched by name, so it is answered as a plain Form.
            _host.Answer<Form>(form =>
            {
                Assert.Equal("PublishPrompt", form.GetType().Name);
                // Only the clicked member is checked in the prompt's list.
                Assert.Equal(new[] { member.Name }, ListedMembers(form));
                ((IButtonControl)form.AcceptButton).PerformClick();
            });
            _host.WaitFor(() => member.IsPublished && !member.IsCheckedOut && !PromptOpen());
            // Publishing checks the member in, so the published version is its current one.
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
            _host.WaitFor(() => WorkspaceTask.TaskCount == 0);
            _host.Begin(() => _host.Workspace.PublishAll());
            _host.Answer<Form>(form =>
            {
                // Every new member is among the checked names. Other publishable members left in
                // the workspace may be listed too.
                Assert.Subset(ListedMembers(form).ToHashSet(), new[] { first.Name, second.Name, skipped.Name }.ToHashSet());
                CheckedListBox list = form.Controls.OfType<CheckedListBox>().Single();
                for (int index = 0; index < list.Items.Count; index++)
                {
                    // Items are the member objects and are compared by reference. Only first and
                    // second stay checked.
                    list.SetItemChecked(index, list.Items[index] == first || list.Items[index] == second);
                }
                ((IButtonControl)form.AcceptButton).PerformClick();
            });
            _host.WaitFor(() => first.IsPublished && second.IsPublished && !PromptOpen());
            Assert.False(skipped.IsPublished);
            // The unchecked flow stays as it was: unpublished and still checked out from its
            // creation.
            Assert.True(skipped.IsCheckedOut);
        }

        [Fact]
        public void PublishItem_OfAMemberInError_ShowsTheErrorsInsteadOfThePrompt()
        {
            WorkspaceMember member = NewFlow(_host);
            // A work item without a name puts the flow in error.
            _host.OnUi(() => ((Process)member.RevisionedDesignableObject).WorkItems.Add(new WorkItem()));
            Assert.True(member.IsInError);
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            try
            {
                Run(_host, Constants.Menus.PublishItem, NavItem(_host, member));
                // The message embeds the member's error text.
                Assert.Equal(string.Format(Resources.Error_Publish_In_Error, member.Errors), message);
                Assert.False(_host.OnUi(() => PromptOpen()));
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
        }

        [Fact]
        public void UnnamedWorkItem_KeepsTheFlowInErrorUntilItIsNamedOrDeletedFromItsRow()
        {
            WorkspaceMember member = NewFlow(_host);
            WorkItem item = new WorkItem();
            _host.OnUi(() => ((Process)member.RevisionedDesignableObject).WorkItems.Add(item));
            Assert.True(member.IsInError);
            // Naming the work item clears the error, and emptying the name brings it back, checked
            // at once each time.
            _host.OnUi(() => item.Name = "Review");
            Assert.False(member.IsInError);
            _host.OnUi(() => item.Name = string.Empty);
            Assert.True(member.IsInError);

            // Deleting from the row needs the work item's row to exist first.
            _host.WaitFor(() => NavItem(_host, item) != null);
            MessageBoxHelper.Answer = (text, buttons, icon) => DialogResult.OK;
            try
            {
                Run(_host, Constants.Menus.Delete, NavItem(_host, item));
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.True(item.IsDisposed);
            Assert.False(member.IsInError);
            // Deleting the unnamed work item clears both the flag and the error text.
            Assert.Equal(string.Empty, member.Errors);
        }

        [Fact]
        public void Deactivate_AfterTheConfirmation_ClearsTheActiveFlagOnTheServer()
        {
            // Published is asserted to succeed first; only a published flow can be deactivated.
            WorkspaceMember member = Published(NewFlow(_host));
            string question = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { question = text; return DialogResult.Yes; };
            try
            {
                _host.OnUi(() => _host.Workspace.ChangeActiveObject(member));
                // With no data the command works on the active member set just above.
                Run(_host, Constants.Menus.Deactivate, null);
                _host.WaitFor(() => !member.IsActive);
                Assert.Equal(string.Format(Resources.Deactivate_Warning, member.Name), question);
                Assert.True(member.IsPublished);
                // Read through a second session, so the flag is the server's own and not the
                // workspace's.
                Assert.False(OtherClient.Open("jdoe", "M9").Item(member.Id).PublishedActive);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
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
                Run(_host, Constants.Menus.Debug, null);
                // Waits until the status text starts with the flow's name and has moved past the
                // "testing" text, reaching the launch result.
                _host.WaitFor(() => _host.Host.StatusReporting.StatusText.StartsWith(member.Name, StringComparison.Ordinal) && _host.Host.StatusReporting.StatusText != string.Format(Resources.StatusBar_Item_Testing, member.Name));
                string launched = _host.OnUi(() => _host.Host.StatusReporting.StatusText);
                Assert.True(PELMEDEX.IceLib.ProcessAutomation.ProcessManager.GetInstance(_host.Session).CheckForRunningProcess(member.Id));
                // The launch text includes a process id, which the test can't know. Any id from 1
                // to 100 is accepted.
                Assert.Contains(launched, Enumerable.Range(1, 100).Select(id => string.Format(Resources.Debug_Process_Launch_Succeeded, member.Name, member.Version, id)));

                // With the flow running, the delete command refuses and says why.
                Run(_host, Constants.Menus.Delete, NavItem(_host, member));
                _host.WaitFor(() => message != null);
                Assert.Equal(string.Format(Resources.Error_Flow_Running_On_Delete, member.Name), message);
                // The refusal leaves the flow undeleted.
                Assert.False(member.IsDeleted);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
        }

        [Fact]
        public void Delete_AFlow_AfterTheConfirmation_DeletesItOnTheServer()
        {
            WorkspaceMember member = NewFlow(_host);
            string question = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { question = text; return DialogResult.Yes; };
            try
            {
                Run(_host, Constants.Menus.Delete, NavItem(_host, member));
                _host.WaitFor(() => member.IsDeleted);
                Assert.Equal(string.Format(Resources.Delete_Verification, member.Name), question);
                // A second session sees the flow marked deleted on the server.
                Assert.True(OtherClient.Open("jdoe", "M9").Item(member.Id).IsDeleted);
                _host.WaitFor(() => _host.Host.StatusReporting.StatusText == string.Format(Resources.StatusBar_Item_Deleted, member.Name));
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
        }

        [Fact]
        public void Delete_AFlowLockedByAnotherUser_AsksToBreakTheLockAndNoKeepsIt()
        {
            WorkspaceMember member = NewFlow(_host);
            // Checked in first, so the flow is free for the other session to lock.
            Assert.True(_host.OnUi(() => member.CheckIn()));
            OtherClient other = OtherClient.Open("asmith", "M2");
            var request = new LockFlowItemsRequest();
            request.AddFlowItem(FlowItemCategory.Flow, member.Id, LockOperation.Lock);
            // The second session locks the flow on the server itself, as another user would.
            Assert.Equal(ConfigStatus.Successful, other.Catalog.LockFlowItems(request).GetResultStatus(member.Id).Status);
            // Polled until the workspace learns of the lock.
            _host.WaitFor(() => member.IsLockedByOther);

            string question = null;
            // No declines breaking the other user's lock, so the flow must survive.
            MessageBoxHelper.Answer = (text, buttons, icon) => { question = text; return DialogResult.No; };
            try
            {
                Run(_host, Constants.Menus.Delete, NavItem(_host, member));
                _host.WaitFor(() => question != null && !_host.Workspace.IsBusy);
                Assert.Equal(string.Format(Resources.Error_Flow_Locked_Break_On_Delete, member.Name, "asmith"), question);
                Assert.False(other.Item(member.Id).IsDeleted);

                // Yes breaks the lock, and the same command now deletes the flow.
                MessageBoxHelper.Answer = (text, buttons, icon) => DialogResult.Yes;
                Run(_host, Constants.Menus.Delete, NavItem(_host, member));
                _host.WaitFor(() => member.IsDeleted);
                Assert.True(other.Item(member.Id).IsDeleted);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
                // Disconnected in finally so the second session doesn't stay open after a failure.
                other.Session.Disconnect();
            }
        }

        [Fact]
        public void Delete_ObjectsInsideAFlow_RemovesSiblingsOnlyFromTheFlowAndTheTree()
        {
            WorkspaceMember member = NewFlow(_host);
            WorkspaceMember otherFlow = NewFlow(_host);
            Process process = (Process)member.RevisionedDesignableObject;
            IDesignableObject first = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, process));
            IDesignableObject second = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, process));
            // A work item in a different flow, used to mix parents in one delete.
            IDesignableObject elsewhere = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, otherFlow.RevisionedDesignableObject));
            _host.WaitFor(() => NavItem(_host, second) != null && NavItem(_host, elsewhere) != null);

            // The pair comes from two different flows. Both work items of this flow remain, as the
            // next line checks.
            _host.OnUi(() => _host.Workspace.Delete(new ReadOnlyCollection<IDesignableObject>(new[] { first, elsewhere })));
            Assert.Equal(2, process.WorkItems.Count);

            string question = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { question = text; return DialogResult.OK; };
            try
            {
                // Both siblings from one flow: one question for the pair, then both are removed.
                _host.OnUi(() => _host.Workspace.Delete(new ReadOnlyCollection<IDesignableObject>(new[] { first, second })));
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.Equal(Resources.DesignableObject_Multi_Delete, question);
            Assert.Equal(0, process.WorkItems.Count);
            Assert.True(first.IsDisposed && second.IsDisposed);
            Assert.Null(NavItem(_host, first));
            Assert.Null(NavItem(_host, second));
            // The work item in the other flow keeps its row.
            Assert.NotNull(NavItem(_host, elsewhere));
        }

        [Fact]
        public void Delete_TheActiveRootFlowThroughTheToolBar_DeletesTheFlow()
        {
            WorkspaceMember member = NewFlow(_host);
            MessageBoxHelper.Answer = (text, buttons, icon) => DialogResult.Yes;
            try
            {
                // The flow's designable object is made active rather than the member, as the
                // toolbar would have it.
                _host.OnUi(() => _host.Workspace.ChangeActiveObject(member.RevisionedDesignableObject));
                // No data, so the command acts on the active object.
                Run(_host, Constants.Menus.Delete, null);
                _host.WaitFor(() => member.IsDeleted);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
        }

        internal static WorkspaceMember NewFlow(HostFixture host)
        {
            IDesignableObject flow = host.OnUi(() => host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            // Waits for the flow's row and for all workspace tasks, so the member returned is
            // ready for commands.
            host.WaitFor(() => NavItem(host, flow) != null && WorkspaceTask.TaskCount == 0);
            // Looked up by the designable object's id. Unlike MembershipTests.NewFlow, the default
            // name is kept.
            return (WorkspaceMember)host.OnUi(() => host.Workspace.GetWorkspaceMemberByRevisionedDesignableObjectId(flow.Id));
        }

        /// <summary>
        /// Leaves the workspace idle with no active object and its command states updated (an update
        /// made while the workspace is busy disables the commands).
        /// </summary>
        internal static void Settle(HostFixture host)
        {
            host.WaitFor(() => WorkspaceTask.TaskCount == 0);
            host.OnUi(() => host.Workspace.ChangeActiveObject(null));
            Func<bool> updated = () =>
            {
                // Commands are recalculated on every poll, because an update made while busy
                // leaves them disabled. The New command for flows being enabled shows the update
                // took effect.
                host.Workspace.UpdateCommands(false);
                return host.Host.CommandManager.Commands[Constants.Menus.New_Prefix + ProcessId].State == PELMEDEX.Cafe.Interface.Commands.CommandState.Enabled;
            };
            host.WaitFor(updated);
            // The server's notices of the test's last changes may still be on their way.
            System.Threading.Thread.Sleep(200);
            // Checks again after the pause, in case late notices made the workspace busy and
            // disabled the commands once more.
            host.WaitFor(updated);
        }

        /// <summary>Invokes the command once the workspace's work is done (a busy workspace ignores it).</summary>
        internal static void Run(HostFixture host, string command, object data)
        {
            host.WaitFor(() => WorkspaceTask.TaskCount == 0);
            // Invoked on the UI thread with the given data, a row or null for the active object.
            host.OnUi(() => host.Host.CommandManager.Commands[command].Invoke(data));
        }

        internal static WorkspaceMember Published(WorkspaceMember member)
        {
            // Publishes directly through the member, with no prompt involved.
            Assert.Equal(WorkspaceRequestResult.Success, member.Publish());
            return member;
        }

        internal static NavTreeItem NavItem(HostFixture host, object item)
        {
            // The row id comes from the workspace's own mapping for the object. The cast yields
            // null when no row has that id.
            return host.OnUi(() => (NavTreeItem)host.Host.Navigation.ExplorerBar["ProcessAutomation.ContentGroups.Workflow"].FindNavItem(PELMEDEX.ProcessAutomation.Workspace.Workspace.GetNavItemIdFromObject(item)));
        }

        private static bool PromptOpen()
        {
            // Matched by type name, as in the tests that answer the prompt.
            return Application.OpenForms.OfType<Form>().Any(form => form.Visible && form.GetType().Name == "PublishPrompt");
        }

        private static string[] ListedMembers(Form form)
        {
            // Only checked entries count; they are member objects and are reported by name.
            return form.Controls.OfType<CheckedListBox>().Single().CheckedItems.Cast<IWorkspaceMember>().Select(m => m.Name).ToArray();
        }
    }

    /// <summary>Another client of the stand-in server: a session of its own with its own flow catalogue.</summary>
    internal sealed class OtherClient
    {
        /// <summary>
        /// Each client builds its own catalogue over its own session, so what it reads comes from
        /// the server and not from the host's workspace.
        /// </summary>
        private OtherClient(Session session)
        {
            Session = session;
            Catalog = new FlowCatalog(ConfigLayerManager.GetInstance(session));
        }

        public Session Session { get; private set; }
        public FlowCatalog Catalog { get; private set; }

        /// <summary>
        /// Connects a new session for the given user and machine. Callers disconnect it when
        /// finished.
        /// </summary>
        public static OtherClient Open(string user, string machine)
        {
            Session session = new Session(user, machine);
            session.Connect();
            return new OtherClient(session);
        }

        public FlowItem Item(string id)
        {
            // Reads a fresh list on each call, so the item shows the server's current state.
            // Single throws if the id is missing.
            return Catalog.GetFlowItemList().GetFlowItems(FlowItemCategory.Flow).Single(item => item.Id == id);
        }
    }
}
