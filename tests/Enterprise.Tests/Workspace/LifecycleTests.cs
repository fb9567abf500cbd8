// The flow lifecycle: new flow and sub-object, the name dialog, load into the workspace and its tree, save and
// save all, check out, check in, get latest, revert, the layout, idle save and the flow cache.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workflow.Main;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;

namespace Enterprise.Tests.Workspace
{
    /// <summary>
    /// The Workspace collection gives every test here one shared HostFixture, so one host, one
    /// session and one workspace, and xUnit runs the collection's tests one after another. Any test
    /// that disconnects the session, hooks message boxes or changes server files puts that state
    /// back before it ends.
    /// </summary>
    [Collection("Workspace")]
    public class LifecycleTests
    {
        /// <summary>
        /// Definition id passed to CreateNewWorkspaceItemSupressUI to make a new flow, which comes
        /// back as a Process.
        /// </summary>
        private const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        /// <summary>
        /// Definition id for a work item. It is also the suffix of the New menu command that opens
        /// the name dialog.
        /// </summary>
        private const string WorkItemId = "PELMEDEX.ProcessAutomation.Workflow.WorkItem";
        /// <summary>
        /// Explorer bar group whose tree holds one row per workspace member, found by member id in
        /// Row.
        /// </summary>
        private const string GroupId = "ProcessAutomation.ContentGroups.Workflow";
        private readonly HostFixture _host;

        public LifecycleTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// A flow made without UI is saved and locked at once for the session's user and computer.
        /// Its tree row mirrors the member's name and tooltip and has two child rows; the first of
        /// these holds the work items, as the next test shows.
        /// </summary>
        [Fact]
        public void NewFlow_IsSavedCheckedOutByItsCreatorAndShownInTheTree()
        {
            WorkspaceMember member = NewFlow();

            FlowItem item = ServerItem(member.Id);
            Assert.Equal("jdoe", item.LockedUser);
            Assert.Equal("M1", item.LockedComputer);
            Assert.NotNull(item.SavedVersion);
            Assert.True(member.IsCheckedOut);
            INavTreeItem row = Row(member.Id);
            Assert.Equal(member.Name, row.Title);
            Assert.Equal(member.Tooltip, row.Description);
            Assert.NotNull(row.Image);
            Assert.Equal(2, row.Items.Count);
        }

