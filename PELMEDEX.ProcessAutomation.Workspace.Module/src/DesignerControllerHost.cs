namespace PELMEDEX.ProcessAutomation.Workspace
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using PELMEDEX.Cafe.Interface;
    using PELMEDEX.Cafe.Interface.Content;
    using PELMEDEX.Cafe.Interface.Services;
    using PELMEDEX.ProcessAutomation.Core;
    using PELMEDEX.ProcessAutomation.Help;
    using PELMEDEX.ProcessAutomation.Interface;
    using PELMEDEX.WeakEvents;
    using PELMEDEX.Windows.Controls.Patterns.Mvvm;

    /// <summary>
    /// Displayer of flows within the CAFE host. Implemented similar to how the <see cref="MultiViewSwitcherController"/> works.
    /// </summary>
    public class DesignerControllerHost : ViewModelBase, IDesignerControllerHost, System.IDisposable, PELMEDEX.WeakEvents.IWeakEventListener
    {
        #region Private Fields

        /// <summary>
        /// The workspace member being displayed within the designer controller host.
        /// </summary>
        private readonly IWorkspaceMember workspaceMember;

        /// <summary>
        /// The content view details within the CAFE host.
        /// </summary>
        private IContentView contentView;

        /// <summary>
        /// The view used within the CAFE host.
        /// </summary>
        private readonly DesignerControllerHostView view;

        /// <summary>
        /// The content space service.
        /// </summary>
        private readonly IContentSpaceService contentSpaceService = PELMEDEX.Cafe.Interface.Services.ServicesManager.Get<IContentSpaceService>();

        /// <summary>
        /// The process automation service.
        /// </summary>
        private readonly IProcessAutomationService processAutomationService = ServicesManager.Get<IProcessAutomationService>();

        /// <summary>
        /// List of <see cref="IDesignerController"/>'s being actively used by the designer host.
        /// </summary>
        private readonly List<IDesignerController> openControllersList = new List<IDesignerController>();

        /// <summary>
        /// The designer controller currently displayed.
        /// </summary>
        private IDesignerController activeDesignerController;

        /// <summary>
        /// Has this control been disposed.
        /// </summary>
        private bool isDisposed = false;

        /// <summary>
        /// The check in state.
        /// </summary>
        private bool warning;

        /// <summary>
        /// The check in warning message.
        /// </summary>
        private string warningText;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignerControllerHost"/> class.
        /// </summary>
        /// <param name="member">The workspace member.</param>
        public DesignerControllerHost(IWorkspaceMember member)
        {
            // The member must be set before CheckedInCheck runs, because the warning is computed
            // from its lock and checkout state.
            this.workspaceMember = member;
            // Runs synchronously here so the warning is correct before the view binds; later
            // refreshes are posted to the UI thread.
            this.CheckedInCheck(null);

            this.view = new DesignerControllerHostView();
            this.view.DataContext = this;
            // Selections from the navigation bar arrive here; the handler is removed again in
            // Dispose(bool).
            this.view._NavBarItemSelected += NavBarItemSelected;
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether check in warning is visible.
        /// </summary>
        /// <value><c>true</c> if [check in]; otherwise, <c>false</c>.</value>
        public bool Warning
        {
            get
            {
                return this.warning;
            }

            private set
            {
                if (this.warning != value)
                {
                    this.warning = value;
                    this.OnPropertyChanged(PropertyNames.Warning);
                }
            }
        }

        /// <summary>
        /// Gets the check in warning text.
        /// </summary>
        /// <value>The warning text.</value>
        public string WarningText
        {
            get
            {
                return this.warningText;
            }

            private set
            {
                if (this.warningText != value)
                {
                    this.warningText = value;
                    this.OnPropertyChanged(PropertyNames.WarningText);
                }
            }
        }

        /// <summary>
        /// Gets the current view being displayed within the designer host.
        /// </summary>
        public FrameworkElement CurrentView
        {
            get
            {
                if (this.activeDesignerController != null)
                {
                    return this.activeDesignerController.View as FrameworkElement;
                }

                return null;
            }
        }
        #region Private Opens/Sets up the Designer Controller based on a designable object
        #region EventListener
        /// <summary>
        /// Handles the PropertyChanged event of the WorkspaceMember control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void WorkspaceMember_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.contentView != null)
            {
                if (e.PropertyName == "Name")
                {
                    // Update the name listed within the tab name.
                    this.contentView.Title = workspaceMember.Name;
                }
                else if (e.PropertyName == "Description")
                {
                    // Update the description listed within the tab tooltip.
                    this.contentView.Description = workspaceMember.Description;
                }
            }

            // Property changes can arrive off the UI thread, so the warning refresh is posted
            // rather than run inline, and it runs for every property, not only Name and
            // Description.
            UISyncContextResolver.Post(CheckedInCheck, null);
        }

        /// <summary>
        /// Displays the check in warning by default.
        /// </summary>
        /// <param name="state">The state.</param>
        private void CheckedInCheck(object state)
        {
            // A lock by another user takes precedence over the not-checked-out warning; only a
            // checked-out member that nobody else locks clears it.
            string warningText;
            if (this.workspaceMember.IsLockedByOther)
            {
                // The resource format receives the member name as {0} and the locking user id as
                // {1}.
                warningText = string.Format(Properties.Resources.Error_Flow_Locked, this.workspaceMember.Name, this.workspaceMember.LockedUserId);
                Warning = true;
            }
            else if (!this.workspaceMember.IsCheckedOut)
            {
                warningText = Properties.Resources.Not_Checked_Out_Warning;
                Warning = true;
            }
            else
            {
                Warning = false;
                warningText = null;
            }

            WarningText = warningText;
        }
        #endregion 

        /// <summary>
        /// Gets the active designer controller.
        /// </summary>
        /// <value>The active designer controller.</value>
        public IDesignerController ActiveDesignerController
        {
            get
            {
                return this.activeDesignerController;
            }
        }

        /// <summary>
        /// Gets the currently active <see cref="IDesignableObject"/>.
        /// </summary>
        /// <value>The active designable object.</value>
        public IDesignableObject ActiveDesignableObject
        {
            get
            {
                if (this.ActiveDesignerController != null && this.ActiveDesignerController.WorkspaceMember != null)
                {
                    return this.ActiveDesignerController.WorkspaceMember.RevisionedDesignableObject;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the workspace member.
        /// </summary>
        /// <value>The workspace member.</value>
        public IWorkspaceMember WorkspaceMember
        {
            get
            {
                return this.workspaceMember;
            }
        }

        /// <summary>
        /// Shows the given <see cref="IDesignableObject"/> within the designer host.
        /// </summary>
        /// <param name="navPaneObject">The nav pane object.</param>
        /// <param name="objectToSelect">The object to select.</param>
        /// <param name="controllerType">The type of the controller.</param>
        /// <returns>true if successful</returns>
        private bool ShowObject(IDesignableObject navPaneObject, IDesignableObject objectToSelect, Type controllerType)
        {
            // The wait cursor is scoped so that it is restored even when the method returns false
            // early.
            using (new ApplicationWaitCursor())
            {
                bool firstTime = false;
                // Creating the content area is expensive within the CAFE host.  
                // So only do it if necessary.
                if (this.contentView == null)
                {
                    // The content view is created once per host and reused for every later object;
                    // its id combines the member Id and Name, so two hosts for the same member
                    // would share an id.
                    var workflowGroup = this.contentSpaceService.ContentGroups[MyContentGroups.Workflow];
                    this.contentView = workflowGroup.Views.AddNew<DesignerControllerHostView>(this.workspaceMember.Id + "-" + this.workspaceMember.Name, this.workspaceMember.Name, this.workspaceMember.Description, null, null, this.view);
                    this.contentView.HelpTopic = HelpIds.PreparingTOUseIpaDesigner;
                    // Marks the first call so the weak listener and the view events below are
                    // subscribed exactly once.
                    firstTime = true;
                }

                // Setup the appropriate Controller.
                IDesignerController designerController = this.SetupController(navPaneObject, controllerType);
                // A null controller means no view could be shown; the content view created above
                // stays in place.
                if (designerController == null)
                {
                    // The navigation bar is not updated on this path because Open only moves it
                    // when this returns true.
                    return false;
                }

                // If we already have above max, stop and dispose of the first one to open and remove from our list
                if (this.openControllersList.Count > 3)
                {
                    // The oldest controller goes, unless it is the one being shown again.
                    IDesignerController removeController = this.openControllersList[0] == designerController ? this.openControllersList[1] : this.openControllersList[0];
                    if (removeController != null)
                    {
                        // Stop runs before Dispose, and a Dispose failure is only logged so that
                        // the eviction still removes the entry.
                        removeController.Stop();

                        try
                        {
                            removeController.Dispose();
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                        }

                        // If the evicted controller was showing, the active reference is cleared
                        // so CurrentView never returns a disposed view.
                        if (this.activeDesignerController == removeController)
                        {
                            this.activeDesignerController = null;
                            this.OnPropertyChanged(PropertyNames.CurrentView);
                        }

                        this.openControllersList.Remove(removeController);
                        // Purging drops weak-event entries whose targets were released together
                        // with the evicted controller.
                        PELMEDEX.WeakEvents.WeakEventManager.Purge();
                    }
                }

                // Tell the designer controller to start up.
                designerController.Start(this);

                // Update the layout as necessary.
                this.activeDesignerController = designerController;
                // Raised after activeDesignerController changes, because the XAML binds
                // CurrentView and reads it from that field.
                this.OnPropertyChanged(PropertyNames.CurrentView);

                // Make sure the content view is displayed.
                this.contentView.Show();

                if (firstTime)
                {
                    // Add the content listener to the flow object so that we can hook close.
                    PropertyChangedWeakEventManager.AddListener(this.workspaceMember, this);

                    // Add timer to introduce refresh delays
                    this.contentView.Activated += this._contentView_Activated;
                    // Activation and deactivation are forwarded to whichever controller is active
                    // at that moment, not the one shown at subscription time.
                    this.contentView.Deactivated += this._contentView_Deactivated;

                    // Listen for the flow view closing
                    this.contentView.Closed += this._contentView_Closed;
                }

                // restores the selections
                if (designerController.View != null && objectToSelect != null)
                {
                    // Selection is restored only after Start and Show, so the controller's view
                    // already exists when it is asked to select.
                    designerController.View.SelectObject(objectToSelect);
                }
            }
            return true;
        }

        /// <summary>
        /// Setups the controller.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        /// <param name="controllerType">Type of the controller.</param>
        /// <returns>IDesignerController referenceed controller or a new controller on the heap</returns>
        private IDesignerController SetupController(IDesignableObject designableObject, Type controllerType)
        {
            // Throws for a null object, so Open with a null object fails here and never reaches
            // the navigation bar.
            Guard.ArgumentNotNull(designableObject, "designableObject");

            // Check for an open controller.
            IDesignerController controller = this.GetOpenController(designableObject);
            // An already open controller for the same object Id is reused rather than created
            // again, which keeps the open list free of duplicates.
            if (controller == null)
            {
                // Find the controller.  If no controller type is specified, use the designableObject to get it.
                if (controllerType == null)
                {
                    controller = designableObject.Definition.GetController();
                }
                else
                {
                    // The controller type needs a public parameterless constructor; a type that
                    // does not implement IDesignerController yields null here.
                    controller = Activator.CreateInstance(controllerType) as IDesignerController;
                }

                // Add it to the collection.
                if (controller != null) openControllersList.Add(controller);
            }

            if (controller != null)
            {
                // Even a reused controller is reassigned, because the same object may be passed
                // again after the member changed.
                controller.WorkspaceMember = this.WorkspaceMember;
                controller.DesignableObject = designableObject;
            }

            return controller;
        }

        /// <summary>
        /// Gets the open controller.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        /// <returns>the open controller found, otherwise null</returns>
        private IDesignerController GetOpenController(IDesignableObject designableObject)
        {
            Guard.ArgumentNotNull(designableObject, "designableObject");

            IDesignerController controller = null;
            for (int i = 0; i < openControllersList.Count; i++)
            {
                // It is OK to have a reference equals here, since no two flows will ever have the same ID (GUID).
                // flows will never be reloaded from the client (only the server)
                if (openControllersList[i].DesignableObject != null && openControllersList[i].DesignableObject.Id == designableObject.Id)
                {
                    // Found an open one, grab it.
                    controller = openControllersList[i];
                    break;
                }
            }

            return controller;
        }

        #endregion Private Opens/Sets up the Designer Controller based on a designable object

        #region IDesignerControllerHost

        /// <summary>
        /// Opens a new view within the designer host.  If the view is already open, just displays it.
        /// </summary>
        /// <param name="navPaneObject">Designable object</param>
        /// <returns>true of the view was open.</returns>
        public bool Open(IDesignableObject navPaneObject)
        {
            // Passing a null controller type lets SetupController ask the object's definition for
            // its controller.
            return Open(navPaneObject, null, null);
        }

        /// <summary>
        /// Opens a new view within the designer host.  If the view is already open, just displays it.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        /// <param name="objectToSelect">The object to select.</param>
        /// <returns>true of the view was opened.</returns>
        public bool Open(IDesignableObject designableObject, IDesignableObject objectToSelect)
        {
            return Open(designableObject, objectToSelect, null);
        }

        /// <summary>
        /// Opens a new view within the designer host.  If the view is already open, just displays it.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        /// <param name="objectToSelect">The object to select.</param>
        /// <param name="controllerType">Type of the controller.</param>
        /// <returns>
        /// true of the view was open.
        /// </returns>
        public bool Open(IDesignableObject designableObject, IDesignableObject objectToSelect, Type controllerType)
        {
            bool isOpen = this.ShowObject(designableObject, objectToSelect, controllerType);

            if (isOpen)
            {
                // The navigation bar moves only after a successful show, so history never records
                // an object that failed to open.
                this.view._navbar.SetCurrentItem(designableObject, controllerType);
            }

            return isOpen;
        }

        /// <summary>
        /// Opens the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="object"/> instance containing the event data.</param>
        private void NavBarItemSelected(object sender, System.EventArgs e)
        {
            // The sender carries the selected history entry as a boxed KeyValuePair of object and
            // controller type, as produced by MenuItemViewModel.GetKeyValuePair.
            if (sender != null)
            {
                // Cast the sender to no dependable object
                var tempMenuObject = (KeyValuePair<IDesignableObject, Type>)sender;

                var navPaneObject = tempMenuObject.Key;
                if (navPaneObject != null)
                {
                    // Use the Key and Value to direct Open to the appropriate controller 
                    this.ShowObject(navPaneObject, null, tempMenuObject.Value);
                }
            }
        }

        /// <summary>
        /// Closes any views (the view associated with this object or any sub flights) and disposes of the controller.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        public void Close(IDesignableObject designableObject)
        {
            Guard.ArgumentNotNull(designableObject, "designableObject");

            // Create a list to hold the designer controllers we need to remove
            List<IDesignerController> closeControllers = new List<IDesignerController>();

            // Loop through the open controllers list
            foreach (IDesignerController locatedController in this.openControllersList)
            {
                if (locatedController.DesignableObject != null)
                {
                    // An object's Parent is the list that holds it, so the walk advances by
                    // Parent.Parent from each object to the object that owns its list; the check
                    // below stops it when no list follows.
                    for (IDesignableObject parentObject = locatedController.DesignableObject; parentObject != null; parentObject = parentObject.Parent.Parent)
                    {
                        // If parent's match, add the object to the close controllers
                        if (parentObject == designableObject)
                        {
                            closeControllers.Add(locatedController);
                            break;
                        }

                        // If no parent was found, break out of the loop. Its just not a match.
                        if (parentObject.Parent == null)
                        {
                            break;
                        }
                    }
                }
            }

            // If no controllers where close, leave early
            if (closeControllers.Count == 0)
            {
                // Nothing related is open, so the current view and the list stay untouched.
                return;
            }

            // track if we need to show the parent controller
            bool closedCurrentController = false;
            // Removal runs over a separate copy because the open list cannot be changed while the
            // first loop enumerates it.
            foreach (IDesignerController controllerToRemove in closeControllers)
            {
                this.openControllersList.Remove(controllerToRemove);
                controllerToRemove.Stop();

                // check our current controller, if it is about to be closed, we need to "close" it after loop
                closedCurrentController = closedCurrentController || (controllerToRemove.View == this.CurrentView);
                controllerToRemove.Dispose();
            }

            // if the view showing currently was one of the ones closed, reopen the parent object
            if (closedCurrentController)
            {
                // Reopening the member's top object replaces the disposed active controller, so
                // the host does not keep showing a closed view.
                this.Open(this.WorkspaceMember.RevisionedDesignableObject);
            }
        }
        #endregion

        #region Private Closing views and disposing of the controller functions

        /// <summary>
        /// Handles the Closed event of the contentView control.
        /// When the content view ends up being closed, it causes the host to be disposed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _contentView_Closed(object sender, EventArgs e)
        {
            // Closing the tab disposes the whole host through the base class, which calls
            // OnDispose and then Dispose(true).
            base.Dispose();
        }

        /// <summary>
        /// Handles the Deactivated (losing focus) event of the contentView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _contentView_Deactivated(object sender, System.EventArgs e)
        {
            if (ActiveDesignerController != null)
            {
                ActiveDesignerController.Deactivate();
            }
        }

        /// <summary>
        /// Handles the Activated (gaining focus) event of the contentView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void _contentView_Activated(object sender, System.EventArgs e)
        {
            if (ActiveDesignerController != null)
            {
                ActiveDesignerController.Activate();
            }
        }
        #endregion

        /// <summary>
        /// When <see cref="ViewModelBase"/> is disposed, this function will close content views and clean up controllers.
        /// </summary>
        protected override void OnDispose()
        {
            // Routes base disposal into the guarded cleanup so it runs only once even if both
            // paths fire.
            Dispose(true);
        }

        /// <summary>
        /// override and cleanup all memory in OnDispose
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                TraceTopics.Workspace.status("Dispose called on DesignerControllerHost, disposing={}", disposing);

                // Set before any cleanup so a re-entrant call, such as one from a view being
                // removed, returns at once.
                this.isDisposed = true;

                // The view is disposed even when no content view was ever created, which detaches
                // the navigation bar.
                this.view.Dispose();
                if (this.contentView != null)
                {
                    // Normalize control and contentView shutdown.

                    // Dispose of the CafeControllers
                    for (int i = 0; i < openControllersList.Count; i++)
                    {
                        try
                        {
                            // Each controller is stopped and disposed in its own try block, so one
                            // failing controller does not keep the rest open.
                            this.openControllersList[i].Stop();
                            this.openControllersList[i].Dispose();
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                        }
                    }

                    // Remove the event listener.
                    PropertyChangedWeakEventManager.RemoveListener(this.workspaceMember, this);

                    this.contentView.Activated -= this._contentView_Activated;
                    this.contentView.Deactivated -= this._contentView_Deactivated;

                    // Stop listening for the flow view closing.
                    this.contentView.Closed -= this._contentView_Closed;

                    this.view._NavBarItemSelected -= NavBarItemSelected;

                    // Remove the view, because the designer host is being closed, not the view.
                    if (this.contentView.ContentGroup.Views.Contains(this.contentView.Id))
                    {
                        this.contentView.ContentGroup.Views.Remove(this.contentView.Id);
                    }

                    // Destroy the content group so no problems opening it again in the future.
                    // The content view fails to delete on first call after a exception.
                    IContentGroup workflowGroup = this.contentSpaceService.ContentGroups[MyContentGroups.Workflow];
                    if (workflowGroup.Views.Contains(this.contentView.Id))
                    {
                        workflowGroup.Views.Remove(this.contentView.Id);
                    }

                    this.contentView = null;
                    this.openControllersList.Clear();
                    this.activeDesignerController = null;
                    this.OnPropertyChanged(PropertyNames.CurrentView);

                    // Closing the member in the workspace is the last step, after the UI no longer
                    // refers to it.
                    this.processAutomationService.Workspace.Close(this.workspaceMember);
                    TraceTopics.Workspace.status("Disposed DesignerControllerHost");
                }

                MemoryHelper.Cleanup(true);
            }

            TraceTopics.Workspace.status("Supressing finalize on DesignerControllerHost");
            // Runs on every call, including repeated ones after the host is already disposed.
            GC.SuppressFinalize(this);
        }

        #region Property Changed (Ensures object is valid), View cycle

        /// <summary>
        /// Receives events from the centralized event manager.
        /// </summary>
        /// <param name="managerType">The type of the weak event manager calling this method.</param>
        /// <param name="sender">Object that originated the event.</param>
        /// <param name="e">Event data.</param>
        /// <returns>
        /// true if the listener handled the event; false if it receives an event that it does not recognize or handle.
        /// </returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // Only property changes of this host's own member are handled; anything else is
            // reported as unhandled.
            if ((managerType == typeof(PropertyChangedWeakEventManager)) && (sender == this.workspaceMember))
            {
                this.WorkspaceMember_PropertyChanged(sender, e as PropertyChangedEventArgs);
                return true;
            }
            return false;
        }

        #endregion Property Changed (Ensures object is valid), View cycle

        /// <summary>
        /// Names of the properties raised by the designer controller host.
        /// </summary>
        public abstract class PropertyNames
        {
            public const string CurrentView = "CurrentView";

            public const string Warning = "Warning";

            public const string WarningText = "WarningText";
        }
    }
}
