// Stand-in for the process designer framework's interfaces (PELMEDEX.ProcessAutomation.Interface):
// the contracts between the workspace module, the designer modules and the framework services.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ResourcesCommon;
using static PELMEDEX.ProcessAutomation.DataTypes.DataType;

namespace PELMEDEX.ProcessAutomation.Interface
{
    public static class Constants
    {
        /// <summary>Command and menu ids.</summary>
        public static class Menus
        {
            public const string Add = "PA.Add";
            public const string AddGroup = "PA.AddGroup";
            public const string CheckGroup = "PA.CheckGroup";
            public const string CheckIn = "PA.CheckIn";
            public const string CheckOut = "PA.CheckOut";
            public const string Clone = "PA.Clone";
            public const string Context = "PA.Context";
            public const string Copy = "PA.Copy";
            public const string Custom = "PA.Custom";
            public const string Cut = "PA.Cut";
            public const string Deactivate = "PA.Deactivate";
            public const string Debug = "PA.Debug";
            public const string DebugGroup = "PA.DebugGroup";
            public const string Delete = "PA.Delete";
            public const string EditGroup = "PA.EditGroup";
            public const string Export = "PA.Export";
            public const string Export_Template = "PA.Export_Template";
            public const string File_Open = "PA.File_Open.";
            public const string GetLatestVersion = "PA.GetLatestVersion";
            public const string Import = "PA.Import";
            public const string New_Prefix = "PA.New-";
            public const string New_Prefix_With_New_Text = "PA.NewWithNewText-";
            public const string Open = "PA.Open";
            public const string OpenGroup = "PA.OpenGroup";
            public const string Paste = "PA.Paste";
            public const string Process = "PA.Process";
            public const string PublishItem = "PA.PublishItem";
            public const string RemoveFromWorkspace = "PA.RemoveFromWorkspace";
            public const string RemoveUnusedDefinitions = "PA.RemoveUnusedDefinitions";
            public const string Rename = "PA.Rename";
            public const string Revert = "PA.Revert";
            public const string Save = "PA.Save";
            public const string SaveAll = "PA.SaveAll";
            public const string ShowUsage = "PA.ShowUsage";
            public const string TopGroup = "PA.TopGroup";
        }
    }

    public enum DeleteStage
    {
        BeforePrompt,
        Delete,
        AfterDelete
    }

    public class DeleteArgs : EventArgs
    {
        public DeleteArgs(DeleteStage stage, ReadOnlyCollection<IDesignableObject> designableObjects)
        {
            Stage = stage;
            DesignableObjects = designableObjects;
            ShowPrompt = true;
        }

        public DeleteStage Stage { get; private set; }
        public ReadOnlyCollection<IDesignableObject> DesignableObjects { get; private set; }
        public bool Cancel { get; set; }
        public bool ShowPrompt { get; set; }
    }

    public enum DesignableObjectCategories
    {
        None,
        Process,
        Program,
        AGuiVariables,
        Iterators
    }

    public enum DesignableObjectIdType
    {
        Reference
    }

    public enum DesignableObjectMode
    {
        None,
        Design
    }

    /// <summary>A change of a designable object list: the kind, the index and the object.</summary>
    public class DesignableObjectListChangedEventArgs : ListChangedEventArgs
    {
        public DesignableObjectListChangedEventArgs(ListChangedType changeType, int index, IDesignableObject designableObject)
            : base(changeType, index)
        {
            DesignableObject = designableObject;
        }

        public IDesignableObject DesignableObject { get; private set; }
    }

    public class DesignableObjectsSelectedEventArgs : EventArgs
    {
        public DesignableObjectsSelectedEventArgs()
            : this(new ReadOnlyCollection<IDesignableObject>(new IDesignableObject[0]))
        {
        }

        public DesignableObjectsSelectedEventArgs(ReadOnlyCollection<IDesignableObject> selectedDesignableObjects)
        {
            SelectedDesignableObjects = selectedDesignableObjects;
        }

        public ReadOnlyCollection<IDesignableObject> SelectedDesignableObjects { get; private set; }
    }

    /// <summary>Maps a property to an XML attribute (DoXmlHelper).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class DoXmlAttributeAttribute : Attribute
    {
        public DoXmlAttributeAttribute(string propertyName, string xmlName)
        {
            PropertyName = propertyName;
            XmlName = xmlName;
        }

        public string PropertyName { get; private set; }
        public string XmlName { get; private set; }
    }

