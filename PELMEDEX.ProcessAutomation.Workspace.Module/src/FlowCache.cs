/*
 * Keeps an in-memory copy of the flow catalog's items, grouped by category and then by id, and
 * keeps it current from the catalog's change notices. Load starts the catalog watch, subscribes to
 * its change event and fills the dictionaries from a full fetch; UnLoad stops the watch,
 * unsubscribes and empties them. The lookups read only the local dictionaries, except the version
 * check, which asks the catalog directly. Every read and update takes a lock on the outer
 * dictionary, and each change notice is applied to the cache before it is passed on to this
 * class's own subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// This classs wraps the flow catalog.
    /// It maintains a local cache of all the flows.
    /// </summary>
    internal class FlowCache : PELMEDEX.ProcessAutomation.Interface.IFlowCache
    {
        #region Public Events

        /// <summary>
        /// Raised after a catalog change notice has been applied to the cache, with the catalog's
        /// sender and arguments passed through unchanged.
        /// </summary>
        public event EventHandler<WatchedObjectEventArgs<FlowItem, FlowItemProperty>> FlowItemChanged;

        #endregion

        #region Private Data
        private FlowCatalog _FlowCatalog;
        private ProcessAutomationService _PAS;

        /// <summary>
        /// Outer key is the category and inner key is the flow item id; the outer dictionary also
        /// serves as the lock object for both levels.
        /// </summary>
        private readonly Dictionary<FlowItemCategory, Dictionary<string, FlowItem>> _FlowItemDict = new Dictionary<FlowItemCategory, Dictionary<string, FlowItem>>();

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the catalog over the session's config layer instance; nothing is fetched or
        /// watched until Load runs.
        /// </summary>
        public FlowCache(IceLib.Connection.Session session, ProcessAutomationService pas)
        {
            _PAS = pas;
            _FlowCatalog = new FlowCatalog(ConfigLayerManager.GetInstance(session));
        }
        #endregion

        #region Public Properties

        public FlowCatalog FlowCatalog
        {
            get { return _FlowCatalog; }
        }

        #endregion

        #region Public Methods

        public void Load()
        {
            lock (_FlowItemDict)
            {
                // Check to see if we are already loaded
                if (_FlowCatalog.IsWatching())
                    return;

                // Start watching for updates
                _FlowCatalog.StartWatching();
                // Subscribing before the fetch means a change that arrives during the fetch is not
                // lost; its handler waits on this lock until the fill below is done.
                _FlowCatalog.FlowItemChanged += OnFlowItemChanged;

                // Populate the cache with the flows from the flow catalog. A failed fetch stops
                // the watch again, so the next Load tries again.
                GetFlowItemListResults flowItems;
                try
                {
                    flowItems = _FlowCatalog.GetFlowItemList();
                }
                catch
                {
                    UnLoad();
                    // A bare throw keeps the original exception and stack trace once the watch has
                    // been undone.
                    throw;
                }

                // Fill our local cache.
                _FlowItemDict.Clear();

                // Every enum value gets an inner dictionary, even with no items, so after a
                // successful Load each category key exists; Dictionary.Add throws if an id appears
                // twice in one category.
                foreach (FlowItemCategory category in Enum.GetValues(typeof(FlowItemCategory)))
                {
                        _FlowItemDict.Add(category, new Dictionary<string, FlowItem>());
                        ReadOnlyCollection<FlowItem> flowItemList = flowItems.GetFlowItems(category);
                        foreach (FlowItem flowItem in flowItemList)
                        {
                            _FlowItemDict[category].Add(flowItem.Id, flowItem);
                        }
                }
            }
        }

        /// <summary>
        /// Can be called whether or not Load ran, because the watch and handler are only removed
        /// while the catalog is watching. Load's catch calls it while already holding this lock,
        /// and C# locks are reentrant, so it does not block.
        /// </summary>
        public void UnLoad()
        {
            lock (_FlowItemDict)
            {
                if (_FlowCatalog.IsWatching())
                {
                    _FlowCatalog.StopWatching();
                    _FlowCatalog.FlowItemChanged -= OnFlowItemChanged;
                }

                _FlowItemDict.Clear();
            }
        }

        public bool AreTemplatesSupported
        {
            get
            {
                return _FlowCatalog.AreTemplatesSupported;
            }
        }

        /// <summary>
        /// Returns null when the category has no entry or the id is missing. Deleted items are
        /// returned here, unlike in the name lookups.
        /// </summary>
        public FlowItem GetFlowItemById(FlowItemCategory category, string Id)
        {
            lock (_FlowItemDict)
            {
                if (_FlowItemDict.ContainsKey(category))
                {
                    FlowItem flowItem;
                    _FlowItemDict[category].TryGetValue(Id, out flowItem);
                    return flowItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans the category linearly, skips deleted items and compares display names
        /// case-insensitively in the invariant culture; the first match in dictionary order wins.
        /// </summary>
        public FlowItem GetFlowItemByName(FlowItemCategory category, string name)
        {
            lock (_FlowItemDict)
            {
                if (_FlowItemDict.ContainsKey(category))
                {
                    foreach (FlowItem flowItem in _FlowItemDict[category].Values)
                    {
                        if (!flowItem.IsDeleted && String.Compare(flowItem.DisplayName, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            return flowItem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Bypasses the cache and asks the catalog for this one version, leaving out flow XML,
        /// inputs/outputs and events so that only the status comes back. Only ConfigStatus.Success
        /// counts as existing.
        /// </summary>
        public bool DoesFlowItemExistByVersion(VersionKey versionKey)
        {
            GetVersionedFlowItemsRequest request = new GetVersionedFlowItemsRequest();
            VersionedFlowItemInfo info = new VersionedFlowItemInfo(versionKey);
            info.IncludeFlowXml = false;
            info.IncludeInputsOutputs = false;
            info.IncludeEvents = false;
            request.Add(info);
            GetVersionedFlowItemsResults result = _FlowCatalog.GetVersionedFlowItems(request);

            if (result.GetResult(versionKey).Status == ConfigStatus.Success)
                return true;

            return false;
        }

        /// <summary>
        /// Uses the same name match as GetFlowItemByName, but indexes the category directly, so
        /// Load must already have created its entry, or a KeyNotFoundException follows.
        /// </summary>
        public bool DoesFlowItemExistWithName(FlowItemCategory category, string name)
        {
            lock (_FlowItemDict)
            {
                foreach (KeyValuePair<string, FlowItem> kvp in _FlowItemDict[category])
                {
                    if (!kvp.Value.IsDeleted &&
                        String.Compare(kvp.Value.DisplayName, name, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns a new read-only list of the non-deleted items, so later cache updates do not
        /// change a list already handed out; an unknown category gives an empty list.
        /// </summary>
        public ReadOnlyCollection<FlowItem> GetAllFlowItemsByCategory(FlowItemCategory category)
        {
            lock (_FlowItemDict)
            {
                Collection<FlowItem> flowItems = new Collection<FlowItem>();

                if (_FlowItemDict.ContainsKey(category))
                {
                    foreach (FlowItem flowItem in _FlowItemDict[category].Values)
                    {
                        if (!flowItem.IsDeleted)
                        {
                            flowItems.Add(flowItem);
                        }
                    }
                    return new ReadOnlyCollection<FlowItem>(flowItems);
                }
            }
            return new ReadOnlyCollection<FlowItem>(new Collection<FlowItem>());
        }

        /// <summary>
        /// An item counts here only if it is not deleted and has a checked-in or a published
        /// version.
        /// </summary>
        public ReadOnlyCollection<FlowItem> GetPublicallyVisibleFlowItemsByCategory(FlowItemCategory category)
        {
            lock (_FlowItemDict)
            {
                Collection<FlowItem> flowItems = new Collection<FlowItem>();

                if (_FlowItemDict.ContainsKey(category))
                {
                    foreach (FlowItem flowItem in _FlowItemDict[category].Values)
                    {
                        if (flowItem.CheckedInVersion != null ||
                            flowItem.PublishedVersion != null)
                        {
                            if (!flowItem.IsDeleted)
                            {
                                flowItems.Add(flowItem);
                            }
                        }
                    }
                    return new ReadOnlyCollection<FlowItem>(flowItems);
                }
            }
            return new ReadOnlyCollection<FlowItem>(new Collection<FlowItem>());
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Applies removals, then additions, then changes, taking the lock separately for each
        /// item. An id that is both removed and added in one notice stays cached. Subscribers are
        /// notified only after all three lists are applied.
        /// </summary>
        private void OnFlowItemChanged(object sender, WatchedObjectEventArgs<FlowItem, FlowItemProperty> args)
        {
            foreach (FlowItem flowItem in args.Removed)
            {
                lock (_FlowItemDict)
                {
                    if (_FlowItemDict.ContainsKey(flowItem.Category))
                    {
                        // Remove returns false for an id that is not cached; that case is only
                        // traced.
                        if (!_FlowItemDict[flowItem.Category].Remove(flowItem.Id))
                        {
                            TraceTopics.Workspace.error("Couldn't remove flow item {}", flowItem.ToString());
                        }
                        else
                        {
                            TraceTopics.Workspace.note("Removed flow item from cache {}", flowItem.ToString());
                        }
                    }
                    else
                    {
                        TraceTopics.Workspace.error("Couldn't remove flow item because the category {} doesn't exist in our cache.", flowItem.Category);
                    }
                }
            }

            foreach (FlowItem flowItem in args.Added)
            {
                lock (_FlowItemDict)
                {
                    // A category missing from the cache is created, so the added item is kept.
                    if (!_FlowItemDict.ContainsKey(flowItem.Category))
                    {
                        _FlowItemDict.Add(flowItem.Category, new Dictionary<string, FlowItem>());
                    }

                    // An id already cached, e.g. fetched by a Load that ran while the notice was
                    // on its way, is replaced.
                    _FlowItemDict[flowItem.Category][flowItem.Id] = flowItem;
                }
                TraceTopics.Workspace.note("Added flow item {}", flowItem.ToString());
            }

            foreach (FlowItem flowItem in args.Changed)
            {
                lock (_FlowItemDict)
                {
                    if (!_FlowItemDict.ContainsKey(flowItem.Category))
                    {
                        TraceTopics.Workspace.warning("Adding category {} because it doesn't exist in our cache, but it should have already existed.", flowItem.Category);
                        _FlowItemDict.Add(flowItem.Category, new Dictionary<string, FlowItem>());
                    }

                    // An unknown id is still stored, so the item ends up cached either way; only
                    // the trace differs.
                    if (_FlowItemDict[flowItem.Category].ContainsKey(flowItem.Id))
                    {
                        _FlowItemDict[flowItem.Category][flowItem.Id] = flowItem; // Replace with new version.
                        TraceTopics.Workspace.note("Changed flow item {}", flowItem.ToString());
                    }
                    else
                    {
                        // Add new, even though it should have already have been there.
                        _FlowItemDict[flowItem.Category].Add(flowItem.Id, flowItem); 
                        TraceTopics.Workspace.warning("Added flow item {}, but it should have already existed because this is a change notification.", flowItem.ToString());
                    }
                }
            }

            if (FlowItemChanged != null)
            {
                FlowItemChanged(sender, args);
            }
        }
        #endregion
    }
}
