// Clone, cut, copy and paste through the clipboard, show usage in the Search sidebar, remove unused custom
// data-type definitions and the jump-to API.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.Cafe.Host;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workflow.Main;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;
using static Enterprise.Tests.Workspace.MembershipTests;

namespace Enterprise.Tests.Workspace
{
    /// <summary>
    /// The Workspace collection shares one HostFixture, and xUnit runs the tests of a collection
    /// one at a time, so these tests see each other's flows and workspace state.
    /// </summary>
    [Collection("Workspace")]
    public class ClipboardAndSearchTests
    {
        private readonly HostFixture _host;

        public ClipboardAndSearchTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void Clone_MakesANewSavedFlowWithNewIdsAndOpensIt()
        {
            WorkspaceMember member = NewFlow(_host, "Clone");
            WorkItem step = AddWorkItem(member, "Step");
            _host.OnUi(() => _host.Workspace.ChangeActiveObject(Row(_host, member.Id)));
            // Clone acts on the active object, which the line before sets to the flow's row.
            _host.OnUi(() => _host.Host.CommandManager.Commands[Constants.Menus.Clone].Invoke(null));

            WorkspaceMember clone = null;
            // The assignment inside the lambda captures the clone as soon as a member named with
            // the " Copy 1" suffix appears. The wait goes on until its row exists and the
            // workspace is idle.
            _host.WaitFor(() => (clone = (WorkspaceMember)_host.Workspace.Members.FirstOrDefault(m => m.Name == member.Name + " Copy 1")) != null
                && Row(_host, clone.Id) != null && !_host.Workspace.IsBusy);
            Process process = (Process)clone.RevisionedDesignableObject;
            Assert.NotEqual(member.Id, clone.Id);
            Assert.Equal("Step", process.WorkItems.Single().Name);
            Assert.NotEqual(step.Id, process.WorkItems.Single().Id);
            Assert.Equal(clone.Name, ServerItem(_host, clone.Id).DisplayName);
            // The opened clone is expected in the deferred list, since Open is deferred while the
            // Workflow group is not active.
            _host.WaitFor(() => Deferred(_host).Contains(process));
        }

        [Fact]
        public void CopyAndPaste_WithinAFlowAndIntoAnotherFlow()
        {
            WorkspaceMember source = NewFlow(_host, "Copy");
            WorkItem step = AddWorkItem(source, "Step");
            WorkspaceMember target = NewFlow(_host, "Paste");
            // Row ids of a flow's objects are the flow id, a dash and the object id.
            Run(Constants.Menus.Copy, source.Id + "-" + step.Id);

            // Pasting on the row whose id is the WorkItem type name plus the flow id puts the copy
            // into the same flow. There it is renamed "Step 2" to avoid the existing name.
            Run(Constants.Menus.Paste, typeof(WorkItem) + source.Id);
            Process sourceProcess = (Process)source.RevisionedDesignableObject;
            Assert.Equal(new[] { "Step", "Step 2" }, sourceProcess.WorkItems.Select(item => item.Name));
            IDesignableObject pasted = sourceProcess.WorkItems[1];
            Assert.NotEqual(step.Id, pasted.Id);
            _host.WaitFor(() => Row(_host, source.Id + "-" + pasted.Id) != null && Deferred(_host).Contains(pasted));

            // Pasted into another flow, the item keeps its name "Step" but still gets a new id.
            Run(Constants.Menus.Paste, target.Id);
            Process targetProcess = (Process)target.RevisionedDesignableObject;
            Assert.Equal("Step", targetProcess.WorkItems.Single().Name);
            Assert.NotEqual(step.Id, targetProcess.WorkItems.Single().Id);
        }

