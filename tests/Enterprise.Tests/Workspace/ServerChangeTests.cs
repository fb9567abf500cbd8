// Shutting down on connection loss, exit and logout, releasing the workspace to another computer, and
// following changes that other clients make on the server (with their icons and tooltips).
// Each test that unloads the workspace connects and loads it again before it ends.
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;
using Resources = PELMEDEX.ProcessAutomation.Workspace.Properties.Resources;

namespace Enterprise.Tests.Workspace
{
    /// <summary>
    /// Checks how the loaded workspace reacts to server-side events: a dropped connection, a
    /// logout, closing the application while a workspace task runs, another computer taking the
    /// workspace lock, and another client locking, checking in, publishing and deleting a member.
    /// Each test drives the session and host on the UI thread through _host.OnUi and polls with
    /// _host.WaitFor, because the client learns of these changes asynchronously. Results are
    /// checked against the server's workspaces.xml, read directly for the lockedComputer attribute
    /// and the saved layout. Tests that drop the session call Reconnect in a finally block, so the
    /// shared fixture is left loaded, and Dispose settles it after every test.
    /// </summary>
    [Collection("Workspace")]
    public class ServerChangeTests : IDisposable
    {
        /// <summary>
        /// The fixture is shared by the "Workspace" collection, so session, workspace and server
        /// files carry over from one test to the next.
        /// </summary>
        private readonly HostFixture _host;

        public ServerChangeTests(HostFixture host)
        {
            _host = host;
        }

        public void Dispose()
        {
            // Runs after every test, passed or failed.
            PublishAndDeleteTests.Settle(_host);
        }

        [Fact]
        public void ConnectionDownAndUp_UnloadsTheWorkspaceAndLoadsItAgainWithItsMembers()
        {
            WorkspaceMember member = PublishAndDeleteTests.NewFlow(_host);
            try
            {
                _host.OnUi(() => _host.Session.Disconnect());
                // Waiting for an empty member list as well as IsLoaded false shows that the unload
                // also cleared the members.
                _host.WaitFor(() => !_host.Workspace.IsLoaded && _host.Workspace.Members.Count == 0);
            }
            finally
            {
                // In finally, so a timed-out wait still leaves the fixture connected and loaded.
                Reconnect();
            }
            // The flow created before the disconnect is found again by its id, so the members were
            // reloaded from the server.
            _host.WaitFor(() => _host.Workspace.GetWorkspaceMemberById(member.Id) != null);
            Assert.Equal("M1", WorkspaceLock());
        }

        [Fact]
        public void Logout_SavesTheLayoutUnlocksTheWorkspaceAndDropsTheSession()
        {
            WorkspaceMember member = PublishAndDeleteTests.NewFlow(_host);
            try
            {
                // After LogOut returns true, the session is down, the lock attribute is empty and
                // the stored layout text contains the member id.
                Assert.True(_host.OnUi(() => _host.Host.SessionService.LogOut()));
                Assert.Equal(ConnectionState.Down, _host.Session.ConnectionState);
                Assert.False(_host.Workspace.IsLoaded);
                Assert.Equal(string.Empty, WorkspaceLock());
                Assert.Contains(member.Id, WorkspaceLayout());
            }
            finally
            {
                Reconnect();
            }
        }

        [Fact]
        public void Exit_WhileBusy_IsCancelledWithTheMessage_OtherwiseUnlocksTheWorkspace()
        {
            string message = null;
            // Records the text of any message box and answers OK instead of showing a dialog.
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            ManualResetEvent busy = new ManualResetEvent(false);
            ManualResetEvent done = new ManualResetEvent(false);
            // The worker keeps a WorkspaceTask open from busy.Set until done is signalled, so the
            // first Close runs while a task is active.
            Thread worker = new Thread(() =>
            {
                using (new WorkspaceTask("Test.Busy"))
                {
                    busy.Set();
                    done.WaitOne();
                }
            });
            try
            {
                // Ensures the worker's task is the only one running.
                _host.WaitFor(() => WorkspaceTask.TaskCount == 0);
                worker.Start();
                busy.WaitOne();
                // Close returns false when cancelled; the captured message and the still-loaded
                // workspace show why.
                Assert.False(_host.OnUi(() => _host.Host.Application.Close()));
                Assert.Equal(Resources.Workspace_Designer_Locked, message);
                Assert.True(_host.Workspace.IsLoaded);
                done.Set();
                // Joining ensures the task is disposed before the second Close.
                worker.Join();

                Assert.True(_host.OnUi(() => _host.Host.Application.Close()));
                Assert.False(_host.Workspace.IsLoaded);
                Assert.Equal(string.Empty, WorkspaceLock());
            }
            finally
            {
                // Set again so the worker cannot block forever if an assertion failed before the
                // first Set; setting a ManualResetEvent twice does no harm.
                done.Set();
                MessageBoxHelper.Answer = null;
                // Disconnect first so Reconnect starts from a down session, whatever point the
                // test reached.
                _host.OnUi(() => _host.Session.Disconnect());
                Reconnect();
            }
        }

