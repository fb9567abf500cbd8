/*
 * Gives the workspace its per-member commands: closing designer controller hosts, deactivating,
 * debugging, publishing and reverting members, plus clipboard cut, copy and paste of the active
 * object. Both Close methods hand their work to UISyncContextResolver.Send under a wait cursor and
 * remove or close hosts held in _controllerHostsDict. Deactivate, Debug and Publish return at once
 * when IsBusy is set, otherwise queue a delegate through AsyncTaskHelper.StartTask, while Revert
 * runs its delegate on a BackgroundWorker. Each of those four delegates runs inside a
 * WorkspaceTask, reports progress through status bar messages, and catches its own failures,
 * tracing them and showing an error box instead of rethrowing. A debug launch finishes in
 * DebugAsyncCallback, which the process manager calls with the member as user state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Threading;
using System.Xml.Serialization;

using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Core;

using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core.Search;
using static PELMEDEX.ProcessAutomation.Core.ClipboardOperations;
using PELMEDEX.IceLib;
using PELMEDEX.IceLib.ProcessAutomation;
using PELMEDEX.WeakEvents;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// The main Workspace, sort of a manager for all of the objects.
    /// </summary>
    public sealed partial class Workspace : IWorkspace, IXmlSerializable, PELMEDEX.WeakEvents.IWeakEventListener, IWorkspaceOps
    {
        ////////////////////////////////////////

        /// <summary>
        /// Executes a member close and cleans up the controller.
        /// </summary>
        /// <param name="member"></param>
        public void Close(IWorkspaceMember member)
        {
            // The delegate ignores its state argument, which is passed as null; all it needs comes
            // from the captured member.
            UISyncContextResolver.Send(new SendOrPostCallback(delegate
            {
                using (var trace = TraceTopics.Workspace.scope("Workspace.Close"))
                {
                    try
                    {
                        using (new ApplicationWaitCursor())
                        {
                            // The entry is removed from _controllerHostsDict before Dispose, so
                            // the host can no longer be found even if Dispose throws. A member
                            // with no host makes the call a no-op.
                            if (_controllerHostsDict.TryGetValue(member.Id, out var controllerHost))
                            {
                                _controllerHostsDict.Remove(member.Id);
                                controllerHost.Dispose();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is traced here and rethrown unchanged, so it still reaches
                        // whoever handles exceptions from Send.
                        TraceTopics.Workspace.exception(ex);
                        throw;
                    }
                }
            }), null);
        }

        /// <summary>
        /// Both arguments must be non-null, and the guards run on the calling thread before any
        /// work is handed to the UI context. A revisioned designableObject closes the whole
        /// member's host through Close(IWorkspaceMember); any other object only asks the host of
        /// its revisioned owner to close that one object, leaving the host open.
        /// </summary>
        public void Close(IRevisionedDesignableObject revisionedDesignableObject, IDesignableObject designableObject)
        {
            // Make sure we receive only valid arguments.
            GuardTrace.ArgumentNotNull(designableObject, "designableObject", TraceTopics.Workspace);
            GuardTrace.ArgumentNotNull(revisionedDesignableObject, "revisionedDesignableObject", TraceTopics.Workspace);

            UISyncContextResolver.Send(new SendOrPostCallback(delegate(object obj)
            {
                using (var trace = TraceTopics.Workspace.scope("Workspace.Close"))
                {
                    try
                    {
                        using (new ApplicationWaitCursor())
                        {
                            TraceTopics.Workspace.status("Closing the GUI for: {}", designableObject);
                            if (designableObject is IRevisionedDesignableObject)
                            {
                                // The member is looked up by designableObject.Id, not by
                                // revisionedDesignableObject.Id, because in this branch the
                                // designable object itself is the revisioned one.
                                var member = GetWorkspaceMemberById(designableObject.Id);
                                // Make sure the member can be resolved (invariant on this method).
                                if (member != null)
                                {
                                    Close(member);
                                }
                                else
                                {
                                    // An unresolved member is only logged; nothing is closed and
                                    // no exception is raised.
                                    TraceTopics.Workspace.error("Unable to find member for designable object: {}", designableObject);
                                }
                            }
                            else
                            {
                                IDesignerControllerHost controllerHost;
                                // The host is keyed by the owning revisioned object's Id; if none
                                // is registered, the call silently does nothing.
                                if (_controllerHostsDict.TryGetValue(revisionedDesignableObject.Id, out controllerHost))
                                {
                                    controllerHost.Close(designableObject);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceTopics.Workspace.exception(ex);
                        throw;
                    }
                }
            }), null);
        }
        ////////////////////////////////////////
        
        /// <summary>
        /// Attempt to deactivate the member.
        /// </summary>
        /// <param name="member"></param>
        public void Deactivate(IWorkspaceMember member)
        {
            using (var trace = TraceTopics.Workspace.scope())
            {
                try
                {
                    // The guard sits inside the try, so whatever it raises is traced and rethrown
                    // by the outer catch.
                    GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                    // While the workspace is busy the request is dropped with no message to the
                    // user.
                    if (IsBusy)
                        return;

                    // This delegate runs later through AsyncTaskHelper.StartTask; its catch
                    // handles every failure, so no exception from the work ever reaches the caller
                    // of Deactivate.
                    Action action = delegate
                        {
                            using (var task = new WorkspaceTask("Workspace.Deactivate"))
                            {
                                try
                                {
                                    // Workspace member could be deactivated.
                                    if (!member.IsPublished)
                                        return;

                                    // Only a member that is both published and active is
                                    // deactivated; anything else ends the task quietly, before any
                                    // status message is shown.
                                    if (!member.IsActive)
                                        return;

                                    StatusMessageHelper.ShowSimpleMessage(
                                            string.Format(Properties.Resources.StatusBar_Item_Deactivating, member.Name),
                                            Cms.Commands[Constants.Menus.Deactivate].Icon);
                                    // Attempt to make the member inactive in PAS.
                                    WorkspaceRequestResult result = ((WorkspaceMember) member).Deactivate();
                                    // If the member is inactive and the request succeeded, we succeeded.
                                    if (!member.IsActive && result == WorkspaceRequestResult.Success)
                                    {
                                        StatusMessageHelper.ShowSimpleMessage(
                                            string.Format(Properties.Resources.StatusBar_Item_Deactivated, member.Name),
                                            Cms.Commands[Constants.Menus.Deactivate].Icon);
                                    }
                                    else if (result == WorkspaceRequestResult.AccessDenied)
                                    {
                                        StatusMessageHelper.ShowSimpleMessage(
                                            string.Format(Properties.Resources.StatusBar_Item_Deactivate_Failed, member.Name),
                                            Cms.Commands[Constants.Menus.Deactivate].Icon);
                                        // AccessDenied gets its own not-authorized box instead of
                                        // the generic failure box shown by the catch.
                                        MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Deactivate_Not_Authorized, ProcessAutomationEnvironment.NativeParentWindow);
                                    }
                                    else
                                    {
                                        // Reached for every outcome that is neither a confirmed
                                        // success nor AccessDenied, including Success while the
                                        // member still reports itself active; throwing routes it
                                        // to the catch below for the failure status and error box.
                                        throw new Exception("Unpublish failed");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    TraceTopics.Workspace.exception(ex);
                                    StatusMessageHelper.ShowSimpleMessage(
                                        string.Format(Properties.Resources.StatusBar_Item_Deactivate_Failed, member.Name),
                                        Cms.Commands[Constants.Menus.Deactivate].Icon);
                                    MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Deactivate_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                                }
                            }
                        };

                    // Queuing the task returns at once, so Deactivate returns before the member is
                    // actually deactivated.
                    AsyncTaskHelper.StartTask(action);
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    throw;
                }
            }
        }
        ////////////////////////////////////////

        public void Debug(IWorkspaceMember member)
        {
            using (var trace = TraceTopics.Workspace.scope("Workspace.Debug"))
            {
                // Unlike Deactivate, the guard is outside the try, so whatever it raises is not
                // traced by this method's catch.
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                try
                {
                    if (IsBusy)
                        return;

                    Action action = delegate
                    {
                        try
                        {
                            // A member that is in error ends the task without any status message
                            // or launch.
                            using (var task = new WorkspaceTask("Workspace.Debug"))
                            {
                                // Make sure the workspace member isn't in error.
                                if (member.IsInError)
                                    return;

                                // Attempt to save the workspace member.
                                // If it works, we then go ahead to launch it.
                                StatusMessageHelper.ShowSimpleMessage(
                                    string.Format(Properties.Resources.StatusBar_Item_Testing, member.Name),
                                    Cms.Commands[Constants.Menus.Debug].Icon);
                                // The member is saved first and launched only when InternalSave
                                // returns true; on false the task ends with just the testing
                                // message on the status bar.
                                if (InternalSave(member))
                                {
                                    // The process manager is taken for the current environment
                                    // session, so the launch uses that session's connection.
                                    ProcessManager processMgr = ProcessManager.GetInstance(ProcessAutomationEnvironment.GetInstance().Session);
                                    ProcessLaunchParameters launchParams = new ProcessLaunchParameters();
                                    // A debug launch uses the ChangeDeviceOnly overload option and
                                    // the member's current Version, not its LatestVersion.
                                    launchParams.ProcessLaunchMode = ProcessLaunchMode.Debug;
                                    launchParams.PasOverloadedAtlaunchOption = PasOverloadedAtLaunchOption.ChangeDeviceOnly;
                                    launchParams.Version = member.Version;
                                    // The member is passed as user state so the callback can name
                                    // it; the launch outcome is reported in DebugAsyncCallback
                                    // rather than here.
                                    processMgr.LaunchProcessAsync(member.Id, launchParams, DebugAsyncCallback, member);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                            StatusMessageHelper.ShowSimpleMessage(
                                string.Format(Properties.Resources.StatusBar_Item_Tested_Failed, member.Name),
                                Cms.Commands[Constants.Menus.Debug].Icon);
                            MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Test_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                        }
                    };

                    AsyncTaskHelper.StartTask(action);
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    throw;
                }
            }
        }
        // Locally defined stand-alone callback method.
        private static void DebugAsyncCallback(object sender, AsyncCompletedEventArgs<PELMEDEX.IceLib.ProcessAutomation.ProcessInstance> e)
        {
            using (var trace = TraceTopics.Workspace.scope("Workspace.DebugAsync_Callback"))
            {
                // UserState is the member passed to LaunchProcessAsync; the cast with as yields
                // null for any other object.
                var member = e.UserState as IWorkspaceMember;
                // On error the status bar shows failure and the box includes the error text when
                // there is any: a message of "timeout" is formatted into
                // Error_Test_Failed_With_Reason, an empty message gives the plain
                // Error_Test_Failed.
                if (e.Error != null)
                {
                    StatusMessageHelper.ShowSimpleMessage(
                        string.Format(Properties.Resources.StatusBar_Item_Tested_Failed, member.Name),
                        Cms.Commands[Constants.Menus.Debug].Icon);
                    TraceTopics.Workspace.exception(e.Error, "An exception occurred while starting the process.");
                    var message = e.Error.Message;
                    MessageBoxHelper.SafeShowErrorMessageBox(String.IsNullOrEmpty(message) ?
                        Properties.Resources.Error_Test_Failed : string.Format(Properties.Resources.Error_Test_Failed_With_Reason, message), ProcessAutomationEnvironment.NativeParentWindow);
                }
                else
                {
                    // A successful launch reports the member name, the launched version and the
                    // new instance's NumericId.
                    var instance = e.Result;
                    if (instance != null)
                    {
                        StatusMessageHelper.ShowSimpleMessage(
                            string.Format(Properties.Resources.Debug_Process_Launch_Succeeded, member.Name, member.Version, instance.NumericId),
                            Cms.Commands[Constants.Menus.Debug].Icon);
                    }
                    else
                    {
                        // A null result without an error is treated as a failure, but only the
                        // status bar is updated; no message box appears.
                        TraceTopics.Workspace.error("Null instance was returned from LaunchProcess, but e.Error wasn't set");
                        StatusMessageHelper.ShowSimpleMessage(
                            string.Format(Properties.Resources.StatusBar_Item_Tested_Failed, member.Name),
                            Cms.Commands[Constants.Menus.Debug].Icon);
                    }
                }
            }
        }
        ////////////////////////////////////////

        /// <summary>
        /// Attempt to publish the member.
        /// </summary>
        /// <param name="member"></param>
        public void Publish(IWorkspaceMember member)
        {
            using (var trace = TraceTopics.Workspace.scope("Workspace.Publish"))
            {
                try
                {
                    // The guard is inside the try, so a violation is traced and rethrown by the
                    // outer catch.
                    GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                    if (IsBusy)
                        return;

                    Action action = delegate
                    {
                        using (var task = new WorkspaceTask("Workspace.Publish"))
                        {
                            try
                            {
                                // An unpublishable member, or one in error, ends the task quietly
                                // with no status message.
                                if (!member.IsPublishable)
                                    return;

                                // Make sure the workspace member isn't in error.
                                if (member.IsInError)
                                    return;

                                StatusMessageHelper.ShowSimpleMessage(
                                    string.Format(Properties.Resources.StatusBar_Item_Publishing, member.Name),
                                    Cms.Commands[Constants.Menus.PublishItem].Icon);
                                // Attempt to make the member active in PAS.
                                WorkspaceRequestResult result = (member as WorkspaceMember).Publish();
                                // Everything is good; show success message.
                                if (result == WorkspaceRequestResult.Success)
                                {
                                    StatusMessageHelper.ShowSimpleMessage(
                                        string.Format(Properties.Resources.StatusBar_Item_Published, member.Name),
                                        Cms.Commands[Constants.Menus.PublishItem].Icon);
                                    // Only when the environment reports PASv2 is a successful
                                    // publish followed by saving the workspace; a failed Save
                                    // throws into the catch below, which then reports the publish
                                    // itself as failed.
                                    if (ProcessAutomationEnvironment.GetInstance().IsPASv2)
                                    {
                                        Save();
                                    }
                                }
                                else if (result == WorkspaceRequestResult.AccessDenied)
                                {
                                    // AccessDenied shows the not-authorized box; every other
                                    // non-success result falls to the generic failure box, without
                                    // throwing as Deactivate does.
                                    StatusMessageHelper.ShowSimpleMessage(
                                        string.Format(Properties.Resources.StatusBar_Item_Publishing_Failed, member.Name),
                                        Cms.Commands[Constants.Menus.PublishItem].Icon);
                                    MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Publish_Not_Authorized, ProcessAutomationEnvironment.NativeParentWindow);
                                }
                                else
                                {
                                    // Otherwise we've failed to publish the workspace member.
                                    StatusMessageHelper.ShowSimpleMessage(
                                        string.Format(Properties.Resources.StatusBar_Item_Publishing_Failed, member.Name),
                                        Cms.Commands[Constants.Menus.PublishItem].Icon);
                                    MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Publish_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception, including one from Save, ends in the failure
                                // status and generic publish error box.
                                TraceTopics.Workspace.exception(ex);
                                StatusMessageHelper.ShowSimpleMessage(
                                    String.Format(Properties.Resources.StatusBar_Item_Publishing_Failed, member.Name),
                                    Cms.Commands[Constants.Menus.PublishItem].Icon);
                                MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Publish_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                            }
                        }
                    };

                    AsyncTaskHelper.StartTask(action);
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Show the publish all window.
        /// </summary>
        public void PublishAll()
        {
            // The prompt is built with a null argument and shown modally over the native parent
            // window, so PublishAll returns only when the prompt closes.
            var prompt = new PublishPrompt(null);
            prompt.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow);
        }
        ////////////////////////////////////////

        /// <summary>
        /// Attempt to revert the member.
        /// </summary>
        /// <param name="member"></param>
        public void Revert(IWorkspaceMember member)
        {
            using (var trace = TraceTopics.Workspace.scope("Workspace.Revert"))
            {
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                // The busy check is outside the try, so a busy workspace skips the worker entirely
                // with no message.
                if (IsBusy)
                    return;

                try
                {
                    // No RunWorkerCompleted handler is attached; everything the worker reports
                    // happens inside DoWork, whose own catch keeps exceptions from escaping.
                    BackgroundWorker revertBW = new BackgroundWorker();
                    revertBW.DoWork += delegate
                    {
                        using (var task = new WorkspaceTask("Workspace.Revert"))
                        {
                            try
                            {
                                // Confirmation is asked only for a checked-out member; answering
                                // No cancels, while a member that is not checked out is reverted
                                // without any prompt.
                                if (member.IsCheckedOut &&
                                    MessageBoxHelper.SafeShowMessageBox(String.Format(Properties.Resources.Revert_Warning_ChangesWillBeLost, member.Name, member.Version),
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.No)
                                {
                                    TraceTopics.Workspace.status("Revert cancelled");
                                    return;
                                }

                                TraceTopics.Workspace.status("Reverting {}", member);
                                StatusMessageHelper.ShowSimpleMessage(
                                    string.Format(Properties.Resources.StatusBar_Item_Reverting, member.Name),
                                    Cms.Commands[Constants.Menus.Revert].Icon);
                                // Attempt to revert the member to its latest version.
                                if ((member as WorkspaceMember).ForceUnlock())
                                {
                                    // The reverted message is shown before the member is moved to
                                    // LatestVersion; if that move fails, the throw below replaces
                                    // it with the failure message from the catch.
                                    StatusMessageHelper.ShowSimpleMessage(
                                        String.Format(Properties.Resources.StatusBar_Item_Reverted, member.Name),
                                        Cms.Commands[Constants.Menus.Revert].Icon);
                                    // If the revert succeeded, then we have to update the member to the latest version.
                                    if (!ChangeMemberToVersion((WorkspaceMember) member, member.LatestVersion))
                                    {
                                        // Throwing sends a failed version change to the catch, so
                                        // the user sees the same failure status and error box as
                                        // for a failed unlock.
                                        throw new Exception("Unable to change the workspace to the reverted version.");
                                    }
                                    TraceTopics.Workspace.status("Revert succeeded");
                                }
                                else
                                {
                                    // We've recieved an error for some other reason.
                                    StatusMessageHelper.ShowSimpleMessage(
                                        String.Format(Properties.Resources.StatusBar_Item_Reverting_Failed, member.Name),
                                        Cms.Commands[Constants.Menus.Revert].Icon);
                                    // ForceUnlock returning false means the member could not be
                                    // unlocked, so the member is left at its current version.
                                    MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Revert_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                                StatusMessageHelper.ShowSimpleMessage(
                                    string.Format(Properties.Resources.StatusBar_Item_Reverting_Failed, member.Name),
                                    Cms.Commands[Constants.Menus.Revert].Icon);
                                MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Revert_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                            }
                        }
                    };

                    // RunWorkerAsync returns immediately; Revert does not wait for the revert to
                    // finish.
                    revertBW.RunWorkerAsync();
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                    throw;
                }
            }
        }
        ////////////////////////////////////////

        public void Cut()
        {
            // ActiveObject is read once into a local so every following check and the cut act on
            // the same object.
            var activeObject = ActiveObject;
            if (activeObject == null)
                return;

            // A definition still used inside its top parent cannot be cut; the box explains this
            // and offers Yes to search for its usages.
            if (activeObject is IDesignableObjectDefinition && activeObject.TopParent.IsUsed(activeObject))
            {
                // The cut is refused; the dialog only offers to search for usages.
                if (MessageBoxHelper.SafeShowMessageBox(
                        Properties.Resources.Unable_To_Cut_Consumers_Present,
                        MessageBoxButtons.YesNo, // Yes --> search usage, No --> ignore.
                        MessageBoxIcon.Error, ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.Yes)
                {
                    try
                    {
                        // The usage search is started for the refused object so the user can find
                        // what consumes it.
                        Pas.Workspace.Search(activeObject);
                    }
                    catch (Exception ex)
                    {
                        // A failed usage search only gets an info box.
                        TraceTopics.Workspace.exception(ex, "Exception while showing usage.");
                        // The show failed we only send a notice.
                        MessageBoxHelper.SafeShowInfoMessageBox(Properties.Resources.Error_ShowUsage_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                    }
                }
                // The cut is refused whatever the answer to the box, so nothing reaches the
                // clipboard.
                return;
            }

            // Perform the copy/cut.
            var df = new IpaDataFormat(activeObject.Definition.Id);
            // The clipboard format is keyed by the object's definition Id, and the object goes in
            // as a one-element read-only collection.
            ClipboardOperations.Cut(df, new ReadOnlyCollection<IDesignableObject>(new[] { activeObject }));
        }

        /// <summary>
        /// Copy has no usage check, since copying leaves the original in place; with no active
        /// object it does nothing.
        /// </summary>
        public void Copy()
        {
            if (ActiveObject != null)
            {
                var df = new IpaDataFormat(ActiveObject.Definition.Id);
                ClipboardOperations.Copy(df, new ReadOnlyCollection<IDesignableObject>(new[] {ActiveObject}));
            }
        }

        public void Paste()
        {
            try
            {
                // Paste needs either an active list or an active object that exposes list
                // containers; otherwise it does nothing.
                if (ActiveList != null || (ActiveObject is IProvideDesignableObjectListContainers))
                {
                    // The DUMMY format is only an initial value; whichever helper runs below
                    // replaces it through its out parameter.
                    var df = new IpaDataFormat("DUMMY");
                    ReadOnlyCollection<IDesignableObject> pastedObjects = null;
                    IDesignableObjectList parentList = null;
                    bool dataAvailable = false;
                    // An active list is preferred; the active object's containers are only used
                    // when no list is active.
                    if (ActiveList != null)
                        dataAvailable = IsClipboardDataAvailableUnderList(ActiveList, out df, out parentList);
                    else if (ActiveObject is IProvideDesignableObjectListContainers)
                        dataAvailable = IsClipboardDataAvailableOnDesignableObjectListContainers(ActiveObject as IProvideDesignableObjectListContainers, out df, out parentList);

                    // Nothing is pasted unless clipboard data fits and a parent list was resolved
                    // to receive it.
                    if (dataAvailable && parentList != null)
                    {
                        // Paste fills pastedObjects through the ref parameter, which stays null if
                        // nothing is reported back.
                        ClipboardOperations.Paste(df, parentList, -1, ref pastedObjects);
                        // Only a paste of exactly one object opens it; pasting several or none
                        // opens nothing.
                        if (pastedObjects != null && pastedObjects.Count == 1)
                        {
                            // Open the first (and only) pasted object.
                            Open(pastedObjects[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during paste is traced and shown in an error box, and is not
                // rethrown to the caller.
                TraceTopics.Workspace.exception(ex);
                MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Paste_Failed, ProcessAutomationEnvironment.NativeParentWindow);
            }
        }
    }
}
