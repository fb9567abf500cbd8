/*
 * A Windows Forms user control that pairs a toolstrip holding an Add drop-down with a
 * DesignableObjectTreeView, for use inside TreeDesignerView. On its first Load it fills the tree
 * from the parent view's TreeViewInfo and wires the tree's selection and double-click events to
 * the parent. The parent in turn calls SelectObject and ObjectSelectedExternally to push
 * selections in. Dispose unhooks those events and releases the tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.DataTypes.Controls;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class TreeDesignerViewControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The owning view, which supplies TreeViewInfo and receives the tree's events. It is set
        /// to null when resources are released.
        /// </summary>
        private TreeDesignerView _parent;
        private bool _loaded = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip Toolstrip;
        private System.Windows.Forms.ToolStripDropDownButton AddDropDown;
        private PELMEDEX.ProcessAutomation.Core.DesignableObjectTreeView TreeView;
        public TreeDesignerViewControl(string treeViewName, TreeDesignerView parent)
        {
            InitializeComponent();
            TreeView.Name = treeViewName;
            _parent = parent;
        }

        /// <summary>
        ///  Perform one time initialization when the UserControl.Load event fires.  
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;

            if (!DesignMode)
            {
                // Loading the tree before base.OnLoad means Load event handlers already see a
                // populated tree.
                RefreshView();
            }

            base.OnLoad(e);

            if (!DesignMode)
            {
                TreeView.Focus(); // Set focus to the tree so it looks selected.
                // These handlers are attached only once, guarded by _loaded, and are removed again
                // in DisposeResources.
                TreeView.ObjectsSelected += _parent.OnTreeObjectsSelected;
                TreeView.TreeDoubleClicked += _parent.OnTreeViewDoubleClick;
            }
        }
        /// <summary>
        /// The drop-down is taken from the tree after LoadTree has run. The parent's TreeViewInfo
        /// must not be null, since ShowHeader is read from it to show or hide the toolstrip.
        /// </summary>
        public void RefreshView()
        {
            TreeView.TreeViewInfo = _parent.TreeViewInfo;
            TreeView.LoadTree();

            AddDropDown.ToolTipText = Properties.Resources.DesignableObjectTreeView_ContextMenu_Add_Tooltip;
            AddDropDown.DropDown = TreeView.AddMenuDropDown;
            Toolstrip.Visible = _parent.TreeViewInfo.ShowHeader;
        }

        public void ObjectSelectedExternally(object sender, DesignableObjectsSelectedEventArgs e)
        {
            TreeView.OnObjectsSelectedExternally(sender, e);
        }

        public void OnTreeViewDoubleClick(object sender, System.EventArgs e)
        {
            // Opens the editor only when exactly one item is selected and it is an IDataType. Two
            // selected items, or one item that is not a data type, do nothing.
            if (TreeView.SelectedDesignableObjects.Count == 1 && TreeView.SelectedDesignableObjects[0] as IDataType != null)
            {
                VariableEditor.RunExistingVariableEditor(TreeView.SelectedDesignableObjects[0] as IDataType);
            }
        }

        public DesignableObjectTreeView getTreeView()
        {
            return TreeView;
        }

        public void SelectObject(IDesignableObject objToSelect)
        {
            TreeView.SelectObject(objToSelect);
        }

        public void Dispose()
        {
            // A null TreeView means resources were already released, so repeat calls skip straight
            // to base.Dispose.
            if (TreeView != null)
            {
                if (this.InvokeRequired)
                {
                    TraceTopics.Workspace.status("Invoking Dispose method.");
                    this.BeginInvoke((MethodInvoker)DisposeResources);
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
            TreeView.ObjectsSelected -= _parent.OnTreeObjectsSelected;
            TreeView.TreeDoubleClicked -= _parent.OnTreeViewDoubleClick;
            TreeView.Dispose();
            TreeView = null;
            _parent = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// TreeView is added before Toolstrip, so the top-docked strip is laid out first and the
        /// filled tree takes the remaining area.
        /// </summary>
        private void InitializeComponent()
        {
            this.Toolstrip = new System.Windows.Forms.ToolStrip();
            this.AddDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.TreeView = new PELMEDEX.ProcessAutomation.Core.DesignableObjectTreeView();
            this.Toolstrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // Toolstrip
            // 
            this.Toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.Toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddDropDown});
            this.Toolstrip.Location = new System.Drawing.Point(0, 0);
            this.Toolstrip.Name = "Toolstrip";
            this.Toolstrip.Size = new System.Drawing.Size(327, 25);
            this.Toolstrip.TabIndex = 14;
            // 
            // AddDropDown
            // 
            this.AddDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.AddDropDown.Image = global::PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.Add_16;
            this.AddDropDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.AddDropDown.Margin = new System.Windows.Forms.Padding(4, 1, 0, 2);
            this.AddDropDown.Name = "AddDropDown";
            this.AddDropDown.Size = new System.Drawing.Size(29, 22);
            // 
            // TreeView
            // 
            this.TreeView.DesignableObjectService = null;
            this.TreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TreeView.Location = new System.Drawing.Point(0, 25);
            this.TreeView.Name = "TreeView";
            this.TreeView.Size = new System.Drawing.Size(327, 308);
            this.TreeView.TabIndex = 15;
            // 
            // TreeDesignerView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.TreeView);
            this.Controls.Add(this.Toolstrip);
            this.Name = "TreeDesignerView";
            this.Size = new System.Drawing.Size(327, 333);
            this.Toolstrip.ResumeLayout(false);
            this.Toolstrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
