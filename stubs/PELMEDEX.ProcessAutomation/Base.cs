// Stand-in for the process designer framework's base classes (PELMEDEX.ProcessAutomation.Base): the
// designable object list, the details manifest, the version rules and the designable object service
// that loads the designer modules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Base
{
    /// <summary>An ordered list of designable objects, owned by a parent object.</summary>
    public class BaseDesignableObjectList : IDesignableObjectList
    {
        private readonly List<IDesignableObject> _items = new List<IDesignableObject>();

        public BaseDesignableObjectList()
            : this(null)
        {
        }

        public BaseDesignableObjectList(IDesignableObject parent)
        {
            Parent = parent;
        }

        /// <summary>Raised after an object is added or removed.</summary>
        public event EventHandler<DesignableObjectListChangedEventArgs> ListChanged;

        public int Count
        {
            get { return _items.Count; }
        }

        public IDesignableObject this[int index]
        {
            get { return _items[index]; }
        }

        public IDesignableObject Parent { get; private set; }

        public IRevisionedDesignableObject TopParent
        {
            get { return Parent == null ? null : (Parent as IRevisionedDesignableObject ?? Parent.TopParent); }
        }

        public void Add(IDesignableObject designableObject)
        {
            Insert(_items.Count, designableObject);
        }

        public void Insert(int index, IDesignableObject designableObject)
        {
            _items.Insert(index, designableObject);
            designableObject.Parent = this;
            OnListChanged(ListChangedType.ItemAdded, index, designableObject);
        }

        /// <summary>The user's delete: the objects of the args that belong to this list are removed; the
        /// list's owner is told of those already taken out without notice.</summary>
        public void UserDelete(DeleteArgs args)
        {
            if (args.Stage == DeleteStage.Delete)
            {
                foreach (IDesignableObject designableObject in args.DesignableObjects)
                {
                    if (_items.Contains(designableObject))
                    {
                        Remove(designableObject, true, true);
                    }
                    else if (designableObject.Parent == this)
                    {
                        OnListChanged(ListChangedType.ItemDeleted, -1, designableObject);
                    }
                }
            }
        }

        public void Remove(IDesignableObject designableObject, bool dispose, bool notify)
        {
            int index = _items.IndexOf(designableObject);
            if (index < 0)
            {
                return;
            }
            _items.RemoveAt(index);
            if (notify)
            {
                OnListChanged(ListChangedType.ItemDeleted, index, designableObject);
            }
            if (dispose)
            {
                designableObject.Dispose();
            }
        }

        /// <summary>A name is valid when it is not empty and no other object of the list has it.</summary>
        public bool IsValidName(string name, out NameValidationError error, out string errorMessage)
        {
            error = NameValidationError.None;
            errorMessage = null;
            if (String.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                error = NameValidationError.Empty;
                errorMessage = "A name is required.";
            }
            else if (_items.Any(item => String.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                error = NameValidationError.Duplicate;
                errorMessage = "The name " + name + " is already used.";
            }
            return error == NameValidationError.None;
        }

        public IEnumerator<IDesignableObject> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnListChanged(ListChangedType changeType, int index, IDesignableObject designableObject)
        {
            EventHandler<DesignableObjectListChangedEventArgs> handler = ListChanged;
            if (handler != null)
            {
                handler(this, new DesignableObjectListChangedEventArgs(changeType, index, designableObject));
            }
        }
    }

    /// <summary>One data item shown in a work item's dynamic details: an entry of a designable object list naming the data item by id.</summary>
    public class DetailsItem : IDesignableObject
    {
        public DetailsItem(string id, bool showName, bool isSearchable)
        {
            Id = id;
            ShowName = showName;
            IsSearchable = isSearchable;
        }

        public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }

        public string Id { get; set; }
        public string Name { get; set; }
        public bool ShowName { get; set; }
        public bool IsSearchable { get; private set; }

        public IDesignableObjectList Parent { get; set; }

        IDesignableObjectDefinition IDesignableObject.Definition
        {
            get { return null; }
        }

        IRevisionedDesignableObject IDesignableObject.TopParent
        {
            get { return Parent == null ? null : Parent.TopParent; }
        }

        DesignableObjectMode IDesignableObject.Mode
        {
            get { return DesignableObjectMode.Design; }
        }

        public bool IsDisposed { get; private set; }

        bool IDesignableObject.IsDisposing
        {
            get { return IsDisposed; }
        }

        void IDesignableObject.InitializeDesignTime()
        {
        }

        bool IDesignableObject.TryGetAncestorWithInterface<T>(bool searchAllAncestors, out T ancestor)
        {
            ancestor = null;
            return false;
        }

        bool IDesignableObject.TryGetChildren(out IDesignableObjectList children)
        {
            children = null;
            return false;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>The ordered data items of a work item's dynamic details.</summary>
    public class DetailsManifest : IDisposable, IDesignableObjectList, IEnumerable<DetailsItem>
    {
        private readonly List<DetailsItem> _items = new List<DetailsItem>();

        public IDesignableObject Parent { get; set; }

        public IRevisionedDesignableObject TopParent
        {
            get { return Parent == null ? null : Parent.TopParent; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public DetailsItem this[int index]
        {
            get { return _items[index]; }
        }

        IDesignableObject IDesignableObjectList.this[int index]
        {
            get { return _items[index]; }
        }

        public int IndexOf(string id)
        {
            return _items.FindIndex(item => item.Id == id);
        }

        public DetailsItem Find(string id)
        {
            return _items.Find(item => item.Id == id);
        }

        public void AddDetailsItem(DetailsItem item)
        {
            AddDetailsItem(item, _items.Count);
        }

        public void AddDetailsItem(DetailsItem item, int index)
        {
            _items.Insert(index, item);
            item.Parent = this;
        }

        public void RemoveDetailsItem(DetailsItem item)
        {
            _items.Remove(item);
        }

        public void RemoveAt(int index, bool notify)
        {
            _items.RemoveAt(index);
        }

        void IDesignableObjectList.UserDelete(DeleteArgs args)
        {
            foreach (DetailsItem item in args.DesignableObjects.OfType<DetailsItem>())
            {
                _items.Remove(item);
            }
        }

        void IDesignableObjectList.Remove(IDesignableObject designableObject, bool dispose, bool notify)
        {
            if (_items.Remove(designableObject as DetailsItem) && dispose)
            {
                designableObject.Dispose();
            }
        }

        /// <summary>Entries are named after their data items, so any name is valid.</summary>
        bool IDesignableObjectList.IsValidName(string name, out NameValidationError error, out string errorMessage)
        {
            error = NameValidationError.None;
            errorMessage = null;
            return true;
        }

        public void Dispose()
        {
            _items.Clear();
        }

        public IEnumerator<DetailsItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator<IDesignableObject> IEnumerable<IDesignableObject>.GetEnumerator()
        {
            return _items.Cast<IDesignableObject>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A work item with dynamic details.</summary>
    public interface IDataDetails : IDesignableObject
    {
        IValueSource DetailsExpression { get; }
        DetailsManifest DetailsManifest { get; set; }
        DetailsManifest SearchManifest { get; }
    }

    public static class RevisionedDesignableObject
    {
        /// <summary>The version rules of revisioned objects: a new flow starts at 1.0.0.0; a checked-out
        /// flow works on the next whole version of the version it was taken from.</summary>
        public static class Versions
        {
            public static Version GetRevisionForNewFlow()
            {
                return new Version(1, 0, 0, 0);
            }

            public static Version GetRevisionForCheckedOutFlow(Version version)
            {
                return new Version(version.Major + 1, 0, 0, 0);
            }
        }
    }

    public static class SupportedVersions
    {
        public static class Processes
        {
            /// <summary>The newest process XML format this designer reads.</summary>
            public static Version LatestVersion
            {
                get { return new Version(1, 0); }
            }
        }
    }
}

namespace PELMEDEX.ProcessAutomation.Base.Services
{
    public enum DesignableObjectServiceUsageMode
    {
        Consumer
    }

    /// <summary>Loads the designer modules' assemblies: their IProcessAutomationModule classes and their
    /// designable object definitions (public classes with a parameterless constructor).</summary>
    public class DesignableObjectService : IDesignableObjectService
    {
        private readonly List<Assembly> _assemblies = new List<Assembly>();
        private readonly List<IDesignableObjectDefinition> _definitions = new List<IDesignableObjectDefinition>();

        public DesignableObjectService(DesignableObjectServiceUsageMode mode)
        {
            UsageMode = mode;
        }

        public DesignableObjectServiceUsageMode UsageMode { get; private set; }

        public DesignableObjectMode Mode { get; set; }

        public IList<Assembly> Assemblies
        {
            get { return _assemblies; }
        }

        public void LoadDesignableObjects(ref List<IProcessAutomationModule> modules)
        {
            modules = modules ?? new List<IProcessAutomationModule>();
            foreach (Assembly assembly in _assemblies)
            {
                foreach (Type type in LoadableTypes(assembly))
                {
                    try
                    {
                        if (!type.IsPublic || type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
                        {
                            continue;
                        }
                        if (typeof(IProcessAutomationModule).IsAssignableFrom(type))
                        {
                            modules.Add((IProcessAutomationModule)Activator.CreateInstance(type));
                        }
                        else if (typeof(IDesignableObjectDefinition).IsAssignableFrom(type) && !_definitions.Any(definition => definition.GetType() == type))
                        {
                            _definitions.Add((IDesignableObjectDefinition)Activator.CreateInstance(type));
                        }
                    }
                    catch (TypeLoadException)
                    {
                        // A class built on a library that is missing here (WPF under Mono) is no module or definition.
                    }
                }
            }
        }

        /// <summary>The assembly's types; those built on a library that is missing here (WPF under Mono) are left out.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null);
            }
        }

        public IDesignableObject CreateObjectByDefinition(IDesignableObjectDefinition definition, bool designTime)
        {
            IDesignableObject designableObject = (IDesignableObject)Activator.CreateInstance(definition.SourceType);
            if (designTime)
            {
                designableObject.InitializeDesignTime();
            }
            return designableObject;
        }

        public IDesignableObjectDefinition GetDefinitionById(string id)
        {
            return _definitions.FirstOrDefault(definition => definition.Id == id);
        }

        public IRevisionedDesignableObjectDefinition GetRevisionedDefinitionById(string id)
        {
            return GetDefinitionById(id) as IRevisionedDesignableObjectDefinition;
        }

        public IRevisionedDesignableObjectDefinition GetRevisionedDefinitionByFlowItemCategory(FlowItemCategory category)
        {
            return _definitions.OfType<IRevisionedDesignableObjectDefinition>().FirstOrDefault(definition => definition.Category == category);
        }

        public ReadOnlyCollection<IRevisionedDesignableObjectDefinition> GetRevisionedDefinitionByCategory(DesignableObjectCategories category)
        {
            return _definitions.OfType<IRevisionedDesignableObjectDefinition>()
                .Where(definition => CategoryOf(definition) == category).ToList().AsReadOnly();
        }

        /// <summary>The designer category of a definition: named by a DesignableObjectCategory attribute on its class.</summary>
        private static DesignableObjectCategories CategoryOf(IDesignableObjectDefinition definition)
        {
            DesignableObjectCategoryAttribute attribute = (DesignableObjectCategoryAttribute)Attribute.GetCustomAttribute(
                definition.GetType(), typeof(DesignableObjectCategoryAttribute));
            return attribute == null ? DesignableObjectCategories.None : attribute.Category;
        }
    }

    /// <summary>Names the designer category of a revisioned definition class.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DesignableObjectCategoryAttribute : Attribute
    {
        public DesignableObjectCategoryAttribute(DesignableObjectCategories category)
        {
            Category = category;
        }

        public DesignableObjectCategories Category { get; private set; }
    }
}

namespace PELMEDEX.ProcessAutomation.Base.UI
{
    using PELMEDEX.ProcessAutomation.Interface;

    /// <summary>The toolbox sidebar's view: the designable objects that can be added to the open object.</summary>
    public class DesignableObjectToolbox : UserControl
    {
        protected readonly ListView List = new ListView { Dock = DockStyle.Fill, View = View.List };

        public DesignableObjectToolbox()
        {
            Controls.Add(List);
        }
    }

    public class DesignableServiceToolbox : DesignableObjectToolbox
    {
        /// <summary>Lists the newable definitions of the data's definition for that category.</summary>
        public void SetObjectContext(DesignableObjectCategories category, object data)
        {
            List.Items.Clear();
            IDesignableObject designableObject = data as IDesignableObject;
            INavPaneDesignableObjectDefinitionWithNewableSubObjects definition =
                designableObject == null ? null : designableObject.Definition as INavPaneDesignableObjectDefinitionWithNewableSubObjects;
            if (definition != null)
            {
                foreach (INavPaneDesignableObjectDefinition subDefinition in definition.NewableSubDesignableObjectDefinitions)
                {
                    List.Items.Add(subDefinition.DisplayTypeName);
                }
            }
        }
    }
}
