// Stand-in for the server side of the flow catalogue: the stand-in server (PELMEDEX.IceLib.StandIn.Server)
// keeps it in its data folder, so it lasts across runs.
//   flowcatalog.xml   the index: <flowCatalog> with the settings templatesSupported and
//                     compressedBlobsSupported (default true) and readOnlyUsers (user ids, separated by
//                     spaces, whom the server refuses every change), and one <item> per flow item
//                     (category, id, name, description, flags, lock, last change, saved/checkedIn/published
//                     version numbers, image file) with a <version> per stored version.
//   flowcatalog\      <key>-<version>.blob / .inputs.xml / .outputs.xml / .events.xml of each stored
//                     version, and <key>-<stamp>.png, the item's image.
// Callers hold Server.SyncRoot.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.ProcessAutomation.ConfigLayer
{
    internal sealed class CatalogStore
    {
        private const string IndexFile = "flowcatalog.xml";
        private const string BlobFolder = "flowcatalog";
        private static readonly string[] VersionParts = { ".blob", ".inputs.xml", ".outputs.xml", ".events.xml" };

        private readonly XmlDocument _document;

        private CatalogStore(XmlDocument document)
        {
            _document = document;
        }

        private XmlElement Root
        {
            get { return _document.DocumentElement; }
        }

        internal static CatalogStore Open()
        {
            XmlDocument document = Server.LoadXml(IndexFile);
            if (document == null)
            {
                document = new XmlDocument();
                XmlElement root = document.CreateElement("flowCatalog");
                root.SetAttribute("templatesSupported", "true");
                root.SetAttribute("compressedBlobsSupported", "true");
                root.SetAttribute("readOnlyUsers", string.Empty);
                root.SetAttribute("nextKey", "1");
                document.AppendChild(root);
            }
            return new CatalogStore(document);
        }

        internal void Save()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                _document.Save(stream);
                Server.WriteFile(stream.ToArray(), IndexFile);
            }
        }

        /// <summary>
        /// A yes/no setting of the catalogue; anything but "false" counts as yes.
        /// </summary>
        internal bool Setting(string name)
        {
            return !String.Equals(Root.GetAttribute(name), "false", StringComparison.OrdinalIgnoreCase);
        }

        internal bool IsReadOnlyUser(string userId)
        {
            return Root.GetAttribute("readOnlyUsers").Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(user => String.Equals(user, userId, StringComparison.OrdinalIgnoreCase));
        }

        internal IEnumerable<XmlElement> Items
        {
            get { return Root.SelectNodes("item").Cast<XmlElement>(); }
        }

        internal XmlElement Find(FlowItemCategory category, string id)
        {
            return Items.FirstOrDefault(item => item.GetAttribute("category") == category.ToString() && item.GetAttribute("id") == id);
        }

        internal XmlElement Create(FlowItemCategory category, string id)
        {
            int key = Int32.Parse(Root.GetAttribute("nextKey"), CultureInfo.InvariantCulture);
            Root.SetAttribute("nextKey", (key + 1).ToString(CultureInfo.InvariantCulture));
            XmlElement item = _document.CreateElement("item");
            item.SetAttribute("key", key.ToString(CultureInfo.InvariantCulture));
            item.SetAttribute("category", category.ToString());
            item.SetAttribute("id", id);
            Root.AppendChild(item);
            return item;
        }

        /// <summary>
        /// Removes the item with its stored versions and image.
        /// </summary>
        internal void Remove(XmlElement item)
        {
            foreach (Version version in Versions(item))
            {
                DropVersion(item, version);
            }
            SetImage(item, null);
            Root.RemoveChild(item);
        }

        internal static bool Flag(XmlElement item, string name)
        {
            return item.GetAttribute(name) == "true";
        }

        internal static void SetFlag(XmlElement item, string name, bool value)
        {
            item.SetAttribute(name, value ? "true" : "false");
        }

        internal static Version GetVersion(XmlElement item, string name)
        {
            string text = item.GetAttribute(name);
            return text.Length == 0 ? null : new Version(text);
        }

        internal static void SetVersion(XmlElement item, string name, Version version)
        {
            item.SetAttribute(name, version == null ? string.Empty : version.ToString());
        }

        internal static void SetLock(XmlElement item, string userId, string machineName)
        {
            item.SetAttribute("lockedUser", userId);
            item.SetAttribute("lockedComputer", machineName);
            item.SetAttribute("lockedDate", userId.Length == 0 ? string.Empty : DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The stored versions of an item, lowest first.
        /// </summary>
        internal IEnumerable<Version> Versions(XmlElement item)
        {
            return item.SelectNodes("version").Cast<XmlElement>().Select(v => new Version(v.GetAttribute("number"))).OrderBy(v => v).ToList();
        }

        internal bool HasVersion(XmlElement item, Version version)
        {
            return FindVersion(item, version) != null;
        }

        private XmlElement FindVersion(XmlElement item, Version version)
        {
            return item.SelectNodes("version").Cast<XmlElement>().FirstOrDefault(v => v.GetAttribute("number") == version.ToString());
        }

        private static string FileOf(XmlElement item, Version version)
        {
            return item.GetAttribute("key") + "-" + version;
        }

        /// <summary>
        /// Stores the content of a version, replacing what it had.
        /// </summary>
        internal void WriteVersion(XmlElement item, Version version, UpdatableFlowItemData data)
        {
            AddVersion(item, version);
            byte[][] parts = { data.Blob, data.XmlInputs, data.XmlOutputs, data.XmlEvents };
            for (int i = 0; i < VersionParts.Length; i++)
            {
                WritePart(FileOf(item, version) + VersionParts[i], parts[i]);
            }
        }

        /// <summary>
        /// Makes a new version with the content of an existing one.
        /// </summary>
        internal void CopyVersion(XmlElement item, Version from, Version to)
        {
            AddVersion(item, to);
            foreach (string part in VersionParts)
            {
                WritePart(FileOf(item, to) + part, Server.ReadFile(BlobFolder, FileOf(item, from) + part));
            }
        }

        internal void DropVersion(XmlElement item, Version version)
        {
            XmlElement element = FindVersion(item, version);
            if (element != null)
            {
                item.RemoveChild(element);
            }
            foreach (string part in VersionParts)
            {
                WritePart(FileOf(item, version) + part, null);
            }
        }

        private void AddVersion(XmlElement item, Version version)
        {
            if (FindVersion(item, version) == null)
            {
                XmlElement element = _document.CreateElement("version");
                element.SetAttribute("number", version.ToString());
                item.AppendChild(element);
            }
        }

        private static void WritePart(string file, byte[] data)
        {
            if (data != null)
            {
                Server.WriteFile(data, BlobFolder, file);
            }
            else if (File.Exists(Server.PathOf(BlobFolder, file)))
            {
                File.Delete(Server.PathOf(BlobFolder, file));
            }
        }

        /// <summary>
        /// Stores the item's image as PNG under a new file name, or removes it for null.
        /// </summary>
        internal void SetImage(XmlElement item, Image image)
        {
            string old = item.GetAttribute("image");
            if (old.Length > 0)
            {
                WritePart(old, null);
            }
            string file = string.Empty;
            if (image != null)
            {
                file = item.GetAttribute("key") + "-" + Guid.NewGuid().ToString("N") + ".png";
                using (MemoryStream stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    WritePart(file, stream.ToArray());
                }
            }
            item.SetAttribute("image", file);
        }

        /// <summary>
        /// The item as the server reports it, without content.
        /// </summary>
        internal FlowItem ToFlowItem(XmlElement item)
        {
            string lockedDate = item.GetAttribute("lockedDate");
            return new FlowItem
            {
                Category = (FlowItemCategory)Enum.Parse(typeof(FlowItemCategory), item.GetAttribute("category")),
                Id = item.GetAttribute("id"),
                DisplayName = item.GetAttribute("name"),
                Description = item.GetAttribute("description"),
                IconFile = item.GetAttribute("image"),
                SavedVersion = GetVersion(item, "saved"),
                CheckedInVersion = GetVersion(item, "checkedIn"),
                PublishedVersion = GetVersion(item, "published"),
                IsDeleted = Flag(item, "deleted"),
                IsSystem = Flag(item, "system"),
                IsTemplate = Flag(item, "template"),
                PublishedActive = Flag(item, "publishedActive"),
                LockedUser = item.GetAttribute("lockedUser"),
                LockedComputer = item.GetAttribute("lockedComputer"),
                LockedDateUTC = lockedDate.Length == 0 ? DateTime.MinValue : DateTime.Parse(lockedDate, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                LastChangedUser = item.GetAttribute("lastChangedUser"),
                LastChangedComputer = item.GetAttribute("lastChangedComputer")
            };
        }

        /// <summary>
        /// The item with the content of one of its versions, as far as asked for.
        /// </summary>
        internal FlowItem ToFlowItem(XmlElement item, Version version, VersionedFlowItemInfo info)
        {
            FlowItem flowItem = ToFlowItem(item);
            if (info.IncludeFlowXml)
            {
                flowItem.Blob = Server.ReadFile(BlobFolder, FileOf(item, version) + ".blob");
            }
            if (info.IncludeImage && flowItem.IconFile.Length > 0)
            {
                byte[] png = Server.ReadFile(BlobFolder, flowItem.IconFile);
                if (png != null)
                {
                    using (MemoryStream stream = new MemoryStream(png))
                    using (Image image = Image.FromStream(stream))
                    {
                        flowItem.Image = new Bitmap(image);
                    }
                }
            }
            return flowItem;
        }
    }
}
