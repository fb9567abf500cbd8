// Stand-in for the process designer framework's design-time core classes (PELMEDEX.ProcessAutomation.Core):
// revisioned definitions, XML persistence of designable objects, the clipboard and the object tree view.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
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
            foreach (IRevisionedDesignableObjectDefinition definition in ProcessAutomationEnvironment.GetInstance().DesignableObjectService.GetRevisionedDefinitionByCategory(DesignableObjectCategories.Process))
            {
                if (definition.SourceType == designableObjectType)
                {
                    return definition as RevisionedDesignableObjectDefinition;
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

    /// <summary>XML persistence of designable objects.</summary>
    public static class DoXmlHelper
    {
        public static string DefaultNamespace
        {
            get { return "http://www.pelmedex.com/processautomation"; }
        }

        public static IDesignableObjectService DesignableObjectService { get; set; }

        public static byte[] Serialize(object obj)
        {
            throw new NotImplementedException();
        }

        public static object Deserialize(Type type, Stream stream)
        {
            throw new NotImplementedException();
        }

        public static object Deserialize(Type type, byte[] data, bool cleanIds, string rootName)
        {
            throw new NotImplementedException();
        }

        public static XmlTextReader GetXmlTextReader(Stream stream)
        {
            return new XmlTextReader(stream) { WhitespaceHandling = WhitespaceHandling.None };
        }

        public static XmlTextReader GetXmlStringReader(string xml)
        {
            return new XmlTextReader(new StringReader(xml)) { WhitespaceHandling = WhitespaceHandling.None };
        }

        public static void ReadXml(XmlReader reader, object target)
        {
            ReadXml(reader, target, DefaultNamespace);
        }

        public static void ReadXml(XmlReader reader, object target, string xmlNamespace)
        {
            throw new NotImplementedException();
        }

        public static void WriteXml(XmlWriter writer, object source, bool contentOnly, string xmlNamespace, object context)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Cut, copy, paste and clone of designable objects through the clipboard.</summary>
    public static class ClipboardOperations
    {
        public static void Cut(IpaDataFormat format, ReadOnlyCollection<IDesignableObject> objects)
        {
            throw new NotImplementedException();
        }

        public static void Copy(IpaDataFormat format, ReadOnlyCollection<IDesignableObject> objects)
        {
            throw new NotImplementedException();
        }

        public static void Paste(IpaDataFormat format, IDesignableObjectList targetList, int index, ref ReadOnlyCollection<IDesignableObject> pastedObjects)
        {
            throw new NotImplementedException();
        }

        public static void Clone(IpaDataFormat format, ReadOnlyCollection<IDesignableObject> objects, IDesignableObjectList targetList, int index)
        {
            throw new NotImplementedException();
        }

        public static bool IsClipboardDataAvailable(IpaDataFormat format)
        {
            throw new NotImplementedException();
        }

        public static class ClipboardContentsCache
        {
            public static byte[] UpdateIds(Stream stream)
            {
                throw new NotImplementedException();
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
        }
    }

    /// <summary>A tree of a designable object's data items.</summary>
    public class DesignableObjectTreeView : UserControl
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ToolStripDropDown _addMenuDropDown = new ToolStripDropDownMenu();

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

        public void LoadTree()
        {
            throw new NotImplementedException();
        }

        public void SelectObject(IDesignableObject designableObject)
        {
            throw new NotImplementedException();
        }

        public void OnObjectsSelectedExternally(object sender, DesignableObjectsSelectedEventArgs e)
        {
            throw new NotImplementedException();
        }

        private void OnObjectsSelected()
        {
            EventHandler<DesignableObjectsSelectedEventArgs> handler = ObjectsSelected;
            if (handler != null)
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
