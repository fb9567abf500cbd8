using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Client.Resources;
using PELMEDEX.Client.Resources.ProcessAutomation.Workspace;
using PELMEDEX.IceLib;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.WeakEvents;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Wraps a workspace member containing additional information about a member.
    /// </summary>
    [DoXmlAttribute("Category", "category")]
    [DoXmlAttribute("Version", "version")]
    [DoXmlName("Member")]
    [DoXmlAttribute("IsExpanded", "expanded")]
    [DoXmlAttribute("IdType", "idType")]
    [DoXmlAttribute("Id", "Id")]
    public class WorkspaceMember : IWorkspaceMember, INotifyPropertyChanged, IDisposable, IWeakEventListener
    {
        /// <summary>
        /// Shared by every member. The environment and its Session give the current user ID and
        /// machine name, which the lock and change-origin checks compare against.
        /// </summary>
        private static readonly IProcessAutomationEnvironment ProcessAutomationEnvironment = global::PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.GetInstance();
        /// <summary>
        /// Shared cache of flow items. Every constructor subscribes to its FlowItemChanged event,
        /// and Dispose must unsubscribe, because a static event keeps each member alive until then.
        /// </summary>
        private static readonly FlowCache FlowCache = ServicesManager.Get(typeof(FlowCache)) as FlowCache;

        /// <summary>
        /// A single icon cache for all members, so members with the same definition and the same
        /// decorations share one icon lookup.
        /// </summary>
        private static readonly IconCache IconCache = new IconCache();

        private string _id = string.Empty;
        private string _name = string.Empty;
        private string _description = string.Empty;
        private FlowItemCategory _category;
        private Version _activeVersion;

        //Locked status
        private string _lockedUser = string.Empty;
        private string _lockedComputer = string.Empty;
        private bool _isLatestVersion = true;
        private bool _isExpanded = true;
        private IRevisionedDesignableObject _versionedObject;
        /// <summary>
        /// Guards SetFlowItem and the server operations: save, delete, undelete, check in, check
        /// out, force unlock, get latest and publish. CheckOut calls UnDelete and ForceUnlock, and
        /// Publish calls CheckIn, while already holding this lock. That only works because Monitor
        /// locks are re-entrant on the same thread.
        /// </summary>
        private readonly object _memberLock = new object();
        private FlowItem _item;
        /// <summary>
        /// Starts read-only. A member only becomes writable when it is checked out, because the
        /// IsCheckedOut setter keeps IsReadOnly equal to !IsCheckedOut.
        /// </summary>
        private bool _isReadOnly = true;
        private bool _isPublished;
        private bool _isPublishable;
        private bool _isActive;
        private bool _isCheckedOut;

        /// <summary>
        /// A set of common names for properties for this class.
        /// </summary>
        public abstract class PropertyNames
        {
            /// <summary>
            /// Protected constructor to prevent this class being instantiated
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Name of the <see cref="Active"/> property.
            /// </summary>
            public const string Active = "Active";
            /// <summary>
            /// Name of the <see cref="Category"/> property.
            /// </summary>
            public const string Category = "Category";
            /// <summary>
            /// Name of the <see cref="CheckedInVersion"/> property.
            /// </summary>
            public const string CheckedInVersion = "CheckedInVersion";
            /// <summary>
            /// Name of the <see cref="CustomImage"/> property.
            /// </summary>
            public const string CustomImage = "CustomImage";
            /// <summary>
            /// Name of the <see cref="Description"/> property.
            /// </summary>
            public const string Description = "Description";
            /// <summary>
            /// Name of the <see cref="HasWarning"/> property.
            /// </summary>
            public const string HasWarning = "HasWarning";
            /// <summary>
            /// Name of the <see cref="Icon"/> property.
            /// </summary>
            public const string Icon = "Icon";
            /// <summary>
            /// Name of the <see cref="IsActive"/> property.
            /// </summary>
            public const string IsActive = "IsActive";
            /// <summary>
            /// Name of the <see cref="IsCheckedOut"/> property.
            /// </summary>
            public const string IsCheckedOut = "IsCheckedOut";
            /// <summary>
            /// Name of the <see cref="Id"/> property.
            /// </summary>
            public const string Id = "Id";
            /// <summary>
            /// Name of the <see cref="IsDeleted"/> property.
            /// </summary>
            public const string IsDeleted = "IsDeleted";
            /// <summary>
            /// Name of the <see cref="IsExpanded"/> property.
            /// </summary>
            public const string IsExpanded = "IsExpanded";
            /// <summary>
            /// Name of the <see cref="IsInError"/> property.
            /// </summary>
            public const string IsInError = "IsInError";
            /// <summary>
            /// Name of the <see cref="IsLatestVersion"/> property.
            /// </summary>
            public const string IsLatestVersion = "IsLatestVersion";
            /// <summary>
            /// Name of the <see cref="IsPublishable"/> property.
            /// </summary>
            public const string IsPublishable = "IsPublishable";
            /// <summary>
            /// Name of the <see cref="IsPublished"/> property.
            /// </summary>
            public const string IsPublished = "IsPublished";
            /// <summary>
            /// Name of the <see cref="IsReadOnly"/> property.
            /// </summary>
            public const string IsReadOnly = "IsReadOnly";
            /// <summary>
            /// Name of the <see cref="IsSystem"/> property.
            /// </summary>
            public const string IsSystem = "IsSystem";
            /// <summary>
            /// Name of the <see cref="IsTemplate"/> property.
            /// </summary>
            public const string IsTemplate = "IsTemplate";
            /// <summary>
            /// Name of the <see cref="LatestVersion"/> property.
            /// </summary>
            public const string LatestVersion = "LatestVersion";
            /// <summary>
            /// Name of the <see cref="LockedComputerName"/> property.
            /// </summary>
            public const string LockedComputerName = "LockedComputerName";
            /// <summary>
            /// Name of the <see cref="LockedUserId"/> property.
            /// </summary>
            public const string LockedUserId = "LockedUserId";
            /// <summary>
            /// Name of the <see cref="Name"/> property.
            /// </summary>
            public const string Name = "Name";
            /// <summary>
            /// Name of the <see cref="PublishedVersion"/> property.
            /// </summary>
            public const string PublishedVersion = "PublishedVersion";
            /// <summary>
            /// Name of the <see cref="RequiredLicense"/> property.
            /// </summary>
            public const string RequiredLicense = "RequiredLicense";
            /// <summary>
            /// Name of the <see cref="RevisionedDesignableObject"/> property.
            /// </summary>
            public const string RevisionedDesignableObject = "RevisionedDesignableObject";
            /// <summary>
            /// Name of the <see cref="SavedVersion"/> property.
            /// </summary>
            public const string SavedVersion = "SavedVersion";
            /// <summary>
            /// Name of the <see cref="Tooltip"/> property.
            /// </summary>
            public const string Tooltip = "Tooltip";
            /// <summary>
            /// Name of the <see cref="Version"/> property.
            /// </summary>
            public const string Version = "Version";
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the WorkspaceMember class.
        /// </summary>
        public WorkspaceMember()
        {
            // A member made this way has no category or ID, so CommonConstructor cannot find a
            // flow item and leaves the member unloaded.
            CommonConstructor();
        }

        /// <summary>
        /// Initializes a new instance of the WorkspaceMember class.
        /// </summary>
        /// <param name="versionKey">A key to an item that will possibly already be in the flow cache, it may or may not have been loaded off the server.</param>
        public WorkspaceMember(VersionKey versionKey)
        {
            // The fields are set directly rather than through the setters so that no change
            // notifications fire before CommonConstructor has subscribed and fetched the flow
            // item.
            _category = versionKey.Category;
            _id = versionKey.Id;
            _activeVersion = versionKey.Version;
            CommonConstructor();
        }

        /// <summary>
        /// Initializes a new instance of the WorkspaceMember class.
        /// </summary>
        /// <param name="versionedObject">The versioned Designable object = can be chekced out and has a latest version.</param>
        public WorkspaceMember(IRevisionedDesignableObject versionedObject)
            : this(versionedObject, FlowItemCategory.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the WorkspaceMember class.
        /// </summary>
        /// <param name="versionedObject">The versioned Designable object = can be chekced out and has a latest version.</param>
        /// <param name="category">The category to save this member with.</param>
        public WorkspaceMember(IRevisionedDesignableObject versionedObject, FlowItemCategory category)
        {
            // The runtime type of the object must be a RevisionedDesignableObjectDefinition.
            // Otherwise this cast throws InvalidCastException. A null object throws before this
            // point.
            RevisionedDesignableObjectDefinition type = (RevisionedDesignableObjectDefinition)versionedObject.GetType();
            // A category of None means "use the one from the object's definition". Any other value
            // overrides it.
            _category = category == FlowItemCategory.None ? type.Category : category;
            _id = versionedObject.Id;
            _name = versionedObject.Name;
            _description = versionedObject.Description;
            _activeVersion = versionedObject.Revision;
            // Assigned through the property so the weak listener is attached and IsInError and
            // HasWarning are set from the object before CommonConstructor runs.
            RevisionedDesignableObject = versionedObject;

            // This must run after RevisionedDesignableObject is set. For a new flow,
            // CommonConstructor saves a stub copy of that object, which needs the ID, name,
            // description and license taken from it.
            CommonConstructor();

            // Only a non-null image is copied. Assigning null would still go through the setter
            // and could send an update to the server.
            if (versionedObject.CustomImage != null)
            {
                CustomImage = versionedObject.CustomImage;
            }
        }

        /// <summary>
        /// Initializes a new instance of the WorkspaceMember class.
        /// </summary>
        /// <param name="item">A Flow Item containing information about the item.</param>
        /// <param name="itemVersion">The version of the item.</param>
        /// <exception cref="NullReferenceException"><paramref name="item"/> cannot be null.</exception>
        public WorkspaceMember(FlowItem item, FlowItemVersion itemVersion)
        {
            // A FlowItemVersion value outside these three leaves _activeVersion as null.
            if (itemVersion == FlowItemVersion.CheckedIn)
            {
                // A checked-in request falls back to the published version when nothing has been
                // checked in yet.
                _activeVersion = item.CheckedInVersion == null ? item.PublishedVersion : item.CheckedInVersion;
            }
            else if (itemVersion == FlowItemVersion.Published)
            {
                _activeVersion = item.PublishedVersion;
            }
            else if (itemVersion == FlowItemVersion.Saved)
            {
                _activeVersion = item.SavedVersion;
            }

            // SetFlowItem is called with null changed properties, so it takes the designer path
            // and recomputes the lock, latest-version and publishable state from the item.
            SetFlowItem(item, null);
            // By this point HeadRevisionFlowItem is set, so CommonConstructor does not fetch from
            // the cache again.
            CommonConstructor();
        }

        /// <summary>
        /// Initializes a new instance of the WorkspaceMember class.
        /// </summary>
        /// <param name="category">The category of the unloaded item.</param>
        /// <param name="id">The ID of the unloaded item.</param>
        /// <param name="version">The version of the unloaded item.</param>
        public WorkspaceMember(FlowItemCategory category, string id, Version version)
        {
            _category = category;
            _id = id;
            _activeVersion = version;
            CommonConstructor();
        }

        /// <summary>
        /// Shared by every constructor. It subscribes to cache changes and loads the flow item if
        /// it is still missing. If the member is new and has a designable object, it also saves a
        /// stub to the server immediately. A failed stub save throws out of the constructor.
        /// </summary>
        private void CommonConstructor()
        {
            // The subscription is made before the fetch, so changes the cache reports during or
            // after construction are not missed.
            FlowCache.FlowItemChanged += FlowCacheFlowItemChanged;

            if (HeadRevisionFlowItem == null)
            {
                FetchFlowItemForMember();
            }

            // IsNew is also true when no flow item was found at all. Together with a non-empty ID
            // and a loaded object, this means a brand-new flow that must exist on the server
            // before the tree can show it.
            if (IsNew && Id != string.Empty && RevisionedDesignableObject != null)
            {
                //If the item is new, which means that we're creating a new flow, then I want to create
                //the flow item in the flow cache immediately, so the tree can be populated.
                _isCheckedOut = true;
                // The fields are set directly, without notifications. This lets Save pass its
                // IsCheckedOut check for the first, stub save of a flow that has never been locked
                // on the server.
                _isReadOnly = false;
                _isLatestVersion = true;
                _isPublished = false;
                _isPublishable = false;
                _isActive = false;

                // The lock owner is recorded as the current session user and machine, so
                // IsLockedByOther is false for the creator.
                _lockedUser = ProcessAutomationEnvironment.Session.UserId;
                _lockedComputer = ProcessAutomationEnvironment.Session.GetSessionSettings().MachineName;

                IDesignableObjectService designableObjectService = ServicesManager.Get<IDesignableObjectService>();
                // The stub carries only the ID, name, description and license, not the flow
                // content. It is disposed when the save finishes.
                using (IRevisionedDesignableObject stubSaveObject = designableObjectService.CreateObjectByDefinition(RevisionedDesignableObject.Definition, true) as IRevisionedDesignableObject)
                {
                    if (stubSaveObject != null)
                    {
                        stubSaveObject.Id = RevisionedDesignableObject.Id;
                        stubSaveObject.Name = RevisionedDesignableObject.Name;
                        stubSaveObject.Description = RevisionedDesignableObject.Description;
                        stubSaveObject.ICRequirements.RequiredLicenseNoValidation = RevisionedDesignableObject.ICRequirements.RequiredLicenseNoValidation;
                        // Passing None makes Save use the member's own category.
                        if (!Save(FlowItemCategory.None, stubSaveObject))
                        {
                            FlowCache.FlowItemChanged -= FlowCacheFlowItemChanged;
                            throw new Exception(String.Format("There was an error saving the following member to the server.  Member={0}", ToString()));
                        }
                    }
                    else
                    {
                        TraceTopics.Workspace.error("Unable to create the save stub object!");
                        FlowCache.FlowItemChanged -= FlowCacheFlowItemChanged;
                        throw new Exception("Unable to create the save stub object!");
                    }
                }
            }
        }

        /// <summary>
        /// Handles changes from the flow cache. Events are ignored until the member has both an ID
        /// and a category. Removed, added and changed items with a matching ID all go through
        /// SetFlowItem with their changed-property list, which selects the server path.
        /// </summary>
        private void FlowCacheFlowItemChanged(object sender, WatchedObjectEventArgs<FlowItem, FlowItemProperty> e)
        {
            //If we've got something valid
            if (!string.IsNullOrEmpty(Id) && Category != FlowItemCategory.None)
            {
                //Check each list to see if it was contained in the event

                //Removed
                foreach (FlowItem item in e.Removed)
                {
                    // Matching is by ID only. Category is not compared, so an item with the same
                    // ID in another category would also be applied here.
                    if (item.Id == Id)
                    {
                        SetFlowItem(item, e.GetChangedProperties(item));
                    }
                }

                //Added
                foreach (FlowItem item in e.Added)
                {
                    if (item.Id == Id)
                    {
                        SetFlowItem(item, e.GetChangedProperties(item));
                    }
                }

                //Changed
                foreach (FlowItem item in e.Changed)
                {
                    if (item.Id == Id)
                    {
                        SetFlowItem(item, e.GetChangedProperties(item));
                    }
                }
            }
        }
        #endregion

        #region IsExpanded
        /// <summary>
        /// Gets or sets whether the member is expanded in the UI tree.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // The comparison prevents redundant notifications. Each notification also
                // re-raises Icon and Tooltip.
                if(_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged(PropertyNames.IsExpanded);
                }
            }
        }
        #endregion

        /// <summary>
        /// Fetches the flow item for the member if it hasn't already been fetched.
        /// </summary>
        private bool FetchFlowItemForMember()
        {
            // Returns true if a flow item was already present or is now found in the cache.
            // Returns false when the category is None, the ID is empty, or the cache has no item
            // for them.
            if(HeadRevisionFlowItem ==null)
            {
                // String.Empty is compared by value, so a null ID passes this check and goes on to
                // the cache lookup.
                if(Category != FlowItemCategory.None && Id != String.Empty)
                {
                    FlowItem item = FlowCache.GetFlowItemById(Category, Id);
                    if(item != null)
                    {
                        SetFlowItem(item, null);
                        return true;
                    }
                }

                return false;
            }

            return true;
        }

        #region LockedUserId
        /// <summary>
        /// Gets the user that has locked the flow.
        /// </summary>
        public string LockedUserId
        {
            get
            {
                return _lockedUser;
            }

            private set
            {
                // Only SetFlowItem's lock check (CheckCheckedOut) writes this value. The stub path
                // in CommonConstructor writes the field directly.
                if (value != _lockedUser)
                {
                    _lockedUser = value;
                    OnPropertyChanged(PropertyNames.LockedUserId);
                }
            }
        }
        #endregion

        #region LockedComputerName
        /// <summary>
        /// Gets the name of the computr that the user has locked the flow with.
        /// </summary>
        public string LockedComputerName
        {
            get
            {
                return _lockedComputer;
            }

            private set
            {
                if(_lockedComputer != value)
                {
                    _lockedComputer = value;
                    OnPropertyChanged(PropertyNames.LockedComputerName);
                }
            }
        }
        #endregion

        #region Icon

        /// <summary>
        /// Gets a value that denotes the icon displayed for this workspace member.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                //PDT-58 - Sometimes we get into a situation where the HeadRevisionFlowItem is null (changed designers) but the RevisionedObject
                //is a simple data object.  In this case, the DesignableObject.Definition will yeild a valid DataDefinition, so use it. 
                IDesignableObjectDefinition definition = null;
                // The loaded object's definition takes priority. The category of the head flow
                // item is used only when nothing is loaded.
                if (RevisionedDesignableObject != null)
                {
                    definition = RevisionedDesignableObject.Definition;
                }
                else if (HeadRevisionFlowItem != null)
                {
                    // This is an explicit conversion from the FlowItemCategory to its definition.
                    definition = (RevisionedDesignableObjectDefinition)HeadRevisionFlowItem.Category;
                }

                if (definition == null)
                {
                    // With neither a loaded object nor a flow item, the generic document-error
                    // icon is shown.
                    return DocumentError.Icon;
                }

                IconCache.IconDecoration iconDecoration = IconCache.IconDecoration.None;
                // Anything the current user has not checked out is shown as locked, even if nobody
                // holds the lock on the server.
                if (!IsCheckedOut)
                {
                    iconDecoration |= IconCache.IconDecoration.Locked;
                }

                if (!IsLatestVersion)
                {
                    iconDecoration |= IconCache.IconDecoration.Outdated;
                }

                //An error is more severe than a warning, if there's an error then don't decorate
                //warnings
                if (IsInError)
                {
                    iconDecoration |= IconCache.IconDecoration.Error;
                }
                else if (HasWarning)
                {
                    iconDecoration |= IconCache.IconDecoration.Warning;
                }
                else if (!IsPublished)
                {
                    iconDecoration |= IconCache.IconDecoration.New;
                }

                return IconCache.GetIcon(definition, iconDecoration);
            }
        }

        #endregion

        #region Tooltip

        /// <summary>
        /// Gets the tool tip to display for this item.
        /// </summary>
        public string Tooltip
        {
            get
            {
                // Without a flow item, there is no lock or version data to show, so the tooltip is
                // just the name.
                if (HeadRevisionFlowItem == null)
                {
                    return Name;
                }

                string avaliableMessage = Resources.Flow_Item_Tooltip_Available;
                string lockedMessage = Resources.Flow_Item_Tooltip_CheckedOut;
                string notPublishedMessage = Resources.Flow_Item_Tooltip_Unpublished;
                string toolTipMessage = Resources.Flow_Item_Tooltip;
                string descriptionMessage = Resources.Flow_Item_Tooltip_Description;
                string publishedVersionMessage = Resources.Flow_Item_Tooltip_Published_Version;
                string publishedVersionInactiveMessage = Resources.Flow_Item_Tooltip_Published_Version_Inactive;

                // A non-empty LockedUserId shows the lock owner and the lock date. This includes
                // the case where the current user holds the lock.
                string checkOutMessage = !string.IsNullOrEmpty(LockedUserId) ? string.Format(lockedMessage, LockedUserId, HeadRevisionFlowItem.LockedDateUTC.ToShortDateString()) : avaliableMessage;
                string namePublishedMessage = !IsPublished ? notPublishedMessage : string.Empty;
                // A null Description is not equal to string.Empty, so it goes to string.Format.
                // The placeholder then renders as empty text.
                string nameDescriptionMessage = Description == string.Empty ? string.Empty : string.Format(descriptionMessage, Description);
                // Left null when nothing is published. string.Format renders a null argument as
                // empty text.
                string namePublishedVersionMessage = PublishedVersion == null ? null : string.Format(IsActive ? publishedVersionMessage : publishedVersionInactiveMessage, PublishedVersion.ToString());

                // Version.ToString() throws NullReferenceException if the member has a flow item
                // but no active version.
                return string.Format(toolTipMessage, Name, Version.ToString(), namePublishedMessage, namePublishedVersionMessage, checkOutMessage, nameDescriptionMessage);
            }
        }

        #endregion

        #region Properties

        #region Category Property

        /// <summary>
        /// Gets the category for the flow.
        /// </summary>
        public FlowItemCategory Category
        {
            get
            {
                return _category;
            }

            // Only SetFlowItem writes the category after construction, copying it from the flow
            // item.
            private set
            {
                if (value != _category)
                {
                    _category = value;
                    OnPropertyChanged(PropertyNames.Category);
                }
            }
        }

        #endregion

        #region Id Property

        /// <summary>
        /// Gets the ID of the object.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }

            private set
            {
                if (value != _id)
                {
                    _id = value;
                    OnPropertyChanged(PropertyNames.Id);
                }
            }
        }

        #endregion

        #region IdType Property

        /// <summary>
        /// Gets the Id type of the object.
        /// </summary>
        public DesignableObjectIdType IdType
        {
            get
            {
                // Always reports Reference.
                return DesignableObjectIdType.Reference;
            }

            // The setter exists only so the XML attribute mapping can assign it. Any value other
            // than Reference throws.
            set
            {
                if (value != DesignableObjectIdType.Reference)
                {
                    throw new InvalidOperationException("Cannot change the IdType to anything except Reference.");
                }
            }
        }

        #endregion

        #region Version Property

        /// <summary>
        /// Gets the version of the object.
        /// </summary>
        public Version Version
        {
            get
            {
                return _activeVersion;
            }
            
            //Internally mutable, for tempory upgrades.
            internal set
            {
                // Comparing with != on Version compares values, so assigning an equal version does
                // nothing.
                if(_activeVersion != value)
                {
                    _activeVersion = value;

                    if(RevisionedDesignableObject != null)
                    {
                        // Keeps the loaded object's revision in step with the member, so that Save
                        // exports the same version.
                        RevisionedDesignableObject.Revision = Version;
                    }

                    // Changing the active version can change whether it matches the latest version
                    // on the server.
                    CheckLatestVersion();
                    OnPropertyChanged(PropertyNames.Version);
                }
            }
        }
        #endregion

        #region LatestVersion Property

        /// <summary>
        /// Gets the latest version of the object.
        /// </summary>
        public Version LatestVersion
        {
            // Priority is saved, then checked in, then published. The first one that is not null
            // wins. For example, with saved = null, checked in = 1.2 and published = 1.1, the
            // latest version is 1.2. Without a flow item, this falls back to the member's own
            // Version.
            get
            {
                //Since there should never be a case when more than one version is different than
                //latest version, just going to return whichever one is active.
                if(HeadRevisionFlowItem != null)
                {
                    if(SavedVersion != null)
                    {
                        return SavedVersion;
                    }
                    if(CheckedInVersion != null)
                    {
                        return CheckedInVersion;
                    }
                    if(PublishedVersion != null)
                    {
                        return PublishedVersion;
                    }
                }

                return Version;
            }
        }

        #endregion

        #region PublishedVersion Property

        /// <summary>
        /// Gets the published version of the flow.
        /// </summary>
        public Version PublishedVersion
        {
            get
            {
                if(HeadRevisionFlowItem != null)
                {
                    return HeadRevisionFlowItem.PublishedVersion;
                }

                return null;
            }
        }

        #endregion

        #region SavedVersion Property

        /// <summary>
        /// Gets the saved version of the flow.
        /// </summary>
        public Version SavedVersion
        {
            get
            {
                if(HeadRevisionFlowItem != null)
                {
                    return HeadRevisionFlowItem.SavedVersion;
                }

                return null;
            }
        }

        #endregion

        #region CheckedInVersion Property

        /// <summary>
        /// Gets the checked in version of the flow.
        /// </summary>
        public Version CheckedInVersion
        {
            get
            {
                if(HeadRevisionFlowItem != null)
                {
                    return HeadRevisionFlowItem.CheckedInVersion;
                }

                return null;
            }
        }

        #endregion

        #region Name Property

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            // The change goes to the loaded object, the local field and, if a flow item exists, to
            // the server as a display-name update. The server call happens on every change. A
            // failed update is only logged, and the local name stays changed.
            set
            {
                if (_name != value)
                {
                    if (RevisionedDesignableObject != null)
                    {
                        RevisionedDesignableObject.Name = value;
                    }
                    TraceTopics.Workspace.status("Changing member name from '{}' to '{}'", _name, value);
                    _name = value;

                    if (_item != null)
                    {
                        var data = new UpdatableFlowItemData(_item) { DisplayName = _name };
                        UpdateFlowItemData(data);
                    }

                    OnPropertyChanged(PropertyNames.Name);
                }
            }
        }

        /// <summary>
        /// Sends a metadata-only update for this member's ID. A compressed blob is tried first. If
        /// the server throws ServerOperationNotSupportedException, the same request is resent
        /// uncompressed. On success, the returned item replaces the head flow item.
        /// </summary>
        private WorkspaceRequestResult UpdateFlowItemData(UpdatableFlowItemData updatableData)
        {
            var request = new SaveFlowItemsRequest();
            request.CompressedBlob = true;
            request.AddFlowItem(Category, Id, updatableData);

            SaveFlowItemsResults results;
            try
            {
                results = FlowCache.FlowCatalog.SaveFlowItems(request);
            }
            catch (ServerOperationNotSupportedException)
            {
                request.CompressedBlob = false;
                results = FlowCache.FlowCatalog.SaveFlowItems(request);
            }

            // Assumes the results always contain an entry for this ID.
            ConfigStatus status = results.GetResultStatus(Id).Status;
            if (status == ConfigStatus.Successful)
            {
                SetFlowItem(results.GetResultStatus(Id).Item, null);
                TraceTopics.Workspace.status("Sucessfully saved UpdatableFlowItemData for Category: {} Id: {}", Category, Id);
                return WorkspaceRequestResult.Success;
            }
            else if (status == ConfigStatus.AuthorizationFailed)
            {
                // The message says "deactivate", but this method handles every kind of update,
                // including name, description, image, IsSystem and IsTemplate changes.
                TraceTopics.Workspace.status("The user is not authorized to deactivate Flow Id: {}", Id);
                return WorkspaceRequestResult.AccessDenied;
            }
            else
            {
                TraceTopics.Workspace.error("Failed to save UpdatableFlowItemData with Status: {} for Category: {} Id: {}", results.GetResultStatus(Id).Status, Category, Id);
                return WorkspaceRequestResult.Failure;
            }
        }

        #endregion

        #region Description Property

        /// <summary>
        /// Gets or sets the description of the object.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                // Follows the same pattern as Name: the loaded object, the field and the server
                // are updated, and only the server call can fail.
                if (_description != value)
                {
                    if (RevisionedDesignableObject != null)
                    {
                        RevisionedDesignableObject.Description = value;
                    }

                    TraceTopics.Workspace.status("Changing member description from '{}' to '{}'", _description, value);
                    _description = value;

                    if (_item != null)
                    {
                        var data = new UpdatableFlowItemData(_item) { Description = _description };
                        UpdateFlowItemData(data);
                    }

                    OnPropertyChanged(PropertyNames.Description);
                }
            }
        }

        #endregion

        #region Active Property

        /// <summary>
        /// Gets a bool that denotes whether the latest version of the flow is active or not.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            private set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged(PropertyNames.IsActive);
                }
            }
        }

        #endregion

        #region Unpublish
        /// <summary>
        /// Unpublishes the flow by setting the Active flag to false.
        /// </summary>
        /// <returns>The result of the request, or Failure if there is no flow item.</returns>
        public WorkspaceRequestResult Deactivate()
        {
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.Unpublish"))
            {
                // Nothing can be sent to the server without a flow item, so this returns Failure.
                if (_item != null)
                {
                    // Clears only PublishedActive. The published version itself is kept.
                    var data = new UpdatableFlowItemData(_item) { PublishedActive = false };
                    return UpdateFlowItemData(data);
                }
                return WorkspaceRequestResult.Failure;
            }
        }
        #endregion

        #region RevisionedDesignableObject Property

        /// <summary>
        /// Gets the designable object representing this member.
        /// </summary>
        public IRevisionedDesignableObject RevisionedDesignableObject
        {
            get
            {
                return _versionedObject;
            }

            // Replacing the object disposes the previous one if it is disposable. The using block
            // runs even when the new value is null. Any exception is logged and swallowed, so the
            // assignment may be only partly applied.
            internal set
            {
                if (_versionedObject != value)
                {
                    try
                    {
                        // Holds the old reference. The using block disposes it when it exits,
                        // after the field has been switched to the new value.
                        using (_versionedObject as IDisposable)
                        {
                            //Remove our event handler from the old object
                            if (_versionedObject != null)
                            {
                                // Weak listeners let the designable object be collected even while
                                // this member still observes it.
                                PropertyChangedWeakEventManager.RemoveListener(_versionedObject, this);
                            }

                            _versionedObject = value;

                            if (_versionedObject != null)
                            {
                                //Attatch out event handler
                                PropertyChangedWeakEventManager.AddListener(_versionedObject, this);

                                //Update our member state
                                IsInError = !_versionedObject.IsValid;
                                HasWarning = _versionedObject.HasWarning;
                            }
                            else
                            {
                                //Since the versioned object doesn't exist, we can't be in error
                                IsInError = false;
                                HasWarning = false;
                            }

                            OnPropertyChanged(PropertyNames.RevisionedDesignableObject);
                        }
                    }
                    catch (Exception exp)
                    {
                        TraceTopics.Workspace.exception(exp);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps IsInError and HasWarning in step with the loaded object. Only the IsValid and
        /// HasWarning property names are handled.
        /// </summary>
        private void VersionedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsValid":
                case "HasWarning":

                    if (RevisionedDesignableObject == null)
                    {
                        IsInError = false;
                        HasWarning = false;
                        return;
                    }

                    //Update our state
                    IsInError = !RevisionedDesignableObject.IsValid;
                    HasWarning = RevisionedDesignableObject.HasWarning;
                    break;
            }
        }

        #endregion

        #region FlowItem Property

        /// <summary>
        /// Replaces the head flow item and refreshes the derived state. A null changed-property
        /// list means the change came from this designer or a direct server reply. A non-null list
        /// means the flow cache reported a change from the server. Version notifications are raised
        /// only for values that actually changed.
        /// </summary>
        private void SetFlowItem(FlowItem item, System.Collections.ObjectModel.ReadOnlyCollection<FlowItemProperty> changedProperties)
        {
            lock (_memberLock)
            {
                TraceTopics.Workspace.status("WorkspaceMember.SetHeadRevisionFlowItem called for Item={}", item);

                // These are captured before the item is replaced. The version getters read from
                // _item, so the new values are only visible afterwards.
                Version originalSavedVersion = SavedVersion;
                Version originalCheckedInVersion = CheckedInVersion;
                Version originalPublishedVersion = PublishedVersion;
                Version originalLatestVersion = LatestVersion;

                // Throws NullReferenceException if item is null, for example when a server result
                // carries no item.
                Category = item.Category;
                Id = item.Id;

                //I think it's best to set directly since category and Id need special handling
                if (_name != item.DisplayName)
                {
                    // The fields are written directly to avoid the Name and Description setters.
                    // Those setters would send the same values back to the server.
                    _name = item.DisplayName;
                    OnPropertyChanged(PropertyNames.Name);
                }
                if (_description != item.Description)
                {
                    _description = item.Description;
                    OnPropertyChanged(PropertyNames.Description);
                }

                if (changedProperties == null)
                {
                    HandleFlowItemChangeFromDesigner(item);
                }
                else
                {
                    HandleFlowItemChangeFromServer(item, changedProperties);
                }

                //Fire change notifications
                if (originalSavedVersion != SavedVersion)
                {
                    OnPropertyChanged(PropertyNames.SavedVersion);
                }

                if (originalCheckedInVersion != CheckedInVersion)
                {
                    OnPropertyChanged(PropertyNames.CheckedInVersion);
                }

                if (originalPublishedVersion != PublishedVersion)
                {
                    OnPropertyChanged(PropertyNames.PublishedVersion);
                }

                if (originalLatestVersion != LatestVersion)
                {
                    OnPropertyChanged(PropertyNames.LatestVersion);
                }
            }
        }

        /// <summary>
        /// Changes made by the current user on the current machine are skipped, because the reply
        /// to that user's own request has already been applied. The comparison ignores case. A
        /// change from the same user on a different machine is still processed.
        /// </summary>
        private void HandleFlowItemChangeFromServer(FlowItem item, System.Collections.ObjectModel.ReadOnlyCollection<FlowItemProperty> changedProperties)
        {
            Action task = null;
            TraceTopics.Workspace.status("Taking changed properties path, this change should be coming from the server.");
            if (string.Compare(item.LastChangedUser, ProcessAutomationEnvironment.Session.UserId, System.StringComparison.OrdinalIgnoreCase) != 0 ||
                string.Compare(item.LastChangedComputer, ProcessAutomationEnvironment.Session.GetSessionSettings().MachineName, System.StringComparison.OrdinalIgnoreCase) != 0)
            {
                TraceTopics.Workspace.status("Change came from a different user/computer, processing it.");

                // Because of the early skip above, the stored item is not replaced for the user's
                // own changes.
                _item = item.Clone() as FlowItem;

                IsPublished = _item.IsPublished;
                IsActive = _item.PublishedActive;

                //Some base settings
                if (changedProperties.Contains(FlowItemProperty.LockedUser) || changedProperties.Contains(FlowItemProperty.LockedComputer))
                {
                    //Only check out information if someone locked/unlocked.  This is so that if someone changes the name, we don't
                    //unlock the member.  (DE26850)
                    if (LockedUserId != _item.LockedUser || LockedComputerName != _item.LockedComputer)
                    {
                        CheckCheckedOut(_item.LockedUser, _item.LockedComputer);
                    }
                }

                if (changedProperties.Contains(FlowItemProperty.SavedVersion) || changedProperties.Contains(FlowItemProperty.LockedSavedVersion))
                {
                    CheckLatestVersion();
                }
                SetPublishableState();

                if (changedProperties.Contains(FlowItemProperty.IsDeleted))
                {
                    IsDeleted = _item.IsDeleted;
                }

                // A changed image is fetched in the background. The request asks only for the
                // image, not the flow XML, inputs, outputs or events.
                if(changedProperties.Contains(FlowItemProperty.Image))
                {
                    if(task == null)
                    {
                        task = delegate
                             {
                                 try
                                 {
                                     TraceTopics.Workspace.status("Fetching a new icon for {}", ToString());
                                     var request = new GetVersionedFlowItemsRequest();
                                     var itemInfo = new VersionedFlowItemInfo(this)
                                     {
                                         IncludeFlowXml = false,
                                         IncludeInputsOutputs = false,
                                         IncludeEvents = false,
                                         IncludeImage = true
                                     };

                                     request.Add(itemInfo);
                                     GetVersionedFlowItemsResults results = FlowCache.FlowCatalog.GetVersionedFlowItems(request);
                                     VersionedFlowItemResult result = results.GetResult(this);
                                     if (result.Status == ConfigStatus.Successful)
                                     {
                                         if (result.Item != null)
                                         {
                                             // The previous image is disposed before it is
                                             // replaced, because the member owns its copy.
                                             if (_customImage != null)
                                             {
                                                 _customImage.Dispose();
                                                 _customImage = null;
                                             }

                                             if (result.Item.Image != null)
                                             {
                                                 // The member keeps its own clone. The versioned
                                                 // object gets the image from the result itself.
                                                 _customImage = result.Item.Image.Clone() as System.Drawing.Image;

                                                 if (_versionedObject != null)
                                                 {
                                                     _versionedObject.CustomImage = result.Item.Image;
                                                 }
                                             }

                                             OnPropertyChanged(PropertyNames.CustomImage);
                                         }
                                         else
                                         {
                                             TraceTopics.Workspace.error("Got a null result.Item!");
                                         }
                                     }
                                     else
                                     {
                                         TraceTopics.Workspace.error("Got a status of {} when fetching a new Icon {}", result.Status);
                                     }
                                 }
                                 catch (Exception exp)
                                 {
                                     TraceTopics.Workspace.exception(exp);
                                 }
                             };
                    }

                    // The fetch is started on a background task, outside _memberLock. Its
                    // PropertyChanged notification is therefore raised from that task.
                    AsyncTaskHelper.StartTask(task, null);
                }
            }
            else
            {
                TraceTopics.Workspace.status("Change was made because of the current client user, we've already got this update");
            }
        }

        /// <summary>
        /// A change made by this designer always resets the lock, the latest-version flag, the
        /// publishable state and the deleted flag from the item.
        /// </summary>
        private void HandleFlowItemChangeFromDesigner(FlowItem item)
        {
            TraceTopics.Workspace.status("Taking null changed properties path, this change is coming from the designer itself.");

            _item = item.Clone() as FlowItem;

            if (_item != null)
            {
                IsPublished = _item.IsPublished;
                IsActive = _item.PublishedActive;
                // Lock ownership is re-evaluated on every designer-originated update, including
                // saves. This is where OnOtherUserUnlocked can fire.
                CheckCheckedOut(_item.LockedUser, _item.LockedComputer);
            }
            else
            {
                TraceTopics.Workspace.error("FlowItem.Clone returned null");
            }

            CheckLatestVersion();
            SetPublishableState();

            // If the clone returned null, the error above is logged and then this line throws
            // NullReferenceException.
            IsDeleted = _item.IsDeleted;
        }

        /// <summary>
        /// Gets the head revision flow item.
        /// </summary>
        public FlowItem HeadRevisionFlowItem
        {
            get
            {
                return _item;
            }
        }

        #endregion

        #region IsPublishable

        /// <summary>
        /// A flow is publishable only when all of these hold: there is a flow item, no other user
        /// holds the lock, the member is at the latest version, and the active version is not the
        /// published one but matches either the saved or the checked-in version.
        /// </summary>
        private void SetPublishableState()
        {
            if (_item == null)
            {
                IsPublishable = false;
            }
            else if (IsLockedByOther || !IsLatestVersion)
            {
                IsPublishable = false;
            }
            else if (Version != PublishedVersion &&
                     (Version == SavedVersion || Version == CheckedInVersion))
            {
                IsPublishable = true;
            }
            else
            {
                IsPublishable = false;
            }
        }

        /// <summary>
        /// Without a flow item, the flag is left unchanged. A matching saved version, or having no
        /// known latest version, both count as the latest.
        /// </summary>
        private void CheckLatestVersion()
        {
            if(HeadRevisionFlowItem != null)
            {
                if(SavedVersion != null && SavedVersion == Version)
                {
                    IsLatestVersion = true;
                }
                else if(LatestVersion == null)
                {
                    IsLatestVersion = true;
                }
                else
                {
                    IsLatestVersion = Version == LatestVersion;
                }
            }
        }

        #endregion

        #region IsLockedByOther
        /// <summary>
        /// True only when a lock user is recorded and it differs from the current session user,
        /// ignoring case. The computer name is not considered.
        /// </summary>
        public bool IsLockedByOther
        {
            get
            {
                if (_item == null)
                {
                    return false;
                }

                // A null lock user is not equal to string.Empty, so it falls through to the
                // comparison below.
                if (_lockedUser == string.Empty)
                    return false;

                if (string.Compare(_lockedUser, ProcessAutomationEnvironment.Session.UserId, true) == 0)
                    return false;

                return true;
            }
        }
        #endregion

        #region IsCheckedOutMachine
        public string CheckedOutMachine
        {
            get
            {
                return _lockedComputer;
            }
        }
        #endregion

        #region IsCheckedOut Property

        /// <summary>
        /// Gets the bool that denotes whether the item is checked out.
        /// </summary>
        public bool IsCheckedOut
        {
            get
            {
                return _isCheckedOut;
            }

            // Checking out and read-only state are kept coupled here. Checking out makes the
            // member writable.
            private set
            {
                if (_isCheckedOut != value)
                {
                    _isCheckedOut = value;

                    IsReadOnly = !_isCheckedOut;
                    
                    OnPropertyChanged(PropertyNames.IsCheckedOut);
                }
            }
        }

        #endregion

        #region IsReadOnly

        /// <summary>
        /// Gets whether this member should be displayed in a read-only mode in the UI.
        /// </summary>
        /// <remarks>
        /// This property is intended for use primarly by the UI, it doesn't determine the true
        /// state of save or check in operations.  In reality, to check if a member should be saved
        /// we need to look at 'CanSave' and it's underlying flag.
        /// </remarks>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }

            set
            {
                if(_isReadOnly != value)
                {
                    _isReadOnly = value;
                    OnPropertyChanged(PropertyNames.IsReadOnly);
                }
            }
        }

        #endregion

        #region SetInternalCheckedOutState
        /// <summary>
        /// Used after lock operations. It sets the checked-out state and treats the member as
        /// current, then recalculates whether it can be published.
        /// </summary>
        private void SetInternalCheckedOutState(bool checkedOut)
        {
            IsCheckedOut = checkedOut;
            IsLatestVersion = true;

            SetPublishableState();
        }
        #endregion

        #region CheckCheckedOut
        /// <summary>
        /// Records the lock owner. The member counts as checked out only when the lock user matches
        /// the current session user, ignoring case. The computer name is stored but not compared.
        /// </summary>
        private void CheckCheckedOut(string userId, string computerName)
        {
            LockedUserId = userId;
            LockedComputerName = computerName;

            if (string.Compare(LockedUserId, ProcessAutomationEnvironment.Session.UserId, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                IsCheckedOut = true;
            }
            else
            {
                //DE27162 - Before we set our checked out state to false, figure out
                //if the following conditions are true, and if they are, notify the user.
                // * This user currently has the member checked out
                // * The lock check came as the result of a Save operation (which happens on startup).  In this case,
                //   the Version information in the flow xml in IC_CONFIG_CONTENTS will already be up to date, and the file would
                //   have already been overwritten on disk so there's no reason to keep the checkout state of this member if another
                //   user stole the forcibly checked out this member while our designer wasn't running.
                //
                //   IE:
                //    1. User Opens flow, edits the file (Version = A.1)
                //    2. User closes the flow with this file checked out - designer crashes, doesn't release the checkout state
                //    3. Second user checks out and breaks lock on this member and saves it (Version = A.2)
                //    4. The first user opens the flow and the designer
                //    5. The designer pops open the file from the local file system.
                //    6. DELETE
                //    7. Save is fired off
                //    8. The designer sees that the lock isn't owned by this person and clears the versions
                //       That were just created as a result of the save.
                //
                if (IsCheckedOut && HeadRevisionFlowItem != null && LatestVersion != null && LatestVersion != Version && OnOtherUserUnlocked != null)
                {
                    OnOtherUserUnlocked(this, new EventArgs());
                }

                IsCheckedOut = false;
            }
        }
        #endregion

        #region IsLatestVersion Property

        /// <summary>
        /// Gets the bool that denotes whether the flow represents the latest version on the server.
        /// </summary>
        public bool IsLatestVersion
        {
            get
            {
                return _isLatestVersion;
            }

            private set
            {
                if (_isLatestVersion != value)
                {
                    _isLatestVersion = value;
                    OnPropertyChanged(PropertyNames.IsLatestVersion);
                }
            }
        }

        #endregion

        #region IsInError Property

        private bool _isInError;

        /// <summary>
        /// Gets whether the object contains errors.
        /// </summary>
        public bool IsInError
        {
            get
            {
                return _isInError;
            }

            private set
            {
                // The change notification fires only when the value actually changes.
                bool original = IsInError;
                if (value != original)
                {
                    _isInError = value;
                    OnPropertyChanged(PropertyNames.IsInError);
                }
            }
        }
        #endregion

        #region HasWarning

        private bool _hasWarning;

        /// <summary>
        /// Gets whether the object contains warnings.
        /// </summary>
        public bool HasWarning
        {
            get
            {
                return _hasWarning;
            }

            private set
            {
                bool original = HasWarning;
                if (value != original)
                {
                    _hasWarning = value;
                    OnPropertyChanged(PropertyNames.HasWarning);
                }
            }
        }
        #endregion

        #region Errors Property

        /// <summary>
        /// Gets a string containing the collection of errors that the member contains in
        /// a highly readable format.
        /// </summary>
        public string Errors
        {
            get
            {
                string allErrors = string.Empty;
                if (RevisionedDesignableObject != null && RevisionedDesignableObject.ValidationException != null)
                {
                    foreach (string message in RevisionedDesignableObject.ValidationException.Messages)
                    {
                        // Messages are joined through the resource formats: the first one uses the
                        // single-error format, and each later one is added with the multiple-error
                        // format.
                        allErrors = string.IsNullOrEmpty(allErrors)
                            ? string.Format(Resources.Error_Member_In_Error_Body, message)
                            : string.Format(Resources.Error_Member_In_Error_Body_Multiple, allErrors, message);
                    }
                }
                return allErrors;
            }
        }

        #endregion

        #region IsPublished Property

        /// <summary>
        /// Gets the bool that denotes whether the flow has been published at least once.
        /// </summary>
        public bool IsPublished
        {
            get
            {
                return _isPublished;
            }

            private set
            {
                if (_isPublished != value)
                {
                    _isPublished = value;
                    OnPropertyChanged(PropertyNames.IsPublished);
                }
            }
        }

        #endregion

        #region IsPublishable Property

        /// <summary>
        /// Gets the bool that denotes whether the flow can be published by the current user.
        /// </summary>
        public bool IsPublishable
        {
            get
            {
                return _isPublishable;
            }

            private set
            {
                if (_isPublishable != value)
                {
                    _isPublishable = value;
                    OnPropertyChanged(PropertyNames.IsPublishable);
                }
            }
        }

        #endregion

        #region IsLoaded Property

        /// <summary>
        /// Gets a boolean that denotes whether this member has been fully loaded.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                return RevisionedDesignableObject == null ? false : true;
            }
        }

        #endregion

        #region IsNew Property

        /// <summary>
        /// Gets a boolean that denotes whether this member has previously been saved to the server.  It will be true
        /// if this member is new and has never been saved to the server.
        /// </summary>
        public bool IsNew
        {
            get
            {
                // Without a flow item, the member counts as new. So does one that has only a saved
                // version. ForceUnlock relies on this to turn such a flow into a delete.
                if (HeadRevisionFlowItem == null)
                {
                    return true;
                }

                if (PublishedVersion == null && CheckedInVersion == null)
                {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region IsDeleted Property
        private bool _isDeleted;

        /// <summary>
        /// Gets a bool that denotes whether the flow has been deleted.
        /// </summary>
        public bool IsDeleted
        {
            get
            {
                return _isDeleted;
            }

            private set
            {
                if (_isDeleted != value)
                {
                    _isDeleted = value;
                    OnPropertyChanged(PropertyNames.IsDeleted);
                }
            }
        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// Saves the item to the server.
        /// </summary>
        public bool Save()
        {
            return Save(FlowItemCategory.None, RevisionedDesignableObject);
        }

        /// <summary>
        /// Saves the given object, or this member's loaded object when called through Save(). It
        /// requires a checkout. The member is read-only while saving, and its previous read-only
        /// state is restored in finally.
        /// </summary>
        internal bool Save(FlowItemCategory category, IRevisionedDesignableObject versionedObject)
        {
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.Save"))
            {
                // The state is captured before forcing read-only, because the finally block
                // restores exactly this value.
                bool isReadOnly = IsReadOnly;

                try
                {
                    lock (_memberLock)
                    {
                        // This keeps the UI from editing the member while it is being serialized
                        // and sent.
                        IsReadOnly = true;

                        if (versionedObject == null)
                        {
                            TraceTopics.Workspace.error("Error saving flow because DesignableObject is null for flow!");
                            return false;
                        }

                        TraceTopics.Workspace.status("Saving member: {}", ToString());

                        if (!IsCheckedOut)
                        {
                            TraceTopics.Workspace.error("Flow isn't checked out, so it can't be saved.  Member={}", ToString());
                            return false;
                        }

                        //Serrialize
                        byte[] flowBuffer = DoXmlHelper.Serialize(versionedObject);

                        if (flowBuffer == null)
                        {
                            TraceTopics.Workspace.error("null returned from Serialize for object: {}", versionedObject.ToString());
                            return false;
                        }

                        byte[] byteInputs = null;
                        byte[] byteOutputs = null;
                        using (var ioDataSnapshot = versionedObject.InputOuputMetaDataSnapshot)
                        {
                            if (ioDataSnapshot != null)
                            {
                                string xmlInputs = ioDataSnapshot.Inputs.DataTypesAndDefinitionsXml;
                                string xmlOutputs = ioDataSnapshot.Outputs.DataTypesAndDefinitionsXml;

                                byteInputs = string.IsNullOrEmpty(xmlInputs) ? null : System.Text.Encoding.UTF8.GetBytes(xmlInputs);
                                byteOutputs = string.IsNullOrEmpty(xmlOutputs) ? null : System.Text.Encoding.UTF8.GetBytes(xmlOutputs);
                            }
                        }

                        var revisionedDefinition = versionedObject.Definition as IRevisionedDesignableObjectDefinition;
                        if (revisionedDefinition == null)
                        {
                            TraceTopics.Workspace.error("The designable object '{}' is not a revisioned object.  It cannot be saved.", versionedObject.ToString());
                            return false;
                        }

                        // A category of None means the member's own category.
                        if (category == FlowItemCategory.None)
                        {
                            category = _category;
                        }

                        // While connected, the flow is sent to the server. While disconnected, it
                        // goes straight to the local copy, and that local result is what gets
                        // returned.
                        if (ProcessAutomationEnvironment.Session.ConnectionState == IceLib.Connection.ConnectionState.Up)
                        {
                            try
                            {
                                var updatableData = new UpdatableFlowItemData();
                                updatableData.DisplayName = Name;
                                updatableData.Description = Description;
                                updatableData.IsSystem = IsSystem;
                                updatableData.IsTemplate = IsTemplate;

                                try
                                {
                                    var request = new SaveFlowItemsRequest();
                                    request.CompressedBlob = true;

                                    // The flow is packaged as a configuration-only export in an
                                    // in-memory OPC package. The package must be closed before
                                    // ms.ToArray(), or the package data is incomplete.
                                    using (var ms = new MemoryStream())
                                    using (var package = Package.Open(ms, FileMode.CreateNew))
                                    {
                                        // This uses the member's Name, Version, Id and Category,
                                        // not those of versionedObject. That matters for the stub
                                        // save, where the two objects differ.
                                        ExportImport.InternalExport(Name, Version, Id,
                                            versionedObject.MetaData.ProcessXmlFormat, flowBuffer, null,
                                            versionedObject.ICRequirements, Category, package, ExportType.ConfigOnly);
                                        package.Close();

                                        ms.Position = 0;
                                        byte[] compressedData = ms.ToArray();

                                        updatableData.Blob = compressedData;
                                        updatableData.XmlInputs = byteInputs;
                                        updatableData.XmlOutputs = byteOutputs;
                                        // Events are never sent with a save.
                                        updatableData.XmlEvents = null;
                                        request.AddFlowItem(category, versionedObject.Id, updatableData);
                                    }

                                    return SendSaveRequest(flowBuffer, request, versionedObject);
                                }
                                catch (ServerOperationNotSupportedException)
                                {
                                    var request = new SaveFlowItemsRequest();
                                    request.CompressedBlob = false;

                                    updatableData.Blob = flowBuffer;
                                    updatableData.XmlInputs = byteInputs;
                                    updatableData.XmlOutputs = byteOutputs;
                                    updatableData.XmlEvents = null;
                                    request.AddFlowItem(category, versionedObject.Id, updatableData);

                                    return SendSaveRequest(flowBuffer, request, versionedObject);
                                }
                            }
                            catch (Exception exp)
                            {
                                TraceTopics.Workspace.exception(exp);
                                TraceTopics.Workspace.warning("The connection IC went down while saving, attempting to save this member on the local file system.  These members will be loaded the next time the designer connects to IC on this machine.  Do not checkout this process on another machine or the changes will be lost.");
                                LocalPersistence.SaveMemberLocally(this, flowBuffer);
                                //Rethrow because otherwise the designer thinks we succeeded and clears our dirty flag
                                throw;
                            }
                        }
                        else
                        {
                            //The server is down, write this version to disk
                            TraceTopics.Workspace.warning("The connection IC is down, attempting to save this member on the local file system.  These members will be loaded the next time the designer connects to IC on this machine.  Do not checkout this process on another machine or the changes will be lost.");
                            return LocalPersistence.SaveMemberLocally(this, flowBuffer);
                        }
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
                finally
                {
                    IsReadOnly = isReadOnly;
                }
            }
        }

        /// <summary>
        /// Sends the request and returns true only on success. On success, the local copy is
        /// deleted and the returned item applied. An invalid-flow-XML status is only logged. Any
        /// other failure also writes a local copy.
        /// </summary>
        private bool SendSaveRequest(byte[] flowBuffer, SaveFlowItemsRequest request, IRevisionedDesignableObject versionedObject)
        {
            //Send it up
            SaveFlowItemsResults results = FlowCache.FlowCatalog.SaveFlowItems(request);

            SaveOperationResult result = results.GetResultStatus(versionedObject.Id);
            ConfigStatus status = result.Status;

            if (status == ConfigStatus.Successful)
            {
                //Since we've saved the file to the server, delete the local one in case the server times out and we don't delete it
                LocalPersistence.DeleteMemberLocally(this);

                SetFlowItem(result.Item, null);
                TraceTopics.Workspace.status("Successfully saved flow.");
                return true;
            }
            else if(status == ConfigStatus.FlowXmlInvalid)
            {
                TraceTopics.Workspace.error("Error saving flow, Status={}", status);
            }
            else
            {
                TraceTopics.Workspace.error("Error saving flow, Status={}", status);
                LocalPersistence.SaveMemberLocally(this, flowBuffer);
            }

            return false;
        }
        #endregion

        #region UnDelete
        /// <summary>
        /// Undeletes the flow member, meaning that the IsDeleted Property is false and all the logic
        /// on the server that represents a deleted file flows through the system.
        /// </summary>
        /// <returns>True if the undelete occured successfully, or it's already undeleted.</returns>
        public bool UnDelete()
        {
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.UnDelete"))
            {
                // Returns false when the member is not deleted or has no category or ID. A server
                // reply of FlowCannotUndelete counts as success, and IsDeleted is then left
                // unchanged.
                try
                {
                    TraceTopics.Workspace.status("UnDeleting member: {}", ToString());

                    lock (_memberLock)
                    {
                        if (!IsDeleted)
                        {
                            TraceTopics.Workspace.error("This member isn't deleted, why are we trying to restore it? Member={}", ToString());
                            return false;
                        }

                        if (Category == FlowItemCategory.None || string.IsNullOrEmpty(Id))
                        {
                            TraceTopics.Workspace.error("Category was none or Id was empty when attempting to undelete.  Member={}", ToString());
                            return false;
                        }

                        //Undelete it
                        var request = new DeleteFlowItemsRequest();
                        request.AddFlowItem(Category, Id, DeleteOperation.UnDelete);
                        DeleteFlowItemsResults results = FlowCache.FlowCatalog.DeleteFlowItems(request);

                        var resultStatus = results.GetResultStatus(Id);
                        ConfigStatus status = resultStatus.Status;

                        if (status == ConfigStatus.Successful)
                        {
                            SetFlowItem(resultStatus.Item, null);
                            // The deleted flag is cleared explicitly after SetFlowItem has applied
                            // the returned item.
                            IsDeleted = false;
                            TraceTopics.Workspace.status("Successfully undeleted flow.");
                            return true;
                        }

                        switch (status)
                        {
                            case ConfigStatus.FlowCannotUndelete:
                                TraceTopics.Workspace.status("The flow has already been undeleted.");
                                break;
                            default:
                                TraceTopics.Workspace.status("Error undeleting flow, Status={}", status);
                                return false;
                        }

                        return true;
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Deletes the member from the server.
        /// </summary>
        /// <returns>Success if the deletion was completely successful.</returns>
        public WorkspaceRequestResult Delete()
        {
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.Delete"))
            {
                try
                {
                    // FlowAlreadyDeleted counts as success without changing local state, so the
                    // caller can still remove the member from the workspace.
                    lock (_memberLock)
                    {
                        TraceTopics.Workspace.status("Deleting member: {}", ToString());

                        if (Category == FlowItemCategory.None || string.IsNullOrEmpty(Id))
                        {
                            TraceTopics.Workspace.error("Category was none or Id was empty when attempting to delete.  Member={}", ToString());
                            return WorkspaceRequestResult.Failure;
                        }

                        //Delete it
                        var request = new DeleteFlowItemsRequest();
                        request.AddFlowItem(Category, Id, DeleteOperation.Delete);
                        DeleteFlowItemsResults results = FlowCache.FlowCatalog.DeleteFlowItems(request);

                        var resultStatus = results.GetResultStatus(Id);
                        ConfigStatus status = resultStatus.Status;

                        if (status == ConfigStatus.Successful)
                        {
                            SetFlowItem(resultStatus.Item, null);
                            // A deleted flow cannot stay checked out, so the local lock state is
                            // cleared as well.
                            SetInternalCheckedOutState(false);
                            IsDeleted = true;
                            TraceTopics.Workspace.status("Successfully deleted flow.");
                            return WorkspaceRequestResult.Success;
                        }

                        switch (status)
                        {
                            case ConfigStatus.FlowAlreadyDeleted:
                                TraceTopics.Workspace.status("The flow has already been deleted, so I'm removing it from the workspace.");
                                return WorkspaceRequestResult.Success;
                            case ConfigStatus.AuthorizationFailed:
                                TraceTopics.Workspace.status("The user is not authorized to delete flow.");
                                return WorkspaceRequestResult.AccessDenied;
                            default:
                                TraceTopics.Workspace.status("Error deleting flow, Status={}", status);
                                return WorkspaceRequestResult.Failure;
                        }
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }

        #endregion

        #region Check In
        /// <summary>
        /// Checks in the current object.
        /// </summary>
        /// <returns>False if the flow is blocked from checking in.</returns>
        public bool CheckIn()
        {
            // Check-in requires a loaded object and a checkout, and it saves first. A failed save
            // or a check-in the server rejects returns false. After a rejected check-in the member
            // stays checked out.
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.CheckIn"))
            {
                try
                {
                    lock (_memberLock)
                    {
                        if (RevisionedDesignableObject == null)
                        {
                            TraceTopics.Workspace.error("Error checking in flow because DesignableObject is null for flow: {}", RevisionedDesignableObject != null ? RevisionedDesignableObject.ToString() : "<Unknown> DesignableObject is null!");
                            return false;
                        }

                        TraceTopics.Workspace.status("Checking in member: {}", ToString());

                        if (!IsCheckedOut)
                        {
                            TraceTopics.Workspace.error("Flow isn't checked out, so it can't be checked in.  Member={}", ToString());
                            return false;
                        }

                        // This reads as: the save did not succeed.
                        if (!Save() == true)
                        {
                            TraceTopics.Workspace.error("Unable to save the flow!");
                            return false;
                        }

                        var revisionedDefinition = RevisionedDesignableObject.Definition as IRevisionedDesignableObjectDefinition;

                        if (revisionedDefinition == null)
                        {
                            TraceTopics.Workspace.error("The designable object '{}' is not a revisioned object.  It cannot be saved.", RevisionedDesignableObject.ToString());
                            return false;
                        }

                        //Send up the request
                        var request = new CheckInFlowItemsRequest();
                        // The member's own category is used, not the category from the save.
                        request.AddFlowItem(_category, RevisionedDesignableObject.Id, CheckInOperation.SaveAsIs);
                        CheckInFlowItemsResults checkInResults = FlowCache.FlowCatalog.CheckInFlowItems(request);

                        var resultStatus = checkInResults.GetResultStatus(RevisionedDesignableObject.Id);
                        ConfigStatus status = resultStatus.Status;

                        if (status == ConfigStatus.Successful)
                        {
                            SetFlowItem(resultStatus.Item, null);
                            SetInternalCheckedOutState(false);
                            TraceTopics.Workspace.status("Successfully checked in flow.");
                            return true;
                        }

                        // After a failed check-in, the member is kept checked out and marked
                        // latest, so the user can retry without losing the lock.
                        SetInternalCheckedOutState(true);

                        TraceTopics.Workspace.status("Error checking in flow, Status={}", status);
                        return false;
                    }
                }
                catch (SerializationException exp)
                {
                    MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Serialization_Failed, global::PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.NativeParentWindow);
                    TraceTopics.Workspace.exception(exp);
                    return false;
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }

        #endregion

        #region Checkout
        /// <summary>
        /// Checks out the flow
        /// </summary>
        /// <param name="breakLock">True if the lock should be broken when a lock on the server is found.</param>
        /// <returns>True if a Lock is successfully obtained on the flow.</returns>
        public bool CheckOut(bool breakLock)
        {
            // Locks the flow on the server. A deleted flow is undeleted first. With breakLock,
            // another user's lock is force-unlocked and the lock is retried once. On success, the
            // member switches to the new saved version returned by the server.
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.CheckOut"))
            {
                try
                {
                    lock (_memberLock)
                    {
                        bool success = false;

                        if (HeadRevisionFlowItem == null)
                        {
                            TraceTopics.Workspace.error("Error checking out flow because HeadRevisionFlowItem is null for flow: {}", ToString());
                            return false;
                        }

                        TraceTopics.Workspace.status("Checking out member: {}", ToString());

                        // Already checked out counts as success, and no request is sent.
                        if (IsCheckedOut)
                        {
                            TraceTopics.Workspace.warning("Flow is already checked out, why did the designer allow check out to be pressed?");
                            return true;
                        }

                        if (IsDeleted)
                        {
                            TraceTopics.Workspace.status("Flow is deleted, so before attempting a checkout I'm going to undelete it.");
                            if (!UnDelete())
                            {
                                TraceTopics.Workspace.error("Failed to undelete the flow, so I'm bailing the checkout operation.");
                                return false;
                            }
                        }

                        Version savedVersion = null;

                        //Send up the request
                        var request = new LockFlowItemsRequest();
                        request.AddFlowItem(Category, Id, LockOperation.Lock);
                        LockFlowItemsResults results = FlowCache.FlowCatalog.LockFlowItems(request);

                        var result = results.GetResultStatus(Id);
                        ConfigStatus status = result.Status;

                        if (status == ConfigStatus.FlowAlreadyLocked)
                        {
                            if (breakLock)
                            {
                                // ForceUnlock discards that user's working changes on the server
                                // before the lock is taken again.
                                if (ForceUnlock())
                                {
                                    results = FlowCache.FlowCatalog.LockFlowItems(request);
                                    result = results.GetResultStatus(Id);
                                    status = result.Status;

                                    if (status == ConfigStatus.Successful)
                                    {
                                        SetFlowItem(result.Item, null);
                                        savedVersion = result.SavedVersion;
                                        TraceTopics.Workspace.status("Successfully locked flow.");
                                        success = true;
                                    }
                                    else
                                    {
                                        TraceTopics.Workspace.error("Error locking flow, Status={}", status);
                                    }
                                }
                                else
                                {
                                    TraceTopics.Workspace.error("Failed to forceably unlock the flow");
                                }
                            }
                            else
                            {
                                TraceTopics.Workspace.warning("Flow already locked, and CheckOut wasn't told to break the lock.");
                            }
                        }
                        else switch (status)
                        {
                            case ConfigStatus.NoSavedVersionToLock:
                                TraceTopics.Workspace.error("Got NoSavedVersionToLock but I wasn't able to save the current member.");
                                break;
                            case ConfigStatus.Successful:
                                SetFlowItem(result.Item, null);
                                savedVersion = result.SavedVersion;
                                TraceTopics.Workspace.status("Successfully locked flow.");
                                success = true;
                                break;
                            default:
                                TraceTopics.Workspace.error("Error locking flow, Status={}", status);
                                break;
                        }

                        // A failed lock changes nothing locally. The log message's "reverting" has
                        // no matching step.
                        if (!success)
                        {
                            TraceTopics.Workspace.status("Failed to gain lock, so I'm reverting the version back to its original value.  Version={}", Version);
                        }
                        else
                        {
                            // A lock without a saved version cannot be worked on. The lock is
                            // released again, and the result of that release is ignored.
                            if (savedVersion == null)
                            {
                                TraceTopics.Workspace.error("Locked a flow but the new saved version was blank for member: {}", ToString());
                                TraceTopics.Workspace.status("Attempting to force unlock since check out failed but the lock succeeded.");
                                ForceUnlock();
                                return false;
                            }

                            TraceTopics.Workspace.status("This will produce a new version, so update the version of our local flow.  New Version={}", savedVersion);

                            //PDT-586 - Only reset the top level designable object if the version is different.  This fixes
                            //changes being lost between checking out Dev Processes/Accounts and then checking them back in.  (You'd see
                            //a checked out instance with changes that apparently never got saved.)
                            if (Version == null || savedVersion != global::PELMEDEX.ProcessAutomation.Base.RevisionedDesignableObject.Versions.GetRevisionForCheckedOutFlow(Version))
                            {
                                RevisionedDesignableObject = null;
                            }

                            //Here we're setting the server's saved version to be the new working version.
                            //we used to check it at load time then as well, but that isn't necessary anymore becauase we're
                            //keeping it up to date.
                            Version = savedVersion;

                            //Set internal state
                            SetInternalCheckedOutState(true);
                        }

                        return success;
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }
        #endregion

        #region ForceUnlock
        /// <summary>
        /// Forceably unlocks the flow (if you have sufficient permissions) and discards all changes that exist for the working 
        /// version of the flow.
        /// </summary>
        public bool ForceUnlock()
        {
            // Discards the working version on the server and releases the lock. A flow with no
            // published or checked-in version is deleted instead. Returns false without a flow
            // item, and also for FlowNotLocked, which is not logged as an error.
            using (var disposableEvent = TraceTopics.Workspace.scope("Workspace.ForceUnlock"))
            {
                try
                {
                    lock (_memberLock)
                    {
                        TraceTopics.Workspace.status("Forceably unlocking member: {}", ToString());

                        if (HeadRevisionFlowItem == null)
                        {
                            TraceTopics.Workspace.error("HeadRevisionFlowItem was null!");
                            return false;
                        }

                        // This must be captured before the unlock. Afterwards, SetFlowItem
                        // replaces the saved version, and the comparison no longer means the
                        // member was editing the saved copy.
                        bool loaded = Version == SavedVersion;

                        //If this flow isn't really on the server, then just change it to a delete
                        if (IsNew)
                        {
                            TraceTopics.Workspace.status("Got force unlock on a flow without a published or checked in version.  Changing it into a delete");
                            var deleteResult = Delete();
                            return deleteResult == WorkspaceRequestResult.Success;
                        }

                        //Send up the request
                        var request = new LockFlowItemsRequest();
                        request.AddFlowItem(Category, Id, LockOperation.UnlockAndDiscard);
                        LockFlowItemsResults results = FlowCache.FlowCatalog.LockFlowItems(request);

                        var result = results.GetResultStatus(Id);
                        ConfigStatus status = result.Status;

                        if (status == ConfigStatus.Successful)
                        {
                            // The released lock first, so that it is not taken for another user's,
                            // and LatestVersion below is the server's, not the discarded one.
                            SetInternalCheckedOutState(false);
                            //Either the member is loaded or its not.  If its not loaded, SetHeaderRevisionFlowItem will trigger fetching
                            SetFlowItem(result.Item, null);

                            //Since the member is loaded it's still locked in the workspace, but we discarded 
                            //all the changes, so just reset versions.
                            if (loaded)
                            {
                                // Without any checked-in or published version to fall back to, the
                                // flow is deleted instead.
                                if (LatestVersion == null)
                                {
                                    //This means that there are no checkedin or published versions, which means it's brand new.  So just delete it.
                                    var deleteResult = Delete();
                                    return deleteResult == WorkspaceRequestResult.Success;
                                }

                                // The member moves back to the server's latest version and drops
                                // the loaded object that held the discarded changes.
                                Version = LatestVersion;
                                RevisionedDesignableObject = null;
                            }

                            TraceTopics.Workspace.status("Successfully force unlocked flow.");
                            return true;
                        }

                        if (status != ConfigStatus.FlowNotLocked)
                        {
                            TraceTopics.Workspace.error("Error breaking flow lock, Status={}", status);
                        }

                        return false;
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }
        #endregion

        #region CustomImage Property
        private System.Drawing.Image _customImage;

        /// <summary>
        /// Gets the CustomImage of the member.
        /// </summary>
        public System.Drawing.Image CustomImage
        {
            get
            {
                return _customImage;
            }

            // The member stores its own clone and disposes the previous one. The new image is also
            // written to the loaded object and, when a flow item exists, sent to the server. The
            // caller keeps ownership of the image passed in.
            set
            {
                if(_customImage != value)
                {
                    if(RevisionedDesignableObject !=null)
                    {
                        RevisionedDesignableObject.CustomImage = value;
                    }

                    TraceTopics.Workspace.status("Changing custom image");
                    
                    if(_customImage != null)
                    {
                        _customImage.Dispose();
                    }

                    if(value != null)
                    {
                        // Clone() returns object, so the as-cast yields null for an unexpected
                        // type.
                        _customImage = value.Clone() as System.Drawing.Image;
                    }
                    else
                    {
                        _customImage = null;
                    }

                    if(_item != null)
                    {
                        var data = new UpdatableFlowItemData(_item) { Image = _customImage };
                        UpdateFlowItemData(data);
                    }

                    OnPropertyChanged(PropertyNames.CustomImage);
                }
            }
        }

        #endregion

        #region IsSystem Property
        private bool _isSystem;

        /// <summary>
        /// Gets the IsSystem property.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                return _isSystem;
            }
            // Only sent to the server when a flow item exists. Before that, the value is sent with
            // the next full Save.
            set
            {
                if (_isSystem != value)
                {
                    _isSystem = value;

                    if (_item != null)
                    {
                        var data = new UpdatableFlowItemData(_item) { IsSystem = _isSystem };
                        UpdateFlowItemData(data);
                    }

                    OnPropertyChanged(PropertyNames.IsSystem);
                }
            }
        }

        #endregion

        #region IsTemplate Property
        private bool _isTemplate;

        /// <summary>
        /// Gets whether this item is a simple flow template.
        /// </summary>
        public bool IsTemplate
        {
            get
            {
                return _isTemplate;
            }
            set
            {
                if (_isTemplate != value)
                {
                    _isTemplate = value;

                    if (_item != null)
                    {
                        var data = new UpdatableFlowItemData(_item) { IsTemplate = _isTemplate };
                        UpdateFlowItemData(data);
                    }

                    OnPropertyChanged(PropertyNames.IsTemplate);
                }
            }
        }

        #endregion

        #region RequiredLicense
        
        /// <summary>
        /// Gets the required license that's associated to this member.
        /// </summary>
        public string RequiredLicense
        {
            get
            {
                if (RevisionedDesignableObject != null)
                {
                    return RevisionedDesignableObject.ICRequirements.RequiredLicense;
                }
                else
                {
                    return string.Empty;
                }
            }
            // The change notification is raised on every set, even when there is no loaded object
            // to receive the value.
            set
            {
                if (RevisionedDesignableObject != null)
                {
                    RevisionedDesignableObject.ICRequirements.RequiredLicense = value;
                }
                OnPropertyChanged(PropertyNames.RequiredLicense);
            }
        }
        #endregion

        #region IsLicenseRequired

        /// <summary>
        /// Gets whether this member requires a custom license.
        /// </summary>
        public bool IsLicenseRequired
        {
            get
            {
                return RevisionedDesignableObject != null && !string.IsNullOrEmpty(RevisionedDesignableObject.ICRequirements.RequiredLicense);
            }
        }

        #endregion

        #region GetLatestVersion
        /// <summary>
        /// Switches the member to use the latest version of the object.
        /// </summary>
        public bool GetLatestVersion()
        {
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.GetLatestVersion"))
            {
                try
                {
                    lock (_memberLock)
                    {
                        TraceTopics.Workspace.status("Getting the latest version of member: {}", ToString());

                        // Nothing is fetched here. The member moves to LatestVersion and drops the
                        // loaded object, so the next load reads that version.
                        if (!IsLatestVersion)
                        {
                            if (HeadRevisionFlowItem != null)
                            {
                                TraceTopics.Workspace.status("Lastest version is {}", LatestVersion);

                                // The version is assigned before the object is cleared, so the
                                // setter also updates the revision of the outgoing object.
                                this.Version = LatestVersion;
                                RevisionedDesignableObject = null;

                                TraceTopics.Workspace.status("Successfully switched this member to the latest version");
                                return true;
                            }
                            else
                            {
                                TraceTopics.Workspace.error("WorkspaceMember.GetLatestVersion couldn't fetch the latest version because HeadRevisionFlowItem was null!");
                                return false;
                            }
                        }
                        else
                        {
                            TraceTopics.Workspace.status("We already had the latest version");
                            return true;
                        }
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }
        #endregion

        #region Publish
        /// <summary>
        /// Publishes this member as the current flow configuration, making it avaliable to users that don't
        /// have this flow checked out or have saved a version of it.
        /// </summary>
        public WorkspaceRequestResult Publish()
        {
            using (var disposableEvent = TraceTopics.Workspace.scope("WorkspaceMember.Publish"))
            {
                try
                {
                    lock (_memberLock)
                    {

                        if (Category == FlowItemCategory.None || string.IsNullOrEmpty(Id))
                        {
                            TraceTopics.Workspace.error("Category was none or Id was empty when attempting to publish.  Member={}", ToString());
                            return WorkspaceRequestResult.Failure;
                        }

                        // Publishing requires a loaded, valid object. A checked-out flow is
                        // checked in first, and a failed check-in stops the publish.
                        if (RevisionedDesignableObject == null)
                        {
                            TraceTopics.Workspace.error("No revisioned designable object exists, so I can't publish. Member={}", ToString());
                            return WorkspaceRequestResult.Failure;
                        }

                        if (!RevisionedDesignableObject.IsValid)
                        {
                            TraceTopics.Workspace.error("The member contains errors, IsValid is false, so I can't publish.  Member={}", ToString());
                            return WorkspaceRequestResult.Failure;
                        }

                        //If we need to check in, do that
                        if (IsCheckedOut)
                        {
                            if (!CheckIn())
                            {
                                TraceTopics.Workspace.error("Failed to check in, so I can't publish.  Member={}", ToString());
                                return WorkspaceRequestResult.Failure;
                            }
                        }

                        //Send up the request
                        var request = new PublishFlowItemsRequest();
                        request.AddFlowItem(Category, Id, PublishOperation.SaveAsIs);
                        PublishFlowItemsResults results = FlowCache.FlowCatalog.PublishFlowItems(request);

                        var result = results.GetResultStatus(Id);
                        ConfigStatus status = result.Status;

                        if (status == ConfigStatus.AuthorizationFailed)
                        {
                            TraceTopics.Workspace.status("The user is not authorized to publish flow.");
                            return WorkspaceRequestResult.AccessDenied;
                        }

                        if (status != ConfigStatus.Successful)
                        {
                            TraceTopics.Workspace.status("Error publishing flow, Status={}", status);
                            return WorkspaceRequestResult.Failure;
                        }

                        SetFlowItem(result.Item, null);
                        // After publishing, the member tracks the published version.
                        Version = result.Item.PublishedVersion;
                        TraceTopics.Workspace.status("Successfully published flow.");
                        return WorkspaceRequestResult.Success;
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                    throw;
                }
            }
        }
        #endregion

        #region OnPropertyChanged

        private PropertyChangedEventHandler _propertyChangedEvent;

        /// <summary>
        /// Raises the <see cref="WorkspaceMember.PropertyChanged" /> event.
        /// </summary>
        /// <param name="propertyName">Name of the property that changed.</param>
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the handler makes the null check and the call use the same delegate, even if
            // a handler is removed concurrently.
            PropertyChangedEventHandler handler = _propertyChangedEvent;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));

                // Every property change also re-raises Icon and Tooltip, because both are derived
                // from other state. Excluding those two names stops the recursion after one level.
                if (propertyName != PropertyNames.Icon && propertyName != PropertyNames.Tooltip)
                {
                    OnPropertyChanged(PropertyNames.Icon);
                    OnPropertyChanged(PropertyNames.Tooltip);
                }
            }
        }

        #endregion

        /// <summary>
        /// Event notification telling others that the item as changed.
        /// </summary>
        public EventHandler Changed;

        #region PropertyChanged Event

        /// <summary>
        /// Occurs when this member notices a property change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized add and remove lock on this instance. The warning only logs strong
            // subscribers; they are still added.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Warns about handlers added outside the weak event managers or WPF elements,
                // since a strong subscriber keeps this member reachable.
                if (value.Target == null ||
                    value.Target.GetType() != typeof(PropertyChangedWeakEventManager) &&
                    value.Target.GetType() != typeof(PropertyChangedEventManager) &&
                    !(Type.GetType("System.Windows.FrameworkElement, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")?.IsInstanceOfType(value.Target) ?? false))
                {
                    TraceTopics.Workspace.warning("Someone just added an event handler to PropertyChanged that didn't come from PropertyChangedWeakEventManager!");
                }
                _propertyChangedEvent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _propertyChangedEvent -= value;
            }
        }
        #endregion

        #region OnOtherUserUnlocked Event
        /// <summary>
        /// Occurs when this member notices that a different user has unlocked the item.
        /// </summary>
        public event EventHandler OnOtherUserUnlocked;
        #endregion

        #region Implicit Operators

        /// <summary>
        /// Implicitly casts to a WorkspaceMember from a VersionKey.
        /// </summary>
        /// <param name="versionKey">The key to convert.</param>
        /// <returns>A new workspace member if versionKey isn't null, otherwise null.</returns>
        public static implicit operator WorkspaceMember(VersionKey versionKey)
        {
             // Creating a member runs CommonConstructor, so this conversion subscribes to the
             // cache and may fetch, or even save, a flow item.
             return new WorkspaceMember(versionKey);
        }

        /// <summary>
        /// Implicitly casts to a VersionKey from a WorkspaceMember.
        /// </summary>
        public static implicit operator VersionKey(WorkspaceMember member)
        {
            // Throws NullReferenceException for a null member.
            return new VersionKey(member.Category, member.Id, member.Version);
        }
        #endregion

        #region ToString
        /// <summary>
        /// Produces a very descriptive string containing all the inforamtion that would be needed
        /// to dissect the member during debugging.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.CurrentCulture, "WorkspaceMember Name={0}, Version={1}, Category={2}, Id={3}, HeadRevisionFlowItem={4}, DesignableObject={5}",
                Name ?? "null",
                Version,
                Category,
                Id,
                HeadRevisionFlowItem != null ? HeadRevisionFlowItem.ToString() : "null",
                RevisionedDesignableObject != null ? RevisionedDesignableObject.ToString() : "null");
        }
        #endregion

        /// <summary>
        /// True only when a flow item could be found and the flow is not marked deleted on the
        /// server.
        /// </summary>
        internal bool FetchFlowItemIfNotDeleted()
        {
            bool result = FetchFlowItemForMember();
            if (result)
            {
                if (IsDeleted)
                {
                    TraceTopics.Workspace.warning("The following member was in the workspace but had previously been deleted on the server. Member={}", ToString());
                    return false;
                }
                return true;
            }
            return false;
        }
        #region Dispose
        private bool _isDisposed;

        /// <summary>
        /// Disposes this object.
        /// </summary>
        public void Dispose()
        {
            // Dispose is safe to call more than once. Failures are logged and swallowed, and the
            // instance is marked disposed in every case.
            if (_isDisposed == false)
            {
                try
                {
                    if (FlowCache != null)
                    {
                        FlowCache.FlowItemChanged -= FlowCacheFlowItemChanged;
                    }

                    if (RevisionedDesignableObject != null)
                    {
                        // Assigning null through the property removes the weak listener and
                        // disposes the old object.
                        RevisionedDesignableObject = null;
                    }

                    if (HeadRevisionFlowItem != null)
                    {
                        _item = null;
                    }

                    if (_customImage != null)
                    {
                        _customImage.Dispose();
                        _customImage = null;
                    }
                }
                catch (Exception exp)
                {
                    TraceTopics.Workspace.exception(exp);
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }
        #endregion

        #region IWeakEventListener
        /// <summary>
        /// Receives property change notifications from the designable object.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only property changes from the currently held object are handled. Events from an
            // object that has since been replaced are ignored and reported as unhandled.
            if ((managerType == typeof(PropertyChangedWeakEventManager)) && (sender == _versionedObject))
            {
                VersionedObjectPropertyChanged(sender, e as System.ComponentModel.PropertyChangedEventArgs);
                return true;
            }

            return false;
        }
        #endregion
    }
}
