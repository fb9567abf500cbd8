using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.Cafe.Interface.Commands;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace.Properties;

namespace PELMEDEX.ProcessAutomation.Workspace
{
	/// <summary>
	/// A Workspace is a collection of items contained within a navbar group know as the AdministrationGroup.
	/// All design changes must occur within a workspace.  Once changes have been made they are "checked-in" to the
	/// process server to be used in production.
	/// </summary>
	public sealed partial class Workspace : IWorkspace
	{
		#region IWorkspace imp

		/// <summary>
		/// Creates a new Workspace item based on the id of the definition and the parent that it should be created underneath.
		/// </summary>
		/// <param name="definitionId">The Id of the definition of what we want to create (this is required)</param>
		/// <param name="parent">This is the parent (optional) if null then we are creating this item at the top level</param>
		/// <returns>The new IDesignableObject if it was created, null if not able to</returns>
		public IDesignableObject CreateNewWorkspaceItemSupressUI(string definitionId, IDesignableObject parent)
		{
			return InternalCreateNewWorkspaceItem(definitionId, parent, true);
		}

		/// <summary>
		/// Creates a new Workspace item based on the id of the definition and the parent that it should be created underneath.
		/// </summary>
		/// <param name="definitionId">The Id of the definition of what we want to create (this is required)</param>
		/// <param name="parent">This is the parent (optional) if null then we are creating this item at the top level</param>
		/// <returns>The new IDesignableObject if it was created, null if not able to</returns>
		public IDesignableObject CreateNewWorkspaceItem(string definitionId, IDesignableObject parent, bool editNewItem)
		{
			IDesignableObject returnVal = InternalCreateNewWorkspaceItem(definitionId, parent, false);
			if (null != returnVal)
			{
				if (editNewItem)
				{
					// The new item is selected before opening so the tree and the active selection
					// match the opened editor. If no tree item shows the object yet, it is
					// returned without being opened.
					INavTreeItem foundItem = FindNavItemByTag(returnVal);
					if (null != foundItem)
					{
						foundItem.Selected = true;
						Open(returnVal);
					}
				}
			}
			return returnVal;
		}

