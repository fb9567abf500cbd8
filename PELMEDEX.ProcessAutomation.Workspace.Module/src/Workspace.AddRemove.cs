/*
 * Keeps the open workspace's member list in step with the server, the local disk and the
 * navigation tree. Save serializes the whole workspace to XML and stores it as the server's
 * workspace item. AddMembers swaps in new member versions, loads each one's content and adds it to
 * the tree. RemoveMember detaches a member's tree items, editors and event listeners, and every
 * path calls Save afterwards. The reader/writer lock `_memberLock` guards `InternalMembers`, and
 * while `_isLoadingOrUnLoading` is set, Save does nothing and reports success.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface.Actions;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Library.UI;
using PELMEDEX.IceLib.Connection;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Cafe.Library.Actions;
using PELMEDEX.ProcessAutomation.Workspace.Commands;
using PELMEDEX.ProcessAutomation.Workspace.Designer.FlowItemDesigner.UserInterfaceUtilities.Commands;
using DialogResult = PELMEDEX.Cafe.Interface.DialogResult;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.WeakEvents;

#endregion

namespace PELMEDEX.ProcessAutomation.Workspace
{
  /// <summary>
  /// The current open workspace.
  /// </summary>
  public sealed partial class Workspace : IWorkspace, IXmlSerializable, IWeakEventListener, IWorkspaceOps
  {
    #region Saving

    /// <summary>
    /// Returns true when the save is skipped (during load or unload) and when the connection is
    /// down, so only serialization or server failures give false. Exceptions are logged and
    /// rethrown.
    /// </summary>
    internal bool Save()
    {
      try
      {
        using (new ApplicationWaitCursor())
        {
          if (_isLoadingOrUnLoading)
          {
            //We don't currently support saving while the workspace is loading or unloading.
            return true;
          }

          TraceTopics.Workspace.always("Saving IPA workspace...");

          var session = ProcessAutomationEnvironment.GetInstance().Session;
          byte[] buf = null;

          // The reader lock covers both copying the tree's expanded state into the members and
          // serializing, so the list can't change between the two. It is released before the
          // server call.
          TraceReaderWriterLock.TraceAcquireReaderLock(_memberLock, Timeout.Infinite, "Workspace.Save");
          try
          {
            // Each member's `IsExpanded` is refreshed from its tree item so the serialized XML
            // records the current tree layout. Members with no tree item keep their old value.
            foreach (WorkspaceMember member in Members)
            {
              var navItem = _group.FindNavItem(member.Id) as INavTreeItem;
              if (navItem != null)
              {
                member.IsExpanded = navItem.IsExpanded();
              }
            }

            var remoteFileHelper = new RemoteFileHelper(session);
            buf = DoXmlHelper.Serialize(this);
            if (buf == null)
            {
              TraceTopics.Workspace.error("null returned when serializing out the workspace: {}", WorkspaceFileName);
              return false;
            }
          }
          finally
          {
            TraceReaderWriterLock.TraceReleaseReaderLock(_memberLock, "Workspace.Save");
          }

          // The XML bytes are stored as a UTF-8 string in the workspace item's `XmlBlob`. Success
          // means the config layer returned `ConfigStatus.Success`.
          if (session.ConnectionState == ConnectionState.Up)
          {
            var workspaceItem = Pas.ConfigWorkspace.GetWorkspaceItem();
            if (workspaceItem != null)
            {
              workspaceItem.XmlBlob = Encoding.UTF8.GetString(buf);
              var status = Pas.ConfigWorkspace.SaveWorkspaceItem(ref workspaceItem);
              if (status == ConfigStatus.Success)
              {
                TraceTopics.Workspace.always("Succssfully saved workspace");
                return true;
              }
              TraceTopics.Workspace.error("Failed to save workspace with status: {}", status);
            }
            else
            {
              TraceTopics.Workspace.error("WorkspaceItem was null when saving the workspace!!");
            }

            return false;
          }

          //This is a common scenario, we log it as warning rather than error.
          TraceTopics.Workspace.warning("Unable to save the current workspace because the connection to IC is down.");
          return true;
        }
      }
      catch (Exception ex)
      {
        TraceTopics.Workspace.exception(ex);
        throw;
      }
    }

    /// <summary>
    /// Attempts to save and then closes the current workspace. returns whether the save succeded.
    /// </summary>
    /// <returns></returns>
    public SaveAllResult SaveAndClose()
    {
      // Stays Cancelled when no workspace is loaded, because then nothing runs.
      var saveAllResult = SaveAllResult.Cancelled;
      using (new WorkspaceTask("Workspace.SaveAndClose"))
      {
        if (IsLoaded)
        {
          try
          {
            // The flag is toggled in steps. While it is true, any Save triggered inside SaveAll is
            // skipped. It is cleared so the explicit Save persists the workspace. It is set again
            // so the Save at the end of each RemoveMember call during Clear returns early.
            _isLoadingOrUnLoading = true;
            _applicationIdle.Stop();
            saveAllResult = SaveAll(SaveAllReason.Exiting);
            _isLoadingOrUnLoading = false;
            Save();
            _isLoadingOrUnLoading = true;
            ChangeActiveObject(null);
            Clear();
          }
          finally
          {
            // Runs even when saving throws, so the workspace always ends up marked unloaded with
            // the flag cleared.
            _isLoaded = false;
            _isLoadingOrUnLoading = false;
          }
        }
      }
      return saveAllResult;
    }

    #endregion

    #region Navigation

    /// <summary>
    /// Walks from the end because RemoveMember removes each entry from `InternalMembers`, which
    /// would shift later indexes in a forward loop. Members are disposed as they go.
    /// </summary>
    private void Clear()
    {
      for (int i = InternalMembers.Count - 1; i >= 0; i--)
      {
        var member = (WorkspaceMember)InternalMembers[i];
        RemoveMember(member, true);
      }
      if(_group != null)
      {
        var pane = _group.Panes;
      }
    }
    #endregion

    static string GetServerPath()
    {
      // Returns the `WorkspaceServerFolder` value unchanged.
      return WorkspaceServerFolder;
    }

    #region IWorkspace Members

    /// <summary>
    /// Gets a collection of the members in the current workspace.
    /// </summary>
    public ReadOnlyCollection<IWorkspaceMember> Members
    {
      // Wraps `_members` in a new read-only view on each call. The view is not a copy, so later
      // adds and removes show through it.
      get { return new ReadOnlyCollection<IWorkspaceMember>(_members); }
    }

    /// <summary>
    /// Gets a collection of the members in the current workspace.
    /// </summary>
    public WorkspaceMemberCollection InternalMembers
    {
      get { return _members; }
    }

    /// <summary>
    /// Wraps the single member in a one-item collection. It passes it as the member to open only
    /// when `open` is true.
    /// </summary>
    public bool Add(IWorkspaceMember member, bool open)
    {
      var members = new Collection<IWorkspaceMember> { member };
      return Add(new ReadOnlyCollection<IWorkspaceMember>(members), open ? member : null);
    }

    /// <summary>
    /// The loading work is handed to AsyncTaskHelper, and true is returned once the task is
    /// started. The result of AddMembers is not passed back to the caller.
    /// </summary>
    public bool Add(ReadOnlyCollection<IWorkspaceMember> members, IWorkspaceMember memberToOpen)
    {
      using (TraceTopics.Workspace.scope("Workspace.Add"))
      {
        try
        {
          AsyncTaskHelper.StartTask(() =>
                                    {
                                      try
                                      {
                                        // A WorkspaceTask is held while loading, which IsBusy and
                                        // IsBusyOrInBackgroundTask can detect.
                                        using (new WorkspaceTask("Workspace.Add"))
                                        {
                                          AddMembers(members);
                                        }
                                      }
                                      catch (Exception ex)
                                      {
                                        TraceTopics.Workspace.exception(ex);
                                        throw;
                                      }
                                    }, () =>
                                       {
                                         // Opens the requested member only if loading produced a
                                         // `RevisionedDesignableObject`. Otherwise the failure is
                                         // logged and nothing opens.
                                         if (memberToOpen != null)
                                         {
                                           if (memberToOpen.RevisionedDesignableObject != null)
                                           {
                                             Open(memberToOpen.RevisionedDesignableObject);
                                           }
                                           else
                                           {
                                             TraceTopics.Workspace.error("The member to open {} wasn't loaded, so we couldn't open it! It's possible the load failed.", memberToOpen.ToString());
                                           }
                                         }
                                       });
        }
        catch (Exception ex)
        {
          TraceTopics.Workspace.exception(ex);
          throw;
        }
        return true;
      }
    }

    internal bool AddMember(IWorkspaceMember member)
    {
      var members = new Collection<IWorkspaceMember> { member };
      return AddMembers(new ReadOnlyCollection<IWorkspaceMember>(members));
    }

    /// <summary>
    /// Returns false when any member failed to load. All failures are then shown together in one
    /// message box.
    /// </summary>
    internal bool AddMembers(ReadOnlyCollection<IWorkspaceMember> membersCollection)
    {
      using (TraceTopics.Workspace.scope("Workspace.AddMembers"))
      {
        try
        {
          using (new WorkspaceTask("Workspace.AddMembers"))
          {
            // Each incoming member is removed first, matched by Id, so a different version of the
            // same item replaces the one already in the workspace.
            int count = membersCollection.Count;
            for (int i = 0; i < count; i++)
            {
              //Remove this flow from the workspace in case it's already in there (two users are on different versions of the same flow).
              RemoveMember(membersCollection[i], false);
            }
            // The writer lock is held only for the list update. Loading happens afterwards without
            // it.
            TraceReaderWriterLock.TraceAcquireWriterLock(_memberLock, Timeout.Infinite, "Workspace.AddMembers");
            try
            {
              InternalMembers.Add(membersCollection);
            }
            finally
            {
              TraceReaderWriterLock.TraceReleaseWriterLock(_memberLock, "Workspace.AddMembers");
            }

            var failedItems = new List<KeyValuePair<IWorkspaceMember, Exception>>();

            TraceTopics.Workspace.status("Loading workspace members");

            // A fresh GUID ties all progress updates of this call together. Progress counts from 0
            // up to the number of members.
            var correlationId = System.Guid.NewGuid().ToString();
            StatusMessageHelper.ShowSimpleProgess(correlationId, Resources.Workspace_Loading, 0, membersCollection.Count);

            count = membersCollection.Count;
            for (int i = 0; i < count; i++)
            {
              StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.Workspace_Loading_Member, membersCollection[i].Name), null, null);
              var member = membersCollection[i];
              TraceTopics.Workspace.status("Loading member: {}", member.ToString());
              //Check for a LocallyStored Member considered NOT SYNCHRONIZED_WITH_SERVER.
              if(LocalPersistence.DoesLocalMemberExist(member))
              {
                // A locally saved copy takes priority over the server copy.
                TraceTopics.Workspace.warning("Member exists and is being loaded from the local filesystem.  Logged at warning because this means somehow the designer wasn't shut down successfully or the server went down on us before we could save the logged in users work.  Member: {}", member.ToString());

                // The local copy is used only while the user still holds the checkout. If
                // LoadLocalMember returns false, `loadError` stays null because the `||`
                // short-circuits.
                if (member.IsCheckedOut)
                {
                  TraceTopics.Workspace.status("Member is still checked out by the logged in user.");
                  Exception loadError = null;
                  byte[] memberXml;
                  if (!LocalPersistence.LoadLocalMember(member, out memberXml) || !TryLoadFromByteBufferAndAddToNavigationPane(member, memberXml, out loadError))
                  {
                    TraceTopics.Workspace.error("Failed to load local member: {}", member.ToString());
                    failedItems.Add(new KeyValuePair<IWorkspaceMember, Exception>(member, loadError));
                  }
                }
                else
                {
                  TraceTopics.Workspace.warning("Member is NOT currently checked out by the logged in user.  Crap this means they probably lost some unsaved data because someone else checked the process out! Member: {}", member.ToString());
                }
                // The local copy is deleted whether or not it was loaded, so it is offered only
                // once.
                LocalPersistence.DeleteMemberLocally(member);
              }
              else if (!member.IsLoaded)
              {
                TraceTopics.Workspace.status("Member is not loaded, so we're fetching it.");
                byte[] memberXml = null;
                // Stays Failure with `memberXml` null if the fetch throws. LoadVersionedFlowItems
                // then records the member as failed.
                ConfigStatus result = ConfigStatus.Failure;
                try
                {
                  // The content is fetched by category, Id and version, so the exact stored
                  // revision is loaded.
                  result = ExportImport.GetXmlForVersionKey(new VersionKey(membersCollection[i].Category, membersCollection[i].Id, membersCollection[i].Version), out memberXml);
                }
                catch (Exception ex)
                {
                  TraceTopics.Workspace.exception(ex);
                }
                
                var failedExceptions = LoadVersionedFlowItems(membersCollection[i], result, memberXml);
                if (failedExceptions != null && failedExceptions.Count > 0)
                {
                  // Several failures for one member collapse into a single entry. It carries the
                  // first user-friendly exception found, or null.
                  failedItems.Add(new KeyValuePair<IWorkspaceMember, Exception>(member, FindFirstUserFriendlyExceptionInList(failedExceptions)));
                }
              }
              else
              {
                TraceTopics.Workspace.status("Member is already loaded so we're just going to toss it into the workspace.");
                //Tried to load a flow that was already loaded.
                LoadMemberIntoNavigationPane(membersCollection[i]);
              }

              // Reports `i + 1` of the total. For example, after the second of five members the
              // bar shows 2 of 5.
              StatusMessageHelper.ShowSimpleProgess(correlationId, Resources.Workspace_Loading, i + 1, membersCollection.Count);
              StatusMessageHelper.ShowSimpleMessage(string.Empty, null, null);
            }

            StatusMessageHelper.StopSimpleProgress(correlationId);

            //fire save off to save the loaded members automatically.
            Save();

            if (failedItems.Count > 0)
            {
              // Failures are sorted with FailedWorkspaceMemberComparer before the message is
              // built, so the order of lines in the message follows that comparer rather than load
              // order.
              failedItems.Sort(new FailedWorkspaceMemberComparer());

              var loadError = new StringBuilder();
              foreach( KeyValuePair<IWorkspaceMember, Exception> failedItem in failedItems )
              {
                if(loadError.Length > 0)
                {
                  loadError.Append(Environment.NewLine);
                }
                loadError.Append(CreateLoadMessageErrorLine(failedItem.Key.Name, failedItem.Value));
              }
  
              var message = string.Format(Resources.Error_Loading_Workspace_Members, loadError.ToString());

              MessageBoxHelper.SafeShowErrorMessageBox(message, ProcessAutomationEnvironment.NativeParentWindow);
              return false;
            }
          }
        }
        catch (Exception ex)
        {
          TraceTopics.Workspace.exception(ex);
          throw;
        }

        return true;
      }
    }

    /// <summary>
    /// Checks each failure's exception chain in list order. It returns the first exception
    /// implementing IUserFriendlyException, or null when none has one. Entries with a null
    /// exception contribute nothing.
    /// </summary>
    private Exception FindFirstUserFriendlyExceptionInList(List<KeyValuePair<IWorkspaceMember, Exception>> failedItems)
    {
      Exception innerEx = null;
      foreach (KeyValuePair<IWorkspaceMember, Exception> failed in failedItems)
      {
        innerEx = FindFirstUserFriendlyExceptionInInnerExceptionPath(failed.Value);
        if (innerEx != null)
        {
          return innerEx;
        }
      }
      return null;
    }

    /// <summary>
    /// Follows `InnerException` links from `ex` outward-in and returns the first link that is an
    /// IUserFriendlyException. A null `ex` gives null.
    /// </summary>
    private Exception FindFirstUserFriendlyExceptionInInnerExceptionPath(Exception ex)
    {
      Exception currentEx = ex;
      IUserFriendlyException userFriendlyEx = null;
      while (currentEx != null)
      {
        userFriendlyEx = currentEx as IUserFriendlyException;
        if (userFriendlyEx != null)
        {
          return currentEx;
        }
        currentEx = currentEx.InnerException;
      }
      return null;
    }

    /// <summary>
    /// Uses the `Pas` version of the chain search. When no user-friendly exception is found, the
    /// line is just the member name; otherwise the name is formatted with that exception's message.
    /// </summary>
    private string CreateLoadMessageErrorLine(string name, Exception ex)
    {
      Exception innerEx = Pas.FindFirstUserFriendlyExceptionInInnerExceptionPath(ex);
      if (innerEx == null)
      {
        return name;
      }
      return String.Format(Resources.Error_Loading_Workspace_Member_Line, name, innerEx.Message);
    }

    public bool IsBusy
    {
      get
      {
        // If the busy lock can be taken, nobody holds it: it is released at once and the workspace
        // reports not busy. Monitor locks are re-entrant, so a thread that already holds the lock
        // also gets false.
        if (Monitor.TryEnter(WorkspaceTask.BusyLockObject))
        {
          Monitor.Exit(WorkspaceTask.BusyLockObject);
          return false;
        }
        return true;
      }
    }

    private bool IsBusyOrInBackgroundTask
    {
      get
      {
        if (IsBusy) return true;
        // Counts background WorkspaceTask instances too, so a task that is running but does not
        // hold the busy lock still reports busy.
        if (WorkspaceTask.TaskCount > 0)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// When `dispose` is true, the member is disposed after removal. Clear passes true, and
    /// AddMembers passes false because the same object is added back right after.
    /// </summary>
    internal void RemoveMember(IWorkspaceMember member, bool dispose)
    {
      // Clears the active object first when it belongs to the member being removed, so no editor
      // stays focused on it.
      if(ActiveWorkspaceMember != null && ActiveWorkspaceMember.Id == member.Id)
      {
        ChangeActiveObject(null);
      }

      using (new TraceLock(_dataMap, "Workspace.RemoveMember"))
      {
        _dataMap.Remove(member.Id);
      }

      // The tree, editor, listener and list cleanup below, including the removal from
      // `InternalMembers`, happen only when the member has a tree item. Save still runs either
      // way.
      var navTreeItem = _group.FindNavItem(member.Id) as INavTreeItem;
      if (navTreeItem != null)
      {
        var pane = navTreeItem.Pane;
        var provider = pane.GetProvider<INavPaneTreeProvider>();

        // Hosts are collected first so Close runs outside the enumeration of
        // `_controllerHostsDict`.
        var remove = new Collection<IDesignerControllerHost>();
        foreach (var kvp in _controllerHostsDict)
        {
          if (kvp.Value.WorkspaceMember.Id == member.Id)
            remove.Add(kvp.Value);
        }
        foreach( var host in remove )
        {
          if(host != null)
          {
            Close(host.WorkspaceMember);
          }
        }
        

        // Unhooks the workspace from the member's property changes and other-user unlock events,
        // so a removed member no longer reaches this workspace.
        PropertyChangedWeakEventManager.RemoveListener((INotifyPropertyChanged)member, this);

        member.OnOtherUserUnlocked -= MemberUnlockedByOther;

        if (member.RevisionedDesignableObject != null)
        {
          StopWatchingNewableSubObjsContainerLists(member.RevisionedDesignableObject.Definition as INavPaneDesignableObjectDefinitionWithNewableSubObjects, member.RevisionedDesignableObject);
        }

        DetachNavItem(navTreeItem);
        // When the pane's root has no items left, the pane is unwatched and removed from its
        // group.
        if (provider.Items.Items.Count == 0)
        {
          StopWatchingPane(pane);
          pane.Group.Remove(pane.Id);
        }

        TraceReaderWriterLock.TraceAcquireWriterLock(_memberLock, Timeout.Infinite, "Workspace.RemoveMember");
        try
        {
          InternalMembers.Remove(member);
          if (dispose)
          {
            ((WorkspaceMember)member).Dispose();
          }
        }
        finally
        {
          TraceReaderWriterLock.TraceReleaseWriterLock(_memberLock, "Workspace.RemoveMember");
        }
      }
      Save();
    }

    /// <summary>
    /// Unhooks the item and all its descendants before removing it. It is taken from its parent's
    /// items, or from the pane provider's root items when it has no parent.
    /// </summary>
    private void DetachNavItem(INavTreeItem navTreeItem)
    {
      Guard.ArgumentNotNull(navTreeItem, "navTreeItem");

      var descendants = navTreeItem.Items.GetAllDescendants();

      foreach (var descendant in descendants)
      {
        UnwatchNavItem(descendant);
      }

      UnwatchNavItem(navTreeItem);

      if (navTreeItem.Parent != null)
      {
        navTreeItem.Parent.Items.Remove(navTreeItem.Id);
      }
      else
      {
        var pane = navTreeItem.Pane;
        if (pane != null)
        {
          var provider = pane.GetProvider<INavPaneTreeProvider>();
          if (provider != null)
          {
            provider.Items.Remove(navTreeItem.Id);
          }
        }
      }
    }

    /// <summary>
    /// A tag is either a designable object or a list. Only the matching listener is removed, and
    /// only if one is registered. The tag is then cleared so the tree item no longer refers to it.
    /// </summary>
    private void UnwatchNavItem(INavTreeItem item)
    {
      var designableObject = item.Tag as IDesignableObject;
      var designableList = item.Tag as IDesignableObjectList;

      if (designableObject != null && PropertyChangedWeakEventManager.IsListening(designableObject, this))
      {
        PropertyChangedWeakEventManager.RemoveListener(designableObject, this);
      }
      else if (designableList != null && ListChangedWeakEventManager.IsListening(designableList, this))
      {
        ListChangedWeakEventManager.RemoveListener(designableList, this);
      }

      item.Tag = null;
    }

    /// <summary>
    /// For each newable sub-definition, it stops listening to that container's list and to each
    /// item in it. It recurses into items that have their own containers. A null definition or
    /// container does nothing.
    /// </summary>
    private void StopWatchingNewableSubObjsContainerLists(INavPaneDesignableObjectDefinitionWithNewableSubObjects definition, IProvideDesignableObjectListContainers designableObjectListContainers)
    {
      if(definition != null && designableObjectListContainers != null)
      {
        //Unhook from children
        foreach (var subDef in definition.NewableSubDesignableObjectDefinitions)
        {
          var subList = designableObjectListContainers.GetObjectListForContainer(subDef);
          if (subList != null)
          {
            ListChangedWeakEventManager.RemoveListener(subList, this);
            foreach(var item in subList)
            {
              if(item is IProvideDesignableObjectListContainers && item.Definition is INavPaneDesignableObjectDefinitionWithNewableSubObjects)
              {
                StopWatchingNewableSubObjsContainerLists( item.Definition as INavPaneDesignableObjectDefinitionWithNewableSubObjects, item as IProvideDesignableObjectListContainers);
              }

              PropertyChangedWeakEventManager.RemoveListener(item, this);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns one entry per problem, so an empty list means the member loaded.
    /// </summary>
    private List<KeyValuePair<IWorkspaceMember, Exception>> LoadVersionedFlowItems(IWorkspaceMember member, ConfigStatus status, byte[] memberXml)
    {
      GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);
      var failedItems = new List<KeyValuePair<IWorkspaceMember, Exception>>();

      using (TraceTopics.Workspace.scope("Workspace.LoadVersionedFlowItems"))
      {
        try
        {
          // A not-found status records the member here and again in the next check, because it is
          // not Success.
          if (status == ConfigStatus.ResultNotFound || status == ConfigStatus.VersionNotFound)
          {
            //Opened a workspace that contains a non existant flow.
            TraceTopics.Workspace.note("Workspace contains the following flow that doesn't exist: {}.", member.ToString());
            failedItems.Add(new KeyValuePair<IWorkspaceMember, Exception>(member, null));
          }
          
          if( status != ConfigStatus.Success || memberXml == null)
          {
            TraceTopics.Workspace.error("Workspace failed to fetch the following existing flow: {} with status {}.", member.ToString(), status);
            failedItems.Add(new KeyValuePair<IWorkspaceMember, Exception>(member, null));
          }

          Exception loadEx;
          // The load is attempted even after a failed fetch. Its outcome adds a further entry with
          // the exception, if any.
          if (!TryLoadFromByteBufferAndAddToNavigationPane(member, memberXml, out loadEx))
          {
            failedItems.Add(new KeyValuePair<IWorkspaceMember, Exception>(member, loadEx));
          }
        }
        catch (Exception ex)
        {
          TraceTopics.Workspace.exception(ex);
          throw;
        }
      }
      return failedItems;
    }

    private bool TryLoadFromByteBufferAndAddToNavigationPane(IWorkspaceMember member, byte[] xmlBlob, out Exception loadException)
    {
      GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);
      loadException = null;
      try
      {
        GuardTrace.ArgumentNotNull(xmlBlob, "xmlBlob", TraceTopics.Workspace);
        // The category picks the type the XML is deserialized into.
        var obj = LoadRevisionedObjectFromMemoryStream(member.Category, new MemoryStream(xmlBlob));
        if (obj != null)
        {
          //The order of these operations is important.
          var oldRevisionedDesignableObject = ((WorkspaceMember)member).RevisionedDesignableObject;
          ((WorkspaceMember)member).RevisionedDesignableObject = obj;
          if (oldRevisionedDesignableObject != null)
          {
            oldRevisionedDesignableObject.Dispose();
          }

          // The object's revision is forced to the member's version. For example, a member at
          // version 3 whose XML says revision 2 ends up with revision 3.
          if (member.Version != member.RevisionedDesignableObject.Revision)
          {
            member.RevisionedDesignableObject.Revision = member.Version;
          }
        }
      }
      catch (Exception ex)
      {
        loadException = ex;
        TraceTopics.Workspace.exception(ex);
        TraceTopics.Workspace.error("Workspace failed to deserialize the following member: {}.", member.ToString());
      }
      finally
      {
        // The member is added to the navigation tree even when loading fails, so a broken member
        // still gets a tree entry, or is removed through LoadMemberIntoNavigationPane's failure
        // path.
        LoadMemberIntoNavigationPane(member);
      }
      return (loadException == null);
    }

    internal static IRevisionedDesignableObject LoadRevisionedObjectFromMemoryStream(FlowItemCategory category, MemoryStream stream)
    {
      using (TraceTopics.Workspace.scope("Workspace.LoadRevisionedObjectFromMemoryStream"))
      {
        // The category is converted to its definition. A null result means the category has no
        // loadable definition.
        var definition = (RevisionedDesignableObjectDefinition)category;
        if (definition == null)
        {
          TraceTopics.Workspace.error("Unable to find the definition for '{}', it cannot be loaded.", category);
          return null;
        }
        // Returns null when the deserialized object is not an IRevisionedDesignableObject, because
        // the `as` cast fails.
        var obj = DoXmlHelper.Deserialize(definition.SourceType, stream) as IRevisionedDesignableObject;
        if (obj == null)
        {
          TraceTopics.Workspace.error("{} does not implement IRevisionedDesignableObject", definition.SourceType);
        }
        return obj;
      }
    }

    internal void LoadMemberIntoNavigationPane(IWorkspaceMember member)
    {
      try
      {
        bool added = true;
        using (TraceTopics.Workspace.scope("Workspace.LoadMemberIntoNavigationPaneImpl"))
        {
          if (member == null)
          {
            TraceTopics.Workspace.error("member is null");
            return;
          }
          // A null tree item means the add failed. The exception thrown next sends this into the
          // catch below, which handles it.
          if (AddRevisionedDesignableObjectToNavTree(member) == null)
          {
            added = false;
          }
          if (!added)
          {
            throw new InvalidOperationException();
          }
        }
      }
      catch (InvalidOperationException iopEx)
      {
        // Any InvalidOperationException from adding to the tree lands here too. The user is told,
        // and the member is removed and disposed, which also triggers a Save.
        MessageBoxHelper.SafeShowErrorMessageBox(String.Format(Resources.Error_Nav_Load_Failed, member.Name, member.Version), ProcessAutomationEnvironment.NativeParentWindow);

        TraceTopics.Workspace.exception(iopEx,
          "Unable to load a member, it will be removed from the workspace, but we may attempt to reload when the application starts again.  You will probably need to fix the invalid flow manually on the server, or remove all items from your workspace, attempt to load the invalid flow, and delete it.  Member={}", member.ToString());
      
        RemoveMember(member, true);
      }
      
    }

    #endregion

    #region IRefreshable Members

    public void RefreshNode(IWorkspaceMember member)
    {
      // The work is posted through the UI synchronization context, and command state is refreshed
      // only for a non-null member.
      UISyncContextResolver.Send(delegate
      {
        if (member != null)
        {
          UpdateCommands(false);
        }
      }, null, false);
    }

    #endregion
  }
}
