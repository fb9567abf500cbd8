using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.ProcessAutomation.Interface;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Base class for designer views
    /// </summary>
    public class DesignerView : UserControl, IDesignerView, IDisposable
    {
        #region Fields

        private IDesignerController _controller;
        private IProcessAutomationService _ProcessAutomationService;
        private ICommandManagerService _commandManagerService;
        private IDesignableObjectService _designableObjectService;

        #endregion Fields

        #region Properties

        protected IProcessAutomationService ProcessAutomationService
        {
            get { return _ProcessAutomationService; }
        }

        protected ICommandManagerService CommandManagerService
        {
            get { return _commandManagerService; }
        }

        public virtual IDesignerController Controller
        {
            get { return _controller;}
            set { _controller = value; }
        }

        protected IDesignableObjectService DesignableObjectService
        {
            get { return _designableObjectService; }
        }

        #endregion Properties

        #region Constructors

        public DesignerView()
        {
            // Services are only looked up outside the visual designer, so the view still loads at
            // design time, where those services are not present.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The false argument is passed to every lookup here; whatever it selects, the
                // service fields may still be null and derived views should check them.
                _ProcessAutomationService = ServicesManager.Get<IProcessAutomationService>(false);
                _commandManagerService = ServicesManager.Get<ICommandManagerService>(false);
                _designableObjectService = ServicesManager.Get<IDesignableObjectService>(false);
                Loaded += OnLoad;
            }
        }

        #endregion Constructors

        private bool _editable = true;

        #region Methods

        /// <summary>
        /// The view has been created (for lazy loaded views), good time to cache the UI.
        /// </summary>
        public virtual void OnViewCreated()
        {
        }

        /// <summary>
        /// The view has been displayed (for lazy loaded views), good time to maximize UI responsiveness.
        /// </summary>
        protected virtual void OnLoad(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Forwards selection to the controller; with no controller set, the call does nothing.
        /// </summary>
        public void RaiseObjectsSelected(object sender, DesignableObjectsSelectedEventArgs args)
        {
            if (_controller != null)
                _controller.RaiseObjectsSelected(sender, args);
        }

        /// <summary>
        /// Get this view's associated Toolbox Id.
        /// </summary>
        public virtual string GetToolboxIdForView()
        {
            return null;
        }

        /// <summary>
        /// Returns true if the view should display the value source list with the view
        /// </summary>
        public virtual bool UseValueSourceGrid()
        {
            return false;
        }

        /// <summary>
        /// Whether the designer view is in edit mode.
        /// </summary>
        public bool Editable
        {
            get => _editable;
            // Only assembly-internal code can switch edit mode. Every set calls OnEditableChanged,
            // even when the value does not change.
            internal set
            {
                _editable = value;
                OnEditableChanged();
            }
        }

        /// <summary>
        /// Editable property has changed.
        /// </summary>
        public virtual void OnEditableChanged()
        {
            // By default a read-only view is disabled as a whole. Overrides that skip the base
            // call must handle input themselves.
            IsEnabled = Editable;
        }

        /// <summary>
        /// Sets the view to the given designableObject, will select it if in the view.
        /// </summary>
        /// <param name="objToSelect">The Designable Object to select</param>
        public virtual void SelectObject(IDesignableObject objToSelect)
        {
        }

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// The controller reference is dropped and content removed so the view no longer holds the
        /// visual tree or the controller. Loaded is unhooked to match the subscription made in the
        /// constructor.
        /// </summary>
        public virtual void Dispose()
        {
            if (Controller != null)
            {
                Controller = null;
            }
            // remove from the visual tree
            Content = null;
            Loaded -= OnLoad;
        }

        #endregion IDisposable Members
    }
}
