// Add existing flows, remove from the workspace, rename, the explorer tree's context menu and double-click.
// The Workflow group stays unavailable (licence), so an Open is deferred: the tests check the deferred request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PELMEDEX.Cafe.Host;
using PELMEDEX.Cafe.Interface.Navigation;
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
    /// Both test classes sit in the "Workspace" xUnit collection, so xUnit runs them one after
    /// another rather than in parallel. The tests rely on that because they change shared state:
    /// the static MessageBoxHelper.Answer hook, the server's flowcatalog.xml and the host's single
    /// workspace.
    /// </summary>
    [Collection("Workspace")]
    public class MembershipTests
    {
        /// <summary>
        /// Type id of a flow. CreateNewWorkspaceItemSupressUI takes it to make a new flow, and it
        /// is appended to File_Open to name the open command for flows. The Validate command a
        /// member row lists is also this id plus ".Validate".
        /// </summary>
        internal const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        /// <summary>
        /// Type id of a work item. It is created inside a flow in the context-menu test, and a
        /// member row's menu lists it as a New command.
        /// </summary>
        internal const string WorkItemId = "PELMEDEX.ProcessAutomation.Workflow.WorkItem";
        /// <summary>
        /// Explorer-bar group whose tree holds the rows that Row and the context-menu test look up.
        /// </summary>
        internal const string GroupId = "ProcessAutomation.ContentGroups.Workflow";
        private readonly HostFixture _host;

        public MembershipTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void Add_OneFlow_AddsItAsMemberAndOpensIt()
        {
            // Checked in and then removed, so the flow exists on the server but not in the
            // workspace, which is what the prompt offers.
            string id = CheckedInFlowOutsideWorkspace("Add one");
            OpenPrompt(prompt =>
            {
                Select(prompt, id);
                Field<Button>(prompt, "buttonOpen").PerformClick();
            });
            // Loaded waits until the member exists, is loaded, the workspace is idle and its row
            // is shown. The version and deferred checks below depend on that.
            WorkspaceMember member = Loaded(_host, id);
            // The flow was checked in once, so the added revision is 1.0.0.0.
            Assert.Equal(new Version(1, 0, 0, 0), member.Version);
            // Polled rather than checked once: the deferred request only appears after the add has
            // finished.
            _host.WaitFor(() => Deferred(_host).Contains(member.RevisionedDesignableObject));
        }

        [Fact]
        public void Add_SeveralFlows_AddsThemAllAndOpensNone()
        {
            // Both flows get the same prefix; NewFlow appends a different six-character suffix to
            // each.
            string first = CheckedInFlowOutsideWorkspace("Add several");
            string second = CheckedInFlowOutsideWorkspace("Add several");
            OpenPrompt(prompt =>
            {
                Select(prompt, first, second);
                // Selecting two rows fills the search box with each name in quotes, separated by
                // one space. The \w+ matches the random suffix.
                Assert.Matches("^\"Add several \\w+\" \"Add several \\w+\"$", Field<TextBox>(prompt, "searchBox").Text);
                // Item 1 of the open button's menu is the previous-revision entry that
                // OpenPreviousRevision clicks. With two rows selected it must be disabled.
                Assert.False(Field<ContextMenuStrip>(prompt, "openButton_menu").Items[1].Enabled);
                Field<Button>(prompt, "buttonOpen").PerformClick();
            });
            WorkspaceMember one = Loaded(_host, first);
            WorkspaceMember two = Loaded(_host, second);
            // Adding more than one flow adds them all, yet neither is queued to be opened.
            Assert.DoesNotContain(one.RevisionedDesignableObject, Deferred(_host));
            Assert.DoesNotContain(two.RevisionedDesignableObject, Deferred(_host));
        }

        [Fact]
        public void Add_PreviousRevision_AddsTheChosenMajorVersion()
        {
            // versions = 2 gives one extra check-out and check-in, so the server holds major
            // versions 1 and 2.
            string id = CheckedInFlowOutsideWorkspace("Revision", 2);
            OpenPreviousRevision(id);
            _host.Answer<OpenRevisionPrompt>(revision =>
            {
                // The spinner starts at the latest major version. NumericUpDown.Value is a
                // decimal, hence 2m.
                Assert.Equal(2m, Field<NumericUpDown>(revision, "numericUpDown").Value);
                Field<NumericUpDown>(revision, "numericUpDown").Value = 1;
                Field<Button>(revision, "buttonOK").PerformClick();
            });
            Assert.Equal(new Version(1, 0, 0, 0), Loaded(_host, id).Version);
        }

        [Fact]
        public void Add_PreviousRevisionOnPasV2_ListsEveryVersion()
        {
            string id = CheckedInFlowOutsideWorkspace("Revision v2", 2);
            // Writing pasv2="true" into the server's catalogue makes the previous-revision entry
            // show OpenPasV2RevisionPrompt, a list, instead of the spinner prompt.
            SetPasV2("true");
            try
            {
                OpenPreviousRevision(id);
                _host.Answer<OpenPasV2RevisionPrompt>(revision =>
                {
                    ListBox versions = Field<ListBox>(revision, "listBox1");
                    // The list order isn't part of the check, so the items are sorted before they
                    // are compared with versions 1 and 2.
                    Assert.Equal(new[] { new Version(1, 0, 0, 0), new Version(2, 0, 0, 0) }, versions.Items.Cast<Version>().OrderBy(v => v));
                    versions.SelectedItem = new Version(1, 0, 0, 0);
                    Field<Button>(revision, "buttonOK").PerformClick();
                });
            }
            finally
            {
                // Run in finally so the catalogue setting doesn't carry into later tests even when
                // an assertion above fails.
                SetPasV2(string.Empty);
            }
            // Checked after the finally: the member loads after the prompt closed, whatever the
            // catalogue setting now is.
            Assert.Equal(new Version(1, 0, 0, 0), Loaded(_host, id).Version);
        }

        [Fact]
        public void Add_FlowAlreadyPresentOrCheckedOut_WarnsAndKeepsThePromptOpen()
        {
            // Checked in and still in the workspace: adding it again must warn about the version
            // already present.
            WorkspaceMember present = NewFlow(_host, "Present");
            CheckIn(_host, present);
            WorkspaceMember checkedOut = NewFlow(_host, "Checked out");
            CheckIn(_host, checkedOut);
            // Checked out again after its check-in: adding it must warn that it is present and
            // checked out.
            _host.OnUi(() => _host.Workspace.CheckOut(checkedOut));
            _host.WaitFor(() => checkedOut.IsCheckedOut && !_host.Workspace.IsBusy);

            List<string> messages = new List<string>();
            // Records each message box text in order and answers OK, so the prompt goes on after
            // each warning.
            MessageBoxHelper.Answer = (text, buttons, icon) => { messages.Add(text); return DialogResult.OK; };
            try
            {
                OpenPrompt(prompt =>
                {
                    Select(prompt, present.Id);
                    Field<Button>(prompt, "buttonOpen").PerformClick();
                    Select(prompt, checkedOut.Id);
                    Field<Button>(prompt, "buttonOpen").PerformClick();
                    // Neither warning closes the prompt. It is closed here so that OpenPrompt's
                    // wait for no visible prompt can end.
                    Assert.True(prompt.Visible);
                    prompt.Close();
                });
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            // Exact texts in the order the two Open clicks raised them; the first carries the
            // version, the second does not.
            Assert.Equal(new[] { present.Name + " version 1.0.0.0 is already in the workspace.", checkedOut.Name + " is already in the workspace and checked out." }, messages);
        }

        [Fact]
        public void OpenPrompt_SortsEachColumn()
        {
            // One flow at version 2 and one at version 1, so the version column has distinct
            // values to sort.
            CheckedInFlowOutsideWorkspace("Sort", 2);
            CheckedInFlowOutsideWorkspace("Sort");
            OpenPrompt(prompt =>
            {
                ListView list = Field<ListView>(prompt, "listView");
                // The private column-click handler is called through reflection instead of
                // clicking a header. Its arguments are the list and the column's event args.
                MethodInfo columnClick = typeof(OpenPrompt).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic);
                for (int column = 0; column < 3; column++)
                {
                    columnClick.Invoke(prompt, new object[] { list, new ColumnClickEventArgs(column) });
                    List<string> texts = list.Items.Cast<ListViewItem>().Select(item => item.SubItems[column].Text).ToList();
                    // After the first click on a column the list sorts descending.
                    Assert.Equal(SortOrder.Descending, list.Sorting);
                    if (column == 1)
                    {
                        Assert.Equal(texts.OrderByDescending(Version.Parse).ToList(), texts);
                    }
                    else
                    {
                        // The other columns are compared as text with the current culture,
                        // matching what the list shows.
                        Assert.Equal(texts.OrderByDescending(text => text, StringComparer.CurrentCulture).ToList(), texts);
                    }
                    // A second click on the same column before moving on; its order is not
                    // asserted. The next column's first click is still expected to give
                    // Descending.
                    columnClick.Invoke(prompt, new object[] { list, new ColumnClickEventArgs(column) });
                }
                prompt.Close();
            });
        }

        [Fact]
        public void Remove_CheckedOutFlow_AsksAndDiscardsTheChanges()
        {
            WorkspaceMember member = NewFlow(_host, "Remove checked out");
            CheckIn(_host, member);
            _host.OnUi(() => _host.Workspace.CheckOut(member));
            _host.WaitFor(() => member.IsCheckedOut && !_host.Workspace.IsBusy);
            string message = null;
            // Yes confirms the removal question. The text is kept to check that it names the flow
            // and its version.
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.Yes; };
            try
            {
                // The command gets the member's row as its data, as the explorer's menu would pass
                // it.
                _host.OnUi(() => _host.Host.CommandManager.Commands[Constants.Menus.RemoveFromWorkspace].Invoke(Row(_host, member.Id)));
                _host.WaitFor(() => _host.Workspace.GetWorkspaceMemberById(member.Id) == null && !_host.Workspace.IsBusy);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.StartsWith(member.Name + " version ", message);
            Assert.Null(Row(_host, member.Id));
            FlowItem item = ServerItem(_host, member.Id);
            // An empty LockedUser and no SavedVersion on the server show that the check-out was
            // undone and its saved changes dropped.
            Assert.Equal(string.Empty, item.LockedUser);
            Assert.Null(item.SavedVersion);
            // The workspace's own record on the server no longer mentions the flow.
            Assert.DoesNotContain(member.Id, WorkspaceXml());
        }

        [Fact]
        public void Remove_CheckedInFlow_RemovesItWithoutAsking()
        {
            WorkspaceMember member = NewFlow(_host, "Remove");
            CheckIn(_host, member);
            // Throwing from the answer hook makes any message box fail the test. Removing a
            // checked-in flow must not ask.
            MessageBoxHelper.Answer = (text, buttons, icon) => { throw new InvalidOperationException(text); };
            try
            {
                Remove(_host, member);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.Null(Row(_host, member.Id));
            Assert.DoesNotContain(member.Id, WorkspaceXml());
            // Removal only leaves the workspace: the server keeps the checked-in 1.0.0.0.
            Assert.Equal(new Version(1, 0, 0, 0), ServerItem(_host, member.Id).CheckedInVersion);
        }

        [Fact]
        public void Rename_OfAMember_GoesToTheServerAndRetitlesTheRow()
        {
            WorkspaceMember member = NewFlow(_host, "Rename");
            NavTreeItem row = (NavTreeItem)Row(_host, member.Id);
            // Random six-character suffix, so the name can't match one left over from an earlier
            // run.
            string name = "Renamed " + Guid.NewGuid().ToString("N").Substring(0, 6);
            _host.OnUi(() =>
            {
                // The Rename command starts editing the row in place; the provider reports that
                // row as the one being renamed.
                _host.Host.CommandManager.Commands[Constants.Menus.Rename].Invoke(row);
                Assert.Same(row, row.Pane.Provider.RenamingItem);
                // Rename returns true when it accepts the name. The member's Name changes at once,
                // while the server and row title follow later, hence the wait below.
                Assert.True(row.Pane.Provider.Rename(row, name));
            });
            Assert.Equal(name, member.Name);
            _host.WaitFor(() => ServerItem(_host, member.Id).DisplayName == name && row.Title == name);
        }

        [Fact]
        public void ContextMenu_OfAMemberRowAndOfASubObjectRow_ListsTheirCommands()
        {
            WorkspaceMember member = NewFlow(_host, "Menu");
            IDesignableObject workItem = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, member.RevisionedDesignableObject));
            NavTreeItem memberRow = (NavTreeItem)Row(_host, member.Id);
            NavTreeItem workItemRow = null;
            // A sub-object's row id is the member id, a hyphen, then the object id. It is polled
            // because the row appears only after creation has finished.
            _host.WaitFor(() => (workItemRow = (NavTreeItem)_host.Host.Navigation.ExplorerBar[GroupId].FindNavItem(member.Id + "-" + workItem.Id)) != null);

            // Opening the menu on a row also makes its object active, as the following assertion
            // checks.
            List<string> memberMenu = ContextMenu(memberRow);
            Assert.Equal(member, _host.OnUi(() => _host.Workspace.ActiveWorkspaceMember));
            foreach (string command in new[] { Constants.Menus.Open, Constants.Menus.Debug, Constants.Menus.New_Prefix_With_New_Text + WorkItemId,
                Constants.Menus.PublishItem, Constants.Menus.Deactivate, Constants.Menus.CheckOut, Constants.Menus.CheckIn, Constants.Menus.GetLatestVersion,
                ProcessId + ".Validate", Constants.Menus.Clone, Constants.Menus.Paste, Constants.Menus.Rename, Constants.Menus.Delete,
                Constants.Menus.RemoveFromWorkspace, Constants.Menus.Revert, Constants.Menus.ShowUsage })
            {
                Assert.Contains(command, memberMenu);
            }
            // A whole flow can't be cut; a work item can, as the next list checks.
            Assert.DoesNotContain(Constants.Menus.Cut, memberMenu);

            List<string> workItemMenu = ContextMenu(workItemRow);
            Assert.Same(workItem, _host.OnUi(() => _host.Workspace.ActiveObject));
            foreach (string command in new[] { Constants.Menus.Open, Constants.Menus.Cut, Constants.Menus.Copy, Constants.Menus.Rename, Constants.Menus.Delete, Constants.Menus.ShowUsage })
            {
                Assert.Contains(command, workItemMenu);
            }
            // Check-in and definition clean-up belong to the member, not to the objects inside it.
            Assert.DoesNotContain(Constants.Menus.CheckIn, workItemMenu);
            Assert.DoesNotContain(Constants.Menus.RemoveUnusedDefinitions, workItemMenu);
        }

        [Fact]
        public void DoubleClick_OnARow_OpensItsObject()
        {
            WorkspaceMember member = NewFlow(_host, "Double-click");
            NavTreeItem row = (NavTreeItem)Row(_host, member.Id);
            // DoubleClick returns true when it handled the click. The open it starts goes to the
            // deferred list.
            Assert.True(_host.OnUi(() => row.Pane.Provider.DoubleClick(row)));
            _host.WaitFor(() => Deferred(_host).Contains(member.RevisionedDesignableObject));
        }

        #region Helpers

        internal static WorkspaceMember NewFlow(HostFixture host, string name)
        {
            // Passing null as the parent makes a top-level flow.
            IDesignableObject process = host.OnUi(() => host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            WorkspaceMember member = Loaded(host, process.Id);
            // Each name gets a random six-character suffix, so flows of different tests and runs
            // never share a name.
            host.OnUi(() => member.Name = name + " " + Guid.NewGuid().ToString("N").Substring(0, 6));
            return member;
        }

        internal static WorkspaceMember Loaded(HostFixture host, string id)
        {
            WorkspaceMember member = null;
            // The member is assigned inside the condition, so the value returned is the one from
            // the evaluation that passed: found, loaded, workspace idle and row shown.
            host.WaitFor(() => (member = (WorkspaceMember)host.Workspace.GetWorkspaceMemberById(id)) != null
                && member.IsLoaded && !host.Workspace.IsBusy && Row(host, id) != null);
            return member;
        }

        internal static INavTreeItem Row(HostFixture host, string id)
        {
            // The 'as' cast yields null when no row has the id, which callers use to check that a
            // row is gone.
            return host.OnUi(() => host.Host.Navigation.ExplorerBar[GroupId].FindNavItem(id) as INavTreeItem);
        }

        internal static void CheckIn(HostFixture host, WorkspaceMember member)
        {
            host.OnUi(() => host.Workspace.CheckIn(member));
            // Waits for both the flag and an idle workspace, so the next step doesn't run while
            // the check-in is still in progress.
            host.WaitFor(() => !member.IsCheckedOut && !host.Workspace.IsBusy);
        }

        internal static void Remove(HostFixture host, IWorkspaceMember member)
        {
            host.OnUi(() => host.Workspace.Remove(member));
            // Done once the workspace no longer knows the id and has no work pending.
            host.WaitFor(() => host.Workspace.GetWorkspaceMemberById(member.Id) == null && !host.Workspace.IsBusy);
        }

        internal static List<IDesignableObject> Deferred(HostFixture host)
        {
            // Reads the workspace's private queue of objects waiting to be shown. The copy is made
            // on the UI thread, so callers test a list that can't change under them.
            return host.OnUi(() => Field<List<IDesignableObject>>(host.Workspace, "_deferredObjectsToShow").ToList());
        }

        internal static FlowItem ServerItem(HostFixture host, string id)
        {
            // A new catalogue over the host's session reads the server's current flow list. Single
            // throws if the id is missing or appears twice.
            return new FlowCatalog(ConfigLayerManager.GetInstance(host.Session)).GetFlowItemList().GetFlowItems(FlowItemCategory.Flow).Single(item => item.Id == id);
        }

        internal static T Field<T>(object target, string name)
        {
            // Walks up the base types: GetField with NonPublic does not return private fields
            // declared on a base class.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
            }
            // Reached when no type in the chain declares the field. A field of another type fails
            // at the cast above instead.
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>Opens the context menu of the row and returns the command names in it.</summary>
        internal List<string> ContextMenu(NavTreeItem row)
        {
            return _host.OnUi(() =>
            {
                // The provider returns the name of the menu it opened, which must be the shared
                // context menu; its items are then read from the command manager.
                Assert.Equal(Constants.Menus.Context, row.Pane.Provider.OpenContextMenu(row));
                List<string> commands = new List<string>();
                Collect(_host.Host.CommandManager.ContextMenus.SiteItems.Find(Constants.Menus.Context), commands);
                // Closed before returning, so the next call starts from a closed menu.
                row.Pane.Provider.CloseContextMenu();
                return commands;
            });
        }

        private static void Collect(SiteMenuItem item, List<string> commands)
        {
            // Items without a command only group others; just their children are collected.
            if (item.Command != null)
            {
                commands.Add(item.Command.Name);
            }
            // Iterates over a snapshot of the items, then visits depth first, so a parent's
            // command comes before its children's.
            foreach (SiteMenuItem child in item.Items.Snapshot())
            {
                Collect(child, commands);
            }
        }

        /// <summary>A new flow, checked in (and checked out and in again up to the given major version), then removed from the workspace.</summary>
        private string CheckedInFlowOutsideWorkspace(string name, int versions = 1)
        {
            WorkspaceMember member = NewFlow(_host, name);
            CheckIn(_host, member);
            // Example: versions = 2 runs the loop once, making a check-out and check-in that raise
            // the flow to major version 2. With the default of 1 the loop is skipped.
            for (int version = 2; version <= versions; version++)
            {
                _host.OnUi(() => _host.Workspace.CheckOut(member));
                _host.WaitFor(() => member.IsCheckedOut && !_host.Workspace.IsBusy);
                CheckIn(_host, member);
            }
            Remove(_host, member);
            // The id stays valid after removal because the flow still exists on the server.
            return member.Id;
        }

        private void OpenPrompt(Action<OpenPrompt> answer)
        {
            // Started with Begin rather than OnUi, because the prompt it opens is then answered by
            // Answer.
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.File_Open + ProcessId].Invoke(null));
            try
            {
                _host.Answer(answer);
                // The prompt hides when it accepts the selection; the wait covers that.
                _host.WaitFor(() => !Application.OpenForms.OfType<OpenPrompt>().Any(form => form.Visible));
            }
            finally
            {
                // Closes any prompt still open, so a failed answer doesn't leave a form behind for
                // later tests.
                _host.OnUi(() => Application.OpenForms.OfType<OpenPrompt>().ToList().ForEach(form => form.Close()));
            }
        }

        private void OpenPreviousRevision(string id)
        {
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.File_Open + ProcessId].Invoke(null));
            _host.Answer<OpenPrompt>(prompt =>
            {
                Select(prompt, id);
                // With a single row selected the previous-revision entry is enabled.
                Assert.True(Field<ContextMenuStrip>(prompt, "openButton_menu").Items[1].Enabled);
                // Clicked through Begin, because it opens the revision prompt that the calling
                // test answers next.
                _host.Begin(() => Field<ContextMenuStrip>(prompt, "openButton_menu").Items[1].PerformClick());
            });
        }

        private static void Select(OpenPrompt prompt, params string[] ids)
        {
            ListView list = Field<ListView>(prompt, "listView");
            // Clearing first means rows selected earlier don't stay selected. Ids not in the list
            // are ignored.
            list.SelectedItems.Clear();
            foreach (ListViewItem item in list.Items)
            {
                item.Selected = ids.Contains(((FlowItem)item.Tag).Id);
            }
        }

        private static void SetPasV2(string value)
        {
            // The lock keeps the load, change and save of the catalogue file from interleaving
            // with other use of the server's files.
            lock (Server.SyncRoot)
            {
                XmlDocument catalog = Server.LoadXml("flowcatalog.xml");
                catalog.DocumentElement.SetAttribute("pasv2", value);
                catalog.Save(Server.PathOf("flowcatalog.xml"));
            }
        }

        private static string WorkspaceXml()
        {
            // Whole text of the server's workspaces file, searched by the removal tests for a
            // member's id.
            return Server.LoadXml("workspaces.xml").OuterXml;
        }

        #endregion
    }
}