		/// <summary>
		/// Walks up from the given object through its parents looking for a container that holds an object list for the definition.
		/// </summary>
		/// <param name="definition">The definition an object list is searched for</param>
		/// <param name="leafObject">The object the search starts at</param>
		/// <param name="objectListForDefinition">The object list found for the definition, or null</param>
		/// <param name="designableObjectListContainer">The container holding that object list, or null</param>
		/// <returns>true if an object list for the definition was found, false if not</returns>
		public static bool IsDefinitionInContainerListTree(IDesignableObjectDefinition definition, IDesignableObject leafObject, out IDesignableObjectList objectListForDefinition, out IProvideDesignableObjectListContainers designableObjectListContainer)
		{
			objectListForDefinition = null;
			designableObjectListContainer = null;
			if (null != leafObject)
			{
				if (leafObject is IProvideDesignableObjectListContainers)
				{
					designableObjectListContainer = (leafObject as IProvideDesignableObjectListContainers);
					// The assignment inside the test leaves the out value set even on a miss; a
					// false result or the next recursive call overwrites it.
					if (null != (objectListForDefinition = designableObjectListContainer.GetObjectListForContainer(definition)))
					{
						return true;
					}
				}
				if (null != leafObject.Parent && null != leafObject.Parent.Parent)
				{
					// Steps two levels up: Parent is the list holding this object and
					// Parent.Parent the object owning that list, so the search goes from object to
					// owning object. The outputs hold the last container checked, so a caller must
					// rely on the return value, not on the outputs being null.
					return IsDefinitionInContainerListTree(definition, leafObject.Parent.Parent, out objectListForDefinition, out designableObjectListContainer);
				}
				// Reached only when there is no grandparent. The check against the object itself
				// stops the recursion once the top parent is reached, as the call on the top
				// parent would otherwise land here again.
				if (null != leafObject.TopParent && leafObject != leafObject.TopParent)
				{
					return IsDefinitionInContainerListTree(definition, leafObject.TopParent, out objectListForDefinition, out designableObjectListContainer);
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the id of the navigation item that shows the given object.
		/// </summary>
		/// <param name="obj">The object you wish to get the navigation item id of</param>
		/// <param name="topParent">If you already know the highest parent of the object (an IRevisionedDesignableObject) pass in.</param>
		/// <returns>The navigation item id, or null if it can't be built</returns>
		internal static string GetNavItemIdFromObjectWithTopParent(object obj, IRevisionedDesignableObject topParent)
		{
			string returnVal;
			if (obj is IRevisionedDesignableObject)
			{
				returnVal = (obj as IRevisionedDesignableObject).Id;
			}
			else if (obj is IDesignableObject)
			{
				IDesignableObject designableObject = (obj as IDesignableObject);
				IRevisionedDesignableObject workingTopParent = (topParent ?? designableObject.TopParent);
				if (null != workingTopParent)
				{
					// Child ids are only unique within their top parent, so the id is the top
					// parent's id, a dash, then the child's id; top parent "P1" and child "7" give
					// "P1-7". Without a top parent no id can be built.
					returnVal = workingTopParent.Id + "-" + designableObject.Id;
				}
				else
				{
					return null;
				}
			}
			else if (obj is IWorkspaceMember)
			{
				returnVal = (obj as IWorkspaceMember).Id;
			}
			else if (obj is IDesignableObjectList)
			{
				IDesignableObjectList list = (obj as IDesignableObjectList);
				IRevisionedDesignableObject workingTopParent = (topParent ?? list.TopParent);
				IProvideDesignableObjectListContainers parentProvider = workingTopParent as IProvideDesignableObjectListContainers;
				IDesignableObjectListContainer container = parentProvider.GetContainerForObjectList(list);
				// The list's id is the container's source type followed by the top parent's id
				// with no separator; source type "Steps" and top parent "P1" give "StepsP1". This
				// branch assumes the top parent provides list containers.
				returnVal = container.Definition.SourceType + workingTopParent.Id;
			}
			else
			{
				return null;
			}
			return returnVal;
		}

		/// <summary>
		/// Builds the id of the navigation item that shows the given object, using the object's own highest parent.
		/// </summary>
		/// <param name="obj">The object you wish to get the navigation item id of</param>
		/// <returns>The navigation item id, or null if it can't be built</returns>
		internal static string GetNavItemIdFromObject(object obj)
		{
			string returnVal;
			if (obj is IRevisionedDesignableObject)
			{
				// A revisioned object is its own top parent.
				returnVal = GetNavItemIdFromObjectWithTopParent(obj, obj as IRevisionedDesignableObject);
			}
			else if (obj is IDesignableObject)
			{
				IDesignableObject designableObject = (obj as IDesignableObject);
				IRevisionedDesignableObject topParent = designableObject.TopParent;
				returnVal = GetNavItemIdFromObjectWithTopParent(obj, topParent);
			}
			else if (obj is IWorkspaceMember)
			{
				returnVal = (obj as IWorkspaceMember).Id;
			}
			else if (obj is IDesignableObjectList)
			{
				IDesignableObjectList list = (obj as IDesignableObjectList);
				IRevisionedDesignableObject topParent = list.TopParent;
				returnVal = GetNavItemIdFromObjectWithTopParent(obj, topParent);
			}
			else
			{
				return null;
			}
			return returnVal;
		}

		#endregion IWorkspace imp

		#region private methods

		private static INavTreeItem FindNavItemInNavItemsCollection(object tag, INavTreeItemCollection collection)
		{
			INavTreeItem returnVal = null;

			foreach (INavTreeItem item in collection.Items)
			{
				// Tags are matched by reference, not by Equals, so only the same instance is
				// found. The search is depth first and returns the first match.
				if (item.Tag == tag)
				{
					returnVal = item;
					break;
				}
				else if (null != item.Items && item.Items.Count > 0)
				{
					INavTreeItem tempItem = FindNavItemInNavItemsCollection(tag, item.Items);
					if (null != tempItem)
					{
						returnVal = tempItem;
						break;
					}
				}
			}

			return returnVal;
		}

		private IDesignableObject InternalCreateNewWorkspaceItem(string definitionId, IDesignableObject parent, bool suppressUI)
		{
			using (TraceTopics.Workspace.scope("Workspace.InternalCreateNewWorkspaceItem"))
			{
				GuardTrace.ArgumentNotNullOrEmptyString(definitionId, "definitionId", TraceTopics.Workspace);

				// Revisioned definitions are looked up first, so an id known to both lookups
				// resolves to the revisioned one.
				IDesignableObjectDefinition definition = Pas.DesignableObjectService.GetRevisionedDefinitionById(definitionId);
				if (null == definition)
				{
					definition = Pas.DesignableObjectService.GetDefinitionById(definitionId);
				}
				if (null == definition)
				{
					TraceTopics.Workspace.error("Unable to get the definition for Id '{}'.", definitionId);
					return null;
				}

				// without a given parent, create the item under whatever is currently active
				if (null == parent)
				{
					if (null != ActiveObject)
					{
						parent = ActiveObject;
					}
					else if (null != ActiveList)
					{
						parent = ActiveList.Parent;
					}
					else if (null != ActiveWorkspaceMember)
					{
						parent = ActiveWorkspaceMember.RevisionedDesignableObject;
					}
				}

				bool isRevisioned = definition is IRevisionedDesignableObjectDefinition;
				// Revisioned items may be created at the top level with no parent at all; every
				// other item needs a parent to find its list.
				if (null == parent && !isRevisioned)
				{
					TraceTopics.Workspace.error("Null parent passed and no active object when creating a new item with definition Id:{}", definitionId);
					return null;
				}

				IDesignableObjectList objectList = null;
				IProvideDesignableObjectListContainers listContainer = null;
				// Revisioned definitions skip the list search, so objectList and listContainer
				// stay null and are passed to the definition as nulls. Such items go into the
				// workspace as members instead of into a container.
				if (!isRevisioned && !IsDefinitionInContainerListTree(definition, parent, out objectList, out listContainer))
				{
					TraceTopics.Workspace.error("Unable to find a parent list for definiton Id:{} and parent: {}", definitionId, parent.ToString());
					return null;
				}

				IDesignableObject newObject = suppressUI
					? definition.CreateInstanceFromDefinitionSuppressUI(listContainer, objectList)
					: definition.CreateInstanceFromDefinition(listContainer, objectList);
				if (null == newObject)
				{
					return null;
				}

				// Only objects still in mode None are set up for design time, so a definition that
				// already initialized its instance is not initialized twice.
				if (newObject.Mode == DesignableObjectMode.None)
				{
					newObject.InitializeDesignTime();
				}

				if (newObject is IRevisionedDesignableObject)
				{
					IWorkspaceMember member = new WorkspaceMember(newObject as IRevisionedDesignableObject);
					Add(member, true);
				}
				else
				{
					// Reached only for non-revisioned objects, whose listContainer was found by
					// the search above. A revisioned definition that returns a non-revisioned
					// object would have a null listContainer here.
					listContainer.AddSubDesignableObjectToContainer(newObject);
				}
				return newObject;
			}
		}

		private void OnItemDoubleClicked(object sender, NavItemHandledEventArgs<INavTreeItem> e)
		{
			INavTreeItem treeItem = e.Data;
			ChangeActiveObject(treeItem);
			if (null != ActiveObject)
			{
				//cancel the default double-click behavior
				e.Handled = true;
				Open(ActiveObject);
			}
		}

		private void OnContextMenuOpen(object sender, NavContextItemEventArgs<INavTreeItem> e)
		{
			INavTreeItem item = e.Data;
			if (null != item && null != item.Tag)
			{
				// select the underlying item whenever a context menu is showed
				item.Selected = true;

				// change the active object to match the selected tree item
				ChangeActiveObject(item);
				//clean up old context menu if it still exists
				CleanupContextMenu();

				//add the context menu site items
				//we manually add these here (instead of via the site file) so that we can conditionally add items later
				IMenuBarSiteItem root = Cms.ContextMenus.SiteItems.CreateMenu(Constants.Menus.Context, "", SitePosition.Start(), SiteSeparator.None);

				IWorkspaceMember workspaceMember = item.Tag as IWorkspaceMember;
				// A workspace member stands for its revisioned object, so member rows also get the
				// object commands below.
				IDesignableObject designableItem = (null != workspaceMember) ? workspaceMember.RevisionedDesignableObject : item.Tag as IDesignableObject;
				IDesignableObjectList list = item.Tag as IDesignableObjectList;

				//create the groupings for the context menu (these need to be created BEFORE any individial site items so the groupings don't appear after individual items)
				IMenuBarSiteItem openGroup = root.Items.CreateGroup(Constants.Menus.OpenGroup, SitePosition.Start(), SiteSeparator.After);
				IMenuBarSiteItem debugGroup = root.Items.CreateGroup(Constants.Menus.DebugGroup, SitePosition.After(), SiteSeparator.After);
				IMenuBarSiteItem addGroup = root.Items.CreateGroup(Constants.Menus.AddGroup, SitePosition.After(), SiteSeparator.After);
				IMenuBarSiteItem topGroup = root.Items.CreateGroup(Constants.Menus.TopGroup, SitePosition.After(), SiteSeparator.After);
				IMenuBarSiteItem checkGroup = root.Items.CreateGroup(Constants.Menus.CheckGroup, SitePosition.After(), SiteSeparator.After);
				IMenuBarSiteItem customGroup = root.Items.CreateGroup(Constants.Menus.Custom, SitePosition.After(), SiteSeparator.After);
				IMenuBarSiteItem editGroup = root.Items.CreateGroup(Constants.Menus.EditGroup, SitePosition.After(), SiteSeparator.After);
				IMenuBarSiteItem deleteGroup= root.Items.CreateGroup(Constants.Menus.Delete, SitePosition.After(), SiteSeparator.After);

				// Add children
				IMenuBarSiteItem addMenu = null;
				if (null != workspaceMember)
				{
					topGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.PublishItem], SitePosition.After(), SiteSeparator.None);
					topGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Deactivate], SitePosition.After(), SiteSeparator.None);

					debugGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Debug], SitePosition.After(), SiteSeparator.None);
					checkGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.CheckOut], SitePosition.Start(), SiteSeparator.None);
					checkGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.CheckIn], SitePosition.After(), SiteSeparator.None);
					checkGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.GetLatestVersion], SitePosition.End(), SiteSeparator.None);

					root.Items.CreateMenuItem(Cms.Commands[Constants.Menus.RemoveFromWorkspace], SitePosition.After(), SiteSeparator.Before);
					root.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Revert], SitePosition.After(), SiteSeparator.After);

					editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Clone], SitePosition.After(), SiteSeparator.None);
					// Rename, Paste and Delete may be requested again further down for the same
					// row; the later checks for Paste use Contains to avoid adding it twice.
					editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Paste], SitePosition.After(), SiteSeparator.None);
					editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Rename], SitePosition.After(), SiteSeparator.After);

					deleteGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Delete], SitePosition.After(), SiteSeparator.After);
				}
				if (null != designableItem)
				{
					openGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Open], SitePosition.Start(), SiteSeparator.None);
					if (null != designableItem.Definition && designableItem.Definition is INavPaneDesignableObjectDefinition)
					{
						if (null == addMenu)
						{
							addMenu = addGroup.Items.CreateMenu(Constants.Menus.Add, Resources.Menu_Add, SitePosition.After(), SiteSeparator.None);
						}
						// Called with recurse false, so only the direct newable children are
						// listed under Add, not their descendants.
						AddContextMenuNewableObjs(addMenu, designableItem.Definition as INavPaneDesignableObjectDefinitionWithNewableSubObjects, false);
					}
					designableItem.Definition.AddContextMenuCommands(Cms, customGroup);

					// hide cut & copy if the underlying definition/container doesn't allow editing
					IProvideDesignableObjectListContainers provider = null;
					// Cut and copy are offered only when the object sits in a list owned by a
					// container that recognizes it, so it can be taken out and put back in a list.
					if (null != designableItem.Parent && null != designableItem.Parent.Parent)
					{
						provider = designableItem.Parent.Parent as IProvideDesignableObjectListContainers;
					}
					if (null != provider && null != provider.GetObjectListForContainer(designableItem))
					{
						editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Cut], SitePosition.After(), SiteSeparator.None);
						editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Copy], SitePosition.After(), SiteSeparator.None);
						editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Rename], SitePosition.After(), SiteSeparator.After);
						deleteGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Delete], SitePosition.After(), SiteSeparator.After);
					}

					if (designableItem.Definition is INavPaneDesignableObjectDefinition)
					{
						INavPaneDesignableObjectDefinitionWithNewableSubObjects naviPaneObj = designableItem.Definition as INavPaneDesignableObjectDefinitionWithNewableSubObjects;
						if (null != naviPaneObj && null != naviPaneObj.NewableSubDesignableObjectDefinitions && naviPaneObj.NewableSubDesignableObjectDefinitions.Count > 0)
						{
							// Paste goes after Copy when Copy is present, otherwise at the end of
							// the edit group.
							if (!editGroup.Items.Contains(Constants.Menus.Paste))
							{
								if (editGroup.Items.Contains(Constants.Menus.Copy))
								{
									editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Paste], SitePosition.After(Constants.Menus.Copy), SiteSeparator.None);
								}
								else
								{
									editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Paste], SitePosition.After(), SiteSeparator.None);
								}
							}
						}
					}

					root.Items.CreateMenuItem(Cms.Commands[Constants.Menus.ShowUsage], SitePosition.After(), SiteSeparator.Before);
					if (item.Tag is ICustomDataTypeDefinitionWarehouse)
					{
						root.Items.CreateMenuItem(Cms.Commands[Constants.Menus.RemoveUnusedDefinitions], SitePosition.After(), SiteSeparator.Before);
					}
				}
				if (null != list)
				{
					// Top-level lists have no parent object and get no New command, but they still
					// get Paste.
					if (null != list.Parent) // only add a new object if the list is a child of an actual object
					{
						IProvideDesignableObjectListContainers provider = list.Parent as IProvideDesignableObjectListContainers;
						IDesignableObjectListContainer container = provider.GetContainerForObjectList(list);
						// The command id is a fixed prefix plus the container definition's id, so
						// one New command per definition must already be registered.
						addGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.New_Prefix_With_New_Text + container.Definition.Id], SitePosition.After(), SiteSeparator.After);
					}
					editGroup.Items.CreateMenuItem(Cms.Commands[Constants.Menus.Paste], SitePosition.After(), SiteSeparator.None);
				}

				// An empty root is left unregistered so no blank menu appears.
				if (root.Items.Items.Count > 0)
				{
					//tell the framework about our new root
					e.ContextMenuId = Constants.Menus.Context;
				}
			}
		}

		private void CleanupContextMenu()
		{
			if (Cms.ContextMenus.SiteItems.Contains(Constants.Menus.Context))
			{
				Cms.ContextMenus.SiteItems.Remove(Constants.Menus.Context);
			}
		}

		private static void AddContextMenuNewableObjs(IMenuBarSiteItem addMenu, INavPaneDesignableObjectDefinitionWithNewableSubObjects navPaneObj, bool recurse)
		{
			if (null != navPaneObj)
			{
				foreach (INavPaneDesignableObjectDefinition innerItem in navPaneObj.NewableSubDesignableObjectDefinitions)
				{
					addMenu.Items.CreateMenuItem(Cms.Commands[Constants.Menus.New_Prefix_With_New_Text + innerItem.Id], SitePosition.After(), SiteSeparator.None);
					INavPaneDesignableObjectDefinitionWithNewableSubObjects innerNavPaneObj = innerItem as INavPaneDesignableObjectDefinitionWithNewableSubObjects;
					if (recurse && null != innerNavPaneObj)
					{
						AddContextMenuNewableObjs(addMenu, innerNavPaneObj, recurse);
					}
				}
			}
		}

		private void OnContextMenuClosed(object sender, EventArgs e)
		{
			CleanupContextMenu();

			// Closing the menu makes the active object follow the tree selection again. Only the
			// first pane that has a selected item is used.
			foreach (INavBarGroupPane pane in _group.Panes)
			{
				INavPaneTreeProvider treeProvider = pane.GetProvider<INavPaneTreeProvider>();
				if (null != treeProvider)
				{
					// change the active object to match the selected tree item
					INavTreeItem item = treeProvider.GetSelectedItem();
					if(null != item)
					{
						ChangeActiveObject(item);
						break;
					}
				}
			}
		}

		#endregion private methods

		#region IXmlSerializable members
		/// <summary>
		/// Not used by this implementation.
		/// </summary>
		/// <returns></returns>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads this object from an XML stream.
		/// </summary>
		/// <param name="reader">The XML reader to read this object from.</param>
		public void ReadXml(XmlReader reader)
		{
			// Reading and writing go through the same helper, so the element layout stays the same
			// both ways.
			DoXmlHelper.ReadXml(reader, this, null);
		}

		/// <summary>
		/// Writes this object to an XML stream.
		/// </summary>
		/// <param name="writer">An XML writer to write this object to.</param>
		public void WriteXml(XmlWriter writer)
		{
			DoXmlHelper.WriteXml(writer, this, true, string.Empty, null);
		}
		#endregion

		internal void PromptToOpen(IRevisionedDesignableObjectDefinition definition)
		{
			OpenPrompt prompt = new OpenPrompt(definition);
			if (prompt.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.OK)
			{
				try
				{
					using (new ApplicationWaitCursor())
					{
						// When exactly one member was picked it is passed as the second argument;
						// with several or none, null is passed.
						Add(prompt.NewWorkspaceMembers, prompt.NewWorkspaceMembers.Count == 1 ? prompt.NewWorkspaceMembers[0] : null);
					}
				}
				catch (Exception ex)
				{
					TraceTopics.Workspace.exception(ex);
					// The exception is logged and then rethrown with its original stack, so
					// callers still see the failure.
					throw;
				}
			}
			prompt.Dispose();
		}
	}
}
