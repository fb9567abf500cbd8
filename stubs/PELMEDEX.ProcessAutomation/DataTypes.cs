// Stand-in for the process designer framework's data types (PELMEDEX.ProcessAutomation.DataTypes): filters,
// the data type service, the expression data, validation results and the data-item dialogs and controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.DataTypes
{
    public static class DataSpecificationFilter
    {
        public const bool DEFAULT_USE_EXACT_MATCH_FOR_INCLUDE = false;
        public const bool DEFAULT_USE_EXACT_MATCH_FOR_EXCLUDE = true;
    }

    public static class DataType
    {
        public enum BlobSourceType
        {
            None,
            Expression,
            Variable,
            Literal
        }
    }

    [Flags]
    public enum ReservedIdFlags
    {
        None = 0,
        CommonSystem = 1,
        Environment = 2,
        Call = 4
    }

    /// <summary>Which data types a browser or tree shows.</summary>
    public class DataTypeFilter
    {
        public DataTypeFilter(IDataTypeSpecification[] include, bool exactIncludeMatch, IDataTypeSpecification[] exclude, bool exactExcludeMatch,
            bool showVariables, bool showProperties, bool showFields, object context, ReservedIdFlags reservedIds)
        {
            Include = include;
            Exclude = exclude;
            ReservedIds = reservedIds;
        }

        public IDataTypeSpecification[] Include { get; private set; }
        public IDataTypeSpecification[] Exclude { get; private set; }
        public ReservedIdFlags ReservedIds { get; private set; }
    }

    public static class DataTypeFilterHelper
    {
        public static DataTypeFilter CreateFilterForDynamicDetails(IDataDetails dataDetails)
        {
            return new DataTypeFilter(new[] { DataTypeSpecification.ANY }, false, null, true, true, true, true, dataDetails, ReservedIdFlags.None);
        }
    }

    public static class DataTypeSpecification
    {
        private sealed class AnySpecification : IDataTypeSpecification
        {
        }

        private static readonly IDataTypeSpecification _any = new AnySpecification();

        public static IDataTypeSpecification ANY
        {
            get { return _any; }
        }
    }

    public class DateDataType
    {
    }

    public class DateTimeDataType
    {
    }

    public class DurationDataType
    {
    }

    public class TimeDataType
    {
    }

    public static class ExpressionData
    {
        public static bool IsBuilt { get; private set; }

        /// <summary>Builds the expression functions and operators once.</summary>
        public static void Build()
        {
            IsBuilt = true;
        }
    }

    public class RemoveUnusedDefinitionsSettings : IRemoveUnusedDefinitionsSettings
    {
        public RemoveUnusedDefinitionsSettings(object owner)
        {
        }
    }

    public static class StringDataType
    {
        public static IDesignableObjectDefinition DESIGNABLE_OBJECT_DEFINITION { get; set; }
    }

    public class ValidationResults : IValidationResults
    {
        private readonly List<string> _errors = new List<string>();

        public bool HasError
        {
            get { return _errors.Count > 0; }
        }

        public ValidationException ValidationErrorException
        {
            get { return HasError ? new ValidationException(_errors) : null; }
        }

        public void AddValidationError(string message)
        {
            _errors.Add(message);
        }
    }
}

namespace PELMEDEX.ProcessAutomation.DataTypes.Controls
{
    /// <summary>The dialog that picks a data item of a work item's context: the data items its data providers
    /// and those of the objects holding it offer, nearest first.</summary>
    public class DataItemBrowser : Form
    {
        private readonly ListBox _items = new ListBox { Dock = DockStyle.Fill, DisplayMember = "PathName" };
        private readonly Button _ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };

