// Stand-in for the process designer framework's design-time core classes (PELMEDEX.ProcessAutomation.Core):
// revisioned definitions, XML persistence of designable objects, the clipboard and the object tree view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.DataTypes.Controls;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ResourcesCommon;

namespace PELMEDEX.ProcessAutomation.Core
{
    /// <summary>The base of the revisioned (flow) definitions; found from a flow category or an object type.</summary>
    public abstract class RevisionedDesignableObjectDefinition : IDesignableObjectDefinition
    {
        public static explicit operator RevisionedDesignableObjectDefinition(FlowItemCategory category)
        {
            return ProcessAutomationEnvironment.GetInstance().DesignableObjectService.GetRevisionedDefinitionByFlowItemCategory(category) as RevisionedDesignableObjectDefinition;
        }

        public static explicit operator RevisionedDesignableObjectDefinition(Type designableObjectType)
        {
            foreach (DesignableObjectCategories category in Enum.GetValues(typeof(DesignableObjectCategories)))
            {
                foreach (IRevisionedDesignableObjectDefinition definition in ProcessAutomationEnvironment.GetInstance().DesignableObjectService.GetRevisionedDefinitionByCategory(category))
                {
                    if (definition.SourceType == designableObjectType)
                    {
                        return definition as RevisionedDesignableObjectDefinition;
                    }
                }
            }
            return null;
        }

        public abstract FlowItemCategory Category { get; }
        public abstract Type SourceType { get; }
        public abstract string Id { get; }
        public abstract string DisplayTypeName { get; }
        public abstract IImageContainer ImageContainer { get; }
        public abstract IDesignableObject CreateInstanceFromDefinition(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList);
        public abstract IDesignableObject CreateInstanceFromDefinitionSuppressUI(IProvideDesignableObjectListContainers listContainer, IDesignableObjectList objectList);
        public abstract IDesignerController GetController();
        public abstract void AddContextMenuCommands(ICommandManagerService commandManager, IMenuBarSiteItem parentMenu);
    }

    /// <summary>XML persistence of designable objects, driven by their DoXml attributes: DoXmlName names the
    /// element, DoXmlAttribute maps a property to an attribute, DoXmlOtherChildren maps a collection property
    /// to a child element whose children are the collection's items. IXmlSerializable objects write themselves.</summary>
    public static class DoXmlHelper
    {
        public static string DefaultNamespace
        {
            get { return "http://www.pelmedex.com/processautomation"; }
        }

        public static IDesignableObjectService DesignableObjectService { get; set; }

