/*
 * Describes one exported file for an export manifest: hash, file name, id, name, XML version,
 * category and IC requirements. It reads and writes itself as XML child elements. WriteXml emits
 * them in a fixed order, while ReadXml accepts any order and skips unknown elements. The file owns
 * its requirements object, which is disposed when replaced through the property or when the file
 * is disposed.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class ExportedManifestFile : IXmlSerializable, IDisposable
    {
        /// <summary>
        /// The string fields start empty, so an unset field is written as an element with empty
        /// content.
        /// </summary>
        private string _hash = string.Empty;
        private string _filename = string.Empty;
        private string _id = string.Empty;
        private string _name = string.Empty;
        private string _xmlVersion = string.Empty;
        private PELMEDEX.ProcessAutomation.Interface.IICRequirements _icRequirements;
        private FlowItemCategory _category;

        public ExportedManifestFile()
        {
        }

        /// <summary>
        /// Stores icRequirements directly rather than through the property setter; the file then
        /// disposes it on replacement or Dispose.
        /// </summary>
        public ExportedManifestFile(String fileName, String hash, String id, String name, String xmlVersion, PELMEDEX.ProcessAutomation.Interface.IICRequirements icRequirements, FlowItemCategory category)
        {
            _filename = fileName;
            _hash = hash;
            _id = id;
            _name = name;
            _xmlVersion = xmlVersion;
            _category = category;
            _icRequirements = icRequirements;
        }

        public string Hash
        {
            get { return _hash; }
            set { _hash = value; }
        }

        public string FileName
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string XmlVersion
        {
            get { return _xmlVersion; }
            set { _xmlVersion = value; }
        }

        public FlowItemCategory Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Setting a different instance disposes the previous one first; assigning the same
        /// instance does nothing.
        /// </summary>
        public IICRequirements ICRequirements
        {
            get { return _icRequirements; }
            set
            {
                if (_icRequirements != value)
                {
                    if (_icRequirements != null)
                    {
                        _icRequirements.Dispose();
                    }

                    _icRequirements = value;
                }
            }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the wrapper start tag, then handles child elements until the reader reaches a node
        /// named ExportedManifestFile, normally the wrapper's end tag, which the final
        /// ReadEndElement consumes. An element that is absent leaves its field unchanged.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement();

            while (reader.Name != "ExportedManifestFile")
            {
                switch (reader.Name)
                {
                    case "Hash":
                        this.Hash = reader.ReadElementString("Hash");
                        break;

                    case "FileName":
                        this.FileName = reader.ReadElementString("FileName");
                        break;

                    case "Id":
                        this.Id = reader.ReadElementString("Id");
                        break;

                    case "Name":
                        this.Name = reader.ReadElementString("Name");
                        break;

                    case "XmlVersion":
                        this.XmlVersion = reader.ReadElementString("XmlVersion");
                        break;

                    case "Category":
                        // Enum.Parse throws on a name that is not a FlowItemCategory member; it
                        // accepts the ToString form that WriteXml writes.
                        this.Category = (FlowItemCategory)Enum.Parse(typeof(FlowItemCategory), reader.ReadElementString("Category"));
                        break;

                    case "ICRequirements":
                        // Assigning through the setter disposes any requirements read or set
                        // earlier, so a repeated element leaves only one live instance.
                        this.ICRequirements = new ICRequirements(null);
                        DoXmlHelper.ReadXml(reader, this.ICRequirements);
                        // ReadEndElement expects the reader to be on an end tag when
                        // DoXmlHelper.ReadXml returns, and throws XmlException otherwise.
                        reader.ReadEndElement();

                        break;

                    default:
                        TraceTopics.Workspace.warning("Unknown element when reading manifest file: {}", reader.Name);
                        // Skips an unknown element with its contents, or any other node, so the
                        // loop continues with the next element.
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the child elements; the wrapper element is written by the serializer that
        /// calls this, as IXmlSerializable requires.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Hash", Hash);
            writer.WriteElementString("FileName", FileName);
            writer.WriteElementString("Id", Id);
            writer.WriteElementString("Name", Name);
            writer.WriteElementString("XmlVersion", XmlVersion);
            writer.WriteElementString("Category", Category.ToString());

            // Requirements are left out when null, and ReadXml then leaves the property as it was
            // constructed.
            if (ICRequirements != null)
            {
                DoXmlHelper.WriteXml(writer, this.ICRequirements, false, DoXmlHelper.DefaultNamespace, null);
            }
        }

        #endregion

        /// <summary>
        /// Calls Dispose on the ICRequirements because it is not used in build or export managers
        /// so we don't want any of the native interface objects to be hanging around as they would
        /// prevent process automation base from unloading
        /// </summary>
        public void Dispose()
        {
            // Nulling the field after disposing makes a second Dispose do nothing.
            if (_icRequirements != null)
            {
                _icRequirements.Dispose();
                _icRequirements = null;
            }
        }
    }
}
