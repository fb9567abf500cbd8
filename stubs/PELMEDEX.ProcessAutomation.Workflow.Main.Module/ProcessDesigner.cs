// Stand-in for the designer module that the workspace hosts (loaded by name at run time): a revisioned
// Process definition (category Process, flow category Flow) with one newable sub-object, the work item;
// their designable objects (a process holds lists of work items, variables and custom data types; a work
// item shows variables in its dynamic details) and the module class; process templates (flows of the
// Template category that hold the process they create) and the template builder. The designers are in
// Designers.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Base.Services;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace;
using PELMEDEX.ResourcesCommon;
using static PELMEDEX.ProcessAutomation.DataTypes.DataType;

namespace PELMEDEX.ProcessAutomation.Workflow.Main
{
    public class WorkflowModule : IProcessAutomationModule
    {
        public static IProcessAutomationService Service { get; private set; }

        public void Load(IProcessAutomationService service)
        {
            Service = service;
            ServicesManager.Add<ITemplateBuilder>(new TemplateBuilder());
            ServicesManager.Add<INativeDataTypeDefinitionInitializer>(new NativeDataTypes());
        }
    }

    /// <summary>The native data types of this designer: its variables hold text, the native string type.</summary>
    public class NativeDataTypes : INativeDataTypeDefinitionInitializer
    {
        public void InitializeNativeDataTypes()
        {
            StringDataType.DESIGNABLE_OBJECT_DEFINITION = VariableDefinition.Instance;
        }
    }

    /// <summary>The templates of a definition: the server's flows of its template category; system templates come first.</summary>
    public class TemplateBuilder : ITemplateBuilder
    {
        public IList<ITemplate> GetTemplatesForDefinition(IRevisionedDesignableObjectDefinition definition, out string defaultTemplateId)
        {
            defaultTemplateId = null;
            return ServicesManager.Get<IFlowCache>().GetAllFlowItemsByCategory(definition.TemplateCategory)
                .Where(item => !item.IsDeleted)
                .Select(item => (ITemplate)new Template { Id = item.Id, Name = item.DisplayName, Description = item.Description, IsSystem = item.IsSystem, IsTopMost = item.IsSystem })
                .ToList();
        }
    }