        public DataItemBrowser(IDataDetails context, object modifiers, bool allowNew, bool allowEdit, object owner, DataTypeFilter filter)
        {
            Text = "Select a data item";
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(_ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_items);
            Controls.Add(buttons);
            AcceptButton = _ok;
            CancelButton = cancel;
            for (IDesignableObject holder = context; holder != null; holder = holder.Parent == null ? null : holder.Parent.Parent)
            {
                IProvideDataProviders providers = holder as IProvideDataProviders;
                if (providers != null && providers.DataProviders != null)
                {
                    foreach (IDataProvider provider in providers.DataProviders)
                    {
                        foreach (IDataType dataType in provider.DataList.ExpandedList.OfType<IDataType>())
                        {
                            _items.Items.Add(dataType);
                        }
                    }
                }
            }
            _items.SelectedIndexChanged += (sender, e) => _ok.Enabled = _items.SelectedItem != null;
            _items.DoubleClick += (sender, e) => { if (_items.SelectedItem != null) { DialogResult = DialogResult.OK; } };
            _ok.Enabled = false;
        }

        public static object GetDataItemModifiers(bool readable, bool writable)
        {
            return null;
        }

        public IDataType SelectedItem
        {
            get { return DialogResult == DialogResult.OK ? _items.SelectedItem as IDataType : null; }
            set { _items.SelectedItem = value; }
        }
    }

    public class DesignableObjectTreeViewInfo
    {
        /// <summary>The object whose data items the tree shows.</summary>
        public IDesignableObject Context { get; set; }
        public DesignableObjectCategories DataType { get; set; }
        public TreeViewStyle Style { get; set; }
        public bool ShowHeader { get; set; }
    }

    public class DataTypeTreeViewInfo : DesignableObjectTreeViewInfo
    {
        public DataTypeTreeViewInfo(DataTypeFilter filter)
        {
            Filter = filter;
        }

        public DataTypeFilter Filter { get; private set; }
    }

    /// <summary>Edits a value source: the expression text, written back as it is typed, and whether it is valid.</summary>
    public class ValueSourceControl : UserControl
    {
        private readonly TextBox _expression = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        private readonly Label _state = new Label { Dock = DockStyle.Bottom };
        private IValueSource _valueSource;

        public ValueSourceControl()
        {
            Controls.Add(_expression);
            Controls.Add(_state);
            _expression.TextChanged += (sender, e) =>
            {
                if (_valueSource != null)
                {
                    _valueSource.SetExpressionText(_expression.Text, true, true);
                    ShowState();
                }
            };
        }

        /// <summary>The expression text box.</summary>
        public TextBox Expression
        {
            get { return _expression; }
        }

        public void Setup(IValueSource valueSource)
        {
            _valueSource = null;
            _expression.Text = valueSource.ExpressionText;
            _valueSource = valueSource;
            ShowState();
        }

        private void ShowState()
        {
            _state.Text = _valueSource.Validate(null) ? String.Empty : "The expression is not valid.";
        }
    }

    /// <summary>Edits an existing variable: its name, which must stay unique in its list.</summary>
    public class VariableEditor : Form
    {
        private readonly TextBox _name = new TextBox { Dock = DockStyle.Top };
        private readonly IDataType _dataType;

        private VariableEditor(IDataType dataType)
        {
            _dataType = dataType;
            Text = dataType.PathName;
            Button ok = new Button { Text = "OK", Dock = DockStyle.Right };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            Controls.Add(_name);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
            _name.Text = dataType.Name;
            ok.Click += (sender, e) => Apply();
        }

        /// <summary>The name text box.</summary>
        public TextBox NameBox
        {
            get { return _name; }
        }

        public static void RunExistingVariableEditor(IDataType dataType)
        {
            using (VariableEditor editor = new VariableEditor(dataType))
            {
                editor.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow);
            }
        }

        private void Apply()
        {
            NameValidationError error;
            string message;
            if (_name.Text != _dataType.Name && _dataType.Parent != null && !_dataType.Parent.IsValidName(_name.Text, out error, out message))
            {
                MessageBoxHelper.SafeShowErrorMessageBox(message, this);
                return;
            }
            _dataType.Name = _name.Text;
            DialogResult = DialogResult.OK;
        }
    }
}

namespace PELMEDEX.ProcessAutomation.DataTypes.Definitions
{
    public class DataTypeService : IDataTypeService
    {
    }
}

namespace PELMEDEX.ProcessAutomation.DataTypes.Commands { internal static class NamespaceMarker { } }
namespace PELMEDEX.ProcessAutomation.DataTypes.FlowItems { internal static class NamespaceMarker { } }
