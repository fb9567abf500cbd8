// Stand-in for the configuration layer's requests to the flow catalogue of the stand-in server and their
// results (see FlowCatalog.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PELMEDEX.ProcessAutomation.ConfigLayer
{
    /// <summary>
    /// A request of one operation on each of several flow items.
    /// </summary>
    public abstract class FlowItemsRequest<TOperation>
    {
        internal readonly List<Tuple<FlowItemCategory, string, TOperation>> Entries = new List<Tuple<FlowItemCategory, string, TOperation>>();

        public void AddFlowItem(FlowItemCategory category, string id, TOperation operation)
        {
            Entries.Add(Tuple.Create(category, id, operation));
        }
    }

    public class SaveFlowItemsRequest : FlowItemsRequest<UpdatableFlowItemData>
    {
        /// <summary>
        /// True when the blobs are packages, false when they are plain flow XML.
        /// </summary>
        public bool CompressedBlob { get; set; }
    }

    public class DeleteFlowItemsRequest : FlowItemsRequest<DeleteOperation>
    {
    }

    public class CheckInFlowItemsRequest : FlowItemsRequest<CheckInOperation>
    {
    }

    public class LockFlowItemsRequest : FlowItemsRequest<LockOperation>
    {
    }

    public class PublishFlowItemsRequest : FlowItemsRequest<PublishOperation>
    {
    }

    /// <summary>
    /// The outcome for one flow item: the status, and the item as it is on the server afterwards.
    /// </summary>
    public class SaveOperationResult
    {
        internal SaveOperationResult(ConfigStatus status, FlowItem item)
        {
            Status = status;
            Item = item;
        }

        public ConfigStatus Status { get; private set; }

        public FlowItem Item { get; private set; }

        public Version SavedVersion
        {
            get { return Item == null ? null : Item.SavedVersion; }
        }
    }

    /// <summary>
    /// The outcomes of a request, by flow item id.
    /// </summary>
    public abstract class FlowItemsResults
    {
        private readonly Dictionary<string, SaveOperationResult> _results = new Dictionary<string, SaveOperationResult>();

        internal void Add(string id, SaveOperationResult result)
        {
            _results[id] = result;
        }

        /// <summary>
        /// Null for an id that was not in the request.
        /// </summary>
        public SaveOperationResult GetResultStatus(string id)
        {
            SaveOperationResult result;
            _results.TryGetValue(id, out result);
            return result;
        }
    }

    public class SaveFlowItemsResults : FlowItemsResults
    {
        internal SaveFlowItemsResults()
        {
        }
    }

    public class DeleteFlowItemsResults : FlowItemsResults
    {
        internal DeleteFlowItemsResults()
        {
        }
    }

    public class CheckInFlowItemsResults : FlowItemsResults
    {
        internal CheckInFlowItemsResults()
        {
        }
    }

    public class LockFlowItemsResults : FlowItemsResults
    {
        internal LockFlowItemsResults()
        {
        }
    }

    public class PublishFlowItemsResults : FlowItemsResults
    {
        internal PublishFlowItemsResults()
        {
        }
    }

    /// <summary>
    /// Every flow item of the catalogue, deleted ones included.
    /// </summary>
    public class GetFlowItemListResults
    {
        private readonly List<FlowItem> _items;

        internal GetFlowItemListResults(List<FlowItem> items)
        {
            _items = items;
        }

        public ReadOnlyCollection<FlowItem> GetFlowItems(FlowItemCategory category)
        {
            return _items.Where(item => item.Category == category).ToList().AsReadOnly();
        }
    }

    /// <summary>
    /// One version of a flow item to fetch, and what to fetch with it (by default everything).
    /// </summary>
    public class VersionedFlowItemInfo
    {
        public VersionedFlowItemInfo(VersionKey key)
            : this(key, true, true, true, true)
        {
        }

        public VersionedFlowItemInfo(VersionKey key, bool includeFlowXml, bool includeInputsOutputs, bool includeEvents, bool includeImage)
        {
            Key = key;
            IncludeFlowXml = includeFlowXml;
            IncludeInputsOutputs = includeInputsOutputs;
            IncludeEvents = includeEvents;
            IncludeImage = includeImage;
        }

        internal VersionKey Key { get; private set; }

        public bool IncludeFlowXml { get; set; }

        public bool IncludeInputsOutputs { get; set; }

        public bool IncludeEvents { get; set; }

        public bool IncludeImage { get; set; }
    }

    public class GetVersionedFlowItemsRequest
    {
        internal readonly List<VersionedFlowItemInfo> Infos = new List<VersionedFlowItemInfo>();

        public void Add(VersionedFlowItemInfo info)
        {
            Infos.Add(info);
        }
    }

    public class VersionedFlowItemResult
    {
        internal VersionedFlowItemResult(ConfigStatus status, FlowItem item)
        {
            Status = status;
            Item = item;
        }

        public ConfigStatus Status { get; private set; }

        /// <summary>
        /// Null unless the status is a success.
        /// </summary>
        public FlowItem Item { get; private set; }
    }

    /// <summary>
    /// The fetched versions, by key, in the order the server gave them.
    /// </summary>
    public class GetVersionedFlowItemsResults
    {
        private readonly List<VersionKey> _keys = new List<VersionKey>();
        private readonly Dictionary<VersionKey, VersionedFlowItemResult> _results = new Dictionary<VersionKey, VersionedFlowItemResult>();

        internal void Add(VersionKey key, ConfigStatus status, FlowItem item)
        {
            if (!_results.ContainsKey(key))
            {
                _keys.Add(key);
            }
            _results[key] = new VersionedFlowItemResult(status, item);
        }

        /// <summary>
        /// Null for a key that is not among the results.
        /// </summary>
        public VersionedFlowItemResult GetResult(VersionKey key)
        {
            VersionedFlowItemResult result;
            _results.TryGetValue(key, out result);
            return result;
        }

        public void DeleteKey(VersionKey key)
        {
            _keys.Remove(key);
            _results.Remove(key);
        }

        public ReadOnlyCollection<VersionKey> GetKeys()
        {
            return _keys.AsReadOnly();
        }
    }
}