        [Fact]
        public void Cut_WithoutConsumers_TakesTheObjectOutWithoutAsking()
        {
            WorkspaceMember member = NewFlow(_host, "Cut");
            WorkItem step = AddWorkItem(member, "Lonely");
            // The No answer would refuse any question. An empty message list shows that none was
            // asked when nothing uses the step.
            List<string> messages = Answering(DialogResult.No, () => Run(Constants.Menus.Cut, member.Id + "-" + step.Id));
            Assert.Empty(messages);
            Assert.Empty(((Process)member.RevisionedDesignableObject).WorkItems);
            _host.WaitFor(() => Row(_host, member.Id + "-" + step.Id) == null);
            // Clipboard checks have to run on the UI thread. After the cut, data in the work-item
            // format is on the clipboard.
            Assert.True(_host.OnUi(() => ClipboardOperations.IsClipboardDataAvailable(new ClipboardOperations.IpaDataFormat(WorkItemId))));
        }

        [Fact]
        public void Cut_WithConsumers_IsRefusedAndOffersTheUsageSearch()
        {
            WorkspaceMember member = NewFlow(_host, "Cut used");
            CustomDataType type = AddDataType(member, "Money");
            // The description names the type, which is what makes the flow count as a consumer of
            // Money.
            AddWorkItem(member, "Pay", "Pays in Money");
            // Answering Yes accepts the offered usage search.
            List<string> messages = Answering(DialogResult.Yes, () => Run(Constants.Menus.Cut, member.Id + "-" + type.Id));
            Assert.Equal(new[] { PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Unable_To_Cut_Consumers_Present }, messages);
            Assert.Contains(member.RevisionedDesignableObject, SearchResults());
            // The refused cut leaves the type in its warehouse.
            Assert.Contains(type, Warehouse(member).Definitions);
        }

        [Fact]
        public void ShowUsage_FindsTheFlowsThatUseTheObject()
        {
            WorkspaceMember member = NewFlow(_host, "Usage");
            WorkItem step = AddWorkItem(member, "Approve");
            WorkspaceMember other = NewFlow(_host, "Usage other");
            // The other flow mentions "Approve" in a description, which is enough to list it as a
            // user of the step.
            AddWorkItem(other, "Check", "After Approve");
            Run(Constants.Menus.ShowUsage, member.Id + "-" + step.Id);
            object[] results = SearchResults();
            Assert.Contains(other.RevisionedDesignableObject, results);
            // The flow that owns the step is not listed as one of its users.
            Assert.DoesNotContain(member.RevisionedDesignableObject, results);
        }

        [Fact]
        public void RemoveUnusedDefinitions_KeepsTheUsedOnes()
        {
            WorkspaceMember member = NewFlow(_host, "Unused");
            CustomDataType used = AddDataType(member, "Invoice");
            AddDataType(member, "Unused type");
            AddWorkItem(member, "File", "Files the Invoice");
            DataTypeWarehouse warehouse = Warehouse(member);
            NavTreeItem row = (NavTreeItem)Row(_host, member.Id + "-" + warehouse.Id);
            // The command has to be offered in the warehouse row's context menu before it is run.
            Assert.Contains(Constants.Menus.RemoveUnusedDefinitions, new MembershipTests(_host).ContextMenu(row));

            List<string> messages = Answering(DialogResult.Yes, () => Run(Constants.Menus.RemoveUnusedDefinitions, row.Id));
            Assert.Equal(new[] { "Remove all unused definitions?" }, messages);
            // Only "Invoice" survives, because the work item's description mentions it. "Unused
            // type" is removed.
            Assert.Equal(new IDesignableObject[] { used }, warehouse.Definitions);
        }

        [Fact]
        public void JumpFromMember_OpensTheObject()
        {
            // Makes a non-workflow content group active, so the jump has to deal with the Workflow
            // group not being shown.
            AnotherGroupActive();
            WorkspaceMember member = NewFlow(_host, "Jump");
            WorkItem step = AddWorkItem(member, "Target");
            _host.OnUi(() => _host.Workspace.JumpToDesignableObjectFromMember(step, member));
            _host.WaitFor(() => Deferred(_host).Contains(step) && !_host.Workspace.IsBusy);
        }

