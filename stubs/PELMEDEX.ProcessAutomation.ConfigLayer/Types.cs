// Stand-in for the configuration layer's small types: the status codes, categories, operations and keys
// that requests to the stand-in server (PELMEDEX.IceLib.StandIn.Server) use, the change notice of a
// watched catalogue, and the per-session manager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using PELMEDEX.IceLib.Connection;

namespace PELMEDEX.ProcessAutomation.ConfigLayer
{
    /// <summary>
    /// The result of a server operation. OK, Ok, Success and Successful are one value.
    /// </summary>
    public enum ConfigStatus
    {
        OK = 0,
        Ok = OK,
        Success = OK,
        Successful = OK,
        Failure,
        UnspecifiedError,
        AuthorizationFailed,
        FlowAlreadyDeleted,
        FlowAlreadyLocked,
        FlowCannotUndelete,
        FlowNotLocked,
        FlowXmlInvalid,
        NoSavedVersionToLock,
        ResultNotFound,
        VersionNotFound
    }

    public enum FlowItemCategory
    {
        None,
        Public,
        Template,
        Flow
    }

    /// <summary>
    /// What changed on a flow item in a change notice.
    /// </summary>
    public enum FlowItemProperty
    {
        DisplayName,
        Description,
        Image,
        IsSystem,
        IsDeleted,
        LockedUser,
        LockedComputer,
        /// <summary>The saved version or its content changed.</summary>
        SavedVersion,
        /// <summary>A lock made or discarded the saved version.</summary>
        LockedSavedVersion,
        CheckedInVersion,
        PublishedVersion,
        PublishedActive
    }

    public enum FlowItemType
    {
        Workspace
    }

    /// <summary>
    /// Which version of a flow item to take; the default is the checked-in one.
    /// </summary>
    public enum FlowItemVersion
    {
        CheckedIn,
        Published,
        Saved
    }

    public enum ExportType
    {
        None,
        Full,
        ConfigOnly
    }

    public enum DeleteOperation
    {
        Delete,
        UnDelete,
        Permanent
    }

    public enum CheckInOperation
    {
        SaveAsIs
    }

    public enum LockOperation
    {
        Lock,
        UnlockAndDiscard
    }

    public enum PublishOperation
    {
        SaveAsIs
    }

    /// <summary>
    /// Thrown when the server does not support a requested form of an operation.
    /// </summary>
    public class ServerOperationNotSupportedException : Exception
    {
        public ServerOperationNotSupportedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Implemented by the client that holds a user's workspace lock; the server calls it when it gives
    /// that lock to another computer of the same user.
    /// </summary>
    public interface IWorkspaceOps
    {
        void ReleaseWorkspace(string disconnectForComputer);
    }

    /// <summary>
    /// The configuration layer of one session; catalogues and workspaces talk to the server through it.
    /// </summary>
    public class ConfigLayerManager
    {
        private static readonly ConditionalWeakTable<Session, ConfigLayerManager> Managers = new ConditionalWeakTable<Session, ConfigLayerManager>();

        private ConfigLayerManager(Session session)
        {
            Session = session;
        }

        internal Session Session { get; private set; }

        internal string UserId
        {
            get { return Session.UserId; }
        }

        internal string MachineName
        {
            get { return Session.GetSessionSettings().MachineName; }
        }

        public static ConfigLayerManager GetInstance(Session session)
        {
            return Managers.GetValue(session, s => new ConfigLayerManager(s));
        }
    }

    /// <summary>
    /// A flow, with its category, id and version; keys with equal parts are equal.
    /// </summary>
    public class VersionKey
    {
        public VersionKey(FlowItemCategory category, string id, Version version)
        {
            Category = category;
            Id = id;
            Version = version;
        }

        public FlowItemCategory Category { get; private set; }

        public string Id { get; private set; }

        public Version Version { get; private set; }

        public override bool Equals(object obj)
        {
            VersionKey other = obj as VersionKey;
            return other != null && other.Category == Category && other.Id == Id && other.Version == Version;
        }

        public override int GetHashCode()
        {
            return Category.GetHashCode() ^ (Id == null ? 0 : Id.GetHashCode()) ^ (Version == null ? 0 : Version.GetHashCode());
        }

        public override string ToString()
        {
            return String.Format("{0}/{1}/{2}", Category, Id, Version);
        }
    }

    /// <summary>
    /// A change notice of a watched catalogue: the objects added, changed and removed, and for each the
    /// properties that changed.
    /// </summary>
    public class WatchedObjectEventArgs<TObject, TProperty> : EventArgs
    {
        private readonly IDictionary<TObject, ReadOnlyCollection<TProperty>> _changedProperties;

        internal WatchedObjectEventArgs(IList<TObject> added, IList<TObject> changed, IList<TObject> removed, IDictionary<TObject, ReadOnlyCollection<TProperty>> changedProperties)
        {
            Added = new ReadOnlyCollection<TObject>(added);
            Changed = new ReadOnlyCollection<TObject>(changed);
            Removed = new ReadOnlyCollection<TObject>(removed);
            _changedProperties = changedProperties;
        }

        public ReadOnlyCollection<TObject> Added { get; private set; }

        public ReadOnlyCollection<TObject> Changed { get; private set; }

        public ReadOnlyCollection<TObject> Removed { get; private set; }

        /// <summary>
        /// The properties that changed on an object of this notice; empty for any other object.
        /// </summary>
        public ReadOnlyCollection<TProperty> GetChangedProperties(TObject item)
        {
            ReadOnlyCollection<TProperty> properties;
            return _changedProperties.TryGetValue(item, out properties) ? properties : new ReadOnlyCollection<TProperty>(new TProperty[0]);
        }
    }

    internal sealed class ConfigLayerTrace : TopicTracer
    {
        internal static readonly ConfigLayerTrace Topic = new ConfigLayerTrace();

        private readonly int _handle = I3Trace.initialize_topic("ProcessAutomation.ConfigLayer");

        public override int get_handle()
        {
            return _handle;
        }
    }
}