        [Fact]
        public void ReleaseWorkspace_WhenTheUserLocksItFromAnotherComputer_DisconnectsAndNamesThatComputer()
        {
            // A second client for the same user on computer M2, with its own workspace list over
            // that session's config layer.
            OtherClient other = OtherClient.Open("jdoe", "M2");
            Workspaces workspaces = Workspaces.Instance(ConfigLayerManager.GetInstance(other.Session), FlowItemType.Workspace, null);
            try
            {
                WorkspaceItem item;
                // Taking the lock from M2 forces this client down, moves lockedComputer to M2 and
                // puts M2 into the status bar text.
                Assert.Equal(ConfigStatus.OK, workspaces.LockWorkspace(out item));
                _host.WaitFor(() => _host.Session.ConnectionState == ConnectionState.Down && !_host.Workspace.IsLoaded);
                Assert.Equal("M2", WorkspaceLock());
                _host.WaitFor(() => _host.Host.StatusReporting.StatusText == string.Format(Resources.StatusBar_Item_Force_Unlock, "M2"));
            }
            finally
            {
                // The lock must be released before Reconnect, because connecting while another
                // computer holds it shows an error and drops the session.
                workspaces.UnlockWorkspace();
                other.Session.Disconnect();
                Reconnect();
            }
        }

        [Fact]
        public void AnotherUsersCheckOutCheckInPublishAndDelete_ShowInTheMembersStateIconAndTooltip()
        {
            WorkspaceMember member = PublishAndDeleteTests.NewFlow(_host);
            // Checked in first, so the member starts unlocked and the other client can lock it.
            Assert.True(_host.OnUi(() => member.CheckIn()));
            OtherClient other = OtherClient.Open("asmith", "M2");
            try
            {
                string tooltip = _host.OnUi(() => member.Tooltip);
                // Baseline tooltip and icon, read on the UI thread, for comparison after each
                // server change.
                System.Drawing.Icon icon = _host.OnUi(() => member.Icon);

                var lockRequest = new LockFlowItemsRequest();
                lockRequest.AddFlowItem(FlowItemCategory.Flow, member.Id, LockOperation.Lock);
                Assert.Equal(ConfigStatus.Successful, other.Catalog.LockFlowItems(lockRequest).GetResultStatus(member.Id).Status);
                _host.WaitFor(() => member.IsLockedByOther && member.LockedUserId == "asmith");
                Assert.NotEqual(tooltip, _host.OnUi(() => member.Tooltip));
                // NotSame compares references, so the member must have built a new icon object.
                Assert.NotSame(icon, _host.OnUi(() => member.Icon));
                // New baseline, so the check-in assertion compares against the locked state.
                tooltip = _host.OnUi(() => member.Tooltip);

                var checkIn = new CheckInFlowItemsRequest();
                checkIn.AddFlowItem(FlowItemCategory.Flow, member.Id, CheckInOperation.SaveAsIs);
                Assert.Equal(ConfigStatus.Successful, other.Catalog.CheckInFlowItems(checkIn).GetResultStatus(member.Id).Status);
                _host.WaitFor(() => !member.IsLockedByOther);
                Assert.NotEqual(tooltip, _host.OnUi(() => member.Tooltip));

                var publish = new PublishFlowItemsRequest();
                publish.AddFlowItem(FlowItemCategory.Flow, member.Id, PublishOperation.SaveAsIs);
                Assert.Equal(ConfigStatus.Successful, other.Catalog.PublishFlowItems(publish).GetResultStatus(member.Id).Status);
                _host.WaitFor(() => member.IsPublished && member.IsActive);

                var delete = new DeleteFlowItemsRequest();
                delete.AddFlowItem(FlowItemCategory.Flow, member.Id, DeleteOperation.Delete);
                Assert.Equal(ConfigStatus.Successful, other.Catalog.DeleteFlowItems(delete).GetResultStatus(member.Id).Status);
                _host.WaitFor(() => member.IsDeleted);
            }
            finally
            {
                // Only the other session is closed; this client stayed connected throughout.
                other.Session.Disconnect();
            }
        }

        /// <summary>
        /// Connects on the UI thread and waits until the workspace is loaded with no task running.
        /// Any message box raised meanwhile, such as a lock error, is captured and fails the final
        /// assertion. The hook is cleared in finally before that assertion, so a failure cannot
        /// leave it set for later tests.
        /// </summary>
        private void Reconnect()
        {
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            try
            {
                _host.OnUi(() => _host.Session.Connect());
                _host.WaitFor(() => _host.Workspace.IsLoaded && WorkspaceTask.TaskCount == 0);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.Null(message);
        }

        private static string WorkspaceLock()
        {
            // GetAttribute returns an empty string when the attribute is absent, which is how the
            // tests read "unlocked".
            return WorkspaceElement().GetAttribute("lockedComputer");
        }

        private static string WorkspaceLayout()
        {
            return WorkspaceElement().InnerText;
        }

        private static XmlElement WorkspaceElement()
        {
            // Reads the test user's workspace element straight from the server file, bypassing the
            // client.
            return (XmlElement)Server.LoadXml("workspaces.xml").DocumentElement.SelectSingleNode("workspace[@user='jdoe']");
        }
    }
}
