/*
 * Binds a designable object to a designer view built by a layout provider, and manages the
 * workflow sidebars around it: the toolbox, the data tree, the search view and a shared empty
 * placeholder. Start builds the view once per load cycle and adds a weak PropertyChanged listener
 * on the workspace member, then calls Activate. Activate shows the sidebars, replays the last
 * selection and marks Data as the workspace's open object. Deactivate hides sidebars only when the
 * newly active controller needs different ones, and Stop removes the listener, hides both sidebars
 * and clears the open object if it is this Data. Changes to the member's read-only state reach the
 * view, data tree, value-source grid and toolbox through the weak event, posted to the UI
 * synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Cafe.Interface.UserSettings;
using PELMEDEX.Common.Extensions;
using PELMEDEX.ProcessAutomation.Base.UI;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Windows.Controls;
using PELMEDEX.Windows.Forms;
using PELMEDEX.WeakEvents;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Maps a designable object to the DesignerView that displays it; the generic controller
    /// creates a new provider on every Start.
    /// </summary>
    public abstract class LayoutTypeProvider
    {
        #region abstract methods
        public abstract DesignerView GetLayoutType(IDesignableObject objectToView);
        #endregion
    }

    public class LayoutTypeProvider<TLayoutType> : LayoutTypeProvider
        where TLayoutType : DesignerView, new()
    {
        /// <summary>
        /// Ignores the object and returns a fresh instance of the layout type on each call.
        /// </summary>
        public override DesignerView GetLayoutType(IDesignableObject objectToView)
        {
            return new TLayoutType();
        }
    }

    /// <summary>
    /// Holds the shared state every controller exposes: the view, host, workspace member,
    /// designable object and a self-handled selection event.
    /// </summary>
    public abstract class DesignerControllerBase : IDesignerController
    {
        #region abstract methods

        public abstract string TabLabel { get; }
        public abstract string TabDescription { get; }
        public abstract DesignableObjectCategories TabDataType { get; }
        public abstract TreeDesignerView TabDataView { get; }
        public abstract void Start(IDesignerControllerHost host);
        public abstract void Stop();
        #endregion

        #region virtual methods
        /// <summary>
        /// Null means the controller has no data sidebar, so ShowData falls back to the empty pane.
        /// </summary>
        public virtual string TabDataViewId { get { return null; } }
        #endregion virtual methods

        public DesignerControllerBase()
        {
            // The controller subscribes to its own event, so each RaiseObjectsSelected also runs
            // the overridable OnObjectsSelected; Dispose removes this handler.
            this.ObjectsSelected += OnObjectsSelected;
        }

        public virtual void ShowData(IDataType variableToSelect)
        {
        }

        public event EventHandler<DesignableObjectsSelectedEventArgs> ObjectsSelected;

        public IDesignerView View { get { return _View; } }
        public IDesignerControllerHost Host { get { return _Host; } }

        /// <summary>
        /// Does nothing when there are no handlers; the constructor's own subscription keeps one
        /// attached until Dispose.
        /// </summary>
        public void RaiseObjectsSelected(object sender, DesignableObjectsSelectedEventArgs args)
        {
            if (ObjectsSelected != null)
            {
                ObjectsSelected(sender, args);
            }
        }

        protected virtual void OnObjectsSelected(object sender, DesignableObjectsSelectedEventArgs args) { }

        /// <summary>
        /// Set by derived classes in Start and cleared in Dispose.
        /// </summary>
        protected DesignerView _View;
        protected IDesignerControllerHost _Host;

        private IWorkspaceMember _WorkspaceMember;
        public IWorkspaceMember WorkspaceMember { get { return _WorkspaceMember; } set { _WorkspaceMember = value; } }

        private IDesignableObject _DesignableObject;
        public virtual IDesignableObject DesignableObject { get { return _DesignableObject; } set { _DesignableObject = value; } }

        #region dispose

        public virtual void Dispose()
        {
            this.ObjectsSelected -= OnObjectsSelected;
        }
        #endregion dispose

        public abstract void Deactivate();
        public abstract void Activate();
    }

    /// <summary>
    /// Base class for workspace designer controllers.  This class and its derivatives are directly tied to the <see cref="DesignerView"/> class.
    /// </summary>
    /// <typeparam name="TDesignableObject">The type of <see cref="IDesignableObject"/> that this is to be launched from.</typeparam>
    /// <typeparam name="TLayoutTypeProvider">The <see cref="LayoutTypeProvider"/> that creates the <see cref="DesignerView"/></typeparam>
    public abstract class DesignerControllerWithLayoutProvider<TDesignableObject, TLayoutTypeProvider> : DesignerControllerBase, IWeakEventListener
        where TDesignableObject : IDesignableObject
        where TLayoutTypeProvider : LayoutTypeProvider, new()
    {
        #region service handlers

        /// <summary>
        /// Kept as the concrete class because InternalWorkspace is reached through it; the as cast
        /// yields null for any other implementation. All service fields are fetched at
        /// construction, so the services must already be registered.
        /// </summary>
        private readonly ProcessAutomationService _ProcessAutomationService = ServicesManager.Get<IProcessAutomationService>() as ProcessAutomationService;
        private readonly ICommandManagerService _commandManagerService = ServicesManager.Get<ICommandManagerService>();
        private readonly IApplicationService _applicationService = ServicesManager.Get<IApplicationService>();
        private readonly IDesignableObjectService _designableObjectService = ServicesManager.Get<IDesignableObjectService>();
        private readonly IContentSpaceService _contentSpaceService = ServicesManager.Get<IContentSpaceService>();
        /// <summary>
        /// Key of the placeholder sidebar view shown when the toolbox or data tree has nothing to
        /// display; one such view is kept per sidebar.
        /// </summary>
        private readonly string NO_ITEMS_TO_SHOW = "NoItemsToShow";

        /// <summary>
        /// Handler object for most services that are commonly needed by deriving classes.
        /// </summary>
        protected IApplicationService ApplicationService { get { return _applicationService; } }

        /// <summary>
        /// Handler object for process automation services that are to be used by deriving classes.
        /// </summary>
        protected IProcessAutomationService ProcessAutomationService { get { return _ProcessAutomationService; } }

        /// <summary>
        /// Handler object for the command management service that is to be used by deriving classes.
        /// </summary>
        protected ICommandManagerService CommandManagerService { get { return _commandManagerService; } }

        /// <summary>
        /// Handler object for designable objects that is to be used by deriving classes.
        /// </summary>
        protected IDesignableObjectService DesignableObjectService { get { return _designableObjectService; } }

        /// <summary>
        /// Handler object for dynamic GUI components.
        /// </summary>
        protected IContentSpaceService ContentSpaceService { get { return _contentSpaceService; } }

        /// <summary>
        /// The workflow content group that holds the sidebars.
        /// </summary>
        protected IContentGroup ContentGroup { get { return ContentSpaceService.ContentGroups[MyContentGroups.Workflow]; } }

        #endregion service handlers

        #region fields

        /// <summary>
        /// Replayed by Activate so that returning to the tab restores the same selection in the
        /// value-source grid and in derived handlers.
        /// </summary>
        private ReadOnlyCollection<IDesignableObject> _lastSelectedObjects;
        /// <summary>
        /// Guards Start and Stop so the view is built and the weak listener added only once per
        /// load cycle.
        /// </summary>
        private bool _isLoaded = false;

        private TDesignableObject _data;

        /// <summary>
        /// The designable data to be built as a property grid
        /// </summary>
        public TDesignableObject Data
        {
            get { return _data; }
            // Every assignment, including the default one in Dispose, passes through GetDataToSet.
            private set { _data = GetDataToSet(value); }
        }

        /// <summary>
        /// Returns the data to store when <see cref="Data"/> is set.
        /// </summary>
        protected virtual TDesignableObject GetDataToSet(TDesignableObject value)
        {
            // Stores the value unchanged; derived classes may substitute another object.
            return value;
        }

        private DesignableObjectValueSourceDataGridView _valueSourceGrid;

        /// <summary>
        /// The objects valueSource dataGridView to be built
        /// </summary>
        protected DesignableObjectValueSourceDataGridView ValueSourceGrid
        {
            get { return _valueSourceGrid; }
            set { _valueSourceGrid = value; }
        }

        private DesignableObjectToolbox _toolbox;

        /// <summary>
        /// The objects toolbox of functionality as a tool box
        /// </summary>
        protected DesignableObjectToolbox Toolbox
        {
            get { return _toolbox; }
            set { _toolbox = value; }
        }

        /// <summary>
        /// Remembered from the last ShowToolbox so that HideToolbox removes the same sidebar view
        /// it showed.
        /// </summary>
        private string _toolboxId;

        /// <summary>
        /// The id of the Toolbox (based on TabType). This is needed to hide the correct toolbox when changing tabs without having to search and compare, which would be difficult to do.
        /// </summary>
        protected string ToolboxId
        {
            get { return _toolboxId; }
            set { _toolboxId = value; }
        }

        /// <summary>
        /// Used only in trace messages.
        /// </summary>
        private string _viewId;
        /// <summary>
        /// Cached once computed and never reset afterwards.
        /// </summary>
        private string _tabDataViewId;

        #endregion fields

        #region dispose

        /// <summary>
        /// Stop runs first, while WorkspaceMember and Data are still set, so the listener is
        /// removed from the real member and the open-object check can still match this Data.
        /// </summary>
        public override void Dispose()
        {
            Stop();

            WorkspaceMember = null;
            DesignableObject = null;
            Data = default(TDesignableObject);

            if (_View != null)
            {
                _View.Dispose();
                _View = null;
            }

            _Host = null;
            base.Dispose();
        }
        #endregion dispose

        #region DesignerController Implementation

        /// <summary>
        /// Builds the view on the first call or after a Stop; a repeated Start while loaded only
        /// re-activates.
        /// </summary>
        public override void Start(IDesignerControllerHost host)
        {
            if (!_isLoaded)
            {
                _Host = host;
                // DesignableObject must be set beforehand and be a TDesignableObject, or the cast
                // throws.
                this.Data = (TDesignableObject)DesignableObject;

                // CreateViewId reads Data.Name, so Data has to be assigned before this line.
                _viewId = CreateViewId();
                // A view left from before a Stop is replaced, so it is disposed.
                if (_View != null)
                {
                    _View.Dispose();
                }
                // A new provider and view are created each load cycle.
                _View = new TLayoutTypeProvider().GetLayoutType(Data);

                // The controller is attached before OnViewCreated so the view can reach it during
                // creation.
                _View.Controller = this;

                if (WorkspaceMember != null)
                {
                    // Without a workspace member, Editable keeps the view's own default.
                    _View.Editable = !WorkspaceMember.IsReadOnly;
                }

                _View.OnViewCreated();

                if (TabDataView != null)
                {
                    TabDataView.Controller = this;
                    // The data tree lists GUI variables and iterators, showing their fields and
                    // properties.
                    TabDataView.TreeViewInfo.DataType = DesignableObjectCategories.AGuiVariables | DesignableObjectCategories.Iterators;
                    TabDataView.TreeViewInfo.Style = TreeViewStyle.DisplayFieldsAndProperties;
                    TabDataView.TreeViewInfo.ShowHeader = true;
                }

                // Create weak reference to the WorkspaceMember's property changed events
                PropertyChangedWeakEventManager.AddListener(WorkspaceMember, this);

                _isLoaded = true;
            }

            // Runs whether the view was just built or already loaded.
            Activate();
        }

        /// <summary>
        /// The view is kept after Stop; it is disposed by the next Start or by Dispose. The
        /// sidebars are hidden even when not loaded.
        /// </summary>
        public override void Stop()
        {
            if (_isLoaded)
            {
                // Remove weak reference to the WorkspaceMember's property changed events
                PropertyChangedWeakEventManager.RemoveListener(WorkspaceMember, this);

                _isLoaded = false;
            }

            // Hide the Tool Box tab
            HideToolbox();
            // Hide the Data tab
            HideData();
            // The open object is cleared only when the workspace's open object id matches this
            // Data, so stopping a background tab leaves another tab's open object intact.
            if (Data != null && Data.TopParent != null && this._ProcessAutomationService.InternalWorkspace.OpenObjectId == Workspace.GetNavItemIdFromObject(Data))
            {
                this._ProcessAutomationService.InternalWorkspace.SetOpenObject(null);
            }
        }

        /// <summary>
        /// Updates the editable state of the views when the workspace member's read-only state changes.
        /// </summary>
        public void OnMemberChanged(object sender, PropertyChangedEventArgs args)
        {
            // The update is posted to the UI synchronization context; the View check inside covers
            // a controller disposed before the delegate runs.
            UISyncContextResolver.Post(delegate
            {
                if (View != null)
                {
                    // Only the IsReadOnly property is handled; every other property change is
                    // ignored.
                    if (args.PropertyName == "IsReadOnly")
                    {
                        bool canEdit = !WorkspaceMember.IsReadOnly;
                        _View.Editable = canEdit;

                        if (TabDataView != null)
                        {
                            TabDataView.Enabled = canEdit;
                        }

                        if (ValueSourceGrid != null)
                        {
                            ValueSourceGrid.Enabled = canEdit;
                        }

                        if (Toolbox != null)
                        {
                            Toolbox.Enabled = canEdit;
                        }

                    }

                }
            }, null);
        }

        /// <summary>
        /// Finds the controller of the currently active host view. Sidebars it also uses stay
        /// visible: two tabs with the same TabDataType keep one toolbox, and only a different
        /// TabDataViewId hides the data tree. When no active host is found, neither sidebar is
        /// hidden.
        /// </summary>
        public override void Deactivate()
        {
            TraceTopics.Workspace.verbose("View Deactivated: {}", _viewId);
            DesignerControllerHost activeHost = ContentSpaceService.ActiveContentGroup.ActiveView == null ? null : ContentSpaceService.ActiveContentGroup.ActiveView.GetView<DesignerControllerHostView>()?.DataContext as DesignerControllerHost;
            if (activeHost != null && activeHost.ActiveDesignerController != null)
            {
                // If this controller's tab type is different than the currently shown one, hide the toolbox
                if (activeHost.ActiveDesignerController.TabDataType != TabDataType)
                {
                    this.HideToolbox();
                }
                if (activeHost.ActiveDesignerController.TabDataViewId != TabDataViewId)
                {
                    this.HideData();
                }
            }
            if (Data != null && Data.TopParent != null && this._ProcessAutomationService.InternalWorkspace.OpenObjectId == Workspace.GetNavItemIdFromObject(Data))
            {
                this._ProcessAutomationService.InternalWorkspace.SetOpenObject(null);
            }
        }

        /// <summary>
        /// Does nothing until Start has loaded the controller.
        /// </summary>
        public override void Activate()
        {
            if (_isLoaded)
            {
                TraceTopics.Workspace.verbose("View Activated: {}", _viewId);
                this.ShowToolbox();
                // Passing null shows the data sidebar without bringing it to front or selecting a
                // variable.
                this.ShowData(null);
                this.ShowFind();
                DesignableObjectsSelectedEventArgs args = null;
                // An empty-args instance stands in when nothing has been selected yet.
                if (_lastSelectedObjects == null || _lastSelectedObjects.Count == 0)
                {
                    args = new DesignableObjectsSelectedEventArgs();
                }
                else
                {
                    args = new DesignableObjectsSelectedEventArgs(_lastSelectedObjects);
                }
                // Calls the handler directly instead of raising the event, so only this controller
                // reprocesses the selection and external subscribers are not notified.
                OnObjectsSelected(this, args);
                if (Data != null)
                {
                    // Only non-null Data becomes the open object, but ChangeActiveObject receives
                    // Data even when it is null.
                    this._ProcessAutomationService.InternalWorkspace.SetOpenObject(Data);
                }
                this._ProcessAutomationService.InternalWorkspace.ChangeActiveObject(Data);
            }
        }

        protected override void OnObjectsSelected(object sender, DesignableObjectsSelectedEventArgs e)
        {
            // The grid follows only a single selection and only when the view opts in; a multiple
            // selection leaves it showing the previous object.
            if (ValueSourceGrid != null && e.SelectedDesignableObjects.Count == 1 && _View.UseValueSourceGrid())
            {
                ValueSourceGrid.DesignableObject = e.SelectedDesignableObjects[0];
            }
            // Stored whether or not the grid was updated, so Activate replays exactly what was
            // selected.
            _lastSelectedObjects = e.SelectedDesignableObjects;
            base.OnObjectsSelected(sender, e);
        }

        protected virtual string GetToolboxId()
        {
            // Defaults to the enum name of TabDataType, so controllers with the same tab type
            // share one toolbox view.
            return TabDataType.ToString();
        }

        /// <summary>
        /// Triggered by the ShowToolbox function if the tab isn't already open. Should be implemented in derived classes that want to show the toolbox tab.
        /// </summary>
        /// <returns>The toolbox information</returns>
        protected virtual DesignableObjectToolbox GetToolbox()
        {
            // Binds the default toolbox to the tab type and current data; WorkspaceMember must be
            // set because its read-only flag is read.
            DesignableServiceToolbox toolbox = new DesignableServiceToolbox();
            toolbox.SetObjectContext(TabDataType, _data);
            toolbox.Enabled = !WorkspaceMember.IsReadOnly;
            return toolbox;
        }

        /// <summary>
        /// An existing toolbox view with the same id is reused, and GetToolbox is called only when
        /// none exists. An empty id shows the placeholder pane instead.
        /// </summary>
        protected void ShowToolbox()
        {
            ToolboxId = GetToolboxId();
            ISidebarView sidebarView;
            if (!string.IsNullOrEmpty(ToolboxId))
            {
                if (!ContentGroup.Sidebars[MySidebars.Toolbox].Views.TryGetValue(ToolboxId, out sidebarView))
                {
                    Toolbox = GetToolbox();
                    IRegisteredSidebarView registeredSidebarView = GetAutoRegisterSidebarView(ContentSpaceService.RegisteredSidebars[MySidebars.Toolbox], ToolboxId);
                    sidebarView = ContentGroup.Sidebars[MySidebars.Toolbox].Views.AddNew<DesignableObjectToolbox>(registeredSidebarView, ToolboxId, null, Toolbox);
                }
                // Re-read from the sidebar so Toolbox refers to the instance actually displayed,
                // which another controller with the same id may have created.
                Toolbox = sidebarView.GetView<PELMEDEX.ProcessAutomation.Base.UI.DesignableObjectToolbox>();
                Toolbox.Enabled = !WorkspaceMember.IsReadOnly;
            }
            else
            {
                sidebarView = GetEmptyPaneSidebarView(MySidebars.Toolbox);
            }
            sidebarView.Show();
        }

        /// <summary>
        /// Hides, removes and disposes the toolbox control, so the next ShowToolbox builds a new
        /// one. Nothing happens if ShowToolbox never set an id.
        /// </summary>
        private void HideToolbox()
        {
            if (!string.IsNullOrEmpty(ToolboxId))
            {
                ISidebarView sidebarView = null;
                if (ContentGroup.Sidebars[MySidebars.Toolbox].Views.TryGetValue(ToolboxId, out sidebarView))
                {
                    sidebarView.Hide();
                    ContentGroup.Sidebars[MySidebars.Toolbox].Views.Remove(ToolboxId);
                    sidebarView.GetView<PELMEDEX.ProcessAutomation.Base.UI.DesignableObjectToolbox>().Dispose();
                }
            }
        }

        #endregion DesignerController Implementation

        #region Sidebars

        /// <summary>
        /// Sidebar view ids must be registered before AddNew, so unknown ids are registered on
        /// first use under the sidebar's own module.
        /// </summary>
        private static IRegisteredSidebarView GetAutoRegisterSidebarView(IRegisteredSidebar registeredSidebar, string sidebarViewId)
        {
            IRegisteredSidebarView result;
            //Auto-register sidebar views that are not registered yet, under the sidebar's own module.
            if (!registeredSidebar.Views.TryGetValue(sidebarViewId, out result))
            {
                result = registeredSidebar.Views.Register(registeredSidebar.Module, sidebarViewId, null);

                TraceTopics.Workspace.note("Auto Registered sidebar view: {}", result);
            }
            return result;
        }

        /// <summary>
        /// The data sidebar is keyed by TabDataViewId; with no data view or no id, the shared empty
        /// pane is shown.
        /// </summary>
        public override void ShowData(IDataType variableToSelect)
        {
            ISidebarView sidebarView;
            if (TabDataView != null && !string.IsNullOrEmpty(TabDataViewId))
            {
                if (!ContentGroup.Sidebars[MySidebars.DataGrid].Views.TryGetValue(TabDataViewId, out sidebarView))
                {
                    IRegisteredSidebarView registeredSidebarView = GetAutoRegisterSidebarView(ContentSpaceService.RegisteredSidebars[MySidebars.DataGrid], TabDataViewId);
                    sidebarView = ContentGroup.Sidebars[MySidebars.DataGrid].Views.AddNew<TreeDesignerView>(registeredSidebarView, TabDataViewId, null, TabDataView);
                }
                // Enabled is refreshed on every show because the member's read-only state may have
                // changed while the tab was inactive.
                TabDataView.Enabled = !WorkspaceMember.IsReadOnly;
            }
            else
            {
                sidebarView = GetEmptyPaneSidebarView(MySidebars.DataGrid);
            }
            sidebarView.Show();
            if (variableToSelect != null)
            {
                // Only a request to select a variable brings the sidebar to front.
                sidebarView.BringToFront();
                if (TabDataView != null)
                {
                    TabDataView.SelectObject(variableToSelect);
                }
            }
        }

        /// <summary>
        /// Creates the placeholder for the given sidebar lazily; later calls return the same view,
        /// shared by all controllers.
        /// </summary>
        private ISidebarView GetEmptyPaneSidebarView(string sidebar)
        {
            ISidebarView sidebarView;
            if (!ContentGroup.Sidebars[sidebar].Views.TryGetValue(NO_ITEMS_TO_SHOW, out sidebarView))
            {
                IRegisteredSidebarView registeredSidebarView = GetAutoRegisterSidebarView(ContentSpaceService.RegisteredSidebars[sidebar], NO_ITEMS_TO_SHOW);
                sidebarView = ContentGroup.Sidebars[sidebar].Views.AddNew<EmptyPaneControl>(registeredSidebarView, NO_ITEMS_TO_SHOW, null, new EmptyPaneControl());
            }
            return sidebarView;
        }

        /// <summary>
        /// Unlike HideToolbox, this also removes the view's registration, so the next ShowData
        /// registers the id again through GetAutoRegisterSidebarView.
        /// </summary>
        private void HideData()
        {
            if (TabDataView != null && !string.IsNullOrEmpty(TabDataViewId))
            {
                ISidebarView sidebarView = null;
                if (ContentGroup.Sidebars[MySidebars.DataGrid].Views.TryGetValue(TabDataViewId, out sidebarView))
                {
                    ContentSpaceService.RegisteredSidebars[MySidebars.DataGrid].Views.Remove(TabDataViewId);
                    sidebarView.Hide();
                    ContentGroup.Sidebars[MySidebars.DataGrid].Views.Remove(TabDataViewId);
                }
            }
        }

        /// <summary>
        /// A single search view is reused across tabs, taking the first item once one exists, and
        /// is pointed at the member's revisioned object; WorkspaceMember must be non-null.
        /// </summary>
        private void ShowFind()
        {
            SearchView searchView;

            ISidebarView sidebarView = null;

            if (ContentGroup.Sidebars[MySidebars.Search].Views == null || ContentGroup.Sidebars[MySidebars.Search].Views.Items.Count == 0)
            {
                searchView = new SearchView();
                sidebarView = ContentGroup.Sidebars[MySidebars.Search].Views.AddNew<SearchView>(ContentSpaceService.RegisteredSidebars[MySidebars.Search].Views[MySidebarViews.Search], MySidebarViews.Search, null, searchView);
            }
            else
            {
                sidebarView = ContentGroup.Sidebars[MySidebars.Search].Views.Items[0];
                searchView = sidebarView.GetView<SearchView>();
            }

            if (searchView != null)
            {
                searchView.SearchObject = this.WorkspaceMember.RevisionedDesignableObject;
            }

            if (sidebarView != null)
            {
                sidebarView.Show();
            }
        }

        /// <summary>
        /// The id joins the Variables prefix, the object's nav item id and its top parent's
        /// revision, so a new revision of the same object gets its own data view. It stays null
        /// while Data, TopParent or TabDataView is missing, and ShowData then uses the empty pane.
        /// </summary>
        public override string TabDataViewId
        {
            get
            {
                if (String.IsNullOrEmpty(_tabDataViewId) && TabDataView != null && Data != null)
                {
                    if (Data.TopParent != null)
                    {
                        _tabDataViewId = MySidebarViews.Variables + Workspace.GetNavItemIdFromObject(Data) + Data.TopParent.Revision;
                    }
                }
                return _tabDataViewId;
            }
        }
        #endregion Sidebars

        #region Utility methods

        #region GUI helper methods

        private string CreateViewId()
        {
            // The Guid makes each Start's view id unique even when the name and tab label repeat.
            return string.Format("Layout.{0}.{1}.{2}", Data.Name, TabLabel, Guid.NewGuid());
        }

        #endregion GUI helper methods

        protected static string FormatDescription(string format)
        {
            // Turns the two-character sequence backslash-n into a newline, so a stored "a\nb"
            // written literally becomes two lines.
            return format.Replace("\\n", "\n");
        }

        #endregion Utility methods
        #region IWeakEventListener Implementation

        /// <summary>
        /// For PropertyChanged events, reports them handled when the member is gone (doing nothing)
        /// or forwards them when they come from the current member. Any other manager or sender
        /// returns false.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedWeakEventManager))
            {
                if (WorkspaceMember == null)
                {
                    return true;
                }
                if (sender == WorkspaceMember)
                {
                    OnMemberChanged(sender, e as PropertyChangedEventArgs);
                    return true;
                }
            }
            return false;
        }
        #endregion IWeakEventListener Implementation
    }


    /// <summary>
    /// Shorthand that takes the layout type directly and wraps it in
    /// LayoutTypeProvider&lt;TLayoutType&gt;.
    /// </summary>
    public abstract class DesignerController<TDesignableObject, TLayoutType> : DesignerControllerWithLayoutProvider<TDesignableObject, LayoutTypeProvider<TLayoutType>>
        where TDesignableObject : IDesignableObject
        where TLayoutType : DesignerView, new()
    {
    }
}
