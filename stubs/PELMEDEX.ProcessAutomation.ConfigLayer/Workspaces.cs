// Stand-in for the configuration layer's workspaces: each user's workspace item (the designer's layout as
// XML) and its lock by machine, kept by the stand-in server (PELMEDEX.IceLib.StandIn.Server) in
// workspaces.xml of its data folder: <workspaces> with one <workspace type user lockedComputer
// lockedDate> per user whose text is the item's XmlBlob.
//
// A workspace is locked by one computer of its user at a time. When another computer of the user asks
// for the lock while the holder is a client of this process that watches its workspaces and is
// connected, the server gives the lock to the asking computer and calls the holder's
// IWorkspaceOps.ReleaseWorkspace with that computer's name (on the server's notice thread, see
// FlowCatalog.cs); a holder it cannot reach keeps the lock and the asker gets FlowAlreadyLocked.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.ProcessAutomation.ConfigLayer
{
    /// <summary>
    /// A copy of a user's workspace item.
    /// </summary>
    public class WorkspaceItem
    {
        internal WorkspaceItem(string xmlBlob)
        {
            XmlBlob = xmlBlob;
        }

        public string XmlBlob { get; set; }
    }

    public class Workspaces
    {
        private const string FileName = "workspaces.xml";
        private static readonly List<Workspaces> Instances = new List<Workspaces>();

        private readonly ConfigLayerManager _manager;
        private readonly FlowItemType _type;
        private IWorkspaceOps _workspace;
        private bool _isWatching;

        private Workspaces(ConfigLayerManager manager, FlowItemType type)
        {
            _manager = manager;
            _type = type;
        }

        /// <summary>
        /// The workspaces of a session's user; one instance per manager and type, held for the given
        /// client.
        /// </summary>
        public static Workspaces Instance(ConfigLayerManager manager, FlowItemType type, IWorkspaceOps workspace)
        {
            lock (Instances)
            {
                Workspaces instance = Instances.FirstOrDefault(w => w._manager == manager && w._type == type);
                if (instance == null)
                {
                    instance = new Workspaces(manager, type);
                    Instances.Add(instance);
                }
                instance._workspace = workspace;
                return instance;
            }
        }

        /// <summary>
        /// Makes this client reachable for the server's release of its workspace lock.
        /// </summary>
        public void StartWatching()
        {
            _manager.Session.EnsureConnected();
            lock (Instances)
            {
                _isWatching = true;
            }
        }

        /// <summary>
        /// The user's workspace item; an empty one when the user has none yet.
        /// </summary>
        public WorkspaceItem GetWorkspaceItem()
        {
            _manager.Session.EnsureConnected();
            lock (Server.SyncRoot)
            {
                return new WorkspaceItem(Find(Load(), false).InnerText);
            }
        }

        public ConfigStatus LockWorkspace(out WorkspaceItem workspaceItem)
        {
            _manager.Session.EnsureConnected();
            Workspaces holder = null;
            lock (Server.SyncRoot)
            {
                XmlDocument document = Load();
                XmlElement element = Find(document, true);
                string lockedComputer = element.GetAttribute("lockedComputer");
                if (lockedComputer.Length > 0 && !IsCaller(lockedComputer))
                {
                    holder = FindHolder(lockedComputer);
                    if (holder == null)
                    {
                        workspaceItem = null;
                        return ConfigStatus.FlowAlreadyLocked;
                    }
                }
                element.SetAttribute("lockedComputer", _manager.MachineName);
                element.SetAttribute("lockedDate", DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                Save(document);
                workspaceItem = new WorkspaceItem(element.InnerText);
            }
            if (holder != null)
            {
                string computer = _manager.MachineName;
                ServerNotices.Post(() => holder._workspace.ReleaseWorkspace(computer));
            }
            return ConfigStatus.OK;
        }

        public ConfigStatus UnlockWorkspace()
        {
            _manager.Session.EnsureConnected();
            lock (Server.SyncRoot)
            {
                XmlDocument document = Load();
                XmlElement element = Find(document, true);
                ConfigStatus status = CheckLockedByCaller(element);
                if (status == ConfigStatus.OK)
                {
                    element.SetAttribute("lockedComputer", string.Empty);
                    element.SetAttribute("lockedDate", string.Empty);
                    Save(document);
                }
                return status;
            }
        }

        /// <summary>
        /// Stores the item's XmlBlob while the caller's computer holds the lock, and gives back the
        /// stored item.
        /// </summary>
        public ConfigStatus SaveWorkspaceItem(ref WorkspaceItem workspaceItem)
        {
            _manager.Session.EnsureConnected();
            lock (Server.SyncRoot)
            {
                XmlDocument document = Load();
                XmlElement element = Find(document, true);
                ConfigStatus status = CheckLockedByCaller(element);
                if (status == ConfigStatus.OK)
                {
                    element.InnerText = workspaceItem.XmlBlob ?? string.Empty;
                    Save(document);
                    workspaceItem = new WorkspaceItem(element.InnerText);
                }
                return status;
            }
        }

        private ConfigStatus CheckLockedByCaller(XmlElement element)
        {
            string lockedComputer = element.GetAttribute("lockedComputer");
            if (lockedComputer.Length == 0)
            {
                return ConfigStatus.FlowNotLocked;
            }
            return IsCaller(lockedComputer) ? ConfigStatus.OK : ConfigStatus.FlowAlreadyLocked;
        }

        private bool IsCaller(string computer)
        {
            return String.Equals(computer, _manager.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The connected, watching client of this process that holds the user's lock on a computer.
        /// </summary>
        private Workspaces FindHolder(string computer)
        {
            lock (Instances)
            {
                return Instances.FirstOrDefault(w => w != this && w._isWatching && w._workspace != null && w._type == _type
                    && String.Equals(w._manager.UserId, _manager.UserId, StringComparison.OrdinalIgnoreCase)
                    && String.Equals(w._manager.MachineName, computer, StringComparison.OrdinalIgnoreCase)
                    && w._manager.Session.ConnectionState == ConnectionState.Up);
            }
        }

        private static XmlDocument Load()
        {
            XmlDocument document = Server.LoadXml(FileName);
            if (document == null)
            {
                document = new XmlDocument();
                document.AppendChild(document.CreateElement("workspaces"));
            }
            return document;
        }

        private static void Save(XmlDocument document)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                document.Save(stream);
                Server.WriteFile(stream.ToArray(), FileName);
            }
        }

        /// <summary>
        /// The user's workspace element; a new one (added to the document only when asked) if none.
        /// </summary>
        private XmlElement Find(XmlDocument document, bool add)
        {
            XmlElement element = document.DocumentElement.SelectNodes("workspace").Cast<XmlElement>().FirstOrDefault(w =>
                w.GetAttribute("type") == _type.ToString() && String.Equals(w.GetAttribute("user"), _manager.UserId, StringComparison.OrdinalIgnoreCase));
            if (element == null)
            {
                element = document.CreateElement("workspace");
                element.SetAttribute("type", _type.ToString());
                element.SetAttribute("user", _manager.UserId);
                if (add)
                {
                    document.DocumentElement.AppendChild(element);
                }
            }
            return element;
        }
    }
}
