/*
 * Clones, deletes, removes and saves workspace members, and finds which child list of an object
 * can take data that is on the clipboard. Clone, Delete(member), Remove and Save each return
 * silently while IsBusy is set, and otherwise hand their work to AsyncTaskHelper.StartTask inside
 * a WorkspaceTask. Inside that background work, failures are traced and shown as a status-bar
 * message and an error box instead of being rethrown. Clone also passes a second delegate that
 * opens the new copy, and the copy is handed over through a local variable captured by both
 * delegates. Deleting designable objects sends a single revisioned object to the member delete,
 * and otherwise runs a three-stage UserDelete sequence on the list the objects share. The
 * clipboard helpers walk a parent's list containers and return the first one whose data format is
 * on the clipboard.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.Cafe.Interface.Structures;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.CategoriesModule;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Property;
using PELMEDEX.Windows.Forms;
using PELMEDEX.ProcessAutomation.Interop.IpaFile;
using PELMEDEX.Cafe.Interface.Commands;
using System.Collections.ObjectModel;
using PELMEDEX.Cafe.ICSessionServiceModule;
using PELMEDEX.IceLib.People;
using System.Drawing;
using PELMEDEX.IceLib.Security;
using PELMEDEX.IceLib.ProcessAutomation;
using PELMEDEX.Cafe.Library;
using PELMEDEX.IceLib.ConfigurationService;
using PELMEDEX.Client.Resources;
using PELMEDEX.IceLib;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Workspace.Properties;

namespace PELMEDEX.ProcessAutomation.Workspace
{
	/// <summary>
	/// A workspace is where all the work gets done in the application, making and managing workspace members.
	/// </summary>
	public sealed partial class Workspace : IWorkspace, IXmlSerializable, PELMEDEX.WeakEvents.IWeakEventListener, PELMEDEX.ProcessAutomation.ConfigLayer.IWorkspaceOps
	{
		#region Public Methods and Operators

		/// <summary>
		/// Clones the specified member.
		/// </summary>
		/// <param name="member">
		/// The member to clone.
		/// </param>
		public void Clone(IWorkspaceMember member)
		{
			// The outer try only covers the guard and starting the task, so only errors raised
			// before the work is handed off reach the caller; they are traced and then rethrown.
			using (TraceTopics.Workspace.scope("Workspace.Clone"))
			{
				try
				{
					GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

					// While busy the request is dropped with no message, and nothing is cloned or
					// opened.
					if (IsBusy)
					{
						return;
					}

					///////////////////////////////
					/// NEW MEMBER. THIS WILL BE
					/// SET IN THE BACKGROUND TASK
					/// AND OPENED IN THE CALLBACK.
					///////////////////////////////
					IWorkspaceMember newMember = null;
					// Two delegates are passed: the first does the clone in the background, the
					// second opens the result on the shell, reading the newMember captured above,
					// which stays null unless the clone was added.
					AsyncTaskHelper.StartTask
					(
						///////////////////////////////
						/// ON A BACKGROUND THREAD
						///////////////////////////////
						() =>
						{
							try
							{
								using (WorkspaceTask task = new WorkspaceTask("Workspace.Clone"))
								{
									// An unloaded member is not cloned; the throw lands in the
									// catch below, so the user sees the clone-failed status and
									// error box.
									if (member.IsLoaded)
									{
										TraceTopics.Workspace.status("Attempting to clone member={}", member);
										StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Cloning, member.Name), Cms.Commands[Constants.Menus.Clone].Icon);

										// FOR NOW WE ONLY CLONE THE LATEST SELECTED REVISION. THIS COULD CHANGE AT SOME FUTURE DATE!
										bool success = false;
										// The data format is keyed by the definition id of the
										// member's object, the same id scheme
										// GetDataFormatForContainer uses for container
										// definitions.
										ClipboardOperations.IpaDataFormat ipaDataFormat = new ClipboardOperations.IpaDataFormat(member.RevisionedDesignableObject.Definition.Id);

										IDesignableObjectList pastedDol = new BaseDesignableObjectList();
										// Only the member's current revisioned object is cloned,
										// as a one-item collection pasted into an empty list at
										// index 0, so a good result is exactly one object in
										// pastedDol.
										ClipboardOperations.Clone(ipaDataFormat, new ReadOnlyCollection<IDesignableObject>(new [] { member.RevisionedDesignableObject }), pastedDol, 0);

										// NOENE OF THIS SHOULD EVER FAIL.
										if (pastedDol.Count == 1 && pastedDol[0] != null)
										{
											// The copy is detached from any parent, given the
											// revision used for a new flow, and renamed with a
											// unique clone name derived from its current name, so
											// it can stand as a separate top-level member.
											IRevisionedDesignableObject workspaceMemberDO = pastedDol[0] as IRevisionedDesignableObject;
											workspaceMemberDO.Parent = null;
											workspaceMemberDO.Revision = RevisionedDesignableObject.Versions.GetRevisionForNewFlow();
											workspaceMemberDO.Name = ((IRevisionedDesignableObjectDefinition)workspaceMemberDO.Definition).GenerateUniqueCloneName(workspaceMemberDO.Name);
											
											// CREATE THE NEW MEMBER AND ADD IT TO THE INTERNAL LIST.
											newMember = new WorkspaceMember(workspaceMemberDO);
											// If AddMember refuses the new member, newMember is
											// reset to null so the shell delegate opens nothing.
											success = AddMember(newMember);
											if (!success)
											{
												newMember = null;
											}
										}

										// success is false when the paste did not yield exactly
										// one non-null object or AddMember failed; both cases
										// throw into the catch below.
										if (success)
										{
											// STATUS MESSAGE
											StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Cloned, member.Name), Cms.Commands[Constants.Menus.Clone].Icon);
										}
										else
										{
											throw new Exception("Failed to clone the member and add it into the workspace.");
										}
									}
									else
									{
										throw new Exception("Attempted to clone an unloaded member.  Why was this allowed?");
									}
								}
							}
							catch (Exception ex)
							{
								// The exception is handled here and not rethrown, so the failure
								// never leaves the background delegate; it is traced, shown in the
								// status bar and reported with an error box.
								TraceTopics.Workspace.exception(ex);
								StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Cloning_Failed, member.Name), Cms.Commands[Constants.Menus.Clone].Icon);
								MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Clone_Failed, ProcessAutomationEnvironment.NativeParentWindow);
							}
						},
						///////////////////////////////
						/// ON THE SHELL
						///////////////////////////////
						() =>
						{
							// Runs on the shell; the copy is opened only if it was added and its
							// revisioned object is set, otherwise just an error is traced.
							if (newMember != null)
							{
								if (newMember.RevisionedDesignableObject != null)
								{
									Open(newMember.RevisionedDesignableObject);
								}
								else
								{
									TraceTopics.Workspace.error("The member to open {} wasn't loaded, so we couldn't open it! It's possible the load failed.", newMember);
								}
							}
						}
					);
				}
				catch (Exception ex)
				{
					TraceTopics.Workspace.exception(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Returns false with both out values null when the list or its parent is missing; a parent
		/// that does not provide list containers becomes null through the as cast and also yields
		/// false.
		/// </summary>
		private Boolean IsClipboardDataAvailableUnderList(IDesignableObjectList designableObjectList, out ClipboardOperations.IpaDataFormat ipaDataFormat, out IDesignableObjectList listToPasteInto)
		{
			if (designableObjectList != null && designableObjectList.Parent != null)
			{
				IProvideDesignableObjectListContainers dolc = designableObjectList.Parent as IProvideDesignableObjectListContainers;
				return IsClipboardDataAvailableOnDesignableObjectListContainers(dolc, out ipaDataFormat, out listToPasteInto);
			}
			else
			{
				ipaDataFormat = null;
				listToPasteInto = null;
				return false;
			}
		}

		private Boolean IsClipboardDataAvailableOnDesignableObjectListContainers(IProvideDesignableObjectListContainers dolc, out ClipboardOperations.IpaDataFormat ipaDataFormat, out IDesignableObjectList listToPasteInto)
		{
			ipaDataFormat = null;
			listToPasteInto = null;

			// Stops early when there is no provider or when it is disposing or disposed; the cast
			// treats the provider as a designable object.
			if (dolc == null || ((IDesignableObject)dolc).IsDisposing || ((IDesignableObject)dolc).IsDisposed)
				return false;

			ReadOnlyCollection<IDesignableObjectListContainer> containerList = dolc.ObjectListContainers;
			if (containerList == null)
				return false;

			// The first container whose data format has clipboard data wins. For example, with
			// containers A and B and clipboard data only for B's definition id, this returns true
			// with B's format and the provider's list for B's definition.
			foreach (IDesignableObjectListContainer lc in containerList)
			{
				ClipboardOperations.IpaDataFormat dataFormatForContainer = GetDataFormatForContainer(lc);
				if (ClipboardOperations.IsClipboardDataAvailable(dataFormatForContainer))
				{
					ipaDataFormat = dataFormatForContainer;
					listToPasteInto = dolc.GetObjectListForContainer(lc.Definition);
					return true;
				}
				else if (((IDesignableObject)dolc).IsDisposing || ((IDesignableObject)dolc).IsDisposed)
					return false;
			}
			return false;
		}

		private static ClipboardOperations.IpaDataFormat GetDataFormatForContainer(IDesignableObjectListContainer listContainer)
		{
			// Both the container and its definition must be present, because the format is built
			// from the definition's id.
			GuardTrace.ArgumentNotNull(listContainer, "listContainer", TraceTopics.Workspace);
			GuardTrace.ArgumentNotNull(listContainer.Definition, "listContainer.Definition", TraceTopics.Workspace);
			return new ClipboardOperations.IpaDataFormat(listContainer.Definition.Id);
		}

		public void Delete(IDesignableObject designableObject)
		{
			// Wraps one object in a read-only collection so a single delete follows the same rules
			// as a multi-object delete.
			Collection<IDesignableObject> theObjects = new Collection<IDesignableObject>();
			theObjects.Add(designableObject);
			Delete(new ReadOnlyCollection<IDesignableObject>(theObjects));
		}

		/// <summary>
		/// Deletes the members referenced by the designable objects specified.
		/// </summary>
		/// <param name="designableObjects">
		/// The designable objects.
		/// </param>
		public void Delete(ReadOnlyCollection<IDesignableObject> designableObjects)
		{
			using (TraceTopics.Workspace.scope("Workspace.Delete(designableObjects, deleteDelegate)"))
			{
				try
				{
					GuardTrace.ArgumentNotNull(designableObjects, "designableObjects", TraceTopics.Workspace);

					TraceTopics.Workspace.status("Deleting {} designable objects", designableObjects.Count);

					// Exactly one object that implements IRevisionedDesignableObject (found by the
					// interface's full name) counts as a whole member: it is looked up by id and
					// goes to the member delete, with its running-process and lock checks.
					if (designableObjects.Count == 1 && designableObjects[0].GetType().GetInterface(typeof(IRevisionedDesignableObject).FullName) != null)
					{
						Delete(GetWorkspaceMemberByRevisionedDesignableObjectId(designableObjects[0].Id));
						return;
					}

					IDesignableObjectList multiDeleteList = null;
					IRevisionedDesignableObject multiDeleteRDO = null;
					// Every object must have a parent list and a top parent, and all must share
					// the same ones; otherwise the method returns silently and nothing is deleted.
					// Two items in one list under the same flow pass, but adding an item from
					// another list stops the delete.
					foreach (IDesignableObject designableObject in designableObjects)
					{
						if (designableObject.Parent == null || designableObject.TopParent == null)
						{
							return;
						}
						
						if (multiDeleteList == null)
						{
							multiDeleteList = designableObject.Parent;
							multiDeleteRDO = designableObject.TopParent;
						}
						else if (multiDeleteList != designableObject.Parent || multiDeleteRDO != designableObject.TopParent)
						{
							return;
						}
					}

					// DELETE STAGE 1
					DeleteArgs da = new DeleteArgs(DeleteStage.BeforePrompt, designableObjects);
					// Stage one lets the shared list see the request before any prompt; it can
					// cancel it or decide through ShowPrompt whether the user is asked.
					multiDeleteList.UserDelete(da);
					if (da.Cancel)
					{
						TraceTopics.Workspace.status("Delete was cancelled.");
						return;
					}

					// A single object gets a prompt naming it, several get a generic prompt; any
					// answer other than OK aborts before anything changes.
					if (da.ShowPrompt)
					{
						DialogResult dr;
						if (designableObjects.Count == 1)
						{
							dr = MessageBoxHelper.SafeShowMessageBox(string.Format(Resources.DesignableObject_Delete, designableObjects[0].Name), MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, ProcessAutomationEnvironment.NativeParentWindow);
						}
						else
						{
							dr = MessageBoxHelper.SafeShowMessageBox(Resources.DesignableObject_Multi_Delete, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, ProcessAutomationEnvironment.NativeParentWindow);
						}
						if (dr != DialogResult.OK)
						{
							return;
						}
					}

					try
					{
						// STATUS MESSAGE
						StatusMessageHelper.ShowSimpleMessage(Resources.Deleting);

						// SHOW WAIT CURSOR
						using (ApplicationWaitCursor appWaitCursor = new ApplicationWaitCursor())
						{
							// Each object is taken out of the navigation tree under the shared top
							// parent and then out of its parent list, before the list is told
							// about stage two.
							foreach (IDesignableObject designableObject in designableObjects)
							{
								RemoveDesignableObjectFromNavTree(designableObject, multiDeleteRDO);
								designableObject.Parent.Remove(designableObject, false, false);
							}

							// DELETE STAGE 2
							da = new DeleteArgs(DeleteStage.Delete, designableObjects);
							// Order matters: stage two reports the delete once the objects are
							// detached, they are disposed next, and stage three reports completion
							// after disposal.
							multiDeleteList.UserDelete(da);

							// BUT WE WILL WANT TO UNLOAD...SO CALL DISPOSE
							foreach (IDesignableObject designableObject in designableObjects)
							{
								// Disposing unloads each removed object; it happens only after the
								// list has handled the stage-two notice.
								designableObject.Dispose();
							}

							// DELETE STAGE 3
							da = new DeleteArgs(DeleteStage.AfterDelete, designableObjects);
							multiDeleteList.UserDelete(da);

							TraceTopics.Workspace.status("Successfully deleted");
						}
					}
					catch (Exception ex)
					{
						// Failures inside the delete stages are traced and shown, not rethrown, so
						// the status bar is still cleared in the finally block.
						TraceTopics.Workspace.exception(ex);
						MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Delete_Failed, ProcessAutomationEnvironment.NativeParentWindow);
					}
					finally
					{
						// STATUS MESSAGE
						StatusMessageHelper.ShowSimpleMessage(string.Empty);
					}
				}
				catch (Exception ex)
				{
					// This catch covers failures outside the stage block, such as the guard, stage
					// one or the prompt, which are traced and rethrown.
					TraceTopics.Workspace.exception(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Deletes the specified member.
		/// </summary>
		/// <param name="member">
		/// The member.
		/// </param>
		public void Delete(IWorkspaceMember member)
		{
			using (TraceTopics.Workspace.scope("Workspace.Delete"))
			{
				try
				{
					GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

					// do not do anything if we are busy
					if (IsBusy)
					{
						return;
					}

					// The delete runs in the background; the null second argument means there is
					// no shell callback afterwards.
					AsyncTaskHelper.StartTask
					(
						delegate
						{

							using (WorkspaceTask task = new WorkspaceTask("Workspace.Delete"))
							{
								try
								{
									TraceTopics.Workspace.status("Attempting to delete member={}", member);

									try
									{
										// IPA-1203 CHECK FOR RUNNING FLOWS HERE BEFORE DELETE
										var pm = ProcessManager.GetInstance(ProcessAutomationEnvironment.GetInstance().Session);
										// The running-process check is made by member id; if a
										// process is found the user gets an error and the member
										// is left alone.
										if (pm.CheckForRunningProcess(member.Id))
										{
											TraceTopics.Workspace.status("Found running processes so we can't delete.  member={}", member);
											MessageBoxHelper.SafeShowErrorMessageBox(string.Format(Resources.Error_Flow_Running_On_Delete, member.Name), ProcessAutomationEnvironment.NativeParentWindow);
											return;
										}
									}
									catch (ServerOperationNotSupportedException)
									{
										// NOT A BIG DEAL. THIS COULD HAPPEN IF DESIGNER IS CONNECTED TO AN OLDER SM.
										// DONT WANT TO BLOCK DELETE DUE TO THIS SCENARIO.
										// Newer designer connected to older SM, allowing delete for now.
										TraceTopics.Workspace.warning("Server doesn't support CheckForRunningProcesses.  Newer designer connected to older SM, allowing delete for now.");
									}

									// The confirmation differs by lock state: when another user
									// holds the lock, the prompt names that user's id. Answering
									// No cancels, and any other answer goes ahead.
									if (member.IsLockedByOther)
									{
										if (MessageBoxHelper.SafeShowQuestionMessageBox(string.Format(Resources.Error_Flow_Locked_Break_On_Delete, member.Name, member.LockedUserId), ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.No)
										{
											return;	// CANCELLED
										}
									}
									else
									{
										if (MessageBoxHelper.SafeShowQuestionMessageBox(string.Format(Resources.Delete_Verification, member.Name), ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.No)
										{
											return;	// CANCELLED
										}
									}

									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Deleting, member.Name), Cms.Commands[Constants.Menus.Delete].Icon);

									// WORKSPACE MANAGE WILL MAKE THIS RPC CALL
									WorkspaceRequestResult requestResult = ((WorkspaceMember)member).Delete();

									// There are three outcomes: Success shows the deleted status;
									// NoAccess shows the not-authorized box; any other result
									// shows the generic delete-failed box.
									if (requestResult == WorkspaceRequestResult.Success)
									{
										// STATUS MESSAGE
										StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Deleted, member.Name), Cms.Commands[Constants.Menus.Delete].Icon);
									}
									else if (requestResult == WorkspaceRequestResult.NoAccess)
									{
										// STATUS MESSAGE
										StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Deleting_Failed, member.Name), Cms.Commands[Constants.Menus.Delete].Icon);
										MessageBoxHelper.SafeShowErrorMessageBox(Resources.Delete_Not_Authorized, ProcessAutomationEnvironment.NativeParentWindow);
									}
									else
									{
										// STATUS MESSAGE
										StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Deleting_Failed, member.Name), Cms.Commands[Constants.Menus.Delete].Icon);
										MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Delete_Failed, ProcessAutomationEnvironment.NativeParentWindow);
									}
								}
								catch (Exception ex)
								{
									// An exception anywhere in the checks or the request gets the
									// same failed status and error box as a non-success result.
									TraceTopics.Workspace.exception(ex);

									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Deleting_Failed, member.Name), Cms.Commands[Constants.Menus.Delete].Icon);
									MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Delete_Failed, ProcessAutomationEnvironment.NativeParentWindow);
								}
							}

						},
						null
					);
				}
				catch (Exception ex)
				{
					TraceTopics.Workspace.exception(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Removes the specified member.
		/// </summary>
		/// <param name="member">
		/// The member.
		/// </param>
		public void Remove(IWorkspaceMember member)
		{
			using (TraceTopics.Workspace.scope("Workspace.Remove"))
			{
				GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

				// do not do anything if we are busy
				if (IsBusy)
				{
					return;
				}

				try
				{
					AsyncTaskHelper.StartTask
					(
						delegate
						{
							using (WorkspaceTask task = new WorkspaceTask("Workspace.Remove"))
							{
								try
								{
									// forceUnlock becomes true only when the member is checked out
									// and the user answers Yes; answering No returns with the
									// member untouched.
									bool forceUnlock = false;
									// IF THE STATE IS CHECK OUT, WARN THE USER
									if (member.IsCheckedOut == true)
									{
										if (MessageBoxHelper.SafeShowMessageBox(string.Format(Resources.RemoveFromWorkspace_Warning_ItemNotCheckedIn, member.Name, member.Version), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.Yes)
										{
											// BY SAYING YES TO THIS DIALOG, THE USER IS EXPLICITLY STATING THEY ARE
											// AWARE OF THE STATE OF THE MEMBER AND WANT TO MAKE SURE IT IS REMOVED
											// FROM THE WORKSPACE.
											forceUnlock = true;
										}
										else
										{
											return;
										}
									}
									TraceTopics.Workspace.status("Removing object from the workspace {}", member);

									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Removing, member.Name), Cms.Commands[Constants.Menus.RemoveFromWorkspace].Icon);

									// FIRST FORCE UNLOCK THE MEMBER
									if (forceUnlock && (member as WorkspaceMember).ForceUnlock() == false)
									{
										TraceTopics.Workspace.error("Failed to force unlock member: {}", member);

										// STATUS MESSAGE
										StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Removing_Failed, member.Name), Cms.Commands[Constants.Menus.RemoveFromWorkspace].Icon);

										MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Remove_Failed, ProcessAutomationEnvironment.NativeParentWindow);
										return;
									}

									// FORCE REMOVE IT.
									// NOTE: HERE BECAUSE FORCE UNLOCK (IF INVOKED) FAILED, WE WOULD
									// HAVE BLOCKED AN UNFORCED REMOVE AGAIN.
									RemoveMember(member, true);

									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Removed, member.Name), Cms.Commands[Constants.Menus.RemoveFromWorkspace].Icon);
								}
								catch (Exception ex)
								{
									// Any exception, including one from RemoveMember, is traced
									// and reported as a failed remove instead of being rethrown.
									TraceTopics.Workspace.exception(ex);

									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Removing_Failed, member.Name), Cms.Commands[Constants.Menus.RemoveFromWorkspace].Icon);

									MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Remove_Failed, ProcessAutomationEnvironment.NativeParentWindow);
								}
							}
						},
						null
					);
				}
				catch (Exception ex)
				{
					TraceTopics.Workspace.exception(ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Saves the specified member.
		/// </summary>
		/// <param name="member">
		/// The member.
		/// </param>
		public void Save(IWorkspaceMember member)
		{
			using (TraceTopics.Workspace.scope("Workflow.Save"))
			{
				GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

				// do not do anything if we are busy
				if (IsBusy)
				{
					return;
				}

				// Saving runs in the background with no shell callback, and every outcome is
				// reported through the status bar or an error box.
				AsyncTaskHelper.StartTask
				(
					delegate
					{
						using (WorkspaceTask task = new WorkspaceTask("Workspace.Save"))
						{
							try
							{
								// A member that is not checked out is skipped quietly, with no
								// status message and no save.
								if (member.IsCheckedOut == false)
								{
									// NO NEED TO SAVE IT SINCE THE USER DIDNT CHECKOUT THE APP.  NOTE: THIS MIGHT CHANGE LATER.
									return;
								}

								TraceTopics.Workspace.status("Attempting to save Member={}", ToString());

								// STATUS MESSAGE
								StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Saving, member.Name), Cms.Commands[Constants.Menus.Save].Icon);

								// InternalSave returning false is handled the same as an
								// exception: a failed status message and the save-failed error
								// box.
								if (InternalSave(member) == true)
								{
									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Saved, member.Name), Cms.Commands[Constants.Menus.Save].Icon);
								}
								else
								{
									// STATUS MESSAGE
									StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Saving_Failed, member.Name), Cms.Commands[Constants.Menus.Save].Icon);
									MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Save_Failed, ProcessAutomationEnvironment.NativeParentWindow);
								}
							}
							catch (Exception ex)
							{
								TraceTopics.Workspace.exception(ex);

								// STATUS MESSAGE
								StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Saving_Failed, member.Name), Cms.Commands[Constants.Menus.Save].Icon);
								MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Save_Failed, ProcessAutomationEnvironment.NativeParentWindow);
							}
						}
					},
					null
				);
			}
		}

		#endregion
	}
}