        public static byte[] Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                {
                    WriteElement(writer, obj, DefaultNamespace);
                }
                return stream.ToArray();
            }
        }

        public static object Deserialize(Type type, Stream stream)
        {
            using (XmlTextReader reader = GetXmlTextReader(stream))
            {
                reader.MoveToContent();
                return ReadElement(reader, type);
            }
        }

        /// <summary>Reads the object inside the root element rootName; with newIds its objects get new ids.</summary>
        public static object Deserialize(Type type, byte[] data, bool newIds, string rootName)
        {
            using (XmlTextReader reader = GetXmlTextReader(new MemoryStream(data)))
            {
                reader.MoveToContent();
                if (!String.IsNullOrEmpty(rootName) && reader.LocalName == rootName)
                {
                    reader.Read();
                    reader.MoveToContent();
                }
                object result = ReadElement(reader, type);
                if (newIds)
                {
                    AssignNewIds(result as IDesignableObject);
                }
                return result;
            }
        }

        public static XmlTextReader GetXmlTextReader(Stream stream)
        {
            return new XmlTextReader(stream) { WhitespaceHandling = WhitespaceHandling.None };
        }

        public static XmlTextReader GetXmlStringReader(string xml)
        {
            return new XmlTextReader(new StringReader(xml)) { WhitespaceHandling = WhitespaceHandling.None };
        }

        /// <summary>Reads the target's attributes and children from the element the reader is on, leaving the
        /// reader on the element's end tag (the caller reads it).</summary>
        public static void ReadXml(XmlReader reader, object target)
        {
            ReadXml(reader, target, DefaultNamespace, false);
        }

        /// <summary>Reads the target's attributes and children from the element the reader is on, and moves past it.</summary>
        public static void ReadXml(XmlReader reader, object target, string xmlNamespace)
        {
            ReadXml(reader, target, xmlNamespace, true);
        }

        private static void ReadXml(XmlReader reader, object target, string xmlNamespace, bool readEndElement)
        {
            reader.MoveToContent();
            Type type = target.GetType();
            foreach (DoXmlAttributeAttribute attribute in type.GetCustomAttributes(typeof(DoXmlAttributeAttribute), true))
            {
                string text = reader.GetAttribute(attribute.XmlName);
                PropertyInfo property = type.GetProperty(attribute.PropertyName, Flags);
                if (text != null && property != null && property.GetSetMethod(true) != null)
                {
                    property.SetValue(target, Parse(text, property.PropertyType), null);
                }
            }
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                DoXmlOtherChildrenAttribute children = null;
                foreach (DoXmlOtherChildrenAttribute candidate in type.GetCustomAttributes(typeof(DoXmlOtherChildrenAttribute), true))
                {
                    if (candidate.XmlName == reader.LocalName)
                    {
                        children = candidate;
                    }
                }
                if (children == null)
                {
                    reader.Skip();
                    continue;
                }
                object collection = type.GetProperty(children.PropertyName, Flags).GetValue(target, null);
                if (reader.IsEmptyElement)
                {
                    reader.Read();
                    continue;
                }
                reader.Read();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    Type itemType = FindType(reader.LocalName);
                    if (itemType == null)
                    {
                        reader.Skip();
                        continue;
                    }
                    AddItem(collection, ReadElement(reader, itemType));
                }
                reader.ReadEndElement();
            }
            if (readEndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>Writes the source's attributes and children; unless contentOnly, inside its own element
        /// (with an end tag of its own).</summary>
        public static void WriteXml(XmlWriter writer, object source, bool contentOnly, string xmlNamespace, object context)
        {
            Type type = source.GetType();
            if (!contentOnly)
            {
                writer.WriteStartElement(ElementName(type), xmlNamespace ?? String.Empty);
            }
            foreach (DoXmlAttributeAttribute attribute in type.GetCustomAttributes(typeof(DoXmlAttributeAttribute), true))
            {
                PropertyInfo property = type.GetProperty(attribute.PropertyName, Flags);
                object value = property == null ? null : property.GetValue(source, null);
                if (value != null)
                {
                    writer.WriteAttributeString(attribute.XmlName, Format(value));
                }
            }
            foreach (DoXmlOtherChildrenAttribute children in type.GetCustomAttributes(typeof(DoXmlOtherChildrenAttribute), true))
            {
                IEnumerable collection = type.GetProperty(children.PropertyName, Flags).GetValue(source, null) as IEnumerable;
                writer.WriteStartElement(children.XmlName, xmlNamespace ?? String.Empty);
                if (collection != null)
                {
                    foreach (object item in collection)
                    {
                        WriteElement(writer, item, xmlNamespace);
                    }
                }
                writer.WriteEndElement();
            }
            if (!contentOnly)
            {
                writer.WriteFullEndElement();
            }
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static void WriteElement(XmlWriter writer, object item, string xmlNamespace)
        {
            IXmlSerializable serializable = item as IXmlSerializable;
            if (serializable == null)
            {
                WriteXml(writer, item, false, xmlNamespace, null);
                return;
            }
            writer.WriteStartElement(ElementName(item.GetType()), xmlNamespace ?? String.Empty);
            serializable.WriteXml(writer);
            writer.WriteEndElement();
        }

        internal static object ReadElement(XmlReader reader, Type type)
        {
            object item = Activator.CreateInstance(type, true);
            IXmlSerializable serializable = item as IXmlSerializable;
            if (serializable != null)
            {
                serializable.ReadXml(reader);
            }
            else
            {
                ReadXml(reader, item, DefaultNamespace);
            }
            return item;
        }

        private static string ElementName(Type type)
        {
            DoXmlNameAttribute name = (DoXmlNameAttribute)Attribute.GetCustomAttribute(type, typeof(DoXmlNameAttribute), true);
            return name == null ? type.Name : name.Name;
        }

        /// <summary>The class named by a DoXmlName in the loaded assemblies.</summary>
        internal static Type FindType(string elementName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.GlobalAssemblyCache)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (Type type in types)
                {
                    try
                    {
                        DoXmlNameAttribute name = type == null || !type.IsClass || type.IsAbstract ? null
                            : (DoXmlNameAttribute)Attribute.GetCustomAttribute(type, typeof(DoXmlNameAttribute), false);
                        if (name != null && name.Name == elementName)
                        {
                            return type;
                        }
                    }
                    catch (TypeLoadException)
                    {
                        // A class built on a library that is missing here (WPF under Mono) is no candidate.
                    }
                }
            }
            return null;
        }

        /// <summary>Adds through the most specific one-argument Add the collection declares.</summary>
        private static void AddItem(object collection, object item)
        {
            for (Type type = collection.GetType(); type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (method.Name == "Add" && parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(item))
                    {
                        method.Invoke(collection, new[] { item });
                        return;
                    }
                }
            }
            throw new InvalidOperationException("No Add for " + item.GetType().Name + " on " + collection.GetType().Name);
        }

        private static string Format(object value)
        {
            IFormattable formattable = value as IFormattable;
            return formattable == null || value is Enum ? value.ToString() : formattable.ToString(null, CultureInfo.InvariantCulture);
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(Version))
            {
                return new Version(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static void AssignNewIds(IDesignableObject designableObject)
        {
            if (designableObject == null)
            {
                return;
            }
            designableObject.Id = Guid.NewGuid().ToString();
            IDesignableObjectList children;
            if (designableObject.TryGetChildren(out children))
            {
                foreach (IDesignableObject child in children)
                {
                    AssignNewIds(child);
                }
            }
        }
    }

    /// <summary>Cut, copy, paste and clone of designable objects through the clipboard: the objects' XML
    /// (DoXmlHelper) inside a Clipboard element, under a clipboard format named after their definition id.</summary>
    public static class ClipboardOperations
    {
        private const string RootName = "Clipboard";

        public static void Cut(IpaDataFormat format, ReadOnlyCollection<IDesignableObject> objects)
        {
            Copy(format, objects);
            foreach (IDesignableObject designableObject in objects)
            {
                if (designableObject.Parent != null)
                {
                    designableObject.Parent.Remove(designableObject, true, true);
                }
            }
        }

        public static void Copy(IpaDataFormat format, ReadOnlyCollection<IDesignableObject> objects)
        {
            Clipboard.SetData(format.Name, Encoding.UTF8.GetString(Serialize(objects)));
        }

        /// <summary>Inserts the clipboard's objects, with new ids, into the list at the index (-1: at the end);
        /// a name the list already has gets a number.</summary>
        public static void Paste(IpaDataFormat format, IDesignableObjectList targetList, int index, ref ReadOnlyCollection<IDesignableObject> pastedObjects)
        {
            string xml = Clipboard.GetData(format.Name) as string;
            if (xml != null)
            {
                pastedObjects = Insert(Encoding.UTF8.GetBytes(xml), targetList, index);
            }
        }

        public static void Clone(IpaDataFormat format, ReadOnlyCollection<IDesignableObject> objects, IDesignableObjectList targetList, int index)
        {
            Insert(Serialize(objects), targetList, index);
        }

        public static bool IsClipboardDataAvailable(IpaDataFormat format)
        {
            return Clipboard.ContainsData(format.Name);
        }

        private static byte[] Serialize(ReadOnlyCollection<IDesignableObject> objects)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartElement(RootName, DoXmlHelper.DefaultNamespace);
                    foreach (IDesignableObject designableObject in objects)
                    {
                        DoXmlHelper.WriteElement(writer, designableObject, DoXmlHelper.DefaultNamespace);
                    }
                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }

        private static ReadOnlyCollection<IDesignableObject> Insert(byte[] data, IDesignableObjectList targetList, int index)
        {
            List<IDesignableObject> inserted = new List<IDesignableObject>();
            using (XmlTextReader reader = DoXmlHelper.GetXmlTextReader(new MemoryStream(ClipboardContentsCache.UpdateIds(new MemoryStream(data)))))
            {
                reader.MoveToContent();
                reader.Read();
                while (reader.MoveToContent() == XmlNodeType.Element)
                {
                    IDesignableObject designableObject = (IDesignableObject)DoXmlHelper.ReadElement(reader, DoXmlHelper.FindType(reader.LocalName));
                    NameValidationError error;
                    string message;
                    string name = designableObject.Name;
                    for (int number = 2; !targetList.IsValidName(designableObject.Name, out error, out message) && error == NameValidationError.Duplicate; number++)
                    {
                        designableObject.Name = name + " " + number;
                    }
                    inserted.Add(designableObject);
                }
            }
            PELMEDEX.ProcessAutomation.Base.BaseDesignableObjectList list = (PELMEDEX.ProcessAutomation.Base.BaseDesignableObjectList)targetList;
            foreach (IDesignableObject designableObject in inserted)
            {
                list.Insert(index < 0 ? list.Count : index++, designableObject);
            }
            return inserted.AsReadOnly();
        }

        public static class ClipboardContentsCache
        {
            /// <summary>The XML of designable objects with a new id for each object; attributes that refer to one
            /// of those ids are changed with it.</summary>
            public static byte[] UpdateIds(Stream stream)
            {
                XmlDocument document = new XmlDocument();
                using (XmlTextReader reader = DoXmlHelper.GetXmlTextReader(stream))
                {
                    document.Load(reader);
                }
                Dictionary<string, string> newIds = new Dictionary<string, string>();
                foreach (XmlAttribute id in document.SelectNodes("//@id"))
                {
                    newIds[id.Value] = Guid.NewGuid().ToString();
                }
                foreach (XmlAttribute attribute in document.SelectNodes("//@*"))
                {
                    string newId;
                    if (newIds.TryGetValue(attribute.Value, out newId))
                    {
                        attribute.Value = newId;
                    }
                }
                using (MemoryStream result = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(result, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                    {
                        document.Save(writer);
                    }
                    return result.ToArray();
                }
            }
        }

        public static class Info
        {
            public static string CutText { get { return "Cu&t"; } }
            public static Image CutImage { get { return null; } }
            public static string CopyText { get { return "&Copy"; } }
            public static Image CopyImage { get { return null; } }
            public static string PasteText { get { return "&Paste"; } }
            public static Image PasteImage { get { return null; } }
            public static string DeleteText { get { return "&Delete"; } }
            public static Image DeleteImage { get { return null; } }
            public static string RenameText { get { return "Rena&me"; } }
            public static Image RenameImage { get { return null; } }
            public static string RenameShortCutHint { get { return "F2"; } }
        }

        /// <summary>The clipboard format of designable objects of one definition.</summary>
        public class IpaDataFormat
        {
            public IpaDataFormat(string definitionId)
            {
                DefinitionId = definitionId;
            }

            public string DefinitionId { get; private set; }

            internal string Name
            {
                get { return "PELMEDEX.ProcessAutomation:" + DefinitionId; }
            }
        }
    }

    /// <summary>A tree of a designable object's data items.</summary>
    public class DesignableObjectTreeView : UserControl
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ToolStripDropDown _addMenuDropDown = new ToolStripDropDownMenu();
        private bool _selectingExternally;

        public DesignableObjectTreeView()
        {
            Controls.Add(_tree);
            _tree.AfterSelect += (sender, e) => OnObjectsSelected();
            _tree.DoubleClick += (sender, e) =>
            {
                EventHandler handler = TreeDoubleClicked;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            };
        }

        public event EventHandler<DesignableObjectsSelectedEventArgs> ObjectsSelected;
        public event EventHandler TreeDoubleClicked;

        public ToolStripDropDown AddMenuDropDown
        {
            get { return _addMenuDropDown; }
        }

        public IDesignableObjectService DesignableObjectService { get; set; }

        public DesignableObjectTreeViewInfo TreeViewInfo { get; set; }

        public ReadOnlyCollection<IDesignableObject> SelectedDesignableObjects
        {
            get
            {
                List<IDesignableObject> selected = new List<IDesignableObject>();
                if (_tree.SelectedNode != null && _tree.SelectedNode.Tag is IDesignableObject)
                {
                    selected.Add((IDesignableObject)_tree.SelectedNode.Tag);
                }
                return selected.AsReadOnly();
            }
        }

        /// <summary>The nodes of the tree.</summary>
        public TreeNodeCollection Nodes
        {
            get { return _tree.Nodes; }
        }

        /// <summary>One node for each data item that the data providers of the info's context offer.</summary>
        public void LoadTree()
        {
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            IProvideDataProviders providers = TreeViewInfo == null ? null : TreeViewInfo.Context as IProvideDataProviders;
            if (providers != null && providers.DataProviders != null)
            {
                foreach (IDataProvider provider in providers.DataProviders)
                {
                    foreach (IDataType dataType in provider.DataList.ExpandedList.OfType<IDataType>())
                    {
                        _tree.Nodes.Add(new TreeNode(dataType.PathName) { Tag = dataType });
                    }
                }
            }
            _tree.EndUpdate();
        }

        public void SelectObject(IDesignableObject designableObject)
        {
            TreeNode node = _tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == designableObject);
            if (node != null)
            {
                _selectingExternally = true;
                _tree.SelectedNode = node;
                _selectingExternally = false;
            }
        }

        /// <summary>Follows a selection made in another view; it is not passed on again.</summary>
        public void OnObjectsSelectedExternally(object sender, DesignableObjectsSelectedEventArgs e)
        {
            if (sender != this && e.SelectedDesignableObjects.Count == 1)
            {
                SelectObject(e.SelectedDesignableObjects[0]);
            }
        }

        private void OnObjectsSelected()
        {
            EventHandler<DesignableObjectsSelectedEventArgs> handler = ObjectsSelected;
            if (handler != null && !_selectingExternally)
            {
                handler(this, new DesignableObjectsSelectedEventArgs(SelectedDesignableObjects));
            }
        }
    }

    /// <summary>A grid of a designable object's value sources.</summary>
    public class DesignableObjectValueSourceDataGridView : DataGridView
    {
        public IDesignableObject DesignableObject { get; set; }
    }
}
