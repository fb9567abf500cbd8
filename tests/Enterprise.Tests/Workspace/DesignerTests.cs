// The designer side that runs under Mono: the dynamic details dialog through its helper, the value source
// editor through its cell, the sidebar and member lookups, the tab history rules and the deferred open.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.DataTypes.Controls;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workflow.Main;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;

namespace Enterprise.Tests.Workspace
{
    /// <summary>
    /// Shares the Workspace collection's HostFixture. Most tests drive dialogs on the UI thread
    /// while the test thread waits and checks.
    /// </summary>
    [Collection("Workspace")]
    public class DesignerTests
    {
        private readonly HostFixture _host;

        public DesignerTests(HostFixture host)
        {
            _host = host;
        }

        private static T Field<T>(object owner, string name)
        {
            // Reads a private instance field by name. A wrong name makes GetField return null, and
            // GetValue then throws.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>A process with the named variables and one work item.</summary>
        private static WorkItem NewWorkItem(params string[] variables)
        {
            // The process is built in memory only and is not a workspace member.
            Process process = new Process { Name = "Designer test" };
            foreach (string name in variables)
            {
                process.Variables.Add(new Variable { Name = name });
            }
            WorkItem workItem = new WorkItem { Name = "Review" };
            process.WorkItems.Add(workItem);
            return workItem;
        }

        private static Variable VariableNamed(WorkItem workItem, string name)
        {
            // Single throws when no variable, or more than one, has the name.
            return ((Process)workItem.TopParent).Variables.OfType<Variable>().Single(variable => variable.Name == name);
        }

        /// <summary>Opens the details dialog of the work item, runs the steps in it and closes it with the given button.</summary>
        private DialogResult EditDetails(DynamicDetailsHelper helper, Action<DetailsPrompt> steps, bool ok)
        {
            DialogResult result = DialogResult.None;
            // ShowDetailsForm does not return until the dialog closes, so it is started without
            // waiting. Answer then hands the open prompt to the steps. The OK or Cancel click
            // happens on the UI thread, and the wait below sees the result.
            _host.Begin(() => result = helper.ShowDetailsForm(true));
            DetailsPrompt prompt = null;
            _host.Answer<DetailsPrompt>(form => prompt = form);
            steps(prompt);
            _host.OnUi(() => Field<Button>(prompt, ok ? "_StandardOKButton" : "_StandardCancelButton").PerformClick());
            _host.WaitFor(() => result != DialogResult.None);
            return result;
        }

        private void AddVariable(DetailsPrompt prompt, WorkItem workItem, string name)
        {
            // The Add button opens a DataItemBrowser. The click is started without waiting, the
            // browser is answered by selecting and accepting the variable, and then the click is
            // awaited.
            IAsyncResult click = _host.Begin(() => Field<ToolStripButton>(prompt, "buttonAdd").PerformClick());
            _host.Answer<DataItemBrowser>(browser =>
            {
                browser.SelectedItem = VariableNamed(workItem, name);
                browser.AcceptButton.PerformClick();
            });
            _host.WaitFor(() => click.IsCompleted);
        }

        private static IEnumerable<string> Rows(DetailsPrompt prompt)
        {
            // Each row except the new-row placeholder becomes "name:show flag", taken from its
            // first two cells.
            return Field<DataGridView>(prompt, "dataGridView").Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow).Select(row => (string)row.Cells[0].Value + ":" + row.Cells[1].Value);
        }

