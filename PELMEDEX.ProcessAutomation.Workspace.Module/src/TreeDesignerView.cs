/*
 * Hosts a Windows Forms tree control inside a WPF designer view and relays selection between the
 * tree and the designer controller. The constructor builds a TreeDesignerViewControl, places it in
 * a WindowsFormsHost set as Content, and supplies a default TreeViewInfo that the control reads
 * back when it loads. Selections made in the tree go out to the controller through
 * OnTreeObjectsSelected. Selections raised by the controller come in through
 * Controller_ObjectsSelected. Dispose tears the hosted controls down on the dispatcher thread.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.DataTypes.Controls;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Represents DesignerView which hosts DesignableObjectTreeView in winforms region.
    /// </summary>
    public class TreeDesignerView : DesignerView
    {
        private DesignableObjectTreeViewInfo _treeViewInfo;
        private TreeDesignerViewControl _treeDesignerViewControl;
        private System.Windows.Forms.Integration.WindowsFormsHost _winFormsHost;
        private bool _Loaded = false;
        /// <summary>
        /// Forwards to the hosted control, so it works only until DisposeResources sets that
        /// control to null.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _treeDesignerViewControl.Enabled;
            }
            set
            {
                _treeDesignerViewControl.Enabled = value;
            }
        }
        public TreeDesignerView()
        {

            // A fresh Guid string becomes the tree's name, giving each view instance a distinct
            // tree name.
            _treeDesignerViewControl = new TreeDesignerViewControl(Guid.NewGuid().ToString(), this);
            _winFormsHost = new WindowsFormsHost();
            _winFormsHost.Child = _treeDesignerViewControl;

            // Set this as the default range of values to be displayed.
            IDataTypeSpecification[] includeList = { DataTypeSpecification.ANY };
            DataTypeFilter df =
                new DataTypeFilter(includeList, DataSpecificationFilter.DEFAULT_USE_EXACT_MATCH_FOR_INCLUDE, null, DataSpecificationFilter.DEFAULT_USE_EXACT_MATCH_FOR_EXCLUDE, true, true, true,
                    null, ReservedIdFlags.CommonSystem | ReservedIdFlags.Environment | ReservedIdFlags.Call);
            // This default is what the control's RefreshView loads, unless TreeViewInfo is
            // replaced before the control's Load fires.
            _treeViewInfo = new DataTypeTreeViewInfo(df);

            this.Content = _winFormsHost;
            _treeDesignerViewControl.Show();
        }

        /// <summary>
        /// Read by the control's RefreshView. A value set after the control has loaded shows only
        /// once RefreshView runs again.
        /// </summary>
        public DesignableObjectTreeViewInfo TreeViewInfo
        {
            get
            {
                return _treeViewInfo;
            }
            set
            {
                _treeViewInfo = value;
            }
        }
        /// <summary>
        /// Only the first Loaded event sets the flag; later ones return at once.
        /// </summary>
        protected override void OnLoad(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_Loaded)
            {
                return;
            }
            _Loaded = true;
        }
        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        public override void Dispose()
        {
            // A null control means DisposeResources has already run, so a repeated Dispose only
            // reaches base.Dispose.
            if (_treeDesignerViewControl != null)
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    TraceTopics.Workspace.status("Invoking Dispose method.");
                    // Invoke runs DisposeResources synchronously on the dispatcher thread, which
                    // owns the hosted WinForms controls.
                    this.Dispatcher.Invoke((MethodInvoker)DisposeResources);
                }
                else
                {
                    DisposeResources();
                }
            }

            base.Dispose();
        }
        private void DisposeResources()
        {
            _treeViewInfo = null;
            _treeDesignerViewControl.Dispose(); // Dispose resources used by the tree view.
            _treeDesignerViewControl = null;
            _winFormsHost.Child = null; // Remove control from hosting control and dispose it.
            _winFormsHost.Dispose();
            _winFormsHost = null;
            this.Content = null; // Remove hosting control
        }

        /// <summary>
        /// Sets controller for the DesignerView
        /// </summary>
        public override IDesignerController Controller
        {
            set
            {
                // Assigning the current controller again is ignored, so the handler is never
                // attached twice. For a new controller, the handler is removed from the old one
                // before it is added to the new one, so the old controller no longer calls this
                // view.
                if (value != Controller)
                {
                    // Manage event subscription.
                    if (Controller != null)
                    {
                        Controller.ObjectsSelected -= Controller_ObjectsSelected;
                    }
                    base.Controller = value;
                    if (Controller != null)
                    {
                        Controller.ObjectsSelected += Controller_ObjectsSelected;
                    }
                }
            }

            get
            {
                return base.Controller;
            }
        }

        // When objects are selected in other views pass them along (but not to the view selected in.)
        private void Controller_ObjectsSelected(object sender, DesignableObjectsSelectedEventArgs e)
        {
            _treeDesignerViewControl.ObjectSelectedExternally(sender, e);
        }

        /// <summary>
        /// when node is selected in tree.
        /// </summary>
        public void OnTreeObjectsSelected(object sender, DesignableObjectsSelectedEventArgs args)
        {
            // Wired to the tree's ObjectsSelected event in the control's OnLoad. A controller must
            // be set, because base.Controller is dereferenced directly.
            base.Controller.RaiseObjectsSelected(sender, args);
        }

        protected DesignableObjectTreeView DesignableObjectTreeView
        {
            get
            {
                return _treeDesignerViewControl.getTreeView();
            }
        }

        public override void SelectObject(IDesignableObject objToSelect)
        {
            _treeDesignerViewControl.SelectObject(objToSelect);
        }

        /// <summary>
        /// Wired to the tree's TreeDoubleClicked event. Subclasses may override it; the default
        /// forwards to the control, which may open the variable editor.
        /// </summary>
        public virtual void OnTreeViewDoubleClick(object sender, EventArgs e)
        {
            _treeDesignerViewControl.OnTreeViewDoubleClick(sender, e);
        }
    }
}