        [Fact]
        public void NewSubObject_ThroughItsCommandAndTheDialog_GoesIntoTheActiveFlowAndTheTree()
        {
            WorkspaceMember member = NewFlow();
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(member));
            // Begin is used rather than OnUi because the command opens the modal name dialog, and
            // Invoke would not return until that dialog closed. Answer then finds the dialog and
            // fills it in through the UI thread.
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.New_Prefix + WorkItemId].Invoke(null));
            _host.Answer<NewDesignableObjectDialog>(dialog =>
            {
                dialog.DisplayName = "Approve";
                dialog.Description = "Approves the order";
                OkButton(dialog).PerformClick();
            });

            // The work item is added after the dialog closes, so the test waits for it instead of
            // checking at once.
            Process process = (Process)member.RevisionedDesignableObject;
            _host.WaitFor(() => process.WorkItems.Count == 1);
            Assert.Equal("Approves the order", ((WorkItem)process.WorkItems[0]).Description);
            INavTreeItem list = Row(member.Id).Items.Items[0];
            Assert.Equal(new[] { "Approve" }, list.Items.Items.Select(row => row.Title));

            // Renames and removals reach the tree later than the model changes, so each one is
            // waited for.
            _host.OnUi(() => process.WorkItems[0].Name = "Approved");
            _host.WaitFor(() => list.Items.Items[0].Title == "Approved");
            _host.OnUi(() => process.WorkItems.Remove(process.WorkItems[0], true, true));
            _host.WaitFor(() => list.Items.Count == 0);
            // Clearing the active object keeps this flow from becoming the parent of new
            // sub-objects in later tests.
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(null));
        }

        [Fact]
        public void NewWithoutUi_NeedsAKnownDefinitionAndASubObjectAParent()
        {
            WorkspaceMember member = NewFlow();
            // With no active object, a sub-object has no parent to go into.
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(null));
            // An unknown definition id gives null. So does a work item with neither a parent
            // argument nor an active object.
            Assert.Null(_host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI("No.Such.Definition", null)));
            Assert.Null(_host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, null)));

            IDesignableObject workItem = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, member.RevisionedDesignableObject));
            // With an explicit parent the item is created and named automatically; the first work
            // item in an empty flow is "Work Item 1".
            Assert.Equal("Work Item 1", workItem.Name);
            Assert.Same(workItem, ((Process)member.RevisionedDesignableObject).WorkItems.Single());
        }

        [Fact]
        public void NewDesignableObjectDialog_OkOnlyForAValidNameAndClosesWhenTheConnectionGoesDown()
        {
            string message = null;
            // Message boxes are answered by this delegate, which records the text and returns OK.
            // It is reset in finally so later tests do not inherit the hook.
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            var list = new PELMEDEX.ProcessAutomation.Base.BaseDesignableObjectList();
            list.Add(new WorkItem { Name = "Taken" });
            try
            {
                // The dialog is built and shown inside the Begin step, so it lives on the UI
                // thread. It is disposed there once ShowDialog returns.
                _host.Begin(() =>
                {
                    using (var dialog = new NewDesignableObjectDialog(WorkItemDefinition.Instance, list))
                    {
                        // An extra name check of the caller's comes on top of the list's own.
                        dialog.IsNameValidDelegate = name => null;
                        dialog.ShowDialog();
                    }
                });
                _host.Answer<NewDesignableObjectDialog>(dialog =>
                {
                    // A blank name keeps OK disabled. "taken" differs only in case from the listed
                    // "Taken", yet OK is enabled; the clash shows up only on click.
                    dialog.DisplayName = " ";
                    Assert.False(OkButton(dialog).Enabled);
                    dialog.DisplayName = "taken";
                    Assert.True(OkButton(dialog).Enabled);
                    // Clicking OK with a duplicate name reports it in a message box and leaves the
                    // dialog open.
                    OkButton(dialog).PerformClick();
                    Assert.Equal("The name taken is already used.", message);
                    Assert.True(dialog.Visible);
                    // Dropping the connection while the dialog is up makes the dialog close by
                    // itself, which the next wait checks.
                    _host.Session.Disconnect();
                });
                _host.WaitFor(() => !Application.OpenForms.OfType<NewDesignableObjectDialog>().Any());
            }
            finally
            {
                MessageBoxHelper.Answer = null;
                // Reconnecting in finally restores the shared session even when an assertion above
                // failed.
                Reconnect();
            }
        }

        [Fact]
        public void Load_ListsTheMembersThatFailInOneErrorBox()
        {
            WorkspaceMember member = NewFlow();
            CheckIn(member);
            // The server's catalog file maps each flow id to a storage key. The stored package for
            // one version lives at key-version.blob in the flowcatalog folder.
            string key = ((System.Xml.XmlElement)Server.LoadXml("flowcatalog.xml").DocumentElement.SelectSingleNode("item[@id='" + member.Id + "']")).GetAttribute("key");
            string blob = Server.PathOf("flowcatalog", key + "-" + member.Version + ".blob");
            byte[] stored = System.IO.File.ReadAllBytes(blob);
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            try
            {
                // Disconnecting unloads the workspace, so the next connect loads every member from
                // the server again and reads the damaged blob.
                _host.OnUi(() => _host.Session.Disconnect());
                _host.WaitFor(() => !_host.Workspace.IsLoaded);
                // Bytes that are not a package make this member fail to load on reconnect.
                System.IO.File.WriteAllBytes(blob, Encoding.UTF8.GetBytes("no package"));
                Reconnect();
                _host.WaitFor(() => message != null);
            }
            finally
            {
                // The original blob is written back whether or not the reconnect above succeeded.
                System.IO.File.WriteAllBytes(blob, stored);
                MessageBoxHelper.Answer = null;
            }
            // Only the text before the resource's first format placeholder is compared, because
            // the rest holds the failed members' names.
            Assert.StartsWith(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Error_Loading_Workspace_Members.Split('{')[0], message);
            Assert.Contains(member.Name, message);
            IWorkspaceMember failed = _host.Workspace.GetWorkspaceMemberById(member.Id);
            Assert.False(failed.IsLoaded);
            // The member that failed to load stays in the workspace, unloaded, until it is removed
            // here.
            _host.OnUi(() => _host.Workspace.Remove(failed));
            _host.WaitFor(() => _host.Workspace.GetWorkspaceMemberById(member.Id) == null && !_host.Workspace.IsBusy);
        }

        [Fact]
        public void Save_Online_SendsTheFlowToTheServer()
        {
            WorkspaceMember member = NewFlow();
            AddWorkItem(member, "Online step");
            // Saving through the row's Save command while online sends the change straight to the
            // server. It leaves no local copy and shows the saved status text.
            Invoke(Constants.Menus.Save, Row(member.Id));
            _host.WaitFor(() => ServerXml(member).Contains("Online step"));
            _host.WaitFor(() => _host.Host.StatusReporting.StatusText == string.Format(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.StatusBar_Item_Saved, member.Name));
            Assert.False(LocalPersistence.DoesLocalMemberExist(member));
        }

        [Fact]
        public void Save_Offline_WritesTheLocalCopyWhichTheNextLoadRestores()
        {
            WorkspaceMember member = NewFlow();
            AddWorkItem(member, "Offline step");
            // Going offline with an unsaved change writes it to a local copy.
            _host.OnUi(() => _host.Session.Disconnect());
            _host.WaitFor(() => !_host.Workspace.IsLoaded);
            Assert.True(LocalPersistence.DoesLocalMemberExist(member));
            Reconnect();

            // After reconnect the member is a new object. Its content comes from the local copy,
            // which is then deleted, while the server still lacks the change.
            WorkspaceMember restored = LoadedMember(member.Id);
            Assert.NotSame(member, restored);
            Assert.Contains("Offline step", ((Process)restored.RevisionedDesignableObject).WorkItems.Select(item => item.Name));
            Assert.False(LocalPersistence.DoesLocalMemberExist(restored));
            Assert.DoesNotContain("Offline step", ServerXml(restored));
        }

        [Fact]
        public void Save_WhenTheServerRefuses_KeepsTheLocalCopyAndShowsTheErrorUntilASaveSucceeds()
        {
            WorkspaceMember member = NewFlow();
            AddWorkItem(member, "Refused step");
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            // Listing the session's user in readOnlyUsers on the server catalog makes the server
            // refuse this user's saves until the attribute is cleared in finally.
            SetReadOnlyUsers("jdoe");
            try
            {
                _host.OnUi(() => _host.Workspace.Save(member));
                _host.WaitFor(() => message != null);
            }
            finally
            {
                SetReadOnlyUsers(string.Empty);
                MessageBoxHelper.Answer = null;
            }
            // A refused save shows the save-failed error and keeps a local copy, so the change
            // survives.
            Assert.Equal(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Error_Save_Failed, message);
            Assert.True(LocalPersistence.DoesLocalMemberExist(member));
            Assert.DoesNotContain("Refused step", ServerXml(member));

            // Once the server accepts again, saving uploads the change and deletes the local copy.
            _host.OnUi(() => _host.Workspace.Save(member));
            _host.WaitFor(() => !LocalPersistence.DoesLocalMemberExist(member));
            Assert.Contains("Refused step", ServerXml(member));
        }

        [Fact]
        public void SaveAll_SavesEveryChangedCheckedOutMember()
        {
            WorkspaceMember first = NewFlow();
            WorkspaceMember second = NewFlow();
            AddWorkItem(first, "First step");
            AddWorkItem(second, "Second step");
            // SaveAll saves both changed checked-out flows in one call and reports Success.
            Assert.Equal(SaveAllResult.Success, _host.OnUi(() => _host.Workspace.SaveAll(SaveAllReason.UserRequested)));
            Assert.Contains("First step", ServerXml(first));
            Assert.Contains("Second step", ServerXml(second));
        }

        [Fact]
        public void CheckIn_SavesAndReleasesTheLock()
        {
            WorkspaceMember member = NewFlow();
            AddWorkItem(member, "Checked in step");
            // CheckIn goes through the row command. On the server it clears the lock and makes the
            // member's version the checked-in one.
            CheckIn(member);

            FlowItem item = ServerItem(member.Id);
            Assert.Empty(item.LockedUser);
            Assert.Equal(item.CheckedInVersion, member.Version);
            Assert.Contains("Checked in step", ServerXml(member));
        }

        [Fact]
        public void CheckOut_LocksTheFlowAgainAndBreaksAnotherUsersLockWhenTheUserAgrees()
        {
            WorkspaceMember member = NewFlow();
            CheckIn(member);
            CheckOut(member);
            Assert.Equal("jdoe", ServerItem(member.Id).LockedUser);
            CheckIn(member);

            // Another user's lock reaches the member only through the server's notice, so the test
            // waits for IsLockedByOther.
            LockAsOtherUser(member, LockOperation.Lock);
            _host.WaitFor(() => member.IsLockedByOther);

            // Yes answers the prompt to break the other user's lock.
            MessageBoxHelper.Answer = (text, buttons, icon) => DialogResult.Yes;
            try
            {
                CheckOut(member);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.Equal("jdoe", ServerItem(member.Id).LockedUser);
            Assert.False(member.IsLockedByOther);
        }

        [Fact]
        public void LockTakenByAnotherUser_TellsTheUserAndMovesTheMemberToTheCheckedInVersion()
        {
            WorkspaceMember member = NewFlow();
            CheckIn(member);
            Version checkedIn = member.Version;
            CheckOut(member);
            AddWorkItem(member, "Lost step");
            // The change is saved to the server but not checked in, so the other user's discard
            // below drops it.
            Assert.True(member.Save());

            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            try
            {
                // The other user first discards this user's saved version, then takes the lock.
                // The workspace shows the locked message naming that user and reloads the
                // checked-in version, which has no work items.
                LockAsOtherUser(member, LockOperation.UnlockAndDiscard);
                LockAsOtherUser(member, LockOperation.Lock);
                _host.WaitFor(() => message != null && member.Version == checkedIn && member.IsLoaded && !_host.Workspace.IsBusy);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.Equal(string.Format(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Error_Flow_Locked, member.Name, "asmith"), message);
            Assert.False(member.IsCheckedOut);
            Assert.Empty(((Process)member.RevisionedDesignableObject).WorkItems);
        }

        [Fact]
        public void LockTakenOnThisComputer_AfterThisUsersOtherClientDroppedIt_ShowsTheMemberLockedByTheOther()
        {
            WorkspaceMember member = NewFlow();
            CheckIn(member);
            CheckOut(member);
            // The workspace takes the notice of this user's other client on this computer as its own.
            LockAsOtherUser(member, LockOperation.UnlockAndDiscard, "jdoe", "M1");
            // After the discard counted as this user's own, a lock from another user on the same
            // computer marks the member as locked by someone else and no longer checked out.
            LockAsOtherUser(member, LockOperation.Lock, "asmith", "M1");
            _host.WaitFor(() => member.IsLockedByOther && !member.IsCheckedOut);
        }

        [Fact]
        public void GetLatestVersion_LoadsTheLatestCheckedInVersion()
        {
            WorkspaceMember member = NewFlow();
            CheckIn(member);
            Version first = member.Version;
            CheckOut(member);
            AddWorkItem(member, "Latest step");
            CheckIn(member);
            // The workspace's non-public ChangeMemberToVersion moves the member back to the first
            // checked-in version, so the member is no longer the latest and Get Latest has
            // something to do.
            Assert.True((bool)typeof(PELMEDEX.ProcessAutomation.Workspace.Workspace).GetMethod("ChangeMemberToVersion", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_host.Workspace, new object[] { member, first }));
            Assert.False(member.IsLatestVersion);

            // Get Latest loads the server's current checked-in version, which holds the step added
            // before the second check-in.
            Invoke(Constants.Menus.GetLatestVersion, Row(member.Id));
            _host.WaitFor(() => member.IsLatestVersion && member.IsLoaded && !_host.Workspace.IsBusy);
            Assert.Equal(ServerItem(member.Id).CheckedInVersion, member.Version);
            Assert.Contains("Latest step", ((Process)member.RevisionedDesignableObject).WorkItems.Select(item => item.Name));
        }

        [Fact]
        public void Revert_DiscardsTheSavedChangesAndReloadsTheCheckedInVersion()
        {
            WorkspaceMember member = NewFlow();
            CheckIn(member);
            Version checkedIn = member.Version;
            CheckOut(member);
            AddWorkItem(member, "Discarded step");
            Assert.True(member.Save());

            var messages = new System.Collections.Generic.List<string>();
            // Each message box is recorded and answered Yes, which confirms the revert.
            MessageBoxHelper.Answer = (text, buttons, icon) => { messages.Add(text); return DialogResult.Yes; };
            try
            {
                Invoke(Constants.Menus.Revert, Row(member.Id));
                _host.WaitFor(() => !member.IsCheckedOut && !_host.Workspace.IsBusy);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            // Revert asks exactly once, reloads the member at the checked-in version without the
            // saved step, and releases the server lock.
            WorkspaceMember reverted = LoadedMember(member.Id);
            Assert.Single(messages);
            Assert.Equal(checkedIn, reverted.Version);
            Assert.Empty(((Process)reverted.RevisionedDesignableObject).WorkItems);
            Assert.Empty(ServerItem(member.Id).LockedUser);
        }

        [Fact]
        public void Layout_IsSavedOnTheServerAfterAddAndRemoveAndReadBackAtTheNextStart()
        {
            WorkspaceMember kept = NewFlow();
            WorkspaceMember removed = NewFlow();
            CheckIn(removed);
            _host.OnUi(() => _host.Workspace.Remove(removed));
            _host.WaitFor(() => _host.Workspace.GetWorkspaceMemberById(removed.Id) == null && !_host.Workspace.IsBusy);
            // The layout is an XML blob in the config workspace item. After the remove it names
            // the kept flow and no longer names the removed one.
            string layout = _host.OnUi(() => _host.Service.ConfigWorkspace.GetWorkspaceItem().XmlBlob);
            Assert.Contains(kept.Id, layout);
            Assert.DoesNotContain(removed.Id, layout);

            // The row's expanded state is also part of the layout and must survive the reconnect
            // below.
            _host.OnUi(() => Row(kept.Id).Expanded = true);
            _host.OnUi(() => _host.Session.Disconnect());
            _host.WaitFor(() => !_host.Workspace.IsLoaded);
            // While disconnected the workspace holds no members. Reconnecting rebuilds them from
            // the stored layout, with the same version and the row still expanded.
            Assert.Null(_host.Workspace.GetWorkspaceMemberById(kept.Id));
            Reconnect();
            Assert.Equal(kept.Version, LoadedMember(kept.Id).Version);
            Assert.Null(_host.Workspace.GetWorkspaceMemberById(removed.Id));
            Assert.True(_host.OnUi(() => Row(kept.Id).IsExpanded()));
        }

        [Fact]
        public void Idle_SavesOnceUntilTheUserIsActiveAgain()
        {
            // The workspace's non-public idle watcher fires after ten minutes without activity.
            // The test raises its events directly instead of waiting.
            object idle = typeof(PELMEDEX.ProcessAutomation.Workspace.Workspace).GetField("_applicationIdle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_host.Workspace);
            Assert.Equal(TimeSpan.FromMinutes(10), ((ApplicationIdle)idle).IdleTime);
            WorkspaceMember member = NewFlow();

            AddWorkItem(member, "Idle step");
            // The idle handler's save has finished by the time it returns, so the server XML can
            // be checked right away.
            RaiseIdle(idle, "IdleAsync");
            Assert.Contains("Idle step", ServerXml(member));

            AddWorkItem(member, "Busy step");
            // A second idle with no activity in between does not save again. An Activity event
            // rearms it, so the next idle saves the busy step.
            RaiseIdle(idle, "IdleAsync");
            Assert.DoesNotContain("Busy step", ServerXml(member));

            RaiseIdle(idle, "Activity");
            RaiseIdle(idle, "IdleAsync");
            Assert.Contains("Busy step", ServerXml(member));
        }

        [Fact]
        public void FlowCache_AnswersByIdNameCategoryVisibilityAndVersion()
        {
            // The host's registered flow cache sees a new flow at once by id, name and version.
            // The flow stays out of the publicly visible list until its first check-in.
            IFlowCache cache = PELMEDEX.Cafe.Interface.Services.ServicesManager.Get<IFlowCache>();
            WorkspaceMember member = NewFlow();
            Assert.Equal(member.Name, cache.GetFlowItemById(FlowItemCategory.Flow, member.Id).DisplayName);
            Assert.Equal(member.Id, cache.GetFlowItemByName(FlowItemCategory.Flow, member.Name).Id);
            Assert.Contains(cache.GetAllFlowItemsByCategory(FlowItemCategory.Flow), item => item.Id == member.Id);
            Assert.DoesNotContain(cache.GetPublicallyVisibleFlowItemsByCategory(FlowItemCategory.Flow), item => item.Id == member.Id);
            Assert.True(cache.DoesFlowItemExistByVersion(new VersionKey(FlowItemCategory.Flow, member.Id, member.Version)));
            // A version the flow never had is reported as missing, and an unknown id gives null.
            Assert.False(cache.DoesFlowItemExistByVersion(new VersionKey(FlowItemCategory.Flow, member.Id, new Version(99, 0))));
            Assert.Null(cache.GetFlowItemById(FlowItemCategory.Flow, Guid.NewGuid().ToString()));
            Assert.True(cache.AreTemplatesSupported);

            CheckIn(member);
            _host.WaitFor(() => cache.GetPublicallyVisibleFlowItemsByCategory(FlowItemCategory.Flow).Any(item => item.Id == member.Id));
        }

        [Fact]
        public void FlowCache_LoadsAgainAfterAFailedFetchAndTakesANoticeOfAnItemItAlreadyHolds()
        {
            // A second client as another user on another computer saves flows the workspace did
            // not create, so only the cache sees them.
            OtherClient other = OtherClient.Open("asmith", "M2");
            string first = SaveNewFlow(other);
            // A cache of its own, not the one registered with the host, so loading and unloading
            // here leave the workspace alone.
            FlowCache cache = new FlowCache(_host.Session, _host.Service);
            string index = Server.PathOf("flowcatalog.xml");
            byte[] catalog;
            // Changes to the server's catalog file are made under Server.SyncRoot, as in
            // SetReadOnlyUsers.
            lock (Server.SyncRoot)
            {
                catalog = System.IO.File.ReadAllBytes(index);
                // Truncated XML makes Load throw an XmlException. The catalog is restored before
                // the cache is loaded again.
                System.IO.File.WriteAllText(index, "<flowCatalog");
            }
            try
            {
                Assert.ThrowsAny<System.Xml.XmlException>(() => cache.Load());
            }
            finally
            {
                lock (Server.SyncRoot)
                {
                    System.IO.File.WriteAllBytes(index, catalog);
                }
            }

            // The server's notices go out one after another: a watcher that holds up the notice of the
            // next flow keeps it from the cache until the cache has loaded that flow itself.
            var gate = new System.Threading.ManualResetEvent(false);
            // This watcher's handler blocks on the gate. Since notices go out one after another,
            // the notice for the second flow cannot reach the cache until the gate opens.
            FlowCatalog blocker = new FlowCatalog(ConfigLayerManager.GetInstance(_host.Session));
            blocker.FlowItemChanged += delegate { gate.WaitOne(); };
            blocker.StartWatching();
            string second = null;
            var added = new System.Collections.Concurrent.ConcurrentBag<string>();
            try
            {
                cache.Load();
                Assert.NotNull(cache.GetFlowItemById(FlowItemCategory.Flow, first));
                second = SaveNewFlow(other);
                // Unloading and loading again picks up the second flow directly from the server,
                // before its notice is released.
                cache.UnLoad();
                cache.Load();
                Assert.NotNull(cache.GetFlowItemById(FlowItemCategory.Flow, second));
                // The handler is attached only after that load, so any Added entry for the second
                // flow comes from the held notice.
                cache.FlowItemChanged += (sender, e) => { foreach (FlowItem item in e.Added) added.Add(item.Id); };
                gate.Set();
                // The released notice for a flow the cache already holds is still raised as Added.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => added.Contains(second), 5000));
            }
            finally
            {
                // The gate is opened again in finally so the watcher thread is not left blocked if
                // an assertion failed.
                gate.Set();
                blocker.StopWatching();
                cache.UnLoad();
                var delete = new DeleteFlowItemsRequest();
                delete.AddFlowItem(FlowItemCategory.Flow, first, DeleteOperation.Permanent);
                // Falls back to the first id when the test stopped before the second flow was
                // saved.
                delete.AddFlowItem(FlowItemCategory.Flow, second ?? first, DeleteOperation.Permanent);
                other.Catalog.DeleteFlowItems(delete);
            }
        }

        /// <summary>
        /// Saves a minimal flow with a new id as the given client and checks that the server
        /// accepted it. Returns the id.
        /// </summary>
        private static string SaveNewFlow(OtherClient other)
        {
            string id = Guid.NewGuid().ToString();
            var save = new SaveFlowItemsRequest();
            save.AddFlowItem(FlowItemCategory.Flow, id, new UpdatableFlowItemData { DisplayName = "Cache " + id, Blob = Encoding.UTF8.GetBytes("<Process/>") });
            Assert.Equal(ConfigStatus.Success, other.Catalog.SaveFlowItems(save).GetResultStatus(id).Status);
            return id;
        }

        /// <summary>
        /// Creates a flow without UI. Returns the workspace member holding that very Process once
        /// it is loaded, the workspace is idle and its tree row exists.
        /// </summary>
        private WorkspaceMember NewFlow()
        {
            IDesignableObject process = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            Assert.IsType<Process>(process);
            WorkspaceMember member = LoadedMember(process.Id);
            Assert.Same(process, member.RevisionedDesignableObject);
            return member;
        }

        private WorkspaceMember LoadedMember(string id)
        {
            WorkspaceMember member = null;
            // The condition assigns member as it checks, so the last value that passed is the one
            // returned.
            _host.WaitFor(() => (member = (WorkspaceMember)_host.Workspace.GetWorkspaceMemberById(id)) != null
                && member.IsLoaded && !_host.Workspace.IsBusy && Row(id) != null);
            return member;
        }

        private INavTreeItem Row(string id)
        {
            // Null when the group has no row with this id or when the row is not a tree item.
            return _host.OnUi(() => _host.Host.Navigation.ExplorerBar[GroupId].FindNavItem(id) as INavTreeItem);
        }

        private void AddWorkItem(WorkspaceMember member, string name)
        {
            _host.OnUi(() => ((Process)member.RevisionedDesignableObject).WorkItems.Add(new WorkItem { Name = name }));
        }

        private void CheckIn(WorkspaceMember member)
        {
            // Acts on the row's member and waits until the lock is released and the workspace is
            // idle.
            Invoke(Constants.Menus.CheckIn, Row(member.Id));
            _host.WaitFor(() => !member.IsCheckedOut && !_host.Workspace.IsBusy);
        }

        private void CheckOut(WorkspaceMember member)
        {
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(member));
            // Check Out is given no row, so it acts on the active object set just above. The
            // active object is cleared afterwards.
            Invoke(Constants.Menus.CheckOut, null);
            _host.WaitFor(() => member.IsCheckedOut && member.IsLoaded && !_host.Workspace.IsBusy);
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(null));
        }

        /// <summary>
        /// Opens a separate connected session as the given user and computer and locks or discards
        /// the flow on the server. Asserts that the server reported success.
        /// </summary>
        private static void LockAsOtherUser(WorkspaceMember member, LockOperation operation, string user = "asmith", string machine = "M2")
        {
            Session other = new Session(user, machine);
            other.Connect();
            var request = new LockFlowItemsRequest();
            request.AddFlowItem(FlowItemCategory.Flow, member.Id, operation);
            Assert.Equal(ConfigStatus.Successful, new FlowCatalog(ConfigLayerManager.GetInstance(other)).LockFlowItems(request).GetResultStatus(member.Id).Status);
        }

        private void Invoke(string command, INavTreeItem row)
        {
            // Runs a host command by name on the UI thread, with the tree row as its argument.
            _host.OnUi(() => _host.Host.CommandManager.Commands[command].Invoke(row));
        }

        private void Reconnect()
        {
            // Connecting reloads the workspace; waiting until it is loaded and idle lets callers
            // look members up right away.
            _host.OnUi(() => _host.Session.Connect());
            _host.WaitFor(() => _host.Workspace.IsLoaded && !_host.Workspace.IsBusy);
        }

        private static void SetReadOnlyUsers(string users)
        {
            lock (Server.SyncRoot)
            {
                System.Xml.XmlDocument catalog = Server.LoadXml("flowcatalog.xml");
                // An empty string clears the list of users whose saves the server refuses.
                catalog.DocumentElement.SetAttribute("readOnlyUsers", users);
                catalog.Save(Server.PathOf("flowcatalog.xml"));
            }
        }

        private static void RaiseIdle(object idle, string eventName)
        {
            ((EventHandler)idle.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(idle))(idle, EventArgs.Empty);
        }

        private FlowItem ServerItem(string id)
        {
            // Reads the whole flow list from the server on each call. Single throws unless exactly
            // one flow has this id.
            return new FlowCatalog(ConfigLayerManager.GetInstance(_host.Session)).GetFlowItemList().GetFlowItems(FlowItemCategory.Flow).Single(item => item.Id == id);
        }

        private string ServerXml(WorkspaceMember member)
        {
            FlowItem item = ServerItem(member.Id);
            byte[] xml;
            // Exports the saved version when there is one, and otherwise the checked-in version.
            // The assertion stops the test if the export fails.
            Assert.Equal(ConfigStatus.Successful, ExportImport.GetXmlForVersionKey(new VersionKey(FlowItemCategory.Flow, member.Id, item.SavedVersion ?? item.CheckedInVersion), out xml));
            return Encoding.UTF8.GetString(xml);
        }

        private static Button OkButton(NewDesignableObjectDialog dialog)
        {
            // The dialog's OK button is a non-public field, read here so tests can check whether
            // it is enabled and click it.
            return (Button)typeof(NewDesignableObjectDialog).GetField("_StandardOKButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
        }
    }
}
