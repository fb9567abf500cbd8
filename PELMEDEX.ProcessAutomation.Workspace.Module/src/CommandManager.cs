/*
 * Registers the Process Automation module's commands with the host command manager service and
 * wires each command's Execute handler to the workspace held by the process automation service. It
 * then builds the menus, toolbars and nav-group buttons that show those commands, and keeps their
 * enabled states in step with the connection and the selection. AddCommands must run first,
 * because every other method looks commands up by id in the shared command collection. AddCommands
 * ends by disabling everything through EnableCommands(false) and
 * EnableCommandsForRevisionedObject(null, null); later calls to those two methods turn commands
 * back on as the connection comes up and the active workspace member changes. Closing the
 * application and logging out both run one cleanup, which can cancel the close or logout while the
 * workspace is busy.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Windows.Forms;

using PELMEDEX.Cafe.Categories.Interface;
using PELMEDEX.Cafe.Application.Navigation;
using PELMEDEX.Cafe.Application.Commands.Standard;
using PELMEDEX.Cafe.Connection;
using PELMEDEX.Cafe.Content;
using PELMEDEX.Cafe.Content.Standard;
using PELMEDEX.Cafe.Content.Notification;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Connection;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Commands.Standard;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Ribbon;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.IceLib.People;

using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.Client.Resources;
using PELMEDEX.Client.Resources.ProcessAutomation.Workspace;

using PELMEDEX.Workspace.Controls;

using System.IO;

using PELMEDEX.ProcessAutomation.ConfigLayer;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Defines all available commands for the Process Automation module.
    /// </summary>
    public static class CommandManager
    {
        #region Private Fields

        // process automation service
        private static readonly ProcessAutomationService _ProcessAutomationService = ServicesManager.Get(typeof(ProcessAutomationService), true) as ProcessAutomationService;

        // command manager
        private static ICommandManagerService _CMS = ServicesManager.Get(typeof(ICommandManagerService), true) as ICommandManagerService;

        // interaction-center-service
        private static IContentSpaceService _CSS = ServicesManager.Get(typeof(IContentSpaceService), true) as IContentSpaceService;

        // Gets the current application service.
        private static IApplicationService _ApplicationService = ServicesManager.Get<IApplicationService>();

        /// <summary>
        /// Session service whose LoggingOut event AddCommands subscribes to, so that logging out
        /// runs the same workspace cleanup as closing the application.
        /// </summary>
        private static IICSessionService _SessionService = ServicesManager.Get(typeof(IICSessionService), true) as IICSessionService;

        /// <summary>
        /// The export menu item.
        /// </summary>
        public static IMenuBarSiteItem ExportMenuItem = null;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Enables or disables process automation commands.
        /// </summary>
        /// <param name="enable">True to enable process automation commands, false to disable them.</param>
        /// <remarks>This method will disable all appropriate process automation commands when it is called while in a disconnected state.</remarks>
        public static void EnableCommands(bool enable)
        {
            try
            {
                // One state value for the per-definition New, New-with-text and File Open
                // commands. The global commands further down are not handled symmetrically:
                // enabling and disabling touch different sets.
                CommandState state = enable ? CommandState.Enabled : CommandState.Disabled;

                // Only the top-level definitions in the Process category are walked here, and
                // their nested sub-object definitions are reached through UpdateSubObjectEnabled,
                // which recurses. Each command id is a prefix constant joined to the definition
                // id, the same scheme AddCommands used when it created the commands.
                foreach (IRevisionedDesignableObjectDefinition revDef in _ProcessAutomationService.DesignableObjectService.GetRevisionedDefinitionByCategory(DesignableObjectCategories.Process))
                {
                    // Toggle "new" menu items
                    _CMS.Commands[Constants.Menus.New_Prefix + revDef.Id].State = state;
                    // The New-with-text command is the variant that AddCommands puts on the
                    // Workflow nav group toolbar, so it is kept in step with the menu variant.
                    _CMS.Commands[Constants.Menus.New_Prefix_With_New_Text + revDef.Id].State = state;
                    // File Open ids match the items that AddCommands placed in the File menu's Add
                    // submenu.
                    _CMS.Commands[Constants.Menus.File_Open + revDef.Id].State = state;

                    // Show or hide the available sub-object new commands.
                    UpdateSubObjectEnabled(enable, revDef, null);
                }

                // Enabling does not switch on the item-specific commands such as Open, Publish,
                // Save or Check In. EnableCommandsForRevisionedObject sets those per selection, so
                // only the disable path touches them here.
                if (!enable)
                {
                    // Set IPA menu to disabled
                    _CMS.Commands[Constants.Menus.Open].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.PublishItem].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Deactivate].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Debug].State = CommandState.Disabled;

                    // Disable edit menu items
                    _CMS.Commands[Constants.Menus.Cut].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Copy].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Paste].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Delete].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Rename].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Clone].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.RemoveFromWorkspace].State = CommandState.Disabled;

                    // Disable versioning menu items
                    _CMS.Commands[Constants.Menus.Save].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.SaveAll].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.CheckIn].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.CheckOut].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.GetLatestVersion].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Revert].State = CommandState.Disabled;

                    // Export/Import commands only affect a single selected object
                    _CMS.Commands[Constants.Menus.Export].State = CommandState.Disabled;
                    _CMS.Commands[Constants.Menus.Export_Template].State = CommandState.Disabled;

                    // Import is the only global command that EnableCommands(true) turns back on,
                    // because it does not need a selected object.
                    _CMS.Commands[Constants.Menus.Import].State = CommandState.Disabled;
                }
                else
                {
                    // The only time import is enabled if when we have connected or logged back 
                    // in after a de-activate has occurred.
                    _CMS.Commands[Constants.Menus.Import].State = CommandState.Enabled;
                }
            }
            catch (InvalidOperationException)
            {
                // There are race conditions where the underlying commands collection is being modified by code executing on
                // a worker thread. This code would execute on the UI thread, which can cause an invalid operation exception,
                // because the shared command objects are modified between the time the IEnumerator is created, and when the
                // the reference is accessed.
                // Eat the exception to prevent the UI from being torn down.

            }
        }

        /// <summary>
        /// Used to turn on or off the visibility of the new existing buttons/menu items
        /// based on whether the user would be allowed to add the item to the process.
        /// </summary>
        /// <param name="enable">Whether the buttons/menu items should be visible.</param>
        /// <param name="definition">A particular definition in the tree to update.</param>
        /// <param name="activeObject">The current active object.</param>
        private static void UpdateSubObjectEnabled(bool enable, INavPaneDesignableObjectDefinitionWithNewableSubObjects definition,
                                                   IDesignableObject activeObject)
        {
            bool subDefEnable;
            IDesignableObjectList parentList;
            IProvideDesignableObjectListContainers parentContainer;

            // Walks the definition's newable sub-definitions depth first. Each sub-definition's
            // New and New-with-text commands get the same state, and the walk continues into any
            // sub-definition that has newable children of its own.
            foreach (INavPaneDesignableObjectDefinition subDef in definition.NewableSubDesignableObjectDefinitions)
            {
                // When disabling, every command in the subtree is disabled without consulting the
                // active object, so the container lookup below runs only when enable is true.
                subDefEnable = enable;
                if (enable)
                {
                    // When enabling, a sub-definition is enabled only if
                    // IsDefinitionInContainerListTree reports that it fits under activeObject. The
                    // parent list and container returned through the out parameters are not used
                    // afterwards. EnableCommands passes a null activeObject here, so its outcome
                    // rests on how that lookup treats null.
                    subDefEnable =
                        Workspace.IsDefinitionInContainerListTree(subDef, activeObject, out parentList, out parentContainer);
                }

                _CMS.Commands[Constants.Menus.New_Prefix + subDef.Id].State = subDefEnable ? CommandState.Enabled : CommandState.Disabled;
                _CMS.Commands[Constants.Menus.New_Prefix_With_New_Text + subDef.Id].State = subDefEnable ? CommandState.Enabled : CommandState.Disabled;

                // Sub-definitions that do not implement the interface with newable children are
                // leaves. The null check on their list also stops the recursion.
                INavPaneDesignableObjectDefinitionWithNewableSubObjects subDefInner = subDef as INavPaneDesignableObjectDefinitionWithNewableSubObjects;

                if (subDefInner != null && subDefInner.NewableSubDesignableObjectDefinitions != null)
                {
                    // The incoming enable flag is passed down, not subDefEnable. A child can
                    // therefore still be enabled by its own container check even when the check
                    // disabled its parent's command.
                    UpdateSubObjectEnabled(enable, subDefInner, activeObject);
                }
            }
        }

        /// <summary>
        /// Enables process automation commands for the specific revisioned object.
        /// </summary>
        public static void EnableCommandsForRevisionedObject(IWorkspaceMember member, IDesignableObject activeObject)
        {
            // Turn off the visibility of the new existing buttons/menu items by default
            bool enable = false;

            // For each Process definition, sub-object New commands become candidates for enabling
            // only when the member is checked out and its revisioned object belongs to that
            // definition; the subtrees of all other definitions are disabled. Example: with
            // process definitions A and B and a checked-out member of type A, A's subtree goes
            // through the container check and all of B's subtree is disabled.
            foreach (IRevisionedDesignableObjectDefinition revDef in _ProcessAutomationService.DesignableObjectService.GetRevisionedDefinitionByCategory(DesignableObjectCategories.Process))
            {
                // The definitions are compared with ==, which on interface-typed values is a
                // reference comparison. The member's Definition must therefore be the same
                // instance that the designable object service returns.
                if (member != null && member.RevisionedDesignableObject != null &&
                    member.IsCheckedOut && revDef == member.RevisionedDesignableObject.Definition)
                {
                    // This is a checked out revisioned object, so allow new existing children
                    // to be displayed, unless specifically decided otherwise by the slot/list
                    // this object would be added to.
                    enable = true;
                }
                else
                {
                    // Reset on each iteration, because the flag is reused across definitions.
                    enable = false;
                }

                // Show or hide the available sub-object new commands.
                UpdateSubObjectEnabled(enable, revDef, activeObject);
            }

            // Each per-member ternary from here to RemoveUnusedDefinitions starts with a
            // null-member test. A null member, as AddCommands passes at start-up, therefore
            // disables all of them.
            _CMS.Commands[Constants.Menus.PublishItem].State = member == null ||
                                                               member.RevisionedDesignableObject == null ||
                                                               !member.IsPublishable
                                                                   ? CommandState.Disabled
                                                                   : CommandState.Enabled;

            // Deactivate needs the member to be both published and currently active; a published
            // but inactive member leaves it disabled.
            _CMS.Commands[Constants.Menus.Deactivate].State = member == null ||
                                                              member.RevisionedDesignableObject == null ||
                                                              !member.IsPublished || !member.IsActive
                                                                  ? CommandState.Disabled
                                                                  : CommandState.Enabled;

            // Debug needs only a revisioned object. The in-error check happens when the command
            // runs.
            _CMS.Commands[Constants.Menus.Debug].State = member == null ||
                                                         member.RevisionedDesignableObject == null
                                                             ? CommandState.Disabled
                                                             : CommandState.Enabled;

            // Unlike its neighbours, this check does not require a revisioned object: any non-null
            // member that is not at its latest version enables Get Latest Version.
            _CMS.Commands[Constants.Menus.GetLatestVersion].State = member == null ||
                                                                    member.IsLatestVersion
                                                                        ? CommandState.Disabled
                                                                        : CommandState.Enabled;

            // Check Out and Check In test IsCheckedOut in opposite ways, so for a member with a
            // revisioned object exactly one of the two is enabled.
            _CMS.Commands[Constants.Menus.CheckOut].State = member == null ||
                                                            member.RevisionedDesignableObject == null ||
                                                            member.IsCheckedOut
                                                                ? CommandState.Disabled
                                                                : CommandState.Enabled;

            _CMS.Commands[Constants.Menus.CheckIn].State = member == null ||
                                                           member.RevisionedDesignableObject == null ||
                                                           !member.IsCheckedOut
                                                               ? CommandState.Disabled
                                                               : CommandState.Enabled;

            // Save follows the same rule as Check In: only a checked-out member can be saved.
            _CMS.Commands[Constants.Menus.Save].State = member == null ||
                                                        member.RevisionedDesignableObject == null ||
                                                        !member.IsCheckedOut
                                                            ? CommandState.Disabled
                                                            : CommandState.Enabled;

            // Remove Unused Definitions uses the same checked-out condition as Save and Check In.
            if (member != null && member.RevisionedDesignableObject != null && member.IsCheckedOut)
            {
                _CMS.Commands[Constants.Menus.RemoveUnusedDefinitions].State = CommandState.Enabled;
            }
            else
            {
                _CMS.Commands[Constants.Menus.RemoveUnusedDefinitions].State = CommandState.Disabled;
            }

            #region Check in/Save All
            // Save All looks at the whole workspace, not at the member passed in, so it stays
            // enabled while any member is checked out, even when the selected one is not.
            bool anyCheckedOut = false;

            // A null workspace leaves anyCheckedOut false, which disables Save All.
            if (_ProcessAutomationService.Workspace != null)
            {
                foreach (IWorkspaceMember wm in _ProcessAutomationService.Workspace.Members)
                {
                    if (wm.IsCheckedOut)
                    {
                        anyCheckedOut = true;
                        // The loop stops at the first checked-out member, since one is enough.
                        break;
                    }
                }
            }

            _CMS.Commands[Constants.Menus.SaveAll].State = anyCheckedOut ? CommandState.Enabled : CommandState.Disabled;

            #endregion
        }

        /// <summary>
        /// Adds commands to the cafe app
        /// </summary>
        public static void AddCommands()
        {
            // The complete collection of command items is used to
            // apply behaviors to the standard commands.
            Collection<ICommandItem> commandItemsCollection = new Collection<ICommandItem>();

            // Note: To get the icons to show up on the menu items and the tool bar correctly you will need to set
            // "image format" to "align file header".
            #region Create Standard Menu Commands and Tool Items

            // Open Workspace Item
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Open,
                Resources.Menu_Open,
                string.Empty,
                Open.Image16));

            // Publish Process
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.PublishItem,
                Resources.Menu_Publish,
                string.Empty,
                Publish.Image16,
                Resources.Menu_Publish_ShortCut));

            // Deactivate Process
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Deactivate,
                Resources.Menu_Deactivate,
                string.Empty,
                Deactivate.Image16,
                Resources.Menu_Deactivate_ShortCut));

            // Cut
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Cut,
                ClipboardOperations.Info.CutText,
                string.Empty,
                ClipboardOperations.Info.CutImage));

            // Copy
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Copy,
                ClipboardOperations.Info.CopyText,
                string.Empty,
                ClipboardOperations.Info.CopyImage));

            // Paste
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Paste,
                ClipboardOperations.Info.PasteText,
                string.Empty,
                ClipboardOperations.Info.PasteImage));

            // Delete
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Delete,
                ClipboardOperations.Info.DeleteText,
                string.Empty,
                ClipboardOperations.Info.DeleteImage));

            // Rename
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Rename,
                ClipboardOperations.Info.RenameText,
                string.Empty,
                ClipboardOperations.Info.RenameImage,
                ClipboardOperations.Info.RenameShortCutHint));

            // Remove the workspace member from the workspace.
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.RemoveFromWorkspace,
                Resources.Menu_Remove_From_Workspace,
                string.Empty,
                null,
                Resources.Menu_Remove_From_Workspace_ShortCut));

            // Save
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Save,
                Resources.Menu_Save,
                string.Empty,
                Save.Image16,
                Resources.Menu_Save_ShortCut));

            // Checkin
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.CheckIn,
                Resources.Menu_Check_In,
                string.Empty,
                CheckIn.Image16,
                Resources.Menu_Check_In_ShortCut));

            // Save All
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.SaveAll,
                Resources.Menu_SaveAll,
                string.Empty,
                SaveAll.Image16,
                Resources.Menu_SaveAll_ShortCut));

            // Checkout
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.CheckOut,
                Resources.Menu_Check_Out,
                string.Empty,
                CheckOut.Image16,
                Resources.Menu_Check_Out_ShortCut));

            // Get latest version
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.GetLatestVersion,
                Resources.Menu_Get_Latest_Version,
                string.Empty,
                null,
                Resources.Menu_Get_Latest_Version_ShortCut));

            // Revert changes
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Revert,
                Resources.Menu_Revert,
                string.Empty,
                null,
                Resources.Menu_Revert_ShortCut));

            // Export
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Export,
                Resources.Menu_Export,
                string.Empty,
                null));

            // Export Template
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Export_Template,
                Resources.Menu_Export_Template,
                string.Empty,
                null));

            // Import
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Import,
                Resources.Menu_Import,
                string.Empty,
                null));

            // Debug
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Debug,
                Resources.Menu_Test_Title,
                Resources.Menu_Test_Description,
                Debug.Image16,
                Resources.Menu_Test_ShortCut));

            // Clone
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.Clone,
                Resources.Menu_Clone,
                string.Empty));

            // Show Usage
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.ShowUsage,
                Resources.Menu_Show_Consumers,
                Resources.Menu_Show_Consumers_Description,
                PELMEDEX.Client.Resources.ProcessAutomation.General.ShowUsage.Image16));

            // Remove Unused Definitions
            commandItemsCollection.Add(_CMS.Commands.Create(
                Constants.Menus.RemoveUnusedDefinitions,
                Resources.Menu_Remove_Unused_Definitions,
                Resources.Menu_Remove_Unused_Definitions_Description,
                null));
            #endregion Create Standard Menu Commands and Tool Items


            #region Assign all the behaviors for the standard commands.

            // Clone.
            _CMS.Commands[Constants.Menus.Clone].Execute += delegate
            {
                // Clone ignores the event data and always acts on the active workspace member; it
                // does nothing when there is none.
                IWorkspaceMember wmClone = _ProcessAutomationService.Workspace.ActiveWorkspaceMember;
                if (wmClone != null)
                {
                    _ProcessAutomationService.Workspace.Clone(wmClone);
                }
            };

            // Debug menu will check to ensure that there are no errors before calling the debug method
            _CMS.Commands[Constants.Menus.Debug].Execute += delegate
            {
                // Debug uses the active workspace member. A member that is in error is reported
                // and Debug is not called.
                IWorkspaceMember wm = _ProcessAutomationService.Workspace.ActiveWorkspaceMember;
                if (wm != null)
                {
                    if (wm.IsInError)
                    {
                        // The member's Errors value is formatted into the resource message as its
                        // first argument.
                        MessageBoxHelper.SafeShowErrorMessageBox(string.Format(Resources.Error_Debug_In_Error, wm.Errors), ProcessAutomationEnvironment.NativeParentWindow);
                    }
                    else
                    {
                        _ProcessAutomationService.Workspace.Debug(wm);
                    }
                }
            };

            // Import needs no selection and reads no event data.
            _CMS.Commands[Constants.Menus.Import].Execute += delegate
            {
                _ProcessAutomationService.Workspace.Import();
            };

            // Rename works only when it comes from a nav tree item whose pane provider is a tree
            // provider. It starts inline renaming in that tree, keyed by the item id, and any
            // other source does nothing.
            _CMS.Commands[Constants.Menus.Rename].Execute += delegate(object sender, CafeEventArgs<object> e)
                {
                    INavTreeItem navTreeItem = e.Data as INavTreeItem;

                    if (navTreeItem != null)
                    {
                        INavPaneTreeProvider provider = navTreeItem.Pane.Provider as INavPaneTreeProvider;

                        if (provider != null)
                        {
                            provider.StartRenaming(navTreeItem.Id);
                        }
                    }
                };

            // Open Item.
            _CMS.Commands[Constants.Menus.Open].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                // The target is resolved in this order: a tree item tagged with a workspace member
                // opens its revisioned object; a tree item tagged with a designable object opens
                // that object; without a tree item, the workspace's active object is opened. A
                // tree item with any other tag opens nothing.
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.Open((navTreeItem.Tag as IWorkspaceMember).RevisionedDesignableObject);
                    }
                    else if (navTreeItem.Tag is IDesignableObject)
                    {
                        _ProcessAutomationService.Workspace.Open(navTreeItem.Tag as IDesignableObject);
                    }
                }
                else if (_ProcessAutomationService.Workspace.ActiveObject != null)
                {
                    _ProcessAutomationService.Workspace.Open(_ProcessAutomationService.Workspace.ActiveObject);
                }
            };

            // Publish Item.
            _CMS.Commands[Constants.Menus.PublishItem].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                // Publish starts from the active member, but any tree item replaces it. A tree
                // item whose tag is not a workspace member leaves wm null, and the command then
                // stops instead of falling back to the active member.
                INavTreeItem navTreeItem = e.Data as INavTreeItem;
                IWorkspaceMember wm = _ProcessAutomationService.Workspace.ActiveWorkspaceMember;

                if (navTreeItem != null)
                {
                    wm = navTreeItem.Tag as IWorkspaceMember;
                }

                if (wm == null)
                    return;

                // Members that are in error are rejected with their Errors text before the prompt
                // is shown.
                if (wm.IsInError)
                {
                    MessageBoxHelper.SafeShowErrorMessageBox(string.Format(
                        Resources.Error_Publish_In_Error, wm.Errors),
                        ProcessAutomationEnvironment.NativeParentWindow);
                    return;
                }

                // Create the prompt to specify publish mode and dependant action
                Form promptForm = new PublishPrompt(wm);

                // Show the prompt
                promptForm.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow);
                // After the modal dialog closes, this handler only disposes the form; it does no
                // publishing work of its own.
                promptForm.Dispose();
            };

            // Deactivate Item.
            _CMS.Commands[Constants.Menus.Deactivate].Execute += delegate
            {
                // Deactivate acts only on the active workspace member and does nothing when there
                // is none.
                if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                {
                    // Only an explicit No cancels, and the cancellation is traced. Any other
                    // answer goes on to deactivate the member.
                    if (MessageBoxHelper.SafeShowQuestionMessageBox(
                        string.Format(Resources.Deactivate_Warning, _ProcessAutomationService.Workspace.ActiveWorkspaceMember.Name),
                        ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.No)
                    {
                        TraceTopics.Workspace.status("Deactivate cancelled by user");
                        return;
                    }
                    _ProcessAutomationService.Workspace.Deactivate(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                }
            };

            // Cut Item.
            _CMS.Commands[Constants.Menus.Cut].Execute += delegate
            {
                // Cut, Copy and Paste pass no target taken from the event; the workspace calls
                // receive no arguments.
                _ProcessAutomationService.Workspace.Cut();
            };

            // Copy Item.
            _CMS.Commands[Constants.Menus.Copy].Execute += delegate
            {
                _ProcessAutomationService.Workspace.Copy();
            };

            // Paste Item.
            _CMS.Commands[Constants.Menus.Paste].Execute += delegate
            {
                _ProcessAutomationService.Workspace.Paste();
            };

            // Delete this process automation item from the workspace untracked.
            _CMS.Commands[Constants.Menus.Delete].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                // This command can be execute with the context menu to delete local workspace members
                // as well as from the process/subobjects panes to delete versioned workspace members.
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                // The tree item's tag comes first. Without a tree item, the active designable
                // object is tried before the active workspace member.
                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.Delete(navTreeItem.Tag as IWorkspaceMember);
                    }
                    else if (navTreeItem.Tag is IDesignableObject)
                    {
                        _ProcessAutomationService.Workspace.Delete(navTreeItem.Tag as IDesignableObject);
                    }
                }
                else
                {
                    // If was no nav item, then it as a toolbar button click, so use the active object if there is one
                    if (_ProcessAutomationService.Workspace.ActiveObject != null)
                    {
                        _ProcessAutomationService.Workspace.Delete(_ProcessAutomationService.Workspace.ActiveObject);
                    }
                    else if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.Delete(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // Must be a workspace member to call the remove function.
            _CMS.Commands[Constants.Menus.RemoveFromWorkspace].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                // Remove accepts only workspace members. A tree item tagged with a designable
                // object does nothing, and there is no fallback to the active object.
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.Remove(navTreeItem.Tag as IWorkspaceMember);
                    }
                }
                else
                {
                    if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.Remove(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // Save an object without publish.
            _CMS.Commands[Constants.Menus.Save].Execute += delegate(object sender, CafeEventArgs<object> e)
                {
                    // Save always saves a whole workspace member. A designable object, whether it
                    // comes from the tree or is the active object, is mapped to its member through
                    // TopParent.Id and GetWorkspaceMemberById.
                    INavTreeItem navTreeItem = e.Data as INavTreeItem;

                    if (navTreeItem != null)
                    {
                        if (navTreeItem.Tag is IWorkspaceMember)
                        {
                            _ProcessAutomationService.Workspace.Save(navTreeItem.Tag as IWorkspaceMember);
                        }
                        else if (navTreeItem.Tag is IDesignableObject) // Can be a sub object, so resort to worksapce member
                        {
                            // Example: saving a sub-object whose TopParent is process P looks up
                            // the workspace member with P's id and saves that member.
                            _ProcessAutomationService.Workspace.Save(_ProcessAutomationService.Workspace.GetWorkspaceMemberById((navTreeItem.Tag as IDesignableObject).TopParent.Id));
                        }
                    }
                    else
                    {
                        // If was no nav item, then it as a toolbar button click, so use the active object to save
                        if (_ProcessAutomationService.Workspace.ActiveObject != null)
                        {
                            // The toolbar path uses the same TopParent mapping for the active
                            // object, and uses the active member only when no object is active.
                            _ProcessAutomationService.Workspace.Save(_ProcessAutomationService.Workspace.GetWorkspaceMemberById(_ProcessAutomationService.Workspace.ActiveObject.TopParent.Id));
                        }
                        else if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                        {
                            _ProcessAutomationService.Workspace.Save(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                        }
                    }
                };

            // Save All passes UserRequested as the reason for the save and reads no event data.
            _CMS.Commands[Constants.Menus.SaveAll].Execute += delegate
            {
                _ProcessAutomationService.Workspace.SaveAll(SaveAllReason.UserRequested);
            };

            // Check Out has no tree-item path; it always acts on the active workspace member.
            _CMS.Commands[Constants.Menus.CheckOut].Execute += delegate
            {
                if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                {
                    _ProcessAutomationService.Workspace.CheckOut(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                }
            };

            // Check In, Get Latest Version and Revert share one pattern. A tree item tagged with a
            // workspace member is used, a tree item with any other tag does nothing, and the
            // active member is the fallback only when there is no tree item.
            _CMS.Commands[Constants.Menus.CheckIn].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.CheckIn(navTreeItem.Tag as IWorkspaceMember);
                    }
                }
                else
                {
                    if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.CheckIn(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // Same tree-item-then-active-member pattern as Check In, calling GetLatestVersion on
            // the workspace.
            _CMS.Commands[Constants.Menus.GetLatestVersion].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.GetLatestVersion(navTreeItem.Tag as IWorkspaceMember);
                    }
                }
                else
                {
                    if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.GetLatestVersion(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // Same pattern again, calling Revert on the workspace.
            _CMS.Commands[Constants.Menus.Revert].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.Revert(navTreeItem.Tag as IWorkspaceMember);
                    }
                }
                else
                {
                    if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.Revert(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // Export casts to INavItem rather than INavTreeItem, so it handles any navigation item
            // whose tag is a workspace member, not only tree items.
            _CMS.Commands[Constants.Menus.Export].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                INavItem navTreeItem = e.Data as INavItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.Export(navTreeItem.Tag as IWorkspaceMember);
                    }
                }
                else
                {
                    if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.Export(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // Mirrors Export, calling ExportTemplate instead.
            _CMS.Commands[Constants.Menus.Export_Template].Execute += delegate(object sender, CafeEventArgs<object> e)
            {
                INavItem navTreeItem = e.Data as INavItem;

                if (navTreeItem != null)
                {
                    if (navTreeItem.Tag is IWorkspaceMember)
                    {
                        _ProcessAutomationService.Workspace.ExportTemplate(navTreeItem.Tag as IWorkspaceMember);
                    }
                }
                else
                {
                    if (_ProcessAutomationService.Workspace.ActiveWorkspaceMember != null)
                    {
                        _ProcessAutomationService.Workspace.ExportTemplate(_ProcessAutomationService.Workspace.ActiveWorkspaceMember);
                    }
                }
            };

            // These two commands use the named handler methods defined further down rather than
            // inline delegates.
            _CMS.Commands[Constants.Menus.ShowUsage].Execute += Menu_ShowUsage;
            _CMS.Commands[Constants.Menus.RemoveUnusedDefinitions].Execute += Menu_RemoveUnusedDefinitions;

            #endregion Assign all the behaviors for the standard commands.

            #region Create a .net UI representations of the IPA command menus

            // Found the site item to create the site dropdown in
            IMenuBarSiteItem fileSite = ((CafeMenu)CafeMenus.File).SiteItem;

            // The process automation toolbar is placed after the standard toolbar. Its Save, Check
            // Out, Publish, Deactivate and Debug buttons are added near the end of this method.
            IToolBar tb = _CMS.ToolBar.SiteItems.CreateToolBar(MyToolbar.IPAToolbar,
                                               Resources.IPAToolbarName,
                                               SitePosition.After(CafeToolBars.Standard));

            // The Add submenu sits in the File menu after the new operations, with a separator
            // after it. Each Process definition gets a File Open item in it.
            IMenuBarSiteItem itemMenu = fileSite.Items.CreateMenu(Constants.Menus.File_Open, Resources.Menu_Add,
                                       SitePosition.After(CafeMenus.File.NewOperations),
                                       SiteSeparator.AfterOnly);

            // Create nav bar group
            _ = _ApplicationService.RegisteredModules[MyModule.Workflow];
            _ = _CSS.RegisteredCategories[MyCategories.Workflow];
            _ = BrandedProducts.InteractionProcessAutomation;
            // Set inside the definition loop by matching the Workflow content group id, then
            // reused for every sub-object toolbar button.
            INavBarGroup mainNavGroup = null;
            
            // Holds the id of the last top-level New menu item inserted. RegisterSubObjDefs places
            // sub-object items after it and keeps moving it forward.
            string newSubMenuId = null; 

            // Add commands for each element type and inject them into ICA menu
            foreach (IRevisionedDesignableObjectDefinition def in _ProcessAutomationService.DesignableObjectService.GetRevisionedDefinitionByCategory(DesignableObjectCategories.Process))
            {
                // Call the virtual method to see if there are additional menu items to create
                ICommandItem[] standardConfigCommands = def.AddCommands(_CMS);

                // Extra commands that a definition creates for itself join the collection, so they
                // also get the content-group and disconnected behaviours applied at the end.
                if (standardConfigCommands != null)
                {
                    foreach (ICommandItem configCommand in standardConfigCommands)
                    {
                        commandItemsCollection.Add(configCommand);
                    }
                }

                // When there are multiple designers being created, there is a toolbar
                if (tb != null && itemMenu != null)
                {
                    // "New" ids
                    string newId = Constants.Menus.New_Prefix + def.Id;
                    // Each definition gets two commands: the menu variant, which carries the
                    // shortcut, and a variant with different label text for the nav group toolbar
                    // button.
                    string newIdWithNewText = Constants.Menus.New_Prefix_With_New_Text + def.Id;

                    ICommandItem newCommand = _CMS.Commands.Create(
                        newId,
                        string.Format(Resources.Menu_New_Item_Format, def.DisplayTypeName),
                        def.DisplayTypeDescription,
                        def.ImageContainer.Image16,
                        def.AddShortcut);

                    ICommandItem newCommandForToolBar = _CMS.Commands.Create(
                        newIdWithNewText,
                        string.Format(Resources.Menu_New_Item_Command_Format, def.DisplayTypeName),
                        def.DisplayTypeDescription,
                        def.ImageContainer.Image16);

                    // New File in toolbar and main menu
                    ((CafeMenu)CafeMenus.File.NewOperations.New).SiteItem.Items.CreateMenuItem(newCommand, SitePosition.Start(), SiteSeparator.None);

                    ((CafeToolBarItem)CafeToolBars.Standard.NewOperations.New).SiteItem.DropDownItems.CreateMenuItem(
                        newCommand, SitePosition.Start(), SiteSeparator.None);
                    
                    // Assign the global variable for below object types to use 
                    newSubMenuId = newId;
                    
                    // Both New variants run the same OnNewObject handler.
                    newCommand.Execute += _ProcessAutomationService.OnNewObject;
                    newCommandForToolBar.Execute += _ProcessAutomationService.OnNewObject;
                   
                    // Both are created disabled; EnableCommands(true) turns them on once the
                    // module is connected.
                    newCommand.State = CommandState.Disabled;
                    newCommandForToolBar.State = CommandState.Disabled;
                    
                    commandItemsCollection.Add(newCommand);
                    commandItemsCollection.Add(newCommandForToolBar);

                    // Add file/open menu item
                    ICommandItem fileOpenCommand = _CMS.Commands.Create(
                        Constants.Menus.File_Open + def.Id,
                        string.Format(Resources.Menu_Add_Item_Format, def.DisplayTypeName),
                        def.DisplayTypeDescription,                        
                        def.ImageContainer.Image16,
                        def.AddShortcut);

                    // Each File Open item goes into the Add submenu, followed by a separator.
                    itemMenu.Items.CreateMenuItem(fileOpenCommand, SitePosition.After(), SiteSeparator.AfterOnly);

                    // File Open items call OnOpen rather than OnNewObject.
                    fileOpenCommand.Execute += _ProcessAutomationService.OnOpen;

                    fileOpenCommand.State = CommandState.Disabled;

                    commandItemsCollection.Add(fileOpenCommand);

                    // Get a reference to the attachmentsGroup with the default name that is cretaed in cafe.
                    INavigationService iNavpane = (ServicesManager.Get(typeof(INavigationService)) as INavigationService);
                    // The explorer bar groups are searched for the Workflow group once per
                    // definition. The last match stays in mainNavGroup for the sub-object pass
                    // below.
                    if (iNavpane.ExplorerBar.Groups.Count > 0)
                    {
                        foreach (INavBarGroup group in iNavpane.ExplorerBar.Groups)
                        {
                            if (group.Id == MyContentGroups.Workflow)
                            {
                                mainNavGroup = group;
                                break;
                            }
                        }

                    }
                    // The toolbar variant, not the menu variant, becomes a text-and-image button
                    // at the start of the group toolbar.
                    mainNavGroup.ToolBar.Items.CreateButton(newCommandForToolBar, SitePosition.Start(), SiteSeparator.None,
                                                            SiteControlStyle.TextAndImage);
                }
            }
              
            // Create the process-designer-specific toolbar.
            bool addSeperator = true;            
            // A second pass over the same definitions registers sub-object commands only after
            // every top-level New item exists, so they can be positioned after newSubMenuId.
            foreach (IRevisionedDesignableObjectDefinition def in _ProcessAutomationService.DesignableObjectService.GetRevisionedDefinitionByCategory(DesignableObjectCategories.Process))
            {                
                // Set up the command to create new objects that can be in the process. Recursive so we can delve to
                // any depth, but this is only be 1 deep at the moment.
                RegisterSubObjDefs(commandItemsCollection, def, mainNavGroup, ref addSeperator, ref newSubMenuId);

                // After the first definition no further separator is added, even if that
                // definition registered no sub-objects.
                addSeperator = false;

                // Since we have the right container group we shoudl now enable the toolbar
                mainNavGroup.ShowToolBar = true;
            }
                       
            // Adding the remaining standard Icons to the main toolbar
            tb.Items.CreateButton(_CMS.Commands[Constants.Menus.Save], SitePosition.After(),
                SiteSeparator.Before, SiteControlStyle.Image);
             
            // Check out
            tb.Items.CreateButton(_CMS.Commands[Constants.Menus.CheckOut],
                              SitePosition.After(), SiteSeparator.Before,
                              SiteControlStyle.Image);

            // Publish
            tb.Items.CreateButton(_CMS.Commands[Constants.Menus.PublishItem],
                              SitePosition.After(), SiteSeparator.Before,
                              SiteControlStyle.Image);

            // Deactivate
            tb.Items.CreateButton(_CMS.Commands[Constants.Menus.Deactivate],
                                  SitePosition.After(), SiteSeparator.None,
                                  SiteControlStyle.TextAndImage);

            // Debug
            tb.Items.CreateButton(_CMS.Commands[Constants.Menus.Debug],
                                  SitePosition.After(), SiteSeparator.Before,
                                  SiteControlStyle.Image);

            // Import.
            fileSite.Items.CreateMenuItem(
                _CMS.Commands[Constants.Menus.Import],
                SitePosition.After(), SiteSeparator.Before);

            // Export.
            ExportMenuItem = fileSite.Items.CreateMenuItem(
                _CMS.Commands[Constants.Menus.Export],
                SitePosition.After(), SiteSeparator.None);                   
                        
            // The Process menu is built after all the commands it lists exist, because it looks
            // them up by id.
            CreateProcessMenu();

            #endregion Create a .net UI representations of the IPA command menus

            // Apply the unavailable for other content groups behavior to all of the commands created above.
            foreach (ICommandItem com in commandItemsCollection)
            {
                // Both behaviours are applied to each collected command, including the New, File
                // Open and definition-supplied commands added in the loops.
                com.ApplyBehavior(ContentBehaviors.UnavailableForOtherContentGroups(MyContentGroups.Workflow));
                com.ApplyBehavior(ConnectionBehaviors.UnavailableWhenDisconnected());
            }

            //if a form closes, make sure to shutdown IPA
            _ProcessAutomationService.ApplicationService.Closing += OnExit;
            // Application closing and session logout both end in OnLoggingOut.
            _SessionService.LoggingOut += OnLoggingOut;

            // Start with process automation commands disabled.
            EnableCommands(false);

            // Set to not editable mode.
            EnableCommandsForRevisionedObject(null, null);
        }

        /// <summary>
        /// Used by the above method to recursively make menus for the new tool bar items.
        /// </summary>
        /// <param name="commandItemsCollection">The collection to add the new command items to.</param>
        /// <param name="definition"></param>
        /// <param name="processGroup"></param>
        /// <param name="addSeperator"></param>
        /// <param name="addAfter"></param>
        private static void RegisterSubObjDefs(Collection<ICommandItem> commandItemsCollection, INavPaneDesignableObjectDefinitionWithNewableSubObjects definition, INavBarGroup processGroup, ref bool addSeperator, ref string addAfter)
        {
            // Creates, depth first, a New menu item, a toolbar variant and a Workflow group
            // toolbar button for each newable sub-definition.
            foreach (INavPaneDesignableObjectDefinition subDef in definition.NewableSubDesignableObjectDefinitions)
            {
                // Every sub-definition is cast to the interface with newable children. The null
                // check on its list further down decides whether to recurse.
                INavPaneDesignableObjectDefinitionWithNewableSubObjects subDefInner = (INavPaneDesignableObjectDefinitionWithNewableSubObjects)subDef;
                
                // Since all reg'd object are currently called the same, and this namespaces all the ids,
                // we shouldn't overwrite anything. However, if we add the C++ sapis, this namespace wouldn't
                // be defined anymore, and we could overwrite the commands already defined in the designer.
                string newId = Constants.Menus.New_Prefix + subDef.Id;
                string newIdWithNewText = Constants.Menus.New_Prefix_With_New_Text + subDef.Id;

                // An id that already exists is skipped together with its whole subtree. A
                // sub-definition id reached again from another process definition therefore gets
                // only one set of commands and buttons.
                if (_CMS.Commands.Contains(newId))
                {
                    continue;
                }

                // Sub-object menu items use NewShortcut, where top-level definitions use
                // AddShortcut, and they carry an empty description.
                ICommandItem newCommand = _CMS.Commands.Create(
                    newId,
                    string.Format(Resources.Menu_New_Item_Format, subDef.DisplayTypeName),
                    string.Empty,
                    subDef.ImageContainer.Image16,
                    subDef.NewShortcut);

                // This toolbar variant gets no shortcut and is the one turned into a button on the
                // group toolbar.
                ICommandItem newCommandForToolBar = _CMS.Commands.Create(
                    newIdWithNewText,
                    string.Format(Resources.Menu_New_Item_Command_Format, subDef.DisplayTypeName),
                    string.Empty,
                    subDef.ImageContainer.Image16);

                // New in process menu and toolbar.
                newCommand.State = CommandState.Disabled;
                // These commands start disabled. UpdateSubObjectEnabled later enables them per
                // selection, using the same id scheme.
                newCommandForToolBar.State = CommandState.Disabled;

                newCommand.Execute += _ProcessAutomationService.OnNewObject;
                newCommandForToolBar.Execute += _ProcessAutomationService.OnNewObject;

                ((CafeMenu)CafeMenus.File.NewOperations.New).SiteItem.Items.CreateMenuItem(newCommand,
                                                                                           SitePosition.After(addAfter),
                                                                                           addSeperator
                                                                                               ? SiteSeparator.Before
                                                                                               : SiteSeparator.None);

                ((CafeToolBarItem)CafeToolBars.Standard.NewOperations.New).SiteItem.DropDownItems.CreateMenuItem(
                    newCommand, SitePosition.After(addAfter), addSeperator ? SiteSeparator.Before : SiteSeparator.None);

                // Only the first item created across the whole recursion gets a separator before
                // it. Each later item goes after the previous one because addAfter is updated, so
                // items appear in depth-first order. Example: with newSubMenuId N and sub-objects
                // S1 (with child C) and S2, the order becomes N, S1, C, S2.
                addSeperator = false;
                addAfter = newId;

                // IPA toolbar.
                processGroup.ToolBar.Items.CreateButton(newCommandForToolBar, SitePosition.End(), SiteSeparator.None,
                                                        SiteControlStyle.TextAndImage);

                // Add the command to the collection.
                commandItemsCollection.Add(newCommand);
                commandItemsCollection.Add(newCommandForToolBar);

                // Recursion shares the same ref variables, so the separator and insertion point
                // carry across all levels.
                if (subDefInner.NewableSubDesignableObjectDefinitions != null)
                {
                    RegisterSubObjDefs(commandItemsCollection, subDefInner, processGroup, ref addSeperator, ref addAfter);
                }
            }
        }

        /// <summary>
        /// Called when the remove unused defintiions menu item is clicked.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The arguments.</param>
        private static void Menu_RemoveUnusedDefinitions(object sender, CafeEventArgs<object> e)
        {
            // Only a tree item whose tag is a custom data type definition warehouse is handled.
            // Every other source falls through to the warehouse-not-found error at the end.
            INavTreeItem navTreeItem = e.Data as INavTreeItem;

            if (navTreeItem != null)
            {
                ICustomDataTypeDefinitionWarehouse warehouse = navTreeItem.Tag as ICustomDataTypeDefinitionWarehouse;

                if (warehouse != null)
                {
                    try
                    {
                        // Removal runs only on an explicit Yes, and both outcomes are traced.
                        if (MessageBoxHelper.SafeShowQuestionMessageBox(Resources.Confirm_Remove_All_Unused_Definitions,
                            ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.Yes)
                        {
                            TraceTopics.Workspace.status("User confirmed they wish to remove all unused custom definitions.");

                            IRemoveUnusedDefinitionsSettings settings = new RemoveUnusedDefinitionsSettings(null);

                            warehouse.RemoveUnusedDefinitions(settings);
                        }
                        else
                        {
                            TraceTopics.Workspace.status("User canceled removal of all unused custom definitions.");
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failure during confirmation or removal is traced and shown as a
                        // general error. The return below still skips the warehouse-not-found
                        // message.
                        TraceTopics.Workspace.exception(exception, "Exception caught removing unused definitions.");
                        MessageBoxHelper.SafeShowErrorMessageBox(
                            Resources.Error_Removing_Unused_Definitions, ProcessAutomationEnvironment.NativeParentWindow);
                    }

                    return;
                }
            }

            // Reached when e.Data is not a tree item or when its tag is not a warehouse.
            MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Unable_To_Find_CustomDataTypeDefinitionWarehouse,
                ProcessAutomationEnvironment.NativeParentWindow);
        }

        /// <summary>
        /// Show usage of this object.
        /// </summary>
        private static void Menu_ShowUsage(object sender, CafeEventArgs<object> e)
        {
            // There are two catch levels. Failures inside the lookup and search are traced, shown
            // as an info message and swallowed; failures outside the inner block are traced,
            // reported and rethrown.
            try
            {
                INavTreeItem navTreeItem = e.Data as INavTreeItem;

                if (navTreeItem != null)
                {
                    try
                    {
                        // Fetched through the interface here rather than through the static field.
                        IProcessAutomationService processAutomationService = ServicesManager.Get<IProcessAutomationService>(true);
                        IDesignableObject designableObject = navTreeItem.Tag as IDesignableObject;

                        // A tag that is the concrete WorkspaceMember class is searched by its
                        // revisioned object. If the tag is neither kind, Search receives null.
                        if (designableObject == null)
                        {
                            WorkspaceMember workspaceMember = navTreeItem.Tag as WorkspaceMember;

                            if (workspaceMember != null)
                            {
                                designableObject = workspaceMember.RevisionedDesignableObject;
                            }
                        }

                        processAutomationService.Workspace.Search(designableObject);
                    }
                    catch (Exception exception)
                    {
                        TraceTopics.Workspace.exception(exception, "Exception while showing usage.");
                        // This is shown as an info box, unlike the outer handler, which uses an
                        // error box.
                        MessageBoxHelper.SafeShowInfoMessageBox(Resources.Error_ShowUsage_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                    }
                }
            }
            catch (Exception exception)
            {
                TraceTopics.Workspace.exception(exception, "Exception caught in Menu_ShowUsage");

                MessageBoxHelper.SafeShowErrorMessageBox(Resources.Menu_Show_Usage_Exception,
                                                    ProcessAutomationEnvironment.NativeParentWindow);
                // throw without an argument rethrows the caught exception with its original stack
                // trace.
                throw;
            }
        }

        /// <summary>
        /// Builds the top-level Process menu before the Window menu, filling it with commands that
        /// must already exist in the command collection: Debug, then Publish and Deactivate, then
        /// the versioning commands, then Remove From Workspace and Revert, each group closed by a
        /// separator. It returns the menu, or null when creation returned null, in which case no
        /// items are added.
        /// </summary>
        internal static IMenuBarSiteItem CreateProcessMenu()
        {
            // Create IPA menu and
            IMenuBarSiteItem itemMenu = _CMS.MenuBar.SiteItems.CreateMenu(Constants.Menus.Process, Resources.Menu_Process,
                                                                          SitePosition.Before(CafeMenus.Window),
                                                                          SiteSeparator.None);
            if (itemMenu != null)
            {
                // The menu's own command is enabled here; the states of its items are managed
                // separately by EnableCommands and EnableCommandsForRevisionedObject.
                itemMenu.Command.State = CommandState.Enabled;
                itemMenu.Items.CreateMenuItem(_CMS.Commands[Constants.Menus.Debug],
                                              SitePosition.Start(), SiteSeparator.AfterOnly);

                // Items use SitePosition.After() without an id, so they follow in the order they
                // are created here.
                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.PublishItem], 
                    SitePosition.After(), SiteSeparator.None);

                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.Deactivate],
                    SitePosition.After(), SiteSeparator.AfterOnly);

                // Check Out, Check In and Get Latest Version form one group, closed by the
                // separator after Get Latest Version.
                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.CheckOut],
                    SitePosition.After(), SiteSeparator.None);

                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.CheckIn],
                    SitePosition.After(), SiteSeparator.None);

                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.GetLatestVersion],
                    SitePosition.After(), SiteSeparator.AfterOnly);

                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.RemoveFromWorkspace], 
                    SitePosition.After(), SiteSeparator.None);

                itemMenu.Items.CreateMenuItem(
                    _CMS.Commands[Constants.Menus.Revert],
                    SitePosition.After(), SiteSeparator.AfterOnly);                
            }

            // AddCommands discards this return value.
            return itemMenu;
        }

        #endregion Public Methods

        #region Private Methods

        #region event handlers

        /// <summary>
        /// Called when a GetLatestVersion event is invoked
        /// it get the active work space member and
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnGetLatestVersion(object sender, EventArgs args)
        {
            using (TraceTopics.Workspace.scope("CommandManager.OnGetLatestVersion"))
            {
                IWorkspaceMember wm = _ProcessAutomationService.Workspace.ActiveWorkspaceMember;
                if (wm != null)
                {
                    (wm as WorkspaceMember).GetLatestVersion();
                }
                else
                {
                    TraceTopics.Workspace.error("The active workspace member was null!");
                }
            }
        }

        /// <summary>
        /// Event handler for the user exiting Cafe.  Disconnects from IA.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnExit(object sender, CancelEventArgs e)
        {
            // Closing the application goes through the logout cleanup, so a busy workspace can
            // cancel the close as well.
            OnLoggingOut(sender, e);
        }

        /// <summary>
        /// Cleanup IPA when the user chooses to log out.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnLoggingOut(object sender, CancelEventArgs e)
        {
            if (_ProcessAutomationService.Workspace != null) // Workspace will be null when disconnected - therefore disconnect from IA has already occured.
            {
                // If the workspace is not busy, Cancel is set to false explicitly and the service
                // disconnects. If it is busy, the event is cancelled and the user is told the
                // designer is locked.
                if (!_ProcessAutomationService.Workspace.IsBusy)
                {
                    e.Cancel = false;
                    _ProcessAutomationService.Disconnect(false, string.Empty, true);
                }
                else
                {
                    // Cancelling here stops the logout or the application close, whichever raised
                    // the event.
                    e.Cancel = true;
                    MessageBoxHelper.SafeShowInfoMessageBox(
                        Resources.Workspace_Designer_Locked,
                        ProcessAutomationEnvironment.NativeParentWindow);
                }
            }
        }

        #endregion

        #endregion Private Methods
    }
}