        [Fact]
        public void JumpFromMember_ToAnObjectWithoutARow_OpensItsNearestAncestorWithOne()
        {
            AnotherGroupActive();
            WorkspaceMember member = NewFlow(_host, "Jump to variable");
            Process process = (Process)member.RevisionedDesignableObject;
            Variable variable = new Variable { Name = "Total" };
            _host.OnUi(() => process.Variables.Add(variable));
            _host.OnUi(() => _host.Workspace.JumpToDesignableObjectFromMember(variable, member));
            // The variable has no row of its own, so the jump opens the process instead. The
            // status text names the kind of object actually reached, here "Variable".
            _host.WaitFor(() => _host.Host.StatusReporting.StatusText == string.Format(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.StatusBar_Item_Jumped, "Variable")
                && Deferred(_host).Contains(process) && !_host.Workspace.IsBusy);
        }

        [Fact]
        public void JumpFromMember_WhoseRootHasNoRow_FailsWithTheMessage()
        {
            AnotherGroupActive();
            WorkspaceMember member = NewFlow(_host, "Jump without a row");
            WorkItem step = AddWorkItem(member, "Target");
            // After the member is taken out of the workspace, neither the member nor the step has
            // a row to jump to.
            _host.OnUi(() => _host.Workspace.RemoveMember(member, false));
            string message = null;
            MessageBoxHelper.Answer = (text, buttons, icon) => { message = text; return DialogResult.OK; };
            try
            {
                _host.OnUi(() => _host.Workspace.JumpToDesignableObjectFromMember(step, member));
                // Waits for both the message and the end of every workspace task, so the task
                // cannot outlive the restored answer hook.
                _host.WaitFor(() => message != null && WorkspaceTask.TaskCount == 0);
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            Assert.Equal(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Error_Jump_Object_Unknown, message);
            // The removed member is no longer owned by the workspace, so the test disposes it
            // itself.
            _host.OnUi(() => member.Dispose());
        }

        [Fact]
        public void JumpFromId_AtTheCurrentAnotherAndAnUnknownVersion()
        {
            AnotherGroupActive();
            WorkspaceMember member = NewFlow(_host, "Jump by id");
            WorkItem step = AddWorkItem(member, "Target");
            CheckIn(_host, member);
            _host.OnUi(() => _host.Workspace.CheckOut(member));
            _host.WaitFor(() => member.IsCheckedOut && !_host.Workspace.IsBusy);
            CheckIn(_host, member);
            Assert.Equal(new Version(2, 0, 0, 0), member.Version);

            _host.OnUi(() => _host.Workspace.JumpToDesignableObjectFromId(member.Id, member.Version, step.Id));
            _host.WaitFor(() => Deferred(_host).Contains(step) && !_host.Workspace.IsBusy);

            _host.OnUi(() => _host.Workspace.JumpToDesignableObjectFromId(member.Id, new Version(1, 0, 0, 0), step.Id));
            // Jumping to version 1 loads that revision into the same member. The step there has
            // the same id but is a different object.
            _host.WaitFor(() => member.Version == new Version(1, 0, 0, 0) && !_host.Workspace.IsBusy);
            IDesignableObject older = ((Process)member.RevisionedDesignableObject).WorkItems.Single();
            Assert.Equal(step.Id, older.Id);
            _host.WaitFor(() => Deferred(_host).Contains(older));

            List<string> messages = Answering(DialogResult.OK, () =>
            {
                _host.OnUi(() => _host.Workspace.JumpToDesignableObjectFromId(member.Id, new Version(9, 0, 0, 0), step.Id));
                _host.WaitFor(() => _host.Host.StatusReporting.StatusText == PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.StatusBar_Item_Jump_Failed);
            });
            // An unknown version is reported both in a message box and in the status bar.
            Assert.Equal(new[] { "Version 9.0.0.0 of " + member.Name + " could not be found." }, messages);
        }

        #region Helpers

        private WorkItem AddWorkItem(WorkspaceMember member, string name, string description = "")
        {
            WorkItem item = _host.OnUi(() =>
            {
                // The item is created on the UI thread under the flow's process without showing
                // any UI, then named. The row wait below ensures the navigation tree has caught up
                // before the item is returned.
                WorkItem workItem = (WorkItem)_host.Workspace.CreateNewWorkspaceItemSupressUI(WorkItemId, member.RevisionedDesignableObject);
                workItem.Name = name;
                workItem.Description = description;
                return workItem;
            });
            _host.WaitFor(() => Row(_host, member.Id + "-" + item.Id) != null);
            return item;
        }

        private CustomDataType AddDataType(WorkspaceMember member, string name)
        {
            // Reuses the flow's warehouse if it has one, otherwise creates one. A second type
            // therefore lands in the same warehouse.
            IDesignableObject warehouse = _host.OnUi(() => Warehouse(member) ?? _host.Workspace.CreateNewWorkspaceItemSupressUI(DataTypesDefinition.Warehouse.Id, member.RevisionedDesignableObject));
            Assert.NotNull(warehouse);
            CustomDataType type = _host.OnUi(() => (CustomDataType)_host.Workspace.CreateNewWorkspaceItemSupressUI(DataTypesDefinition.DataType.Id, warehouse));
            Assert.NotNull(type);
            _host.OnUi(() => type.Name = name);
            _host.WaitFor(() => Row(_host, member.Id + "-" + type.Id) != null);
            return type;
        }

        /// <summary>The host's other modules have content groups: one of them is active, as the Workflow group stays unavailable.</summary>
        private void AnotherGroupActive()
        {
            _host.OnUi(() =>
            {
                // The group is added only once per host, so repeated calls just keep it active.
                if (!_host.Host.ContentSpace.ContentGroups.Contains("Tests.Home"))
                {
                    _host.Host.ContentSpace.SetActiveContentGroup(_host.Host.ContentSpace.ContentGroups.AddNew(null, ContentGroupType.Design, "Tests.Home", "Home", null, null, null));
                }
            });
            _host.WaitFor(() => _host.Host.ContentSpace.ActiveContentGroup != null);
        }

        private static DataTypeWarehouse Warehouse(WorkspaceMember member)
        {
            // Returns null when the process has no warehouse yet.
            return ((Process)member.RevisionedDesignableObject).DataTypes.OfType<DataTypeWarehouse>().FirstOrDefault();
        }

        /// <summary>Makes the row the active object and runs the command on it, as its context menu does.</summary>
        private void Run(string command, string rowId)
        {
            _host.OnUi(() =>
            {
                // The row is looked up in the explorer bar of the group that MembershipTests
                // names, then made active, as some commands read the active object rather than
                // their argument.
                INavTreeItem row = (INavTreeItem)_host.Host.Navigation.ExplorerBar[GroupId].FindNavItem(rowId);
                _host.Workspace.ChangeActiveObject(row);
                _host.Host.CommandManager.Commands[command].Invoke(row);
            });
        }

        private static List<string> Answering(DialogResult answer, Action step)
        {
            List<string> messages = new List<string>();
            // Replaces every message box with a hook that records the text and returns the chosen
            // answer. The finally block restores normal boxes even if the step throws, so later
            // tests are not answered silently.
            MessageBoxHelper.Answer = (text, buttons, icon) => { messages.Add(text); return answer; };
            try
            {
                step();
            }
            finally
            {
                MessageBoxHelper.Answer = null;
            }
            return messages;
        }

        private object[] SearchResults()
        {
            return _host.OnUi(() =>
            {
                ISidebarView sidebarView;
                // The search sidebar must exist. Its results are copied to an array on the UI
                // thread so they can be checked afterwards.
                Assert.True(WorkspaceHelpers.TryGetSearchSidebarView(out sidebarView));
                return sidebarView.GetView<SearchView>().Results.Cast<object>().ToArray();
            });
        }

        #endregion
    }
}