    /// <summary>The base of the designable objects: id, name, parent list, property change events.</summary>
    public abstract class DesignableObject : IDesignableObject
    {
        private string _id = Guid.NewGuid().ToString();
        private string _name = String.Empty;
        private string _description = String.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id
        {
            get { return _id; }
            set { SetField(ref _id, value, "Id"); }
        }

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value, "Name"); }
        }

        public string Description
        {
            get { return _description; }
            set { SetField(ref _description, value, "Description"); }
        }

        public abstract IDesignableObjectDefinition Definition { get; }

        public IDesignableObjectList Parent { get; set; }

        public virtual IRevisionedDesignableObject TopParent
        {
            get { return Parent == null ? null : Parent.TopParent; }
        }

        public DesignableObjectMode Mode { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool IsDisposing { get; private set; }

        public void InitializeDesignTime()
        {
            Mode = DesignableObjectMode.Design;
        }

        public bool TryGetAncestorWithInterface<T>(bool searchAllAncestors, out T ancestor) where T : class
        {
            IDesignableObject current = Parent == null ? null : Parent.Parent;
            while (searchAllAncestors && current != null && !(current is T))
            {
                current = current.Parent == null ? null : current.Parent.Parent;
            }
            ancestor = current as T;
            return ancestor != null;
        }

        public virtual bool TryGetChildren(out IDesignableObjectList children)
        {
            children = null;
            return false;
        }

        public virtual void Dispose()
        {
            IsDisposing = true;
            OnPropertyChanged("IsDisposing");
            IsDisposed = true;
        }

        public override string ToString()
        {
            return Name;
        }

        protected void SetField<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>A step of a process; its dynamic details show variables of the process.</summary>
    [DoXmlName("WorkItem")]
    [DoXmlAttribute("Id", "id")]
    [DoXmlAttribute("Name", "name")]
    [DoXmlAttribute("Description", "description")]
    [DoXmlAttribute("Details", "details")]
    public class WorkItem : DesignableObject, IDataDetails
    {
        private readonly ExpressionValueSource _detailsExpression = new ExpressionValueSource();
        private DetailsManifest _detailsManifest;

        public WorkItem()
        {
            _detailsManifest = new DetailsManifest { Parent = this };
        }

        public override IDesignableObjectDefinition Definition
        {
            get { return WorkItemDefinition.Instance; }
        }

        public IValueSource DetailsExpression
        {
            get { return _detailsExpression; }
        }

        public DetailsManifest DetailsManifest
        {
            get { return _detailsManifest; }
            set { SetField(ref _detailsManifest, value, "DetailsManifest"); }
        }

        /// <summary>The searchable items of the details.</summary>
        public DetailsManifest SearchManifest
        {
            get
            {
                DetailsManifest searchManifest = new DetailsManifest { Parent = this };
                foreach (DetailsItem item in _detailsManifest.OfType<DetailsItem>().Where(item => item.IsSearchable))
                {
                    searchManifest.AddDetailsItem(new DetailsItem(item.Id, item.ShowName, true));
                }
                return searchManifest;
            }
        }

        /// <summary>The details in the flow's XML: "id,showName,searchable" entries separated by ';'.</summary>
        private string Details
        {
            get { return String.Join(";", _detailsManifest.OfType<DetailsItem>().Select(item => item.Id + "," + item.ShowName + "," + item.IsSearchable)); }
            set
            {
                _detailsManifest = new DetailsManifest { Parent = this };
                foreach (string[] entry in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(entry => entry.Split(',')))
                {
                    _detailsManifest.AddDetailsItem(new DetailsItem(entry[0], Boolean.Parse(entry[1]), Boolean.Parse(entry[2])));
                }
            }
        }
    }

    /// <summary>An expression: a literal in quotes, or calls and names; valid when its brackets and quotes are closed.</summary>
    public class ExpressionValueSource : IValueSource
    {
        public string ExpressionText { get; private set; }

        public BlobSourceType SourceType
        {
            get { return String.IsNullOrEmpty(ExpressionText) ? BlobSourceType.None : BlobSourceType.Expression; }
        }

        public void SetExpressionText(string text, bool validate, bool notify)
        {
            ExpressionText = text;
        }

        public bool Validate(object context)
        {
            int depth = 0;
            bool inQuotes = false;
            foreach (char c in ExpressionText ?? String.Empty)
            {
                if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes && (depth += c == '(' ? 1 : c == ')' ? -1 : 0) < 0)
                {
                    return false;
                }
            }
            return depth == 0 && !inQuotes && SourceType != BlobSourceType.None;
        }
    }

    /// <summary>A variable of a process.</summary>
    [DoXmlName("Variable")]
    [DoXmlAttribute("Id", "id")]
    [DoXmlAttribute("Name", "name")]
    public class Variable : DesignableObject, IDataType
    {
        public override IDesignableObjectDefinition Definition
        {
            get { return VariableDefinition.Instance; }
        }

        public string PathName
        {
            get { return Name; }
        }

        public string GetLabelWithFallback()
        {
            return Name;
        }

        public bool IsComplexPropertyDefinitionDataType
        {
            get { return false; }
        }

        public IDesignableObject ComplexPropertyDefinition
        {
            get { return null; }
        }
    }

    /// <summary>The variables of a process: the data the process provides to its work items.</summary>
    public class VariableList : BaseDesignableObjectList, IDataTypeList, IDataProvider
    {
        public VariableList(IDesignableObject parent)
            : base(parent)
        {
        }

        public IDataTypeList DataList
        {
            get { return this; }
        }

        public IDataTypeList ExpandedList
        {
            get { return this; }
        }

        public int IndexOf(string id)
        {
            return this.ToList().FindIndex(variable => variable.Id == id);
        }
    }

    /// <summary>The variable definition; variables are made in the process designer's data pane.</summary>
    public class VariableDefinition : IDesignableObjectDefinition
    {
        public static readonly VariableDefinition Instance = new VariableDefinition();

        private VariableDefinition()
        {
        }

        public string Id
        {
            get { return "PELMEDEX.ProcessAutomation.Workflow.Variable"; }
        }

        public string DisplayTypeName
        {
            get { return "Variable"; }
        }

        public Type SourceType
        {
            get { return typeof(Variable); }
        }

        public IImageContainer ImageContainer
        {
            get { return new ImageImageContainer(PELMEDEX.Client.Resources.ProcessAutomation.General.Data.Icon.ToBitmap()); }
        }

        public IDesignableObject CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            return CreateInstanceFromDefinitionSuppressUI(listContainer, objectList);
        }

        /// <summary>A variable named after the first number no variable of the list has.</summary>
        public IDesignableObject CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            int number = 1;
            NameValidationError error;
            string message;
            while (objectList != null && !objectList.IsValidName(DisplayTypeName + number, out error, out message))
            {
                number++;
            }
            return new Variable { Name = DisplayTypeName + number };
        }

        public IDesignerController GetController()
        {
            return null;
        }

        public void AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu)
        {
        }
    }

    /// <summary>A flow: a revisioned object with one list of work items.</summary>
    [DoXmlName("Process")]
    [DoXmlAttribute("Id", "id")]
    [DoXmlAttribute("Name", "name")]
    [DoXmlAttribute("Description", "description")]
    [DoXmlAttribute("Revision", "revision")]
    [DoXmlOtherChildren("DataTypes", "DataTypes")]
    [DoXmlOtherChildren("WorkItems", "WorkItems")]
    [DoXmlOtherChildren("Variables", "Variables")]
    public class Process : DesignableObject, IRevisionedDesignableObject, IRevisionedMetaData, IProvideDataProviders
    {
        private readonly BaseDesignableObjectList _workItems;
        private readonly BaseDesignableObjectList _dataTypes;
        private readonly VariableList _variables;
        private readonly ICRequirements _requirements = new ICRequirements(null);
        private Version _revision = RevisionedDesignableObject.Versions.GetRevisionForNewFlow();
        private Image _customImage;

        public Process()
        {
            _workItems = new BaseDesignableObjectList(this);
            _dataTypes = new BaseDesignableObjectList(this);
            _variables = new VariableList(this);
            _workItems.ListChanged += WorkItemsChanged;
        }

        public VariableList Variables
        {
            get { return _variables; }
        }

        public IEnumerable<IDataProvider> DataProviders
        {
            get { return new IDataProvider[] { _variables }; }
        }

        public BaseDesignableObjectList WorkItems
        {
            get { return _workItems; }
        }

        /// <summary>The custom data-type warehouses.</summary>
        public BaseDesignableObjectList DataTypes
        {
            get { return _dataTypes; }
        }

        public override IDesignableObjectDefinition Definition
        {
            get { return ProcessDefinition.Instance; }
        }

        IRevisionedDesignableObjectDefinition IRevisionedDesignableObject.Definition
        {
            get { return ProcessDefinition.Instance; }
        }

        public override IRevisionedDesignableObject TopParent
        {
            get { return this; }
        }

        public Version Revision
        {
            get { return _revision; }
            set { SetField(ref _revision, value, "Revision"); }
        }

        public Image CustomImage
        {
            get { return _customImage; }
            set { SetField(ref _customImage, value, "CustomImage"); }
        }

        public bool HasWarning
        {
            get { return false; }
        }

        /// <summary>A work item's name decides the validity, so the work items in the list are watched too.</summary>
        private void WorkItemsChanged(object sender, DesignableObjectListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                e.DesignableObject.PropertyChanged += WorkItemPropertyChanged;
            }
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                e.DesignableObject.PropertyChanged -= WorkItemPropertyChanged;
            }
            OnPropertyChanged("IsValid");
        }

        private void WorkItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>Valid when every work item has a name.</summary>
        public bool IsValid
        {
            get { return ValidationException == null; }
        }

        public ValidationException ValidationException
        {
            get
            {
                List<string> errors = _workItems.Where(item => String.IsNullOrEmpty(item.Name)).Select(item => "A work item has no name.").ToList();
                return errors.Count == 0 ? null : new ValidationException(errors);
            }
        }

        public IICRequirements ICRequirements
        {
            get { return _requirements; }
        }

        /// <summary>A process declares no inputs or outputs; the caller disposes the snapshot.</summary>
        public IInputOutputMetaDataSnapshot InputOuputMetaDataSnapshot
        {
            get { return new NoInputsOrOutputs(); }
        }

        public IRevisionedMetaData MetaData
        {
            get { return this; }
        }

        string IRevisionedMetaData.ProcessXmlFormat
        {
            get { return SupportedVersions.Processes.LatestVersion.ToString(); }
        }

        /// <summary>A work item is used when another work item's description names it.</summary>
        public bool IsUsed(IDesignableObject designableObject)
        {
            return _workItems.OfType<WorkItem>().Any(item => item != designableObject && item.Description.Contains(designableObject.Name));
        }

        public override bool TryGetChildren(out IDesignableObjectList children)
        {
            children = _workItems;
            return true;
        }

        public ReadOnlyCollection<IDesignableObjectListContainer> ObjectListContainers
        {
            get { return new ReadOnlyCollection<IDesignableObjectListContainer>(new IDesignableObjectListContainer[] { WorkItemDefinition.Instance, DataTypesDefinition.Warehouse }); }
        }

        public IDesignableObjectListContainer GetContainerForObjectList(IDesignableObjectList list)
        {
            return list == _workItems ? WorkItemDefinition.Instance : list == _dataTypes ? DataTypesDefinition.Warehouse
                : list.Parent is DataTypeWarehouse ? ((DataTypeWarehouse)list.Parent).GetContainerForObjectList(list) : null;
        }

        public IDesignableObjectList GetObjectListForContainer(IDesignableObjectDefinition definition)
        {
            return definition.Id == WorkItemDefinition.Instance.Id ? _workItems : definition == DataTypesDefinition.Warehouse ? _dataTypes : null;
        }

        public IDesignableObjectList GetObjectListForContainer(string containerName)
        {
            return containerName == WorkItemDefinition.Instance.ContainerName ? _workItems : containerName == DataTypesDefinition.Warehouse.ContainerName ? _dataTypes : null;
        }

        public IDesignableObjectList GetObjectListForContainer(IDesignableObject designableObject)
        {
            return designableObject is WorkItem ? _workItems : designableObject is DataTypeWarehouse ? _dataTypes : null;
        }

        public void AddSubDesignableObjectToContainer(IDesignableObject designableObject)
        {
            (designableObject is DataTypeWarehouse ? _dataTypes : _workItems).Add(designableObject);
        }

        public override void Dispose()
        {
            foreach (IDesignableObject item in _workItems.Concat(_dataTypes).Concat(_variables).ToList())
            {
                item.Dispose();
            }
            base.Dispose();
        }
    }

    /// <summary>A process template: the XML of the process it creates, with the template's own id, name,
    /// description, revision and required licence.</summary>
    [DoXmlName("ProcessTemplate")]
    public class ProcessTemplate : Process, IRevisionedDesignableObject, IXmlSerializable
    {
        /// <summary>The RevisionedTemplateObject element holding the process.</summary>
        public string TemplateXml { get; set; }

        public override IDesignableObjectDefinition Definition
        {
            get { return ProcessTemplateDefinition.Instance; }
        }

        IRevisionedDesignableObjectDefinition IRevisionedDesignableObject.Definition
        {
            get { return ProcessTemplateDefinition.Instance; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            Id = reader.GetAttribute("id");
            Name = reader.GetAttribute("name");
            Description = reader.GetAttribute("description") ?? String.Empty;
            Revision = new Version(reader.GetAttribute("revision"));
            bool empty = reader.IsEmptyElement;
            reader.Read();
            while (!empty && reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "ICRequirements")
                {
                    ICRequirements.RequiredLicenseNoValidation = reader.GetAttribute("requiredLicense");
                    reader.Skip();
                }
                else if (reader.LocalName == "RevisionedTemplateObject")
                {
                    TemplateXml = reader.ReadOuterXml();
                }
                else
                {
                    reader.Skip();
                }
            }
            if (!empty)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("id", Id);
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("description", Description);
            writer.WriteAttributeString("revision", Revision.ToString());
            writer.WriteStartElement("ICRequirements", DoXmlHelper.DefaultNamespace);
            writer.WriteAttributeString("requiredLicense", ICRequirements.RequiredLicenseNoValidation ?? String.Empty);
            writer.WriteEndElement();
            if (!String.IsNullOrEmpty(TemplateXml))
            {
                using (XmlReader template = XmlReader.Create(new System.IO.StringReader(TemplateXml)))
                {
                    writer.WriteNode(template, true);
                }
            }
        }
    }

    internal sealed class NoInputsOrOutputs : IInputOutputMetaDataSnapshot, IDataTypesAndDefinitions
    {
        public IDataTypesAndDefinitions Inputs
        {
            get { return this; }
        }

        public IDataTypesAndDefinitions Outputs
        {
            get { return this; }
        }

        public string DataTypesAndDefinitionsXml
        {
            get { return String.Empty; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The work item definition: created through the name-and-description dialog; it has no newable sub-objects.</summary>
    public class WorkItemDefinition : INavPaneDesignableObjectDefinitionWithNewableSubObjects, IDesignableObjectListContainer
    {
        public static readonly WorkItemDefinition Instance = new WorkItemDefinition();

        public string Id
        {
            get { return "PELMEDEX.ProcessAutomation.Workflow.WorkItem"; }
        }

        public string DisplayTypeName
        {
            get { return "Work Item"; }
        }

        public string NewShortcut
        {
            get { return "Ctrl+Shift+W"; }
        }

        public string ContainerName
        {
            get { return "WorkItems"; }
        }

        public ReadOnlyCollection<INavPaneDesignableObjectDefinition> NewableSubDesignableObjectDefinitions
        {
            get { return new ReadOnlyCollection<INavPaneDesignableObjectDefinition>(new INavPaneDesignableObjectDefinition[0]); }
        }

        IDesignableObjectDefinition IDesignableObjectListContainer.Definition
        {
            get { return this; }
        }

        public Type SourceType
        {
            get { return typeof(WorkItem); }
        }

        public IImageContainer ImageContainer
        {
            get { return new ImageImageContainer(PELMEDEX.Client.Resources.ProcessAutomation.General.Data.Icon.ToBitmap()); }
        }

        public IDesignableObject CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            using (NewDesignableObjectDialog dialog = new NewDesignableObjectDialog(this, objectList))
            {
                if (dialog.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow) != DialogResult.OK)
                {
                    return null;
                }
                return new WorkItem { Name = dialog.DisplayName, Description = dialog.Description };
            }
        }

        public IDesignableObject CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            int number = 1;
            NameValidationError error;
            string message;
            while (objectList != null && !objectList.IsValidName(DisplayTypeName + " " + number, out error, out message))
            {
                number++;
            }
            return new WorkItem { Name = DisplayTypeName + " " + number };
        }

        public IDesignerController GetController()
        {
            return new WorkItemDesignerController();
        }

        public void AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu)
        {
        }
    }

    /// <summary>A custom data type: a definition the user makes, kept in a warehouse of the process.</summary>
    [DoXmlName("CustomDataType")]
    [DoXmlAttribute("Id", "id")]
    [DoXmlAttribute("Name", "name")]
    public class CustomDataType : DesignableObject, IDesignableObjectDefinition
    {
        /// <summary>Not public, so the designable object service does not take a data type for a definition of the module.</summary>
        internal CustomDataType()
        {
        }

        public override IDesignableObjectDefinition Definition
        {
            get { return DataTypesDefinition.DataType; }
        }

        string IDesignableObjectDefinition.DisplayTypeName
        {
            get { return Name; }
        }

        Type IDesignableObjectDefinition.SourceType
        {
            get { return GetType(); }
        }

        IImageContainer IDesignableObjectDefinition.ImageContainer
        {
            get { return Definition.ImageContainer; }
        }

        IDesignableObject IDesignableObjectDefinition.CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            return Definition.CreateInstanceFromDefinition(listContainer, objectList);
        }

        IDesignableObject IDesignableObjectDefinition.CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            return Definition.CreateInstanceFromDefinitionSuppressUI(listContainer, objectList);
        }

        IDesignerController IDesignableObjectDefinition.GetController()
        {
            return null;
        }

        void IDesignableObjectDefinition.AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu)
        {
        }
    }

    /// <summary>The custom data-type warehouse: a list of custom data types.</summary>
    [DoXmlName("DataTypeWarehouse")]
    [DoXmlAttribute("Id", "id")]
    [DoXmlAttribute("Name", "name")]
    [DoXmlOtherChildren("Definitions", "Definitions")]
    public class DataTypeWarehouse : DesignableObject, ICustomDataTypeDefinitionWarehouse, IProvideDesignableObjectListContainers
    {
        private readonly BaseDesignableObjectList _definitions;

        public DataTypeWarehouse()
        {
            _definitions = new BaseDesignableObjectList(this);
        }

        public BaseDesignableObjectList Definitions
        {
            get { return _definitions; }
        }

        public override IDesignableObjectDefinition Definition
        {
            get { return DataTypesDefinition.Warehouse; }
        }

        /// <summary>Removes the custom data types the process does not use.</summary>
        public void RemoveUnusedDefinitions(IRemoveUnusedDefinitionsSettings settings)
        {
            foreach (IDesignableObject definition in _definitions.Where(definition => !TopParent.IsUsed(definition)).ToList())
            {
                _definitions.Remove(definition, true, true);
            }
        }

        public override bool TryGetChildren(out IDesignableObjectList children)
        {
            children = _definitions;
            return true;
        }

        public ReadOnlyCollection<IDesignableObjectListContainer> ObjectListContainers
        {
            get { return new ReadOnlyCollection<IDesignableObjectListContainer>(new IDesignableObjectListContainer[] { DataTypesDefinition.DataType }); }
        }

        public IDesignableObjectListContainer GetContainerForObjectList(IDesignableObjectList list)
        {
            return list == _definitions ? DataTypesDefinition.DataType : null;
        }

        public IDesignableObjectList GetObjectListForContainer(IDesignableObjectDefinition definition)
        {
            return definition == DataTypesDefinition.DataType ? _definitions : null;
        }

        public IDesignableObjectList GetObjectListForContainer(string containerName)
        {
            return containerName == DataTypesDefinition.DataType.ContainerName ? _definitions : null;
        }

        public IDesignableObjectList GetObjectListForContainer(IDesignableObject designableObject)
        {
            return designableObject is CustomDataType ? _definitions : null;
        }

        public void AddSubDesignableObjectToContainer(IDesignableObject designableObject)
        {
            _definitions.Add(designableObject);
        }

        public override void Dispose()
        {
            foreach (IDesignableObject definition in _definitions.ToList())
            {
                definition.Dispose();
            }
            base.Dispose();
        }
    }

    /// <summary>The base of the definitions of the warehouse and of the custom data types in it.</summary>
    public abstract class DataTypesDefinition : INavPaneDesignableObjectDefinitionWithNewableSubObjects, IDesignableObjectListContainer
    {
        protected DataTypesDefinition(string name, string displayTypeName, Type sourceType)
        {
            Id = "PELMEDEX.ProcessAutomation.Workflow." + name;
            ContainerName = name;
            DisplayTypeName = displayTypeName;
            SourceType = sourceType;
        }

        /// <summary>The instances the designable object service made (the last ones made).</summary>
        public static DataTypesDefinition Warehouse { get; protected set; }
        public static DataTypesDefinition DataType { get; protected set; }

        public string Id { get; private set; }
        public string ContainerName { get; private set; }
        public string DisplayTypeName { get; private set; }
        public Type SourceType { get; private set; }

        public string NewShortcut
        {
            get { return null; }
        }

        public ReadOnlyCollection<INavPaneDesignableObjectDefinition> NewableSubDesignableObjectDefinitions
        {
            get { return new ReadOnlyCollection<INavPaneDesignableObjectDefinition>(this is WarehouseDefinition ? new INavPaneDesignableObjectDefinition[] { DataType } : new INavPaneDesignableObjectDefinition[0]); }
        }

        IDesignableObjectDefinition IDesignableObjectListContainer.Definition
        {
            get { return this; }
        }

        public IImageContainer ImageContainer
        {
            get { return new ImageImageContainer(PELMEDEX.Client.Resources.ProcessAutomation.General.Data.Icon.ToBitmap()); }
        }

        public IDesignableObject CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            using (NewDesignableObjectDialog dialog = new NewDesignableObjectDialog(this, objectList))
            {
                if (dialog.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow) != DialogResult.OK)
                {
                    return null;
                }
                IDesignableObject designableObject = (IDesignableObject)Activator.CreateInstance(SourceType, true);
                designableObject.Name = dialog.DisplayName;
                return designableObject;
            }
        }

        public IDesignableObject CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            int number = 1;
            NameValidationError error;
            string message;
            while (objectList != null && !objectList.IsValidName(DisplayTypeName + " " + number, out error, out message))
            {
                number++;
            }
            IDesignableObject designableObject = (IDesignableObject)Activator.CreateInstance(SourceType, true);
            designableObject.Name = DisplayTypeName + " " + number;
            return designableObject;
        }

        public IDesignerController GetController()
        {
            return null;
        }

        public void AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu)
        {
        }
    }

    public sealed class WarehouseDefinition : DataTypesDefinition
    {
        public WarehouseDefinition()
            : base("DataTypeWarehouse", "Data Types", typeof(DataTypeWarehouse))
        {
            Warehouse = this;
        }
    }

    public sealed class CustomDataTypeDefinition : DataTypesDefinition
    {
        public CustomDataTypeDefinition()
            : base("CustomDataType", "Custom Data Type", typeof(CustomDataType))
        {
            DataType = this;
        }
    }

    /// <summary>The Process definition: flows of the Flow category, with work items.</summary>
    [DesignableObjectCategory(DesignableObjectCategories.Process)]
    public class ProcessDefinition : RevisionedDesignableObjectDefinition, IRevisionedDesignableObjectDefinition
    {
        private static ProcessDefinition _instance;

        public ProcessDefinition()
        {
            if (GetType() == typeof(ProcessDefinition))
            {
                _instance = this;
            }
        }

        public static ProcessDefinition Instance
        {
            get { return _instance ?? (_instance = new ProcessDefinition()); }
        }

        public override string Id
        {
            get { return "PELMEDEX.ProcessAutomation.Workflow.Process"; }
        }

        public override string DisplayTypeName
        {
            get { return "Process"; }
        }

        public string DisplayTypeDescription
        {
            get { return "A process flow"; }
        }

        public string AddShortcut
        {
            get { return "Ctrl+Shift+A"; }
        }

        public string NewShortcut
        {
            get { return "Ctrl+Shift+N"; }
        }

        public override FlowItemCategory Category
        {
            get { return FlowItemCategory.Flow; }
        }

        public FlowItemCategory TemplateCategory
        {
            get { return FlowItemCategory.Template; }
        }

        public override Type SourceType
        {
            get { return typeof(Process); }
        }

        public override IImageContainer ImageContainer
        {
            get { return new ImageImageContainer(PELMEDEX.Client.Resources.ProcessAutomation.General.Application.Icon.ToBitmap()); }
        }

        public ReadOnlyCollection<INavPaneDesignableObjectDefinition> NewableSubDesignableObjectDefinitions
        {
            get { return new ReadOnlyCollection<INavPaneDesignableObjectDefinition>(new INavPaneDesignableObjectDefinition[] { WorkItemDefinition.Instance, DataTypesDefinition.Warehouse }); }
        }

        /// <summary>The designer's own command: validate the active flow.</summary>
        public ICommandItem[] AddCommands(ICommandManagerService commandManager)
        {
            ICommandItem validate = commandManager.Commands.Create(Id + ".Validate", "&Validate Process", "Checks the active process", null);
            validate.Execute += delegate
            {
                IProcessAutomationService service = WorkflowModule.Service;
                IRevisionedDesignableObject process = service == null || service.Workspace.ActiveWorkspaceMember == null
                    ? null : service.Workspace.ActiveWorkspaceMember.RevisionedDesignableObject;
                if (process != null)
                {
                    MessageBoxHelper.SafeShowInfoMessageBox(process.IsValid ? process.Name + " is valid." : process.ValidationException.Message,
                        ProcessAutomationEnvironment.NativeParentWindow);
                }
            };
            return new[] { validate };
        }

        /// <summary>The base name followed by the first number no flow of the server has.</summary>
        public string GenerateUniqueName(string baseName)
        {
            IFlowCache flowCache = ServicesManager.Get<IFlowCache>(false);
            for (int number = 1; ; number++)
            {
                string name = baseName + " " + number;
                if (flowCache == null || flowCache.GetFlowItemByName(Category, name) == null)
                {
                    return name;
                }
            }
        }

        public string GenerateUniqueCloneName(string name)
        {
            return GenerateUniqueName(name + " Copy");
        }

        /// <summary>A flow name is required and must not be taken by another flow.</summary>
        public bool IsValidName(string name, out NameValidationError error, out string errorMessage)
        {
            error = NameValidationError.None;
            errorMessage = null;
            IFlowCache flowCache = ServicesManager.Get<IFlowCache>(false);
            if (String.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                error = NameValidationError.Empty;
                errorMessage = "A name is required.";
            }
            else if (flowCache != null && flowCache.GetFlowItemByName(Category, name) != null)
            {
                error = NameValidationError.Duplicate;
                errorMessage = "A flow named " + name + " already exists.";
            }
            return error == NameValidationError.None;
        }

        /// <summary>The new-flow dialog: a blank process, or the one made from the chosen template.</summary>
        public override IDesignableObject CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            NewVersionedObjectViewModel model = new NewVersionedObjectViewModel(this, objectList);
            model.IsNameValidDelegate = name =>
            {
                NameValidationError error;
                string message;
                return IsValidName(name, out error, out message) ? null : message;
            };
            NewVersionedObject dialog = new NewVersionedObject { DataContext = model };
            new System.Windows.Interop.WindowInteropHelper(dialog).Owner = ProcessAutomationEnvironment.NativeParentWindow == null ? IntPtr.Zero : ProcessAutomationEnvironment.NativeParentWindow.Handle;
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            return model.ImportedTemplate ?? new Process { Name = model.Name, Description = model.Description };
        }

        public override IDesignableObject CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList)
        {
            return new Process { Name = GenerateUniqueName(DisplayTypeName) };
        }

        public override IDesignerController GetController()
        {
            return new ProcessDesignerController();
        }

        public override void AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu)
        {
            parentMenu.Items.CreateMenuItem(commandManager.Commands[Id + ".Validate"], SitePosition.After(), SiteSeparator.None);
        }
    }

    /// <summary>The process template definition: flows of the Template category.</summary>
    public class ProcessTemplateDefinition : ProcessDefinition
    {
        private static ProcessTemplateDefinition _templateInstance;

        public ProcessTemplateDefinition()
        {
            _templateInstance = this;
        }

        public new static ProcessTemplateDefinition Instance
        {
            get { return _templateInstance ?? (_templateInstance = new ProcessTemplateDefinition()); }
        }

        public override string Id
        {
            get { return "PELMEDEX.ProcessAutomation.Workflow.ProcessTemplate"; }
        }

        public override string DisplayTypeName
        {
            get { return "Process Template"; }
        }

        public override FlowItemCategory Category
        {
            get { return FlowItemCategory.Template; }
        }

        public override Type SourceType
        {
            get { return typeof(ProcessTemplate); }
        }
    }
}
