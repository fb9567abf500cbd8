// Stand-in for the configuration layer's flow catalogue: a client's view of the flows and templates that
// the stand-in server keeps (CatalogStore.cs), with saved, checked-in and published versions, locks by
// user and machine, delete and undelete, and change notices.
//
// Versions: a checked-in version is N.0.0.0. Locking a flow makes its saved (working) version
// (N+1).0.0.0 from the latest checked-in (else published) version N, as a copy of it; a flow created by
// its first save starts with saved version 1.0.0.0, locked to the saver. Saves rewrite the saved version
// under the same number; a check-in turns it into the checked-in version and releases the lock; a publish
// makes the checked-in version the published one and active. Unlock-and-discard and delete drop the
// saved version and the lock.
//
// Change notices go to every watching catalogue in the process whose session is up (the sender's own
// included), always on one background thread, in the order the changes were made.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Xml;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.StandIn;

namespace PELMEDEX.ProcessAutomation.ConfigLayer
{
    public class FlowCatalog
    {
        private delegate ConfigStatus Operation<TOperation>(CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, TOperation operation, List<FlowItemProperty> changes);

        private static readonly List<FlowCatalog> Watchers = new List<FlowCatalog>();

        private readonly ConfigLayerManager _manager;

        public FlowCatalog(ConfigLayerManager manager)
        {
            _manager = manager;
        }

        public event EventHandler<WatchedObjectEventArgs<FlowItem, FlowItemProperty>> FlowItemChanged;

        public bool AreTemplatesSupported
        {
            get { return Setting("templatesSupported"); }
        }

        #region Watching

        public bool IsWatching()
        {
            lock (Watchers)
            {
                return Watchers.Contains(this);
            }
        }

        public void StartWatching()
        {
            _manager.Session.EnsureConnected();
            lock (Watchers)
            {
                if (!Watchers.Contains(this))
                {
                    Watchers.Add(this);
                }
            }
        }

        public void StopWatching()
        {
            lock (Watchers)
            {
                Watchers.Remove(this);
            }
        }

        private static void Notify(WatchedObjectEventArgs<FlowItem, FlowItemProperty> args)
        {
            FlowCatalog[] watchers;
            lock (Watchers)
            {
                watchers = Watchers.ToArray();
            }
            ServerNotices.Post(delegate
            {
                foreach (FlowCatalog watcher in watchers)
                {
                    EventHandler<WatchedObjectEventArgs<FlowItem, FlowItemProperty>> handler = watcher.FlowItemChanged;
                    if (handler != null && watcher.IsWatching() && watcher._manager.Session.ConnectionState == ConnectionState.Up)
                    {
                        try
                        {
                            handler(watcher, args);
                        }
                        catch (Exception ex)
                        {
                            ConfigLayerTrace.Topic.exception(ex, "A handler of a flow item change notice failed");
                        }
                    }
                }
            });
        }

        #endregion

        #region Queries

        public GetFlowItemListResults GetFlowItemList()
        {
            _manager.Session.EnsureConnected();
            List<FlowItem> items = new List<FlowItem>();
            lock (Server.SyncRoot)
            {
                CatalogStore store = CatalogStore.Open();
                foreach (XmlElement item in store.Items)
                {
                    items.Add(store.ToFlowItem(item));
                }
            }
            return new GetFlowItemListResults(items);
        }

        /// <summary>
        /// Fetches the versions asked for; a key without a version (null or 0.0) means the latest one.
        /// </summary>
        public GetVersionedFlowItemsResults GetVersionedFlowItems(GetVersionedFlowItemsRequest request)
        {
            return Query(request, false);
        }

        /// <summary>
        /// As GetVersionedFlowItems, but a key without a version gives the latest version under that key
        /// and every stored version under its own key.
        /// </summary>
        public GetVersionedFlowItemsResults GetMultipleVersionedFlowItems(GetVersionedFlowItemsRequest request)
        {
            return Query(request, true);
        }

        private GetVersionedFlowItemsResults Query(GetVersionedFlowItemsRequest request, bool allVersions)
        {
            _manager.Session.EnsureConnected();
            GetVersionedFlowItemsResults results = new GetVersionedFlowItemsResults();
            lock (Server.SyncRoot)
            {
                CatalogStore store = CatalogStore.Open();
                foreach (VersionedFlowItemInfo info in request.Infos)
                {
                    VersionKey key = info.Key;
                    XmlElement item = store.Find(key.Category, key.Id);
                    if (item == null)
                    {
                        results.Add(key, ConfigStatus.ResultNotFound, null);
                        continue;
                    }
                    bool unversioned = key.Version == null || key.Version == new Version();
                    Version version = unversioned ? LatestVersion(item) : key.Version;
                    if (version == null || !store.HasVersion(item, version))
                    {
                        results.Add(key, ConfigStatus.VersionNotFound, null);
                        continue;
                    }
                    results.Add(key, ConfigStatus.Success, store.ToFlowItem(item, version, info));
                    if (allVersions && unversioned)
                    {
                        foreach (Version stored in store.Versions(item))
                        {
                            results.Add(new VersionKey(key.Category, key.Id, stored), ConfigStatus.Success, store.ToFlowItem(item, stored, info));
                        }
                    }
                }
            }
            return results;
        }