        [Fact]
        public void DetailsPrompt_AddsMovesHidesAndRemovesVariablesAndOkWritesTheManifest()
        {
            WorkItem workItem = NewWorkItem("Amount", "Customer", "Due");
            using (DynamicDetailsHelper helper = new DynamicDetailsHelper(workItem))
            {
                helper.Initialize();
                // Before any details are set, the helper reports a validation error.
                Assert.NotNull(helper.ValidationException);

                DialogResult result = EditDetails(helper, prompt =>
                {
                    AddVariable(prompt, workItem, "Amount");
                    AddVariable(prompt, workItem, "Customer");
                    AddVariable(prompt, workItem, "Due");
                    // Adding Due a second time must not give a second row.
                    AddVariable(prompt, workItem, "Due");
                    Assert.Equal(new[] { "Amount:True", "Customer:True", "Due:True" }, _host.OnUi(() => Rows(prompt).ToList()));
                    _host.OnUi(() =>
                    {
                        DataGridView grid = Field<DataGridView>(prompt, "dataGridView");
                        // Trace: rows are Amount, Customer, Due. Up on row 1 gives Customer,
                        // Amount, Due. Clearing the flag on row 0 gives Customer:False. Removing
                        // row 2 drops Due.
                        grid.CurrentCell = grid.Rows[1].Cells[0];
                        Field<ToolStripButton>(prompt, "buttonUp").PerformClick();
                        grid.CurrentCell = grid.Rows[0].Cells[1];
                        grid.Rows[0].Cells[1].Value = false;
                        grid.CurrentCell = grid.Rows[2].Cells[0];
                        Field<ToolStripButton>(prompt, "buttonRemove").PerformClick();
                    });
                    Assert.Equal(new[] { "Customer:False", "Amount:True" }, _host.OnUi(() => Rows(prompt).ToList()));
                }, true);

                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(new[] { "Customer:False", "Amount:True" }, workItem.DetailsManifest.OfType<DetailsItem>().Select(item => VariableNamed(workItem, item.Name).Name + ":" + item.ShowName));
                Assert.Same(workItem, workItem.DetailsManifest.Parent);
                Assert.Null(helper.ValidationException);
                // The expression tests the manifest's variables in manifest order.
                Assert.StartsWith("If(!IsNotSetOrEmpty(Customer) or !IsNotSetOrEmpty(Amount),", workItem.DetailsExpression.ExpressionText);
                Assert.Equal(helper.ExpressionString, workItem.DetailsExpression.ExpressionText);

                // Cancel leaves the manifest as it is.
                DetailsManifest manifest = workItem.DetailsManifest;
                // Remove is clicked and then the dialog is cancelled. The manifest must stay the
                // same object with both items.
                result = EditDetails(helper, prompt => _host.OnUi(() => Field<ToolStripButton>(prompt, "buttonRemove").PerformClick()), false);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.Same(manifest, workItem.DetailsManifest);
                Assert.Equal(2, manifest.Count);

                // The details are kept in the flow's XML.
                Process copy = (Process)DoXmlHelper.Deserialize(typeof(Process), new System.IO.MemoryStream(DoXmlHelper.Serialize(workItem.TopParent)));
                DetailsManifest copied = ((WorkItem)copy.WorkItems[0]).DetailsManifest;
                Assert.Equal(manifest.OfType<DetailsItem>().Select(item => item.Id + item.ShowName), copied.OfType<DetailsItem>().Select(item => item.Id + item.ShowName));
                Assert.Equal(new[] { "Amount", "Customer", "Due" }, copy.Variables.Select(variable => variable.Name));

                // A variable that is gone leaves the details.
                Variable amount = VariableNamed(workItem, "Amount");
                ((Process)workItem.TopParent).Variables.Remove(amount, false, true);
                // After the variable is removed, rebuilding drops its entry, leaving only
                // Customer.
                helper.RebuildDyanmicDetailsExpression();
                Assert.Equal("Customer", workItem.DetailsManifest.OfType<DetailsItem>().Single().Name);
            }
        }

        /// <summary>The designer's helper on a work item whose details already name a variable.</summary>
        [Fact]
        public void DetailsHelper_OnExistingDetails_AllowsBracesInNamesAndFollowsARenamedVariable()
        {
            WorkItem workItem = NewWorkItem("Total {net}", "Amount");
            Variable total = VariableNamed(workItem, "Total {net}");
            workItem.DetailsManifest.AddDetailsItem(new DetailsItem(total.Id, false, true));
            workItem.DetailsManifest.AddDetailsItem(new DetailsItem(VariableNamed(workItem, "Amount").Id, false, true));
            using (DynamicDetailsHelper helper = new DynamicDetailsHelper(workItem))
            {
                helper.Initialize();
                Assert.StartsWith("If(!IsNotSetOrEmpty(Total {net}) or !IsNotSetOrEmpty(Amount),", workItem.DetailsExpression.ExpressionText);

                // Renaming the variable updates both the expression and the manifest entry without
                // a rebuild call.
                total.Name = "Net";
                Assert.StartsWith("If(!IsNotSetOrEmpty(Net) or !IsNotSetOrEmpty(Amount),", workItem.DetailsExpression.ExpressionText);
                Assert.DoesNotContain("{net}", workItem.DetailsExpression.ExpressionText);
                Assert.Equal("Net", workItem.DetailsManifest[0].Name);
            }
        }

