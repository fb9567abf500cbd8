/*
 * Workspace manages the workflow design workspace: it finds its explorer bar group and content
 * group, starts a ten-minute idle watcher and builds a search sidebar view, all during
 * construction. It locks and unlocks the workspace through Pas.ConfigWorkspace and works out the
 * enabled state of the menu commands from the active workspace member, the active object and the
 * active list. Open posts every request to the UI thread. While the workflow content group is not
 * active, opened objects are queued and then opened when Css reports that group as activated.
 * Designer controller hosts are created lazily, one per top-level revisioned object id, and reused
 * for later opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xaml;
using System.Xml.Serialization;
using PELMEDEX.Cafe.CategoriesModule;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Navigation.Events;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Interface.Base;
using PELMEDEX.ProcessAutomation.Interface.Configuration;
using PELMEDEX.ProcessAutomation.Workspace.Properties;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    [DoXmlName("Workspace")]
    [DoXmlAttribute("OpenObjectId", "openObjectId")]
    [DoXmlOtherChildren("InternalMembers", "MemberList")]
    public sealed partial class Workspace : IWorkspace, IXmlSerializable, PELMEDEX.WeakEvents.IWeakEventListener, IWorkspaceOps
    {
        #region Constants

        private const string WorkspaceServerFolder = "ProcessAutomation";
        private const string WorkspaceFileName = "Workspace.paw";

        #endregion

        #region Fields

        /// <summary>
        /// Workflow navigation bar group picked in the constructor; it stays null when the explorer
        /// bar has no groups or none has the Workflow id.
        /// </summary>
        private readonly PELMEDEX.Cafe.Interface.Navigation.INavBarGroup _group;
        private IWorkspaceMember _activeWorkspaceMember;
        private IDesignableObject _activeObject;
        private IRevisionedDesignableObject _searchRevisionedDesignableObject;
        private IDesignableObjectList _activeObjectList;
        /// <summary>
        /// Only wired up when the explorer bar has groups, so in hosts without one the idle and
        /// activity events never reach this class.
        /// </summary>
        private readonly ApplicationIdle _applicationIdle = new ApplicationIdle();
        /// <summary>
        /// While set, UpdateCommands returns at once and leaves command states untouched.
        /// </summary>
        private bool _isLoadingOrUnLoading;
        private bool _isLoaded;
        private object _internalActiveObject;
        /// <summary>
        /// Controller hosts keyed by revisioned designable object Id; GetControllerHost adds an
        /// entry the first time an id is seen and returns that same host afterwards.
        /// </summary>
        private readonly Dictionary<string, IDesignerControllerHost> _controllerHostsDict = new Dictionary<string, IDesignerControllerHost>();
        private readonly Dictionary<string, IRevisionedDesignableObject> _dataMap = new Dictionary<string, IRevisionedDesignableObject>();
        private IDesignableObject _draggingObject;
        private readonly ReaderWriterLock _memberLock = new ReaderWriterLock();
        private readonly WorkspaceMemberCollection _members;
        private string _openObjectId;
        private bool _idleSaved;
        private readonly PELMEDEX.Cafe.Interface.Content.IContentGroup _contentGroup;
        /// <summary>
        /// Objects whose Open arrived while the workflow content group was inactive;
        /// ShowDeferredObjects replays and empties this list once the group becomes active.
        /// </summary>
        private readonly List<IDesignableObject> _deferredObjectsToShow = new List<IDesignableObject>();

        /// <summary>
        /// Keeps track of the reason for the last SaveAll performed on the Workspace.
        /// </summary>
        private SaveAllReason _lastSaveAllReason = SaveAllReason.NOT_SET;
        /// <summary>
        /// Sidebar entry and its view, both created by CreateSearchSidebar from the constructor;
        /// _showSearch becomes true once they exist.
        /// </summary>
        private PELMEDEX.Cafe.Interface.Content.ISidebarView _searchSidebarView;
        private SearchView _searchView;
        private bool _showSearch = false;

        #endregion

        #region Public Properties

        /// <summary>
        /// Read-only exposure of the object currently being dragged.
        /// </summary>
        public IDesignableObject DraggingObject => _draggingObject;

        #endregion

        #region Constructor

        public Workspace()
        {
            // The member collection is created first and given this instance, so it exists before
            // Clear or any event handler can touch it.
            _members = new WorkspaceMemberCollection(this);

            //	If there is no ExplorerBar (such as in the Management Client)
            //	then skip a bunch of things.
            if (NavigationService.ExplorerBar.Groups.Count > 0)
            {
                // Takes the first group whose Id equals the Workflow group id and stops looking.
                foreach (INavBarGroup group in NavigationService.ExplorerBar.Groups)
                {
                    if (group.Id == MyContentGroups.Workflow)
                    {
                        _group = group;
                        break;
                    }
                }
                // Clear and the idle setup run only when an explorer bar with groups is present.
                Clear();
                // Idle threshold is ten minutes (hours 0, minutes 10, seconds 0).
                _applicationIdle.IdleTime = new TimeSpan(0, 10, 0);
                _applicationIdle.IdleAsync += ApplicationIdleIdleAsync;
                _applicationIdle.Activity += ApplicationIdleActivity;
            }

            // The content group is looked up whether or not there is an explorer bar;
            // CreateSearchSidebar and the deferral logic in Open both depend on it being set here
            // first.
            _contentGroup = Css.ContentGroups[MyContentGroups.Workflow];
            // The handler fires for every content group activation and filters for this
            // workspace's group itself.
            Css.ContentGroupActivated += Css_ContentGroupActivated;

            // Must run after _contentGroup is assigned, because the sidebar is added under that
            // group.
            CreateSearchSidebar();
        }

        #endregion

        #region Search Sidebar View

        /// <summary>
        /// Adds a new Search view to this content group's Search sidebar, using the registered
        /// Search view definition and the new SearchView as its content.
        /// </summary>
        private void CreateSearchSidebar()
        {
            _searchView = new SearchView();
            _searchSidebarView = _contentGroup.Sidebars[MySidebars.Search]
                .Views.AddNew(Css.RegisteredSidebars[MySidebars.Search].Views[MySidebarViews.Search],
                              MySidebarViews.Search, null, _searchView);
            _showSearch = true;
        }

        #endregion

        #region Content Group Activation

        /// <summary>
        /// Reference comparison with _contentGroup means activating any other group does nothing
        /// here.
        /// </summary>
        private void Css_ContentGroupActivated(object sender, EventArgs e)
        {
            if (Css.ActiveContentGroup == _contentGroup)
            {
                TraceTopics.Workspace.status("Content group activated: group={}", Css.ActiveContentGroup);
                if (_deferredObjectsToShow.Count > 0)
                {
                    // Replays queued Open requests only when there is something queued.
                    ShowDeferredObjects();
                }
            }
        }

        /// <summary>
        /// Each object goes back through Open, which rechecks the active content group before it
        /// opens anything, and the list is cleared only after the loop so it is not changed while
        /// being enumerated.
        /// </summary>
        private void ShowDeferredObjects()
        {
            foreach (var designableObject in _deferredObjectsToShow)
            {
                TraceTopics.Workspace.status("Showing deferred designable object, designableObject={}", designableObject);
                Open(designableObject);
            }
            _deferredObjectsToShow.Clear();
        }

        #endregion

        #region Workspace Locking

        /// <summary>
        /// Passes the given computer name on to Pas.Disconnect along with fixed flag values.
        /// </summary>
        public void ReleaseWorkspace(string disconnectForComputer)
        {
            Pas.Disconnect(true, disconnectForComputer, false);
        }

        /// <summary>
        /// Attempts to lock the workspace.
        /// </summary>
        /// <returns>True if the workspace could be locked, false otherwise.</returns>
        internal static bool LockWorkspace()
        {
            //	Do not swallow the exceptions here, we need them in the calling code.
            using (TraceTopics.Workspace.scope("LockWorkspace"))
            {
                // A non-OK status shows an error box to the user and returns false, while an
                // exception is traced and then rethrown unchanged.
                try
                {
                    WorkspaceItem workspaceItem;

                    TraceTopics.Workspace.status("Attempting to lock the workspace");

                    // The out parameter receives the workspace item from the lock call; only the
                    // returned status decides success here.
                    ConfigStatus configStatus = Pas.ConfigWorkspace.LockWorkspace(out workspaceItem);

                    if (configStatus != ConfigStatus.OK)
                    {
                        TraceTopics.Workspace.always("Failed to lock the workspace with status: '{}'", configStatus);
                        // The error box is parented to the native application window so it appears
                        // over the client.
                        MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Locking_Workspace, ProcessAutomationEnvironment.NativeParentWindow);
                        return false;
                    }

                    TraceTopics.Workspace.status("Successfully locked the workspace.");
                    return true;
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike LockWorkspace, a non-OK status here is only traced: no message is shown and the
        /// method returns normally. Exceptions are still traced and rethrown.
        /// </summary>
        internal void UnlockWorkspace()
        {
            using (TraceTopics.Workspace.scope("UnlockWorkspace"))
            {
                try
                {
                    //	Try to unlock the server version of the workspace.
                    TraceTopics.Workspace.status("Attempting to unlock the workspace");
                    ConfigStatus unlockStatus = Pas.ConfigWorkspace.UnlockWorkspace();

                    if (unlockStatus != ConfigStatus.OK)
                    {
                        TraceTopics.Workspace.always("Unable to unlock the workspace with status: {}", unlockStatus);
                        return;
                    }

                    TraceTopics.Workspace.status("Successfully unlocked workspace.");
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    throw;
                }
            }
        }

        #endregion

        #region Command Manager State

        /// <summary>
        /// Order matters. The loading/busy guard leaves all states as they are, busyMode disables
        /// every command, and otherwise commands are enabled broadly and then narrowed to match the
        /// current member and selection.
        /// </summary>
        internal void UpdateCommands(bool busyMode)
        {
            // Do not update commands while Loading/Unloading Workspace
            if (IsBusy || _isLoadingOrUnLoading)
            {
                return;
            }

            if (busyMode)
            {
                CommandManager.EnableCommands(false);
                return;
            }

            CommandManager.EnableCommands(true);

            // The member is looked up again by id in the workspace's own collection. Revert,
            // RemoveFromWorkspace, Export and the revisioned-object commands below use this
            // looked-up member, not ActiveWorkspaceMember directly.
            var workspaceMember = (ActiveWorkspaceMember != null) ? GetWorkspaceMemberById(ActiveWorkspaceMember.Id) : null;


            // Open Command (Needs non-null ActiveObject)
            Cms.Commands[Interface.Constants.Menus.Open].State = ActiveObject == null ? CommandState.Disabled : CommandState.Enabled;

            // New Commands
            foreach (var definition in Pas.DesignableObjectService.GetRevisionedDefinitionByCategory(DesignableObjectCategories.Program))
            {
                // The chained assignment gives both New command variants for each Program
                // definition the same state: enabled only when the workspace is loaded.
                Cms.Commands[Interface.Constants.Menus.New_Prefix + definition.Id].State =
                    Cms.Commands[Interface.Constants.Menus.New_Prefix_With_New_Text + definition.Id].State
                        = IsLoaded ? CommandState.Enabled : CommandState.Disabled;

                //	Open ... should be enabled if the workspace is loaded.
                Cms.Commands[Interface.Constants.Menus.File_Open + definition.Id].State =
                    IsLoaded ? CommandState.Enabled : CommandState.Disabled;
            }

            //	First we need to see if the active workspace member can even handle text (And thus show up in the process window).
            if (ActiveWorkspaceMember != null)
            {
                // Four selection cases follow: the active object is a revisioned (top-level)
                // object, any other active object, only an active list, or nothing selected.
                if (ActiveWorkspaceMember.RevisionedDesignableObject != null)
                {
                    // Counts as checked out only when the member is also loaded, so an unloaded
                    // checked-out member cannot rename, paste, delete or cut here.
                    bool isWorkspaceMemberCheckedOut = (ActiveWorkspaceMember.IsCheckedOut && ActiveWorkspaceMember.IsLoaded);
                    bool isWorkspaceMemberLoaded = ActiveWorkspaceMember.IsLoaded;

                    if (ActiveObject != null && (ActiveObject is IRevisionedDesignableObject))
                    {
                        bool isDataAvailable = false;
                        ClipboardOperations.IpaDataFormat dataFormat;
                        IDesignableObjectList nextAvailable;
                        IProvideDesignableObjectListContainers revisionedDesignableObject = ActiveWorkspaceMember.RevisionedDesignableObject as IProvideDesignableObjectListContainers;
                        // The clipboard check runs against the list containers of the member's
                        // revisioned object; the format and target list it reports are not used in
                        // this branch.
                        isDataAvailable = IsClipboardDataAvailableOnDesignableObjectListContainers(revisionedDesignableObject, out dataFormat, out nextAvailable);

                        // For a top-level object Delete is always enabled, while Copy and Cut are
                        // always disabled.
                        Cms.Commands[Interface.Constants.Menus.Delete].State = CommandState.Enabled;

                        // Copy
                        Cms.Commands[Interface.Constants.Menus.Copy].State = CommandState.Disabled;

                        //	Cut
                        Cms.Commands[Interface.Constants.Menus.Cut].State = CommandState.Disabled;

                        //	Clone
                        Cms.Commands[Interface.Constants.Menus.Clone].State =
                            (isWorkspaceMemberLoaded ? CommandState.Enabled : CommandState.Disabled);

                        //	Rename
                        Cms.Commands[Interface.Constants.Menus.Rename].State = isWorkspaceMemberCheckedOut ? CommandState.Enabled : CommandState.Disabled;

                        // Paste needs both a checked-out loaded member and clipboard data that
                        // fits one of the member's containers.
                        Cms.Commands[Interface.Constants.Menus.Paste].State =
                            (isWorkspaceMemberCheckedOut && isDataAvailable) ? CommandState.Enabled : CommandState.Disabled;

                        // Show Usage is offered only for objects that are search top containers.
                        CommandState showUsageState = ActiveObject is ISearchTopContainer ? CommandState.Enabled : CommandState.Disabled;
                        Cms.Commands[Interface.Constants.Menus.ShowUsage].State = showUsageState;

                    }
                    else if (ActiveObject != null)
                    {

                        //	Cut, Copy, Delete and Rename enabled if our selection is in a List. Cut, Delete and Rename also need the workspace member to be checked out.
                        IProvideDesignableObjectListContainers parentProvider = null;
                        IProvideDesignableObjectListContainers objectsProvider = null;

                        // The object counts as a list element when its grandparent provides list
                        // containers; the list itself is then obtained from that grandparent.
                        if (ActiveObject.Parent != null && ActiveObject.Parent.Parent != null && ActiveObject.Parent.Parent is IProvideDesignableObjectListContainers)
                        {
                            parentProvider = ActiveObject.Parent.Parent as IProvideDesignableObjectListContainers;
                        }

                        // The clipboard check runs against the selected object's own containers,
                        // so Paste here targets lists inside the selection.
                        objectsProvider = ActiveObject as IProvideDesignableObjectListContainers;

                        bool isDataAvailable = IsClipboardDataAvailableOnDesignableObjectListContainers(objectsProvider, out ClipboardOperations.IpaDataFormat dataFormat, out IDesignableObjectList nextAvailable);

                        // A null list disables Delete, Cut, Copy and Rename. For example, with the
                        // object in a list and the member checked out, all four are enabled; if
                        // the member is not checked out, only Copy is.
                        IDesignableObjectList objectList = (parentProvider != null) ? parentProvider.GetObjectListForContainer(ActiveObject) : null;

                        Cms.Commands[Interface.Constants.Menus.Delete].State =
                            (objectList == null) ? CommandState.Disabled :
                            ((isWorkspaceMemberCheckedOut)
                                    ? CommandState.Enabled
                                    : CommandState.Disabled);

                        Cms.Commands[Interface.Constants.Menus.Cut].State = (objectList == null) ? CommandState.Disabled : ((isWorkspaceMemberCheckedOut) ? CommandState.Enabled : CommandState.Disabled);

                        // Copy
                        Cms.Commands[Interface.Constants.Menus.Copy].State = (objectList == null) ? CommandState.Disabled : CommandState.Enabled;

                        Cms.Commands[Interface.Constants.Menus.Rename].State =
                            (isWorkspaceMemberCheckedOut && objectList != null) ? CommandState.Enabled : CommandState.Disabled;

                        // Clone is only possible for a top-level revisioned object.
                        Cms.Commands[Interface.Constants.Menus.Clone].State = CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Paste].State =
                            (isWorkspaceMemberCheckedOut && isDataAvailable) ? CommandState.Enabled : CommandState.Disabled;

                        CommandState showUsageState = ActiveObject is ISearchTopContainer ? CommandState.Enabled : CommandState.Disabled;
                        Cms.Commands[Interface.Constants.Menus.ShowUsage].State = showUsageState;
                    }
                    else if (ActiveList != null)
                    {
                        //	If the IDataObject has nothing we'll use a disabled item.
                        bool isDataAvailable = IsClipboardDataAvailableUnderList(ActiveList, out ClipboardOperations.IpaDataFormat dataFormat, out IDesignableObjectList nextAvailable);

                        Cms.Commands[Interface.Constants.Menus.Delete].State = CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Cut].State = CommandState.Disabled;


                        // Copy         (Can't Copy a SubSystem - that is, the slots themselves)
                        Cms.Commands[Interface.Constants.Menus.Copy].State = CommandState.Disabled;

                        //	Always disabled for slots.
                        Cms.Commands[Interface.Constants.Menus.Clone].State = CommandState.Disabled;

                        // Paste into a selected list needs the list reported by the clipboard
                        // check as the next available target to be this very list; any other list
                        // keeps Paste disabled.
                        Cms.Commands[Interface.Constants.Menus.Paste].State =
                            (isWorkspaceMemberCheckedOut && isDataAvailable && ActiveList == nextAvailable) ? CommandState.Enabled : CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Rename].State = CommandState.Disabled;
                    }
                    else
                    {
                        // Nothing is selected, so none of the edit commands has a target.
                        Cms.Commands[Interface.Constants.Menus.Delete].State = CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Cut].State = CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Copy].State = CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Paste].State = CommandState.Disabled;

                        Cms.Commands[Interface.Constants.Menus.Rename].State = CommandState.Disabled;

                        //	Always disabled for not much selected
                        Cms.Commands[Interface.Constants.Menus.Clone].State = CommandState.Disabled;
                    }
                }
                else
                {
                    //	The revisioned designable object was null, so everything but Delete is disabled.

                    Cms.Commands[Interface.Constants.Menus.Delete].State = CommandState.Enabled;

                    // With no revisioned object behind the member, Delete is the only edit command
                    // left enabled.
                    Cms.Commands[Interface.Constants.Menus.Cut].State = CommandState.Disabled;

                    Cms.Commands[Interface.Constants.Menus.Copy].State = CommandState.Disabled;

                    Cms.Commands[Interface.Constants.Menus.Paste].State = CommandState.Disabled;

                    Cms.Commands[Interface.Constants.Menus.Rename].State = CommandState.Disabled;

                    Cms.Commands[Interface.Constants.Menus.Clone].State = CommandState.Disabled;
                }
            }


            //	Revert
            Cms.Commands[Interface.Constants.Menus.Revert].State = ((workspaceMember != null) && (workspaceMember.IsCheckedOut) && (!workspaceMember.IsNew)) ? CommandState.Enabled : CommandState.Disabled;

            // Members that are still new cannot be removed from the workspace; the member must
            // also be found by id.
            Cms.Commands[Interface.Constants.Menus.RemoveFromWorkspace].State = ((workspaceMember != null) && !workspaceMember.IsNew) ? CommandState.Enabled : CommandState.Disabled;

            //	Save
            Cms.Commands[Interface.Constants.Menus.Save].Title =
                ActiveWorkspaceMember == null ? Resources.Menu_Save : Resources.Menu_Save;

            //	Export
            Cms.Commands[Interface.Constants.Menus.Export].State =
                (workspaceMember != null) ? CommandState.Enabled : CommandState.Disabled;

            // With an active member the title names it through the format resource; otherwise the
            // generic title is used.
            Cms.Commands[Interface.Constants.Menus.Export].Title =
                (ActiveWorkspaceMember == null) ? Resources.Menu_Export : string.Format(Resources.Menu_Export_Specific_Flow, ActiveWorkspaceMember.Name);

            //	Export Template
            Cms.Commands[Interface.Constants.Menus.Export_Template].State =
                (workspaceMember != null && workspaceMember.IsLoaded && FlowCache.AreTemplatesSupported) ? CommandState.Enabled : CommandState.Disabled;

            // The template export title follows the same rule. Its state above also needs a loaded
            // member and template support in FlowCache.
            Cms.Commands[Interface.Constants.Menus.Export_Template].Title =
                (ActiveWorkspaceMember == null) ? Resources.Menu_Export_Template : string.Format(Resources.Menu_Export_Template_Specific_Flow, ActiveWorkspaceMember.Name);


            // When only a list is selected, the revisioned-object commands are evaluated against
            // the list's parent instead of a null active object.
            if (ActiveObject == null && ActiveList != null)
            {
                CommandManager.EnableCommandsForRevisionedObject(workspaceMember, ActiveList.Parent);
            }
            else
            {
                CommandManager.EnableCommandsForRevisionedObject(workspaceMember, ActiveObject);
            }
        }

        #endregion

        #region Controller Host Wrappers

        /// <summary>
        /// The first call for an id creates a host bound to the workspace member with that id and
        /// stores it. Later calls with the same id return the stored host, so each top-level object
        /// keeps one host.
        /// </summary>
        public IDesignerControllerHost GetControllerHost(IRevisionedDesignableObject revisionedDesignableObject)
        {
            IDesignerControllerHost host = null;

            if (!_controllerHostsDict.TryGetValue(revisionedDesignableObject.Id, out host))
            {
                host = new DesignerControllerHost(GetWorkspaceMemberById(revisionedDesignableObject.Id));
                _controllerHostsDict.Add(revisionedDesignableObject.Id, host);
            }

            return host;
        }

        #endregion

        #region Open Operation

        /// <summary>
        /// These overloads fill in defaults: no object to select, no close-and-reopen, and no
        /// explicit controller type.
        /// </summary>
        public void Open(IDesignableObject designableObject)
        {
            Open(designableObject, null, false, null);
        }

        public void Open(IDesignableObject designableObject, IDesignableObject objectToSelect)
        {
            Open(designableObject, objectToSelect, false, null);
        }

        public void Open(IDesignableObject designableObject, bool closeAndReopenIfAlreadyOpen, Type controllerType)
        {
            Open(designableObject, null, closeAndReopenIfAlreadyOpen, controllerType);
        }

        /// <summary>
        /// Opens the corresponding designer for the given IDesignableObject.
        /// </summary>
        /// <param name="designableObject">IDesignableObject to open.</param>
        /// <param name="objectToSelect">IDesignableObject to select (Can be null).</param>
        /// <param name="closeAndReopenIfAlreadyOpen">Will close the designable object if already open, and reopen it.</param>
        /// <param name="controllerType">Type implementing IControllerBase to use to host the object in the designer.</param>
        public void Open(IDesignableObject designableObject,
                         IDesignableObject objectToSelect,
                         bool closeAndReopenIfAlreadyOpen,
                         Type controllerType)
        {
            // Only the null check runs on the caller's thread, so ArgumentNullException reaches
            // the caller. Everything else runs later in the posted callback, where exceptions are
            // traced and rethrown on the UI thread instead of returning to the caller.
            using (TraceTopics.Workspace.scope("Workspace.Open"))
            {
                if (designableObject == null)
                    throw new ArgumentNullException(@"designableObject");

                //	Move the call into the UI thread. This is a call generally made through
                //	mouse events i.e. double clicking, but is also exposed in the API.
                PELMEDEX.ProcessAutomation.Core.UISyncContextResolver.Post(state =>
                    {
                        try
                        {
                            // Defer Open request if the workspace content group is NOT active
                            if (Css.ActiveContentGroup != _contentGroup)
                            {
                                TraceTopics.Workspace.status("Deferring designable object Open until group is active, ActiveContentGroup={}, designableObject={}", Css.ActiveContentGroup, designableObject);
                                // Contains keeps repeated Open calls for the same object from
                                // queuing it twice while the group is inactive.
                                if (!_deferredObjectsToShow.Contains(designableObject))
                                {
                                    _deferredObjectsToShow.Add(designableObject);
                                }
                                return;
                            }



                            // The host is chosen by the object's TopParent, so opening a nested
                            // object reuses the host of its root object.
                            IDesignerControllerHost designerControllerHost = GetControllerHost(designableObject.TopParent);

                            if (designerControllerHost != null)
                            {
                                // Close if we are configured to close the given designable object before re-opening
                                if (closeAndReopenIfAlreadyOpen)
                                {
                                    TraceTopics.Workspace.note("Attempting to find and close existing view for designable object: {}", designableObject.ToString());
                                    // Any existing view for this object is closed before Open is
                                    // called on the same host, which forces a fresh designer.
                                    designerControllerHost.Close(designableObject);
                                }

                                // Open on the host reports success as a bool; only on success is
                                // the object recorded as open and ItemOpened raised.
                                if (designerControllerHost.Open(designableObject, objectToSelect, controllerType))
                                {
                                    SetOpenObject(designableObject);
                                    // Copying the delegate to a local first keeps a handler that
                                    // unsubscribes between the null check and the call from
                                    // causing a null invocation.
                                    var itemOpenedDelegate = ItemOpened;
                                    if (itemOpenedDelegate != null)
                                    {
                                        itemOpenedDelegate(this, EventArgs.Empty);
                                    }
                                }
                                else
                                {
                                    // A failed open is only traced; no message is shown and the
                                    // previous open object is kept.
                                    TraceTopics.Workspace.error("Failed to open the designable object: {}", designableObject.ToString());
                                }
                            }
                            else
                            {
                                TraceTopics.Workspace.error("Unable to locate controller for: {}", designableObject.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                            throw;
                        }
                    }, null);
            }
        }

        /// <summary>
        /// Occurs when a root DesignableObject has been opened.
        /// </summary>
        public event EventHandler ItemOpened;

        #endregion
    }
}
