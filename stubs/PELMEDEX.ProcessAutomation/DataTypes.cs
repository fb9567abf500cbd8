// Stand-in for the process designer framework's data types (PELMEDEX.ProcessAutomation.DataTypes): filters,
// the data type service, the expression data, validation results and the data-item dialogs and controls.
using System;
using System.Collections.Generic;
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
    /// <summary>The dialog that picks a data item of a work item's context.</summary>
    public class DataItemBrowser : Form
    {
        public DataItemBrowser(IDataDetails context, object modifiers, bool allowNew, bool allowEdit, object owner, DataTypeFilter filter)
        {
            throw new NotImplementedException();
        }

        public static object GetDataItemModifiers(bool readable, bool writable)
        {
            return null;
        }

        public IDataType SelectedItem { get; private set; }
    }

    public class DesignableObjectTreeViewInfo
    {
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

    /// <summary>Edits a value source.</summary>
    public class ValueSourceControl : UserControl
    {
        public void Setup(IValueSource valueSource)
        {
            throw new NotImplementedException();
        }
    }

    public static class VariableEditor
    {
        public static void RunExistingVariableEditor(IDataType dataType)
        {
            throw new NotImplementedException();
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
