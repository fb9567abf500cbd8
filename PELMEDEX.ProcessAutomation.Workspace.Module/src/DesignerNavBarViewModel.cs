namespace PELMEDEX.ProcessAutomation.Workspace
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using PELMEDEX.ProcessAutomation.Core;
    using PELMEDEX.ProcessAutomation.Interface;
    using PELMEDEX.Windows.Controls.Patterns.Mvvm;
    using PELMEDEX.Windows.Input;
    using PELMEDEX.WeakEvents;

    /// <summary>
    /// View model of the designer navigation bar with its back, forward and home history.
    /// </summary>
    class DesignerNavBarViewModel : ViewModelBase , IWeakEventListener
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DesignerNavBarViewModel"/> class.
        /// </summary>
        public DesignerNavBarViewModel()
        {
            this.PastHistory = new ObservableCollection<MenuItemViewModel>();
            this.FutureHistory = new ObservableCollection<MenuItemViewModel>();

            this.HomeCommand = new RelayCommand(this.OnHomeButtonClicked, this.HomeButtonCanBeClicked);
            this.ForwardCommand = new RelayCommand(this.OnForwardButtonClicked, this.ForwardButtonCanBeClicked);
            this.BackCommand = new RelayCommand(this.OnBackButtonClicked, this.BackButtonCanBeClicked);
            this.BackMenuItem = new RelayCommand(this.BackMenuItemClicked);
            this.ForwardMenuItem = new RelayCommand(this.ForwardMenuItemClicked);
        }
        #endregion

        /// <summary>
        ///Gets the home command.
        /// </summary>
        /// <value>The home command.</value>
        public RelayCommand HomeCommand { get; protected set; }

        /// <summary>
        /// Gets the forward command.
        /// </summary>
        /// <value>The forward command.</value>
        public RelayCommand ForwardCommand { get; protected set; }

        /// <summary>
        /// Gets the back command.
        /// </summary>
        /// <value>The back command.</value>
        public RelayCommand BackCommand { get; protected set; }

        /// <summary>
        /// Gets the back menu item.
        /// </summary>
        /// <value>The back menu item.</value>
        public RelayCommand BackMenuItem { get; protected set; }

        /// <summary>
        /// Gets the forward menu item.
        /// </summary>
        /// <value>The forward menu item.</value>
        public RelayCommand ForwardMenuItem { get; protected set; }

        /// <summary>
        /// Gets the past history.
        /// </summary>
        /// <value>The past history.</value>
        public ObservableCollection<MenuItemViewModel> PastHistory { get; protected set; }

        /// <summary>
        /// Gets the future history.
        /// </summary>
        /// <value>The future history.</value>
        public ObservableCollection<MenuItemViewModel> FutureHistory { get; protected set; }

        #region Backup Button Clicked
        /// <summary>
        /// Determines whether [is back button activated].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        ///   <c>true</c> if [is back button activated]; otherwise, <c>false</c>.
        /// </returns>
        private bool BackButtonCanBeClicked(object obj)
        {
            // Back is enabled only while past history holds at least one entry;
            // OnBackButtonClicked indexes entry 0 without a check.
            return PastHistory.Count != 0;
        }

        /// <summary>
        /// Determines whether [is forward button activated].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns><c>true</c> if [is forward button activated]; otherwise, <c>false</c>.</returns>
        private bool ForwardButtonCanBeClicked(object obj)
        {
            return FutureHistory.Count != 0;
        }

        /// <summary>
        /// Determines whether [is home button activated].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns><c>true</c> if [is home button activated]; otherwise, <c>false</c>.</returns>
        private bool HomeButtonCanBeClicked(object obj)
        {
            // Home is disabled on the top-level object itself, since going home there would change
            // nothing.
            return CurrentItem != null && !CurrentItem.IsParent();
        }
        #endregion

        #region Menu Clicks
        /// <summary>
        /// Backs the menu item clicked. Index 0 Is the most recent past history
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void BackMenuItemClicked(object obj)
        {
            MenuItemViewModel selectedItem = (MenuItemViewModel)obj;

            // Moves to the chosen entry and pushes every entry newer than it, plus the current
            // item, onto the future list.
            this.MoveItems(PastHistory, FutureHistory, selectedItem);

            this.Notify();
        }

        /// <summary>
        /// Forwards the menu item clicked.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void ForwardMenuItemClicked(object obj)
        {
            MenuItemViewModel selectedItem = (MenuItemViewModel)obj;

            this.MoveItems(FutureHistory, PastHistory, selectedItem);

            this.Notify();
        }
        #endregion

        /// <summary>
        /// Opens the home.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void OnHomeButtonClicked(object obj)
        {
            // The first time home is used without a top-level item in history, a fresh item is
            // built from the current object's top parent.
            if (this._homeItem == null)
            {
                //No Parent in the PastHistory List
                PastHistory.Insert(0, CurrentItem);
                // The new home item gets no controller type, so it opens with the default
                // controller.
                _homeItem = CurrentItem.GetParent();
                PropertyChangedWeakEventManager.AddListener(_homeItem.GetDesignableObject(), this);
                CurrentItem = _homeItem;
            }
            else
            {
                //There exists a parent in the PastHistory List
                PastHistory.Insert(0, CurrentItem);
                // The existing home item is taken out of both lists so it does not appear in
                // history while it is current.
                RemoveItem(_homeItem);
                CurrentItem = _homeItem;
            }

            // Going home starts a new branch, so forward history is discarded and its listeners
            // are removed.
            while (FutureHistory.Count > 0)
            {
                MenuItemViewModel removeItem = FutureHistory[0];
                PropertyChangedWeakEventManager.RemoveListener(removeItem.GetDesignableObject(), this);
                FutureHistory.Remove(removeItem);
            }

            this.Notify();
        }

        /// <summary>
        /// Opens the back.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void OnBackButtonClicked(object obj)
        {
            // Back always goes to entry 0, the most recently visited item.
            MoveItems(PastHistory, FutureHistory, PastHistory[0]);

            this.Notify();
        }

        /// <summary>
        /// Opens the forward.
        /// </summary>
        /// <param name="obj">The obj.</param>
        private void OnForwardButtonClicked(object obj)
        {
            MoveItems(FutureHistory, PastHistory, FutureHistory[0]);

            this.Notify();
        }

        #region Set Current Item
        /// <summary>
        /// The current item
        /// </summary>
        private MenuItemViewModel _currItem;

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        /// <value>The current item.</value>
        public MenuItemViewModel CurrentItem
        {
            get { return _currItem; }
            set
            {
                if (_currItem != value)
                {
                    _currItem = value;
                    this.OnPropertyChanged(PropertyNames.CurrentItem);
                }
            }
        }

        /// <summary>
        /// Represents the current home page object
        /// </summary>
        private MenuItemViewModel _homeItem = null;

        /// <summary>
        /// Sets the current item.
        /// </summary>
        /// <param name="designableObject">The selected item.</param>
        /// <param name="controllerType">Type of the selected controller.</param>
        public void SetCurrentItem(IDesignableObject designableObject, Type controllerType)
        {
            if (CurrentItem != null)
            {
                // Selecting the item already shown does nothing, so history gains no duplicate
                // entry.
                if (CurrentItem.Equals(designableObject))
                {
                    return;
                }

                AddItemToMenu(CurrentItem, PastHistory);
            }

            MenuItemViewModel itemInHistory = FindMenuItem(designableObject);

            if (itemInHistory != null)
            {
                // A revisited object is taken out of the history lists and becomes current again,
                // keeping its listener and controller type.
                RemoveItem(itemInHistory);

                CurrentItem = itemInHistory;
            }
            else
            {
                CurrentItem = new MenuItemViewModel(designableObject, controllerType);
                // Only newly created items subscribe, which matches the single removal made when
                // an item leaves history.
                PropertyChangedWeakEventManager.AddListener(designableObject, this);
                if (CurrentItem.IsParent())
                {
                    // The first top-level object seen becomes home, so the Home button can return
                    // to it without rebuilding an item.
                    this._homeItem = CurrentItem;
                }
            }


            while (FutureHistory.Count > 0)
            {
                MenuItemViewModel removeItem = FutureHistory[0];
                PropertyChangedWeakEventManager.RemoveListener(removeItem.GetDesignableObject(), this);
                FutureHistory.Remove(removeItem);
            }

            // Only buttonClicked is raised here, not ItemSelected, so the host is not asked to
            // show the object a second time.
            if (buttonClicked != null)
                buttonClicked(CurrentItem.GetDesignableObject(), EventArgs.Empty);
        }

        #region Helpers
        /// <summary>
        /// Adds the item to menu.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="destinationList">The destination list.</param>
        private void AddItemToMenu(MenuItemViewModel item, ObservableCollection<MenuItemViewModel> destinationList)
        {
            if (item == null || destinationList == null)
            {
                return;
            }

            destinationList.Insert(0, item);

            // History keeps at most 15 entries; inserting a 16th drops the oldest at the end and
            // its listener.
            while (destinationList.Count > 15)
            {
                MenuItemViewModel lastItem = destinationList[destinationList.Count - 1];
                PropertyChangedWeakEventManager.RemoveListener(lastItem.GetDesignableObject(), this);
                RemoveItem(lastItem);
            }
        }

        /// <summary>
        /// Moves the items.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="selectedItem">The selected item.</param>
        private void MoveItems(ObservableCollection<MenuItemViewModel> from,
            ObservableCollection<MenuItemViewModel> to, MenuItemViewModel selectedItem)
        {
            // Add the current item to the end of the destination before we destroy it
            if (CurrentItem != null)
            {
                // The current item is removed from both lists first so it appears only once, at
                // the front of the destination.
                RemoveItem(CurrentItem);
                AddItemToMenu(CurrentItem, to);
            }

            CurrentItem = selectedItem;

            int index = from.IndexOf(selectedItem);
            // With the chosen item at index 2, the two newer entries at 0 and 1 move first, each
            // inserted at the front of the destination, and the chosen item is then removed.
            index--;

            // Traverse in order to place the top item in the history at the end of the future stack 
            //(and subsequently off the back of the end of the deque)
            //instead of reversing the order we add to the children list 
            //(which would then place our new most recently visited object at the end of the stack)
            for (; index >= 0; index--)
            {
                to.Insert(0, from[0]);
                from.RemoveAt(0);
            }

            // Removes the chosen item, which is now at index 0 of the source list, because it has
            // become current.
            from.RemoveAt(0);
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void RemoveItem(MenuItemViewModel item)
        {
            // Loops because the same item could have been inserted more than once.
            while (PastHistory.Contains(item))
            {
                PastHistory.Remove(item);
            }
            while (FutureHistory.Contains(item))
            {
                FutureHistory.Remove(item);
            }

        }

        /// <summary>
        /// Finds the menu item.
        /// </summary>
        /// <param name="designableObject">The designable object.</param>
        /// <returns>IDesignableObject</returns>
        private MenuItemViewModel FindMenuItem(IDesignableObject designableObject)
        {
            if (designableObject == null)
            {
                return null;
            }

            // The current item is checked first so that a revisited current object is found
            // without a scan.
            if (this._currItem != null && this._currItem.Equals(designableObject))
            {
                return this._currItem;
            }

            foreach (MenuItemViewModel item in PastHistory)
            {
                if (item.Equals(designableObject))
                {
                    return item;
                }
            }

            foreach (MenuItemViewModel item in FutureHistory)
            {
                if (item.Equals(designableObject))
                {
                    return item;
                }
            }

            return null;
        }
        #endregion
        #endregion

        #region Events
        /// <summary>
        /// Occurs when [item selected].
        /// </summary>
        public event EventHandler ItemSelected;

        /// <summary>
        /// Occurs when [button clicked].
        /// </summary>
        public event EventHandler buttonClicked;

        /// <summary>
        /// Notifies the listeners of the current item.
        /// </summary>
        private void Notify()
        {
            if (ItemSelected != null)
                ItemSelected(CurrentItem.GetKeyValuePair(), EventArgs.Empty);
            if (buttonClicked != null)
                buttonClicked(CurrentItem.GetDesignableObject(), EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Handles the disposing of our menu objects.
        /// </summary>
        protected override void OnDispose()
        {
            // Each history item's listener is removed before it leaves its list, so no weak
            // subscription outlives the view model.
            while (PastHistory.Count > 0)
            {
                MenuItemViewModel item = PastHistory[0];
                PropertyChangedWeakEventManager.RemoveListener(item.GetDesignableObject(), this);
                PastHistory.Remove(item);
            }

            while (FutureHistory.Count > 0)
            {
                MenuItemViewModel item = FutureHistory[0];
                PropertyChangedWeakEventManager.RemoveListener(item.GetDesignableObject(), this);
                FutureHistory.Remove(item);
            }

            if (CurrentItem != null)
            {
                PropertyChangedWeakEventManager.RemoveListener(CurrentItem.GetDesignableObject(), this);
            }
            base.OnDispose();
        }

        /// <summary>
        /// Handles the PropertyChanged event of the _designableObject control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DesignableObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var obj = sender as IDesignableObject;
            // The lookup runs in the posted work, on the UI thread that changes the lists.
            if (e.PropertyName == "IsDisposing")
            {
                // The listener is removed at once, while the list change is deferred to the UI
                // thread.
                PropertyChangedWeakEventManager.RemoveListener(obj, this);

                // To ensure that collection updates are done on the currect thread, we
                // need to do the operation in the required thread.
                UISyncContextResolver.Post(param =>
                {
                    RemoveItem(FindMenuItem(obj));
                    // A disposed home is given up; Home then starts again from the current item.
                    if (_homeItem != null && _homeItem.Equals(obj))
                    {
                        _homeItem = null;
                    }
                }, null);
            }

            else if (e.PropertyName == "Name")
            {
                UISyncContextResolver.Post(param =>
                {
                    MenuItemViewModel menuItem = FindMenuItem(obj);
                    if (PastHistory.Contains(menuItem))
                    {
                        // Removing and reinserting at the same index makes the observable
                        // collection refresh the renamed entry's display name.
                        int index = PastHistory.IndexOf(menuItem);
                        PastHistory.RemoveAt(index);
                        PastHistory.Insert(index, menuItem);
                    }
                    else if (FutureHistory.Contains(menuItem))
                    {
                        int index = FutureHistory.IndexOf(menuItem);
                        FutureHistory.RemoveAt(index);
                        FutureHistory.Insert(index, menuItem);
                    }
                    else if (CurrentItem.Equals(menuItem))
                    {
                        // Setting null first forces two change notifications, because the setter
                        // ignores an equal value.
                        CurrentItem = null;
                        CurrentItem = menuItem;
                    }
                }, null);
            }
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
            if ((managerType == typeof(PropertyChangedWeakEventManager)) && (sender is IDesignableObject))
            {
                DesignableObject_PropertyChanged(sender, e as PropertyChangedEventArgs);
                return true;
            }
            return false;
        }

        #endregion Property Changed (Ensures object is valid), View cycle

        /// <summary>
        /// Names of the properties raised by the navigation bar view model.
        /// </summary>
        public abstract class PropertyNames
        {
            public const string CurrentItem = "CurrentItem";
        }
    }
}