        private bool Setting(string name)
        {
            _manager.Session.EnsureConnected();
            lock (Server.SyncRoot)
            {
                return CatalogStore.Open().Setting(name);
            }
        }

        private static Version LatestVersion(XmlElement item)
        {
            return CatalogStore.GetVersion(item, "saved") ?? CatalogStore.GetVersion(item, "checkedIn") ?? CatalogStore.GetVersion(item, "published");
        }

        #endregion

        #region Changes

        /// <summary>
        /// Saves flow content into the saved version of each item (creating the item, locked to the
        /// caller, when it does not exist), or, for a null Blob, updates only the assigned data.
        /// </summary>
        public SaveFlowItemsResults SaveFlowItems(SaveFlowItemsRequest request)
        {
            if (request.CompressedBlob && !Setting("compressedBlobsSupported"))
            {
                throw new ServerOperationNotSupportedException("The server does not take compressed flow blobs.");
            }
            return Apply(request, new SaveFlowItemsResults(),
                (CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, UpdatableFlowItemData data, List<FlowItemProperty> changes) =>
                    Save(store, ref item, category, id, data, request.CompressedBlob, changes));
        }

        public DeleteFlowItemsResults DeleteFlowItems(DeleteFlowItemsRequest request)
        {
            return Apply(request, new DeleteFlowItemsResults(), Delete);
        }

        public CheckInFlowItemsResults CheckInFlowItems(CheckInFlowItemsRequest request)
        {
            return Apply(request, new CheckInFlowItemsResults(), CheckIn);
        }

        public LockFlowItemsResults LockFlowItems(LockFlowItemsRequest request)
        {
            return Apply(request, new LockFlowItemsResults(), Lock);
        }

        public PublishFlowItemsResults PublishFlowItems(PublishFlowItemsRequest request)
        {
            return Apply(request, new PublishFlowItemsResults(), Publish);
        }

        /// <summary>
        /// Runs an operation on each item of a request, stores the catalogue and sends one change notice
        /// for what changed.
        /// </summary>
        private TResults Apply<TOperation, TResults>(FlowItemsRequest<TOperation> request, TResults results, Operation<TOperation> operation)
            where TResults : FlowItemsResults
        {
            _manager.Session.EnsureConnected();
            List<FlowItem> added = new List<FlowItem>();
            List<FlowItem> changed = new List<FlowItem>();
            List<FlowItem> removed = new List<FlowItem>();
            Dictionary<FlowItem, ReadOnlyCollection<FlowItemProperty>> properties = new Dictionary<FlowItem, ReadOnlyCollection<FlowItemProperty>>();
            lock (Server.SyncRoot)
            {
                CatalogStore store = CatalogStore.Open();
                foreach (Tuple<FlowItemCategory, string, TOperation> entry in request.Entries)
                {
                    XmlElement item = store.Find(entry.Item1, entry.Item2);
                    FlowItem before = item == null ? null : store.ToFlowItem(item);
                    List<FlowItemProperty> changes = new List<FlowItemProperty>();
                    ConfigStatus status = store.IsReadOnlyUser(_manager.UserId)
                        ? ConfigStatus.AuthorizationFailed
                        : operation(store, ref item, entry.Item1, entry.Item2, entry.Item3, changes);
                    if (item == null && before != null)
                    {
                        before.IsDeleted = true;
                        before.LastChangedUser = _manager.UserId;
                        before.LastChangedComputer = _manager.MachineName;
                        removed.Add(before);
                        properties[before] = new ReadOnlyCollection<FlowItemProperty>(new[] { FlowItemProperty.IsDeleted });
                    }
                    else if (item != null)
                    {
                        foreach (FlowItemProperty property in FlowItem.Diff(before ?? new FlowItem(), store.ToFlowItem(item)))
                        {
                            if (!changes.Contains(property))
                            {
                                changes.Add(property);
                            }
                        }
                        if (changes.Count > 0)
                        {
                            item.SetAttribute("lastChangedUser", _manager.UserId);
                            item.SetAttribute("lastChangedComputer", _manager.MachineName);
                            FlowItem notice = store.ToFlowItem(item);
                            (before == null ? added : changed).Add(notice);
                            properties[notice] = changes.AsReadOnly();
                        }
                    }
                    results.Add(entry.Item2, new SaveOperationResult(status, item == null ? null : store.ToFlowItem(item)));
                }
                if (properties.Count > 0)
                {
                    store.Save();
                }
            }
            if (properties.Count > 0)
            {
                Notify(new WatchedObjectEventArgs<FlowItem, FlowItemProperty>(added, changed, removed, properties));
            }
            return results;
        }

