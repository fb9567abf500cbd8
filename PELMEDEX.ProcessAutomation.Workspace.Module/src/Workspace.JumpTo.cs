using PELMEDEX.Cafe.CategoriesModule.Navigation.Items;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Content;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Notification;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Cafe.Workspace.Navigation;
using PELMEDEX.Client.Common;
using PELMEDEX.IceLib;
using PELMEDEX.IceLib.Interactions;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.DataTypes.FlowItems;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.WeakEvents;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Represents a locked set of process automation objects currently loaded into the visual designer.
    /// </summary>
    public sealed partial class Workspace : IWorkspace, IXmlSerializable, IWeakEventListener, IWorkspaceOps
    {
        #region Private Properties and Constructor

        /// <summary>
        /// These services are resolved once, when the class is first used, and are shared by all
        /// workspaces.
        /// </summary>
        static readonly INavigationService NavigationService = ServicesManager.Get(typeof(INavigationService)) as INavigationService;
        static readonly ProcessAutomationService Pas = ServicesManager.Get(typeof(ProcessAutomationService)) as ProcessAutomationService;
        static readonly ICommandManagerService Cms = ServicesManager.Get(typeof(ICommandManagerService)) as ICommandManagerService;
        static readonly FlowCache FlowCache = ServicesManager.Get(typeof(FlowCache)) as FlowCache;
        static readonly IContentSpaceService Css = ServicesManager.Get(typeof(IContentSpaceService), false) as IContentSpaceService;

        #endregion

        /// <summary>
        /// Changes the version of the member.
        /// Not thread-safe. Call only from the UI thread.
        /// </summary>
        /// <param name="member">The member to change versions.</param>
        /// <param name="version">The version to change to.</param>
        /// <returns>True or false for if it succeeded.</returns>
        private bool ChangeMemberToVersion(WorkspaceMember member, Version version)
        {
            using (var scope = TraceTopics.Workspace.scope(
                               MethodInfo.GetCurrentMethod().DeclaringType.Name + "." +
                               MethodInfo.GetCurrentMethod().Name))
            {
                try
                {
                    TraceTopics.Workspace.status("Changing member version from {} to {}",
                                                 member.Version, version);

                    Version oldVersion = member.Version;
                    IRevisionedDesignableObject oldEntryPointObject = member.RevisionedDesignableObject;

                    // The new version is set before AddMember so that AddMember loads that
                    // version. If loading fails, it is restored below.
                    member.Version = version;

                    // Reset old entry point
                    member.RevisionedDesignableObject = null;

                    // Attempt to re-load the member
                    if (AddMember(member))
                    {
                        // The member only becomes the active object after it has loaded
                        // successfully.
                        ChangeActiveObject(member);
                        TraceTopics.Workspace.status("Successfully loaded the new version into the workspace.");
                        return true;
                    }

                    // Still couldn't load it, revert changes
                    member.Version = oldVersion;
                    // Both the version and the old entry point are restored, so a failed switch
                    // leaves the member as it was before the call.
                    member.RevisionedDesignableObject = oldEntryPointObject;
                    return false;
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    // The exception is logged and then rethrown with its original stack, so
                    // callers still see the failure.
                    throw;
                }
            }
        }

        /// <summary>
        /// Jumps to a specified designable object with a given workspace member.
        /// </summary>
        /// <param name="designableObject">The designable object to jump to.</param>
        /// <param name="member">The member to load for the jump.</param>
        public void JumpToDesignableObjectFromMember(IDesignableObject designableObject, IWorkspaceMember member)
        {
            try
            {
                GuardTrace.ArgumentNotNull(designableObject, "designableObject", TraceTopics.Workspace);
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                // When the workspace is busy, the jump request is dropped silently and nothing is
                // queued.
                if (IsBusy)
                    return;

                // The jump runs on a background task. The argument guards and the busy check above
                // run on the caller's thread, so only those can throw back to the caller. Failures
                // inside the task end in the catch below.
                AsyncTaskHelper.StartTask(() =>
                {
                    WorkspaceTask task = new WorkspaceTask("Workspace.JumpToDesignableObject");
                    try
                    {
                        if (IsLoaded == false)
                        {
                            TraceTopics.Workspace.warning("Jump was called before the workspace was loaded.");
                            return;
                        }

                        // Make sure the active content group is the workspace content group.
                        if (Css.ActiveContentGroup.Id != _contentGroup.Id)
                        {
                            Css.SetActiveContentGroup(_contentGroup);
                        }

                        StatusMessageHelper.ShowSimpleMessage(Properties.Resources.StatusBar_Item_Jumping);

                        // Check to find the navitem earliest within the found designable object.
                        if (FindParentNavItemAndOpen(member, designableObject) == false)
                        {
                            MessageBoxHelper.SafeShowInfoMessageBox(Properties.Resources.Error_Jump_Object_Unknown,
                                ProcessAutomationEnvironment.NativeParentWindow);
                            // The below exception will be handled and not logged.
                            // We use it to prompt a fail to the status bar.
                            throw new Exception("Jump Failed");
                        }

                        // The status text is built from the display type name of the object's
                        // definition.
                        StatusMessageHelper.ShowSimpleMessage(
                            string.Format(
                            Properties.Resources.StatusBar_Item_Jumped,
                            designableObject.Definition.DisplayTypeName));
                    }
                    catch (Exception ex)
                    {
                        // Only log the below exception if it's not one that was explicitly thrown above
                        if (ex.Message != "Jump Failed")
                            TraceTopics.Workspace.exception(ex);

                        StatusMessageHelper.ShowSimpleMessage(Properties.Resources.StatusBar_Item_Jump_Failed);
                    }
                    finally
                    {
                        // The task is disposed in finally, so it also ends on the early return and
                        // on every failure path.
                        task.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
                // Only failures raised while starting the task reach this handler. Failures inside
                // the task are handled there.
                throw;
            }
        }

        /// <summary>
        /// Jumps to a specified designable object with a given id.
        /// </summary>
        /// <param name="processId">The process automation id of the workspace member to jump to.</param>
        /// <param name="version">The version of the workspace member to jump to.</param>
        /// <param name="designableObjectId">The designable object to jump to.</param>
        public void JumpToDesignableObjectFromId(string processId, Version version, string designableObjectId)
        {
            try
            {
                GuardTrace.ArgumentNotNullOrEmptyString(processId, "processId", TraceTopics.Workspace);
                GuardTrace.ArgumentNotNull(version, "version", TraceTopics.Workspace);
                GuardTrace.ArgumentNotNull(designableObjectId, "designableObjectId", TraceTopics.Workspace);

                if (IsBusy)
                    return;

                AsyncTaskHelper.StartTask(() =>
                {
                    // The using block disposes the task on every path, including the early return
                    // when the workspace isn't loaded.
                    using (var task = new WorkspaceTask("Workspace.JumpToDesignableObjectFromId"))
                    {
                        try
                        {
                            if (IsLoaded == false)
                            {
                                TraceTopics.Workspace.warning("Jump was called before the workspace was loaded.");
                                return;
                            }

                            // Make sure the active content group is the workspace content group.
                            if (Css.ActiveContentGroup.Id != _contentGroup.Id)
                            {
                                Css.SetActiveContentGroup(_contentGroup);
                            }

                            StatusMessageHelper.ShowSimpleMessage(Properties.Resources.StatusBar_Item_Jumping);

                            // Attempt to use an existing loaded workspace member
                            WorkspaceMember member = GetWorkspaceMemberById(processId) as WorkspaceMember;

                            // If no valid member was found, create a temp one
                            if (member == null)
                            {
                                // Create a new member (this will retrieve it from the server if necessary)
                                member = new WorkspaceMember(new VersionKey(FlowItemCategory.Flow, processId, version));

                                if (member.IsDeleted)
                                {
                                    MessageBoxHelper.SafeShowInfoMessageBox(
                                        string.Format(Properties.Resources.Error_Jump_Process_Deleted, member.Name),
                                        ProcessAutomationEnvironment.NativeParentWindow);
                                    // "Jump Failed" acts as a marker. The catch block skips
                                    // logging only when the message matches this text exactly, so
                                    // every throw here and the check in the catch must use the
                                    // same string.
                                    throw new Exception("Jump Failed");
                                }

                                if (member.HeadRevisionFlowItem == null)
                                {
                                    MessageBoxHelper.SafeShowErrorMessageBox(
                                        Properties.Resources.Error_Jump_Process_Unknown,
                                        ProcessAutomationEnvironment.NativeParentWindow);
                                    throw new Exception("Jump Failed");
                                }
                            }

                            // A member locked by another user can't be shown at the saved version
                            // that was asked for.
                            if (member.IsLockedByOther && member.SavedVersion == version)
                            {
                                MessageBoxHelper.SafeShowInfoMessageBox(
                                    string.Format(Properties.Resources.Error_Jump_Process_Other_Users_Saved_Version_Specified,
                                    member.Name, member.Version, member.LockedUserId, member.LockedUserId),
                                    ProcessAutomationEnvironment.NativeParentWindow);

                                throw new Exception("Jump Failed");
                            }

                            // A version newer than the latest known one is accepted only when it
                            // is the member's saved version. Any other newer version is rejected.
                            if (version > member.LatestVersion)
                            {
                                if (member.SavedVersion == null || version != member.SavedVersion)
                                {
                                    MessageBoxHelper.SafeShowInfoMessageBox(
                                        string.Format(Properties.Resources.Error_Jump_Version_Unknown,
                                        version, member.Name), ProcessAutomationEnvironment.NativeParentWindow);

                                    throw new Exception("Jump Failed");
                                }
                            }

                            // Version doesn't match, need to switch to new version.
                            if (member.Version != version)
                            {
                                // Checked-out work is checked in before the version switch. If
                                // check-in fails, the jump stops and the member stays on its
                                // current version.
                                if (member.IsCheckedOut)
                                {
                                    if (member.CheckIn() == false)
                                    {
                                        MessageBoxHelper.SafeShowErrorMessageBox(
                                            Properties.Resources.Error_CheckIn_Failed, ProcessAutomationEnvironment.NativeParentWindow);

                                        throw new Exception("Jump Failed");
                                    }
                                }

                                if (ChangeMemberToVersion(member, version) == false)
                                {
                                    MessageBoxHelper.SafeShowErrorMessageBox(
                                        string.Format(Properties.Resources.Error_Jump_Change_Member_Version_Failed, member.Name, version),
                                        ProcessAutomationEnvironment.NativeParentWindow);

                                    throw new Exception("Jump Failed");
                                }
                            }

                            // Because of short-circuit evaluation, AddMember runs only for a
                            // member that isn't loaded yet. A member that was just switched to a
                            // new version was already added by ChangeMemberToVersion.
                            if (member.IsLoaded == false && AddMember(member) == false)
                            {
                                // The member's string form is logged to identify which load
                                // failed.
                                TraceTopics.Workspace.error("Unable to add the member to the workspace. Member: {}", member.ToString());
                                throw new Exception("Jump Failed");
                            }

                            // Try to locate the desired designable object
                            IDesignableObject jumpedToObject;
                            if (JumpToDesignableObjectFromMember(designableObjectId, member, out jumpedToObject) == false)
                            {
                                MessageBoxHelper.SafeShowInfoMessageBox(Properties.Resources.Error_Jump_Object_Unknown,
                                    ProcessAutomationEnvironment.NativeParentWindow);
                                throw new Exception("Jump Failed");
                            }

                            StatusMessageHelper.ShowSimpleMessage(
                                string.Format(
                                Properties.Resources.StatusBar_Item_Jumped,
                                jumpedToObject.Definition.DisplayTypeName));
                        }
                        catch (Exception ex)
                        {
                            // Only log the below exception if it's not one that was explicitly thrown above
                            if (ex.Message != "Jump Failed")
                                TraceTopics.Workspace.exception(ex);

                            StatusMessageHelper.ShowSimpleMessage(Properties.Resources.StatusBar_Item_Jump_Failed);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Locates a specified designable object with a given workspace member.
        /// </summary>
        /// <param name="designableObjectId">The id of the designable object to find.</param>
        /// <param name="member">The workspace member to search with.</param>
        /// <param name="jumpedToObject">The object that was found and jumped to.  Null if unable to find.</param>
        /// <returns>true if the objects was properly found</returns>
        private bool JumpToDesignableObjectFromMember(string designableObjectId, IWorkspaceMember member,
            out IDesignableObject jumpedToObject)
        {
            GuardTrace.ArgumentNotNullOrEmptyString(designableObjectId, "designableObjectId", TraceTopics.Workspace);
            GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

            // The out value is set before any return, so callers get null on every failure path.
            jumpedToObject = null;

            using (var scope = TraceTopics.Workspace.scope("Workspace.JumpToDesignableObjectMember"))
            {
                // Only a loaded member has a tree to search. An unloaded member fails without
                // searching.
                if (member.IsLoaded)
                {
                    // Find the designable object as a descendant of the member
                    jumpedToObject = FindDesignableObjectInTreeById(designableObjectId, member.RevisionedDesignableObject);
                    if (jumpedToObject != null)
                    {
                        return FindParentNavItemAndOpen(member, jumpedToObject);
                    }

                    // A missing object is logged as a warning because it may have been deleted
                    // earlier.
                    TraceTopics.Workspace.warning("Unable to locate the designable object in the specified member. Its possible the object has been deleted previously.  designable object id: {} member: {}", designableObjectId, member.ToString());
                }
                else
                {
                    TraceTopics.Workspace.error("The member wasn't loaded, so it couldn't be jumped into.  Member: {}", member.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// Takes a designable object and travels its parent hierarchy to find the first navItem that the object can live in.
        /// </summary>
        /// <param name="member">The member to search for the parent with.</param>
        /// <param name="designableObject">The designable object to search.</param>
        /// <returns>true if it was able to find the well-formed navitem.</returns>
        private bool FindParentNavItemAndOpen(IWorkspaceMember member, IDesignableObject designableObject)
        {
            // Both arguments are checked before the walk, because the loop reads from the member
            // on every pass.
            GuardTrace.ArgumentNotNull(designableObject, "designableObject", TraceTopics.Workspace);
            GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

            IDesignableObject originalDo = designableObject;

            // Walks up from the object toward the member root until an ancestor with a navigation
            // item is found. The object that is opened can therefore be an ancestor of the one
            // asked for.
            while (designableObject != null)
            {
                // If we find a matching navItem, then jump to this object
                string id = GetNavItemIdFromObjectWithTopParent(designableObject, member.RevisionedDesignableObject);

                INavItem node = FindNavItemById(id);

                if (node != null)
                {
                    // Both the object that owns the navigation item and the original object are
                    // passed, so the view opens on the item and can still target the requested
                    // object.
                    Open(designableObject, originalDo);
                    return true;
                }
                // If not, it may be because of things not being loaded on creation
                // So attempt to move onto the designable object's parent to see if that is a real workspace object

                // Fetch the designable object's owner if possible
                IDesignableObject parentDo;
                if (designableObject.TryGetAncestorWithInterface(true, out parentDo) == true)
                {
                    designableObject = parentDo;
                }
                else
                {
                    // When the object has no ancestor, the search continues from the member's root
                    // object, and ends after the root.
                    designableObject = designableObject == member.RevisionedDesignableObject ? null : member.RevisionedDesignableObject;
                }
            }

            TraceTopics.Workspace.error("Unable to find the navigation pane parent for the following designable object: {}", originalDo.ToString());
            return false;
        }

        /// <summary>
        /// Starting at the specified parent designable object, do a breadth first search for
        /// a designable object with the given id.
        /// </summary>
        /// <param name="designableObjectId">Id of the designable object.</param>
        /// <param name="parentDesignableObject">Parent to start searching from.</param>
        /// <returns>null if the id could not be found, otherwise the object</returns>
        private static IDesignableObject FindDesignableObjectInTreeById(string designableObjectId, IDesignableObject parentDesignableObject)
        {
            // The search goes depth first. Each child's whole subtree is searched before the next
            // child, and the first match wins, so duplicate ids return the earliest one in that
            // order.
            if (parentDesignableObject.Id == designableObjectId)
                return parentDesignableObject;

            // Iterate the children of the parent as children are more likely to contain the object.
            IDesignableObjectList children;
            // Objects without children skip this part and go straight to the container lists.
            if (parentDesignableObject.TryGetChildren(out children))
            {
                foreach (IDesignableObject designableObject in children)
                {
                    if (designableObject.Id == designableObjectId)
                        return designableObject;

                    IDesignableObject foundInChild = FindDesignableObjectInTreeById(designableObjectId, designableObject);
                    if (foundInChild != null)
                        return foundInChild;
                }
            }

            // If unable to find the designable object within the children, attempt to use the container support
            var containerObject = parentDesignableObject as IProvideDesignableObjectListContainers;
            // If the object implements containers, then look for it in every one of them.
            if (containerObject != null && containerObject.ObjectListContainers != null)
            {
                // Each container's list is fetched by container name. A container whose list is
                // null is skipped.
                foreach (IDesignableObjectListContainer container in containerObject.ObjectListContainers)
                {
                    IDesignableObjectList designableObjectList = containerObject.GetObjectListForContainer(container.ContainerName);
                    if (designableObjectList != null)
                    {
                        foreach (IDesignableObject designableObject in designableObjectList)
                        {
                            if (designableObject.Id == designableObjectId)
                                return designableObject;

                            IDesignableObject foundInChild = FindDesignableObjectInTreeById(designableObjectId, designableObject);
                            if (foundInChild != null)
                                return foundInChild;
                        }
                    }
                }
            }

            // Unable to find the object in the children or containers, look within the data provider for it.
            var providerObject = parentDesignableObject as IProvideDataProviders;
            if (providerObject != null)
            {
                foreach (IDataProvider provider in providerObject.DataProviders)
                {
                    // Data provider lists are checked only one level deep. Their items are not
                    // searched recursively.
                    foreach (IDesignableObject designableObject in provider.DataList)
                    {
                        if (designableObject.Id == designableObjectId)
                            return designableObject;
                    }
                }
            }

            // If unable to find the object, return null
            return null;
        }

        /// <summary>
        /// Searches for the parameter in the workspace.
        /// </summary>
        /// <param name="valueToSearchFor">The value to search for.</param>
        public void Search(object valueToSearchFor)
        {
            // A null search value is ignored and the sidebar is left as it is.
            if (valueToSearchFor == null)
            {
                return;
            }

            ISidebarView sideBarView;
            if (WorkspaceHelpers.TryGetSearchSidebarView(out sideBarView))
            {
                SearchView searchView = sideBarView.GetView<SearchView>();

                // If the sidebar has no search view, nothing is brought forward.
                if (searchView == null)
                {
                    return;
                }

                // Put it up front
                sideBarView.BringToFront();

                // Start search
                searchView.StartSearch(valueToSearchFor);
            }
        }

        #region Comparer Class

        /// <summary>
        /// Implements a comparer for comparing two designable objects together
        /// for sorting purposes.
        /// </summary>
        public class DesignableObjectComparer : IComparer<INavTreeItem>
        {
            /// <summary>
            /// Compares variable x to variable y and returns a value indicating
            /// which is greater in sorting order.
            /// </summary>
            /// <param name="x">Variable x.</param>
            /// <param name="y">Variable y.</param>
            /// <returns>
            /// less then zero, means x is less than y
            /// zero, means they are equal in sorting order
            /// greater than zero, means x is greater than y
            ///</returns>
            public int Compare(INavTreeItem x, INavTreeItem y)
            {
                // Titles are compared ignoring case, using the current culture. For example,
                // "alpha" and "Alpha" sort as equal.
                return string.Compare(x.Title, y.Title, true);
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Receives the specified event.
        /// </summary>
        /// <param name="managerType">The type of the manager requesting.</param>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The event args containing the data of the event.</param>
        /// <returns>
        /// true if the event was handled and processed; otherwise, false.
        /// </returns>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // List Changed
            if (managerType == typeof(ListChangedWeakEventManager))
            {
                // The casts use "as", so a sender or args of another type reach the handler as
                // null.
                containerList_ListChanged(sender as IDesignableObjectList, e as DesignableObjectListChangedEventArgs);
                return true;
            }

            // Property Changed
            if (managerType == typeof(PropertyChangedWeakEventManager))
            {
                PropertyChangedEventArgs pcea = e as PropertyChangedEventArgs;
                // Members are checked before designable objects, so a sender that implements both
                // interfaces is handled as a member.
                if (sender is IWorkspaceMember)
                {
                    MemberPropertyChanged(sender, pcea);
                    return true;
                }

                if (sender is IDesignableObject)
                {
                    DesignableObjectPropertyChanged(sender, pcea);
                    return true;
                }
            }

            // Returns false for other managers, and for property changes from any other kind of
            // sender.
            return false;
        }

        #endregion
    }
}
