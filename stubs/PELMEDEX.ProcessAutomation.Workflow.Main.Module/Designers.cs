// Stand-in for the designer module's designers, built on the workspace's designer base classes: the
// process designer (its work items; the variables are in the data pane, whose Add menu makes one) and the
// work item designer (name, description, the dynamic details and their expression in a value source grid).
// WPF views.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace;

namespace PELMEDEX.ProcessAutomation.Workflow.Main
{
    /// <summary>The process designer: the work items of the flow; the variables are in the data pane.</summary>
    public class ProcessDesignerController : DesignerController<Process, ProcessDesignerView>
    {
        private TreeDesignerView _dataView;

        public override string TabLabel
        {
            get { return "Process"; }
        }

        public override string TabDescription
        {
            get { return "The work items of the process"; }
        }

        public override DesignableObjectCategories TabDataType
        {
            get { return DesignableObjectCategories.Process; }
        }

        public override TreeDesignerView TabDataView
        {
            get
            {
                if (_dataView == null && Data != null)
                {
                    _dataView = new ProcessDataView(Data);
                }
                return _dataView;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_dataView != null)
            {
                _dataView.Dispose();
                _dataView = null;
            }
        }
    }

    /// <summary>The variables of a process in the data pane; its Add menu makes a new variable.</summary>
    public class ProcessDataView : TreeDesignerView
    {
        public ProcessDataView(Process process)
        {
            TreeViewInfo.Context = process;
            System.Windows.Forms.ToolStripItem add = DesignableObjectTreeView.AddMenuDropDown.Items.Add(VariableDefinition.Instance.DisplayTypeName);
            add.Click += (sender, e) =>
            {
                IDesignableObject variable = VariableDefinition.Instance.CreateInstanceFromDefinitionSuppressUI(null, process.Variables);
                process.Variables.Add(variable);
                DesignableObjectTreeView.LoadTree();
                SelectObject(variable);
            };
        }
    }

    /// <summary>The work items of a process; a double-click opens one.</summary>
    public class ProcessDesignerView : DesignerView
    {
        private readonly ListBox _workItems = new ListBox { DisplayMemberPath = "Name" };

        public ProcessDesignerView()
        {
            Content = _workItems;
            _workItems.SelectionChanged += (sender, e) => RaiseObjectsSelected(this, new DesignableObjectsSelectedEventArgs(
                new System.Collections.ObjectModel.ReadOnlyCollection<IDesignableObject>(new[] { (IDesignableObject)_workItems.SelectedItem })));
            _workItems.MouseDoubleClick += (sender, e) =>
            {
                IDesignableObject workItem = _workItems.SelectedItem as IDesignableObject;
                if (workItem != null)
                {
                    ProcessAutomationService.Workspace.Open(workItem);
                }
            };
        }

        public override void OnViewCreated()
        {
            _workItems.ItemsSource = ((ProcessDesignerController)Controller).Data.WorkItems;
        }

        public override void SelectObject(IDesignableObject objToSelect)
        {
            _workItems.SelectedItem = objToSelect;
        }
    }

    /// <summary>The work item designer: it keeps the dynamic details helper of the work item.</summary>
    public class WorkItemDesignerController : DesignerController<WorkItem, WorkItemDesignerView>
    {
        public DynamicDetailsHelper DetailsHelper { get; private set; }

        public override string TabLabel
        {
            get { return "Work Item"; }
        }

        public override string TabDescription
        {
            get { return "The work item and its dynamic details"; }
        }

        public override DesignableObjectCategories TabDataType
        {
            get { return DesignableObjectCategories.Process; }
        }

        public override TreeDesignerView TabDataView
        {
            get { return null; }
        }

        public override void Start(IDesignerControllerHost host)
        {
            if (DetailsHelper == null)
            {
                DetailsHelper = new DynamicDetailsHelper((WorkItem)DesignableObject);
                DetailsHelper.Initialize();
                ValueSourceGrid = new DesignableObjectValueSourceDataGridView { AllowUserToAddRows = false, RowHeadersVisible = false };
                ValueSourceGrid.Columns.Add("Name", "Name");
                ValueSourceGrid.Columns.Add(new System.Windows.Forms.DataGridViewButtonColumn { HeaderText = "Value", AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill });
                System.Windows.Forms.DataGridViewRow row = new System.Windows.Forms.DataGridViewRow();
                row.Cells.Add(new System.Windows.Forms.DataGridViewTextBoxCell { Value = "Details expression" });
                row.Cells.Add(new ValueSourceCell { Tag = ((WorkItem)DesignableObject).DetailsExpression, Value = "..." });
                ValueSourceGrid.Rows.Add(row);
            }
            base.Start(host);
        }

        /// <summary>The value source grid: the details expression of the work item.</summary>
        public DesignableObjectValueSourceDataGridView DetailsGrid
        {
            get { return ValueSourceGrid; }
        }

        public override void Stop()
        {
            base.Stop();
            if (DetailsHelper != null)
            {
                DetailsHelper.Dispose();
                DetailsHelper = null;
                ValueSourceGrid.Dispose();
                ValueSourceGrid = null;
            }
        }
    }

    /// <summary>The work item's name, description and details preview, a button for the details dialog and
    /// the grid with the details expression.</summary>
    public class WorkItemDesignerView : DesignerView
    {
        private readonly TextBlock _title = new TextBlock { FontWeight = FontWeights.Bold };
        private readonly TextBlock _preview = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly Button _details = new Button { Content = "Dynamic Details...", HorizontalAlignment = HorizontalAlignment.Left };
        private readonly WindowsFormsHost _gridHost = new WindowsFormsHost { Height = 80 };

        public WorkItemDesignerView()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(_title);
            panel.Children.Add(_preview);
            panel.Children.Add(_details);
            panel.Children.Add(_gridHost);
            Content = panel;
            _details.Click += (sender, e) => DetailsController.DetailsHelper.ShowDetailsForm(Editable);
        }

        private WorkItemDesignerController DetailsController
        {
            get { return (WorkItemDesignerController)Controller; }
        }

        public override void OnViewCreated()
        {
            WorkItem workItem = DetailsController.Data;
            _title.Text = workItem.Name + " - " + workItem.Description;
            _preview.Text = DetailsController.DetailsHelper.PreviewString;
            DetailsController.DetailsHelper.DetailsChanged += (sender, e) => _preview.Text = e.PreviewString;

            _gridHost.Child = DetailsController.DetailsGrid;
        }

        public override bool UseValueSourceGrid()
        {
            return true;
        }
    }
}