        private ConfigStatus Save(CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, UpdatableFlowItemData data, bool compressed, List<FlowItemProperty> changes)
        {
            if (data.Blob == null)
            {
                if (item == null)
                {
                    return ConfigStatus.ResultNotFound;
                }
                ApplyData(store, item, data);
                return ConfigStatus.Success;
            }
            if (!IsValidBlob(data.Blob, compressed))
            {
                return ConfigStatus.FlowXmlInvalid;
            }
            if (item == null)
            {
                item = store.Create(category, id);
                CatalogStore.SetLock(item, _manager.UserId, _manager.MachineName);
            }
            else
            {
                ConfigStatus status = CheckExists(item);
                if (status == ConfigStatus.Success)
                {
                    status = CheckLockedByCaller(item);
                }
                if (status != ConfigStatus.Success)
                {
                    return status;
                }
            }
            Version saved = CatalogStore.GetVersion(item, "saved") ?? NextSavedVersion(item);
            CatalogStore.SetVersion(item, "saved", saved);
            store.WriteVersion(item, saved, data);
            ApplyData(store, item, data);
            changes.Add(FlowItemProperty.SavedVersion);
            return ConfigStatus.Success;
        }

        private ConfigStatus Delete(CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, DeleteOperation operation, List<FlowItemProperty> changes)
        {
            if (item == null)
            {
                return ConfigStatus.ResultNotFound;
            }
            bool deleted = CatalogStore.Flag(item, "deleted");
            switch (operation)
            {
                case DeleteOperation.Delete:
                    if (deleted)
                    {
                        return ConfigStatus.FlowAlreadyDeleted;
                    }
                    Discard(store, item);
                    CatalogStore.SetFlag(item, "deleted", true);
                    return ConfigStatus.Success;
                case DeleteOperation.UnDelete:
                    if (!deleted)
                    {
                        return ConfigStatus.FlowCannotUndelete;
                    }
                    CatalogStore.SetFlag(item, "deleted", false);
                    return ConfigStatus.Success;
                default:
                    store.Remove(item);
                    item = null;
                    return ConfigStatus.Success;
            }
        }

        private ConfigStatus CheckIn(CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, CheckInOperation operation, List<FlowItemProperty> changes)
        {
            ConfigStatus status = CheckExists(item);
            if (status == ConfigStatus.Success)
            {
                status = CheckLockedByCaller(item);
            }
            if (status != ConfigStatus.Success)
            {
                return status;
            }
            Version saved = CatalogStore.GetVersion(item, "saved");
            if (saved == null)
            {
                return ConfigStatus.VersionNotFound;
            }
            CatalogStore.SetVersion(item, "checkedIn", saved);
            CatalogStore.SetVersion(item, "saved", null);
            CatalogStore.SetLock(item, string.Empty, string.Empty);
            return ConfigStatus.Success;
        }

        /// <summary>
        /// Lock: gives the caller the lock and a saved version; refused while another user or machine
        /// holds it. UnlockAndDiscard: drops anyone's lock and the saved version.
        /// </summary>
        private ConfigStatus Lock(CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, LockOperation operation, List<FlowItemProperty> changes)
        {
            ConfigStatus status = CheckExists(item);
            if (status != ConfigStatus.Success)
            {
                return status;
            }
            if (operation == LockOperation.UnlockAndDiscard)
            {
                if (item.GetAttribute("lockedUser").Length == 0)
                {
                    return ConfigStatus.FlowNotLocked;
                }
                Discard(store, item);
                changes.Add(FlowItemProperty.LockedSavedVersion);
                return ConfigStatus.Success;
            }
            if (item.GetAttribute("lockedUser").Length > 0)
            {
                return CheckLockedByCaller(item);
            }
            if (CatalogStore.GetVersion(item, "saved") == null)
            {
                Version basis = CatalogStore.GetVersion(item, "checkedIn") ?? CatalogStore.GetVersion(item, "published");
                if (basis == null)
                {
                    return ConfigStatus.NoSavedVersionToLock;
                }
                Version saved = NextSavedVersion(item);
                store.CopyVersion(item, basis, saved);
                CatalogStore.SetVersion(item, "saved", saved);
            }
            CatalogStore.SetLock(item, _manager.UserId, _manager.MachineName);
            changes.Add(FlowItemProperty.LockedSavedVersion);
            return ConfigStatus.Success;
        }