    /// <summary>The XML element name of a class (DoXmlHelper).</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DoXmlNameAttribute : Attribute
    {
        public DoXmlNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Maps a collection property to child elements (DoXmlHelper).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class DoXmlOtherChildrenAttribute : Attribute
    {
        public DoXmlOtherChildrenAttribute(string propertyName, string xmlName)
        {
            PropertyName = propertyName;
            XmlName = xmlName;
        }

        public string PropertyName { get; private set; }
        public string XmlName { get; private set; }
    }

    public interface IComplexDataTypeDefinition : INotifyPropertyChanged
    {
    }

    public interface ICustomDataTypeDefinitionWarehouse
    {
        void RemoveUnusedDefinitions(IRemoveUnusedDefinitionsSettings settings);
    }

    public interface IDataGridViewCellEditerTagData
    {
    }

    public interface IDataProvider
    {
        IDataTypeList DataList { get; }
    }

    public interface IDataType : IDesignableObject
    {
        string PathName { get; }
        string GetLabelWithFallback();
        bool IsComplexPropertyDefinitionDataType { get; }
        IDesignableObject ComplexPropertyDefinition { get; }
    }

    public interface IDataTypeList : IEnumerable<IDesignableObject>
    {
        IDataTypeList ExpandedList { get; }
        int IndexOf(string id);
        IDesignableObject this[int index] { get; }
    }

    public interface IDataTypeService
    {
    }

    public interface IDataTypeSpecification
    {
    }

    public interface IDataTypesAndDefinitions
    {
        string DataTypesAndDefinitionsXml { get; }
    }

    public interface IDesignableObject : INotifyPropertyChanged, IDisposable
    {
        string Id { get; set; }
        string Name { get; set; }
        IDesignableObjectDefinition Definition { get; }
        IDesignableObjectList Parent { get; set; }
        IRevisionedDesignableObject TopParent { get; }
        DesignableObjectMode Mode { get; }
        bool IsDisposed { get; }
        bool IsDisposing { get; }
        void InitializeDesignTime();
        /// <summary>The nearest ancestor that is a T: the parent only, or the first of all the ancestors.</summary>
        bool TryGetAncestorWithInterface<T>(bool searchAllAncestors, out T ancestor) where T : class;
        bool TryGetChildren(out IDesignableObjectList children);
    }

    public interface IDesignableObjectDefinition
    {
        string Id { get; }
        string DisplayTypeName { get; }
        Type SourceType { get; }
        IImageContainer ImageContainer { get; }
        IDesignableObject CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList);
        IDesignableObject CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList);
        IDesignerController GetController();
        void AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu);
    }

    public interface IDesignableObjectList : IEnumerable<IDesignableObject>
    {
        int Count { get; }
        IDesignableObject this[int index] { get; }
        IDesignableObject Parent { get; }
        IRevisionedDesignableObject TopParent { get; }
        void UserDelete(DeleteArgs args);
        void Remove(IDesignableObject designableObject, bool dispose, bool notify);
        bool IsValidName(string name, out NameValidationError error, out string errorMessage);
    }

    public interface IDesignableObjectListContainer
    {
        string ContainerName { get; }
        IDesignableObjectDefinition Definition { get; }
    }

    public interface IDesignableObjectService
    {
        IDesignableObject CreateObjectByDefinition(IDesignableObjectDefinition definition, bool designTime);
        IDesignableObjectDefinition GetDefinitionById(string id);
        IRevisionedDesignableObjectDefinition GetRevisionedDefinitionById(string id);
        IRevisionedDesignableObjectDefinition GetRevisionedDefinitionByFlowItemCategory(FlowItemCategory category);
        ReadOnlyCollection<IRevisionedDesignableObjectDefinition> GetRevisionedDefinitionByCategory(DesignableObjectCategories category);
        void LoadDesignableObjects(ref List<IProcessAutomationModule> modules);
    }

    public interface IDesignerController : IDisposable
    {
        IDesignableObject DesignableObject { get; set; }
        IWorkspaceMember WorkspaceMember { get; set; }
        IDesignerView View { get; }
        DesignableObjectCategories TabDataType { get; }
        string TabDataViewId { get; }
        event EventHandler<DesignableObjectsSelectedEventArgs> ObjectsSelected;
        void RaiseObjectsSelected(object sender, DesignableObjectsSelectedEventArgs args);
        void Start(IDesignerControllerHost host);
        void Stop();
        void Activate();
        void Deactivate();
    }

    public interface IDesignerControllerHost : IDisposable
    {
        IWorkspaceMember WorkspaceMember { get; }
        void Close(IDesignableObject designableObject);
        bool Open(IDesignableObject designableObject, IDesignableObject objectToSelect, Type controllerType);
    }

    public interface IDesignerView
    {
        void SelectObject(IDesignableObject objToSelect);
    }

    public interface IFlowCache
    {
        bool AreTemplatesSupported { get; }
        FlowCatalog FlowCatalog { get; }
        bool DoesFlowItemExistByVersion(VersionKey versionKey);
        ReadOnlyCollection<FlowItem> GetAllFlowItemsByCategory(FlowItemCategory category);
        FlowItem GetFlowItemById(FlowItemCategory category, string id);
        FlowItem GetFlowItemByName(FlowItemCategory category, string name);
        ReadOnlyCollection<FlowItem> GetPublicallyVisibleFlowItemsByCategory(FlowItemCategory category);
    }

    public interface IICRequirements : IDisposable
    {
        string RequiredLicense { get; set; }
        string RequiredLicenseNoValidation { get; set; }
    }

    public interface IInputOutputMetaDataSnapshot : IDisposable
    {
        IDataTypesAndDefinitions Inputs { get; }
        IDataTypesAndDefinitions Outputs { get; }
    }

    public interface INativeDataTypeDefinitionInitializer
    {
        void InitializeNativeDataTypes();
    }

    public interface INavPaneDesignableObjectDefinition : IDesignableObjectDefinition
    {
        string NewShortcut { get; }
    }

    public interface INavPaneDesignableObjectDefinitionWithNewableSubObjects : INavPaneDesignableObjectDefinition
    {
        ReadOnlyCollection<INavPaneDesignableObjectDefinition> NewableSubDesignableObjectDefinitions { get; }
    }

    public interface IProcessAutomationEnvironment
    {
        Session Session { get; set; }
        IDesignableObjectService DesignableObjectService { get; }
        bool IsPASv2 { get; }
        void Initialize();
        bool TryGetSession(out Session session);
        bool TryGetProcessAutomationService(out IProcessAutomationService service);
    }

    public interface IProcessAutomationModule
    {
        void Load(IProcessAutomationService service);
    }

    public interface IProcessAutomationService
    {
        IWorkspace Workspace { get; }
        IDesignableObjectService DesignableObjectService { get; }
        IApplicationService ApplicationService { get; }
        IStatusReportingService StatusReportingService { get; }
    }

    public interface IProvideDataProviders
    {
        IEnumerable<IDataProvider> DataProviders { get; }
    }

    public interface IProvideDesignableObjectListContainers
    {
        ReadOnlyCollection<IDesignableObjectListContainer> ObjectListContainers { get; }
        IDesignableObjectListContainer GetContainerForObjectList(IDesignableObjectList list);
        IDesignableObjectList GetObjectListForContainer(IDesignableObjectDefinition definition);
        IDesignableObjectList GetObjectListForContainer(string containerName);
        IDesignableObjectList GetObjectListForContainer(IDesignableObject designableObject);
        void AddSubDesignableObjectToContainer(IDesignableObject designableObject);
    }

    public interface IRemoveUnusedDefinitionsSettings
    {
    }

    public interface IRevisionedDesignableObject : IDesignableObject, IProvideDesignableObjectListContainers
    {
        bool IsUsed(IDesignableObject designableObject);
        new IRevisionedDesignableObjectDefinition Definition { get; }
        string Description { get; set; }
        Image CustomImage { get; set; }
        Version Revision { get; set; }
        bool HasWarning { get; }
        bool IsValid { get; }
        ValidationException ValidationException { get; }
        IICRequirements ICRequirements { get; }
        IInputOutputMetaDataSnapshot InputOuputMetaDataSnapshot { get; }
        IRevisionedMetaData MetaData { get; }
    }

    public interface IRevisionedDesignableObjectDefinition : INavPaneDesignableObjectDefinitionWithNewableSubObjects
    {
        string DisplayTypeDescription { get; }
        string AddShortcut { get; }
        FlowItemCategory Category { get; }
        FlowItemCategory TemplateCategory { get; }
        ICommandItem[] AddCommands(ICommandManagerService commandManager);
        string GenerateUniqueName(string baseName);
        string GenerateUniqueCloneName(string name);
        bool IsValidName(string name, out NameValidationError error, out string errorMessage);
    }

    public interface IRevisionedMetaData
    {
        string ProcessXmlFormat { get; }
    }

    public interface ISearchTopContainer
    {
    }

    public interface ITemplate
    {
        string Id { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        IImageContainer Image { get; set; }
        bool IsSystem { get; set; }
        bool IsTopMost { get; set; }
        bool CustomCreate(out IRevisionedDesignableObject template);
    }

    public interface ITemplateBuilder
    {
        IList<ITemplate> GetTemplatesForDefinition(IRevisionedDesignableObjectDefinition definition, out string defaultTemplateId);
    }

    public interface IUserFriendlyException
    {
    }

    public interface IValidationResults
    {
        void AddValidationError(string message);
    }

    public interface IValidity : INotifyPropertyChanged
    {
        bool IsValid { get; }
    }

    public interface IValueSource
    {
        string ExpressionText { get; }
        void SetExpressionText(string text, bool validate, bool notify);
        BlobSourceType SourceType { get; }
        bool Validate(object context);
    }

    public interface IWorkspace
    {
        IWorkspaceMember ActiveWorkspaceMember { get; }
        IDesignableObject ActiveObject { get; }
        bool IsBusy { get; }
        ReadOnlyCollection<IWorkspaceMember> Members { get; }
        void Search(object valueToSearchFor);
        void Open(IDesignableObject designableObject);
        void Close(IWorkspaceMember member);
        void Clone(IWorkspaceMember member);
        void Debug(IWorkspaceMember member);
        void Deactivate(IWorkspaceMember member);
        void Revert(IWorkspaceMember member);
        void Cut();
        void Copy();
        void Paste();
        void Delete(IDesignableObject designableObject);
        void Delete(IWorkspaceMember member);
        void Remove(IWorkspaceMember member);
        void Save(IWorkspaceMember member);
        void Import();
        IWorkspaceMember GetWorkspaceMemberById(string id);
        IWorkspaceMember GetWorkspaceMemberByRevisionedDesignableObjectId(string id);
        SaveAllResult SaveAll(SaveAllReason reason);
        void CheckOut(IWorkspaceMember member);
        void CheckIn(IWorkspaceMember member);
        void GetLatestVersion(IWorkspaceMember member);
        void Export(IWorkspaceMember member);
        void ExportTemplate(IWorkspaceMember member);
    }

    public interface IWorkspaceMember : INotifyPropertyChanged
    {
        string Id { get; }
        string Name { get; set; }
        string Description { get; set; }
        FlowItemCategory Category { get; }
        Version Version { get; }
        Version LatestVersion { get; }
        bool IsActive { get; }
        bool IsCheckedOut { get; }
        bool IsInError { get; }
        bool IsLatestVersion { get; }
        bool IsLoaded { get; }
        bool IsLockedByOther { get; }
        bool IsPublishable { get; }
        bool IsPublished { get; }
        bool IsReadOnly { get; }
        bool IsNew { get; }
        bool IsExpanded { get; set; }
        string LockedUserId { get; }
        string Errors { get; }
        IRevisionedDesignableObject RevisionedDesignableObject { get; }
        event EventHandler OnOtherUserUnlocked;
    }

    public interface IWorkspaceMemberCollection
    {
    }

    public enum NameValidationError
    {
        None,
        Empty,
        InvalidCharacters,
        Duplicate
    }

    public enum SaveAllReason
    {
        NOT_SET,
        UserRequested,
        Idle,
        Exiting,
        LoggingOut
    }

    public enum SaveAllResult
    {
        Success,
        Failure,
        Cancelled
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
            Messages = new ReadOnlyCollection<string>(new[] { message });
        }

        public ValidationException(IList<string> messages)
            : base(String.Join(Environment.NewLine, messages))
        {
            Messages = new ReadOnlyCollection<string>(messages);
        }

        public ReadOnlyCollection<string> Messages { get; private set; }
    }

    public enum WorkspaceRequestResult
    {
        Success,
        AccessDenied,
        Failure,
        NoAccess
    }
}

namespace PELMEDEX.ProcessAutomation.Interface.Base { internal static class NamespaceMarker { } }
namespace PELMEDEX.ProcessAutomation.Interface.Configuration { internal static class NamespaceMarker { } }