        [Fact]
        public void ValueSourceCell_OpensTheEditorForItsValueSource()
        {
            WorkItem workItem = NewWorkItem();
            IValueSource valueSource = workItem.DetailsExpression;
            valueSource.SetExpressionText("\"Review\"", true, true);
            DataGridView grid = _host.OnUi(() =>
            {
                DesignableObjectValueSourceDataGridView view = new DesignableObjectValueSourceDataGridView();
                view.Columns.Add(new DataGridViewButtonColumn());
                DataGridViewRow row = new DataGridViewRow();
                row.Cells.Add(new ValueSourceCell { Tag = valueSource });
                view.Rows.Add(row);
                return (DataGridView)view;
            });
            try
            {
                MethodInfo onCellClick = typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.Instance | BindingFlags.NonPublic);
                // OnCellClick is protected, so it is invoked through reflection, started without
                // waiting because the editor is modal.
                _host.Begin(() => onCellClick.Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) }));
                _host.Answer<ValueSourceEditor>(editor =>
                {
                    ValueSourceControl control = editor.Controls.OfType<ValueSourceControl>().Single();
                    Assert.Equal("\"Review\"", control.Expression.Text);
                    control.Expression.Text = "Concat(\"Due \", Due";
                    // Edits in the editor reach the value source at once: the unbalanced text
                    // fails validation before the parenthesis is added.
                    Assert.False(valueSource.Validate(null));
                    control.Expression.Text += ")";
                    editor.Close();
                });
                // Waits until no ValueSourceEditor is open, so the final text is checked only
                // after the editor has closed.
                _host.WaitFor(() => !Application.OpenForms.OfType<ValueSourceEditor>().Any());
                Assert.Equal("Concat(\"Due \", Due)", valueSource.ExpressionText);
                Assert.True(valueSource.Validate(null));
            }
            finally
            {
                _host.OnUi(() => grid.Dispose());
            }
        }

        [Fact]
        public void WorkspaceHelpers_FindTheSidebarsTheirViewsAndTheMemberOfAFlow()
        {
            IContentSidebar sidebar;
            Assert.True(WorkspaceHelpers.TryGetVariablesSidebar(out sidebar));
            Assert.True(WorkspaceHelpers.TryGetSearchSidebar(out sidebar));
            ISidebarView view;
            Assert.True(WorkspaceHelpers.TryGetSearchSidebarView(out view));
            Assert.NotNull(view.GetView<SearchView>());

            const string viewId = "DesignerTests.Variables";
            Assert.False(WorkspaceHelpers.TryGetVariablesSidebarView(viewId, out view));
            Assert.True(WorkspaceHelpers.TryGetVariablesSidebar(out sidebar));
            // A view with this id exists only during the try block. The finally block removes it
            // so the sidebar is as it was for later tests.
            _host.OnUi(() => sidebar.Views.AddNew<EmptyPaneControl>(null, viewId, null, new EmptyPaneControl()));
            try
            {
                Assert.True(WorkspaceHelpers.TryGetVariablesSidebarView(viewId, out view));
                Assert.Equal(viewId, view.Id);
            }
            finally
            {
                _host.OnUi(() => sidebar.Views.Remove(viewId));
            }

            IWorkspaceMember member;
            Assert.False(WorkspaceHelpers.TryGetWorkspaceMember(null, out member));
            // A process that no workspace member holds has no member to find.
            Assert.False(WorkspaceHelpers.TryGetWorkspaceMember(new Process(), out member));
            WorkspaceMember flow = MembershipTests.NewFlow(_host, "Helpers");
            Assert.True(WorkspaceHelpers.TryGetWorkspaceMember(flow.RevisionedDesignableObject, out member));
            Assert.Same(flow, member);
        }

        [Fact]
        public void DesignerNavBarViewModel_KeepsThePastAndFutureAndGoesHome()
        {
            WorkItem first = NewWorkItem();
            Process process = (Process)first.TopParent;
            WorkItem second = new WorkItem { Name = "Approve" };
            process.WorkItems.Add(second);
            List<object> selected = new List<object>();
            using (DesignerNavBarViewModel model = new DesignerNavBarViewModel())
            {
                model.ItemSelected += (sender, e) => selected.Add(((KeyValuePair<IDesignableObject, Type>)sender).Key);
                Func<IEnumerable<IDesignableObject>, object[]> objects = items => items.Cast<object>().ToArray();
                Func<IEnumerable<MenuItemViewModel>, IEnumerable<IDesignableObject>> of = items => items.Select(item => item.GetDesignableObject());

                // Trace: setting process, first, second gives past history [first, process], most
                // recent first, and nothing to go forward to.
                model.SetCurrentItem(process, null);
                model.SetCurrentItem(first, null);
                model.SetCurrentItem(second, typeof(DesignerTests));
                Assert.Equal(new object[] { first, process }, objects(of(model.PastHistory)));
                Assert.False(model.ForwardCommand.CanExecute(null));

                model.BackCommand.Execute(null);
                Assert.Same(first, model.CurrentItem.GetDesignableObject());
                Assert.Equal(new object[] { second }, objects(of(model.FutureHistory)));
                // Forward to the recorded entry restores the Type given with it and the display
                // name built from kind and name.
                model.ForwardMenuItem.Execute(model.FutureHistory[0]);
                Assert.Equal(typeof(DesignerTests), model.CurrentItem.GetKeyValuePair().Value);
                Assert.Equal("Work Item: Approve", model.CurrentItem.DisplayName);

                // Going back to past entry 1 skips first and puts both first and second in the
                // future. Home cannot run while the home item, the process, is current.
                model.BackMenuItem.Execute(model.PastHistory[1]);
                Assert.Same(process, model.CurrentItem.GetDesignableObject());
                Assert.Equal(new object[] { first, second }, objects(of(model.FutureHistory)));
                Assert.False(model.HomeCommand.CanExecute(null));

                // Setting a new current item clears the future.
                model.SetCurrentItem(second, null);
                Assert.Empty(model.FutureHistory);
                Assert.True(model.HomeCommand.CanExecute(null));
                model.HomeCommand.Execute(null);
                Assert.Same(process, model.CurrentItem.GetDesignableObject());
                // Only Back, Forward, the back menu and Home raise ItemSelected. SetCurrentItem
                // raises nothing, which gives exactly these four entries.
                Assert.Equal(new object[] { first, second, process, process }, selected.ToArray());

                // A disposed home (its flow was reloaded) is given up: Home goes to the top of the current object.
                Process reloaded = (Process)NewWorkItem().TopParent;
                model.SetCurrentItem(reloaded.WorkItems[0], null);
                // Disposing the process that was home makes the model drop it from past history.
                // The wait covers that, and Home then goes to the top parent of the current item,
                // the reloaded process.
                _host.OnUi(() => process.Dispose());
                _host.WaitFor(() => !model.PastHistory.Any(item => item.GetDesignableObject() == process));
                model.HomeCommand.Execute(null);
                Assert.Same(reloaded, model.CurrentItem.GetDesignableObject());
            }
        }

        [Fact]
        public void Open_WhileTheWorkflowGroupIsNotActive_IsDeferredOnce()
        {
            Process process = new Process { Name = "Deferred open" };
            // Reads the workspace's private list of objects whose opening is deferred.
            List<IDesignableObject> deferred = Field<List<IDesignableObject>>(_host.Workspace, "_deferredObjectsToShow");
            try
            {
                _host.Workspace.Open(process);
                _host.Workspace.Open(process);
                _host.WaitFor(() => deferred.Contains(process));
                // Opening the same object twice while deferred leaves a single entry.
                Assert.Single(deferred, process);
            }
            finally
            {
                // The entry is removed afterwards so it cannot affect later tests that check the
                // deferred list.
                _host.OnUi(() => deferred.Remove(process));
            }
        }
    }
}