        private ConfigStatus Publish(CatalogStore store, ref XmlElement item, FlowItemCategory category, string id, PublishOperation operation, List<FlowItemProperty> changes)
        {
            ConfigStatus status = CheckExists(item);
            if (status != ConfigStatus.Success)
            {
                return status;
            }
            Version checkedIn = CatalogStore.GetVersion(item, "checkedIn");
            if (checkedIn == null)
            {
                return ConfigStatus.VersionNotFound;
            }
            CatalogStore.SetVersion(item, "published", checkedIn);
            CatalogStore.SetFlag(item, "publishedActive", true);
            return ConfigStatus.Success;
        }

        private static ConfigStatus CheckExists(XmlElement item)
        {
            if (item == null)
            {
                return ConfigStatus.ResultNotFound;
            }
            return CatalogStore.Flag(item, "deleted") ? ConfigStatus.FlowAlreadyDeleted : ConfigStatus.Success;
        }

        private ConfigStatus CheckLockedByCaller(XmlElement item)
        {
            if (item.GetAttribute("lockedUser").Length == 0)
            {
                return ConfigStatus.FlowNotLocked;
            }
            bool byCaller = String.Equals(item.GetAttribute("lockedUser"), _manager.UserId, StringComparison.OrdinalIgnoreCase)
                && String.Equals(item.GetAttribute("lockedComputer"), _manager.MachineName, StringComparison.OrdinalIgnoreCase);
            return byCaller ? ConfigStatus.Success : ConfigStatus.FlowAlreadyLocked;
        }

        /// <summary>
        /// The saved version a lock gives: one above the checked-in (else published) version.
        /// </summary>
        private static Version NextSavedVersion(XmlElement item)
        {
            Version basis = CatalogStore.GetVersion(item, "checkedIn") ?? CatalogStore.GetVersion(item, "published");
            return new Version((basis == null ? 0 : basis.Major) + 1, 0, 0, 0);
        }

        private static void Discard(CatalogStore store, XmlElement item)
        {
            Version saved = CatalogStore.GetVersion(item, "saved");
            if (saved != null)
            {
                store.DropVersion(item, saved);
                CatalogStore.SetVersion(item, "saved", null);
            }
            CatalogStore.SetLock(item, string.Empty, string.Empty);
        }

        private static void ApplyData(CatalogStore store, XmlElement item, UpdatableFlowItemData data)
        {
            if (data.IsAssigned("DisplayName"))
            {
                item.SetAttribute("name", data.DisplayName ?? string.Empty);
            }
            if (data.IsAssigned("Description"))
            {
                item.SetAttribute("description", data.Description ?? string.Empty);
            }
            if (data.IsAssigned("Image"))
            {
                store.SetImage(item, data.Image);
            }
            if (data.IsAssigned("IsSystem"))
            {
                CatalogStore.SetFlag(item, "system", data.IsSystem);
            }
            if (data.IsAssigned("IsTemplate"))
            {
                CatalogStore.SetFlag(item, "template", data.IsTemplate);
            }
            if (data.IsAssigned("PublishedActive"))
            {
                CatalogStore.SetFlag(item, "publishedActive", data.PublishedActive);
            }
        }

        /// <summary>
        /// A package blob must be a zip archive, a plain one well-formed XML.
        /// </summary>
        private static bool IsValidBlob(byte[] blob, bool compressed)
        {
            if (compressed)
            {
                return blob.Length > 4 && blob[0] == 'P' && blob[1] == 'K' && blob[2] == 3 && blob[3] == 4;
            }
            try
            {
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(blob))
                {
                    new XmlDocument().Load(stream);
                }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// The one background thread on which the server's calls to its clients (change notices, workspace
    /// releases) arrive, in the order they were posted.
    /// </summary>
    internal static class ServerNotices
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        static ServerNotices()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "Stand-in server notices";
            thread.Start();
        }

        internal static void Post(Action notice)
        {
            Queue.Add(notice);
        }

        private static void Run()
        {
            foreach (Action notice in Queue.GetConsumingEnumerable())
            {
                try
                {
                    notice();
                }
                catch (Exception ex)
                {
                    ConfigLayerTrace.Topic.exception(ex, "A server notice failed");
                }
            }
        }
    }
}
