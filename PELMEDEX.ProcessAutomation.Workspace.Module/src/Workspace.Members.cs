using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Navigation.Events;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace.Properties;
using PELMEDEX.WeakEvents;

using Image = System.Drawing.Image;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// The workspace's state (active and open object, loading), the version control and
    /// export/import operations of its members, and the explorer tree that shows them.
    /// </summary>
    public sealed partial class Workspace
    {
        #region Active Object

        /// <summary>
        /// Gets the member of the selected tree item or of the active designer.
        /// </summary>
        public IWorkspaceMember ActiveWorkspaceMember
        {
            get { return _activeWorkspaceMember; }
        }

        /// <summary>
        /// Gets the selected designable object; for a selected member, its loaded object.
        /// </summary>
        public IDesignableObject ActiveObject
        {
            get
            {
                // Read through the member, so the object a reload puts in place is the active one.
                var member = _internalActiveObject as IWorkspaceMember;
                return member != null ? member.RevisionedDesignableObject : _activeObject;
            }
        }

        /// <summary>
        /// Gets the selected object list (a list row of the tree), or null.
        /// </summary>
        public IDesignableObjectList ActiveList
        {
            get { return _activeObjectList; }
        }

        /// <summary>
        /// Makes the given tree item, member, designable object or object list the active one;
        /// null clears it.
        /// </summary>
        internal void ChangeActiveObject(object newActiveObject)
        {
            var navTreeItem = newActiveObject as INavTreeItem;
            object activeObject = navTreeItem != null ? navTreeItem.Tag : newActiveObject;

            var member = activeObject as IWorkspaceMember;
            var designableObject = activeObject as IDesignableObject;
            var list = activeObject as IDesignableObjectList;
            IRevisionedDesignableObject topParent = designableObject != null ? designableObject.TopParent : (list != null ? list.TopParent : null);

            _internalActiveObject = activeObject;
            _activeObject = designableObject;
            _activeObjectList = list;
            _activeWorkspaceMember = member ?? (topParent != null ? GetWorkspaceMemberById(topParent.Id) : null);

            UISyncContextResolver.Post(delegate { UpdateCommands(false); }, null);
        }

        /// <summary>
        /// Gets or sets the navigation item id of the object shown in the active designer; it is
        /// kept in the workspace layout and reopened by Load.
        /// </summary>
        public string OpenObjectId
        {
            get { return _openObjectId; }
            set { _openObjectId = value; }
        }

        /// <summary>
        /// Records the object shown in the active designer; null when none is shown.
        /// </summary>
        internal void SetOpenObject(object openObject)
        {
            _openObjectId = openObject == null ? null : GetNavItemIdFromObject(openObject);
        }

        #endregion

        #region Loading

        /// <summary>
        /// Gets whether the workspace has been loaded from the server.
        /// </summary>
        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        /// <summary>
        /// Reads the workspace layout saved on the server, loads its members into the explorer
        /// tree and reopens the object that was open.
        /// </summary>
        internal void Load()
        {
            using (TraceTopics.Workspace.scope("Workspace.Load"))
            {
                if (_isLoaded)
                {
                    return;
                }

                using (new WorkspaceTask("Workspace.Load"))
                {
                    // Suppresses the layout saves of AddMembers and RemoveMember until every
                    // member is in.
                    _isLoadingOrUnLoading = true;
                    try
                    {
                        var workspaceItem = Pas.ConfigWorkspace.GetWorkspaceItem();
                        if (workspaceItem != null && !string.IsNullOrEmpty(workspaceItem.XmlBlob))
                        {
                            TraceReaderWriterLock.TraceAcquireWriterLock(_memberLock, Timeout.Infinite, "Workspace.Load");
                            try
                            {
                                using (var reader = DoXmlHelper.GetXmlStringReader(workspaceItem.XmlBlob))
                                {
                                    reader.MoveToContent();
                                    ReadXml(reader);
                                }

                                // Flows deleted on the server since the last session are dropped.
                                foreach (WorkspaceMember member in InternalMembers.ToList())
                                {
                                    if (!member.FetchFlowItemIfNotDeleted())
                                    {
                                        InternalMembers.Remove(member);
                                        member.Dispose();
                                    }
                                }
                            }
                            finally
                            {
                                TraceReaderWriterLock.TraceReleaseWriterLock(_memberLock, "Workspace.Load");
                            }
                        }

                        if (InternalMembers.Count > 0)
                        {
                            AddMembers(new ReadOnlyCollection<IWorkspaceMember>(InternalMembers.ToList()));
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceTopics.Workspace.exception(ex);
                    }
                    finally
                    {
                        _isLoadingOrUnLoading = false;
                    }

                    _isLoaded = true;
                    Save();
                }

                UISyncContextResolver.Post(delegate
                {
                    UpdateCommands(false);

                    INavItem openItem = FindNavItemById(_openObjectId);
                    if (openItem != null)
                    {
                        var member = openItem.Tag as IWorkspaceMember;
                        var designableObject = member != null ? member.RevisionedDesignableObject : openItem.Tag as IDesignableObject;
                        if (designableObject != null)
                        {
                            Open(designableObject);
                        }
                    }
                }, null);
            }
        }

        #endregion

        #region Member Lookup

        /// <summary>
        /// Gets the member with the given id, or null.
        /// </summary>
        public IWorkspaceMember GetWorkspaceMemberById(string id)
        {
            return FindMember(member => member.Id == id);
        }

        /// <summary>
        /// Gets the member whose loaded object has the given id, or null.
        /// </summary>
        public IWorkspaceMember GetWorkspaceMemberByRevisionedDesignableObjectId(string id)
        {
            return FindMember(member => member.RevisionedDesignableObject != null && member.RevisionedDesignableObject.Id == id);
        }

        private IWorkspaceMember FindMember(Func<IWorkspaceMember, bool> predicate)
        {
            TraceReaderWriterLock.TraceAcquireReaderLock(_memberLock, Timeout.Infinite, "Workspace.FindMember");
            try
            {
                return _members.FirstOrDefault(predicate);
            }
            finally
            {
                TraceReaderWriterLock.TraceReleaseReaderLock(_memberLock, "Workspace.FindMember");
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// Saves the member to the server (or to the local copy while disconnected). A member
        /// that is not checked out has nothing to save and counts as saved.
        /// </summary>
        private bool InternalSave(IWorkspaceMember member)
        {
            GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

            if (!member.IsCheckedOut)
            {
                return true;
            }

            TraceTopics.Workspace.status("Saving member={}", member);
            return ((WorkspaceMember)member).Save();
        }

        /// <summary>
        /// Saves every loaded, checked-out member.
        /// </summary>
        /// <param name="reason">Why the save is made; only a save the user asked for shows an error box.</param>
        public SaveAllResult SaveAll(SaveAllReason reason)
        {
            using (TraceTopics.Workspace.scope("Workspace.SaveAll"))
            {
                TraceTopics.Workspace.status("Saving all members, reason={}, previous reason={}", reason, _lastSaveAllReason);
                _lastSaveAllReason = reason;

                if (IsBusy)
                {
                    return SaveAllResult.Cancelled;
                }

                using (new WorkspaceTask("Workspace.SaveAll"))
                {
                    List<IWorkspaceMember> membersToSave;
                    TraceReaderWriterLock.TraceAcquireReaderLock(_memberLock, Timeout.Infinite, "Workspace.SaveAll");
                    try
                    {
                        membersToSave = _members.Where(member => member.IsCheckedOut && member.IsLoaded).ToList();
                    }
                    finally
                    {
                        TraceReaderWriterLock.TraceReleaseReaderLock(_memberLock, "Workspace.SaveAll");
                    }

                    if (membersToSave.Count == 0)
                    {
                        return SaveAllResult.Success;
                    }

                    StatusMessageHelper.ShowSimpleMessage(Resources.StatusBar_Items_Saving, Cms.Commands[Constants.Menus.SaveAll].Icon);

                    bool failed = false;
                    foreach (var member in membersToSave)
                    {
                        try
                        {
                            if (!InternalSave(member))
                            {
                                TraceTopics.Workspace.error("Failed to save member={}", member);
                                failed = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                            failed = true;
                        }
                    }

                    if (!failed)
                    {
                        StatusMessageHelper.ShowSimpleMessage(Resources.StatusBar_Items_Saved, Cms.Commands[Constants.Menus.SaveAll].Icon);
                        return SaveAllResult.Success;
                    }

                    StatusMessageHelper.ShowSimpleMessage(Resources.StatusBar_Items_Saving_Failed, Cms.Commands[Constants.Menus.SaveAll].Icon);
                    if (reason == SaveAllReason.UserRequested)
                    {
                        MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Save_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                    }
                    return SaveAllResult.Failure;
                }
            }
        }

        /// <summary>
        /// Saves all members once the application has been idle for the idle time; once only
        /// until the user is active again.
        /// </summary>
        private void ApplicationIdleIdleAsync(object sender, EventArgs e)
        {
            if (_idleSaved || !IsLoaded)
            {
                return;
            }

            try
            {
                // A busy workspace cancels the save, which is then tried at the next idle report.
                _idleSaved = SaveAll(SaveAllReason.Idle) != SaveAllResult.Cancelled;
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
            }
        }

        private void ApplicationIdleActivity(object sender, EventArgs e)
        {
            _idleSaved = false;
        }

        #endregion

        #region Version Control

        /// <summary>
        /// Checks the member out; a lock held by another user is broken if the user agrees.
        /// </summary>
        public void CheckOut(IWorkspaceMember member)
        {
            using (TraceTopics.Workspace.scope("Workspace.CheckOut"))
            {
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                if (IsBusy)
                {
                    return;
                }

                AsyncTaskHelper.StartTask
                (
                    delegate
                    {
                        using (WorkspaceTask task = new WorkspaceTask("Workspace.CheckOut"))
                        {
                            try
                            {
                                bool breakLock = false;
                                if (member.IsLockedByOther)
                                {
                                    if (MessageBoxHelper.SafeShowQuestionMessageBox(string.Format(Resources.Error_Flow_Locked_Break, member.Name, member.LockedUserId), ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.No)
                                    {
                                        return;
                                    }
                                    breakLock = true;
                                }

                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Checking_Out, member.Name), Cms.Commands[Constants.Menus.CheckOut].Icon);

                                var workspaceMember = (WorkspaceMember)member;
                                // A check out onto a new working version drops the loaded object,
                                // which is then loaded again at that version.
                                if (workspaceMember.CheckOut(breakLock) && (member.IsLoaded || ChangeMemberToVersion(workspaceMember, workspaceMember.Version)))
                                {
                                    StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Checked_Out, member.Name), Cms.Commands[Constants.Menus.CheckOut].Icon);
                                }
                                else
                                {
                                    ReportVersionControlFailure(member, Resources.StatusBar_Item_Checking_Out_Failed, Resources.Error_CheckOut_Failed, Constants.Menus.CheckOut);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                                ReportVersionControlFailure(member, Resources.StatusBar_Item_Checking_Out_Failed, Resources.Error_CheckOut_Failed, Constants.Menus.CheckOut);
                            }
                        }
                    },
                    null
                );
            }
        }

        /// <summary>
        /// Saves and checks in a checked-out member.
        /// </summary>
        public void CheckIn(IWorkspaceMember member)
        {
            using (TraceTopics.Workspace.scope("Workspace.CheckIn"))
            {
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                if (IsBusy)
                {
                    return;
                }

                AsyncTaskHelper.StartTask
                (
                    delegate
                    {
                        using (WorkspaceTask task = new WorkspaceTask("Workspace.CheckIn"))
                        {
                            try
                            {
                                if (!member.IsCheckedOut)
                                {
                                    return;
                                }

                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Checking_In, member.Name), Cms.Commands[Constants.Menus.CheckIn].Icon);

                                if (((WorkspaceMember)member).CheckIn())
                                {
                                    StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Checked_In, member.Name), Cms.Commands[Constants.Menus.CheckIn].Icon);
                                }
                                else
                                {
                                    ReportVersionControlFailure(member, Resources.StatusBar_Item_Checking_In_Failed, Resources.Error_CheckIn_Failed, Constants.Menus.CheckIn);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                                ReportVersionControlFailure(member, Resources.StatusBar_Item_Checking_In_Failed, Resources.Error_CheckIn_Failed, Constants.Menus.CheckIn);
                            }
                        }
                    },
                    null
                );
            }
        }

        /// <summary>
        /// Moves the member to its latest version and loads that version.
        /// </summary>
        public void GetLatestVersion(IWorkspaceMember member)
        {
            using (TraceTopics.Workspace.scope("Workspace.GetLatestVersion"))
            {
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                if (IsBusy)
                {
                    return;
                }

                AsyncTaskHelper.StartTask
                (
                    delegate
                    {
                        using (WorkspaceTask task = new WorkspaceTask("Workspace.GetLatestVersion"))
                        {
                            try
                            {
                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Getting_Latest_Version, member.Name), Cms.Commands[Constants.Menus.GetLatestVersion].Icon);

                                var workspaceMember = (WorkspaceMember)member;
                                // Switching the version drops the loaded object; the new version is
                                // loaded here.
                                if (workspaceMember.GetLatestVersion() && (member.IsLoaded || ChangeMemberToVersion(workspaceMember, workspaceMember.Version)))
                                {
                                    StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_GetLatestVersion, member.Name, member.Version), Cms.Commands[Constants.Menus.GetLatestVersion].Icon);
                                }
                                else
                                {
                                    ReportVersionControlFailure(member, Resources.StatusBar_Item_Getting_Latest_Version_Failed, Resources.Error_GetLatestVersion_Failed, Constants.Menus.GetLatestVersion);
                                }
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                                ReportVersionControlFailure(member, Resources.StatusBar_Item_Getting_Latest_Version_Failed, Resources.Error_GetLatestVersion_Failed, Constants.Menus.GetLatestVersion);
                            }
                        }
                    },
                    null
                );
            }
        }

        /// <summary>
        /// Shows a failed version-control step of the member in the status bar and its error box.
        /// </summary>
        private static void ReportVersionControlFailure(IWorkspaceMember member, string failedFormat, string error, string commandId)
        {
            StatusMessageHelper.ShowSimpleMessage(string.Format(failedFormat, member.Name), Cms.Commands[commandId].Icon);
            MessageBoxHelper.SafeShowErrorMessageBox(error, ProcessAutomationEnvironment.NativeParentWindow);
        }

        /// <summary>
        /// Raised when another user took the lock of a member this user had checked out, so its
        /// working version is gone: tells the user and moves the member to the version the
        /// server still offers to others.
        /// </summary>
        private void MemberUnlockedByOther(object sender, EventArgs e)
        {
            var member = sender as WorkspaceMember;
            if (member == null)
            {
                return;
            }

            TraceTopics.Workspace.warning("Another user has taken the lock of member={}", member);

            // The change that released this user's lock names the user who made it; the new lock
            // may follow in a later change.
            string otherUser = member.HeadRevisionFlowItem.LastChangedUser;

            // Raised while the member holds its own lock, so the reload runs on a task of its own.
            AsyncTaskHelper.StartTask
            (
                delegate
                {
                    using (WorkspaceTask task = new WorkspaceTask("Workspace.MemberUnlockedByOther"))
                    {
                        try
                        {
                            MessageBoxHelper.SafeShowInfoMessageBox(string.Format(Resources.Error_Flow_Locked, member.Name, otherUser), ProcessAutomationEnvironment.NativeParentWindow);

                            // The other user's saved version is not open to this user.
                            Version version = member.CheckedInVersion ?? member.PublishedVersion;
                            if (version != null && !ChangeMemberToVersion(member, version))
                            {
                                TraceTopics.Workspace.error("Unable to move member={} to version {}", member, version);
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceTopics.Workspace.exception(ex);
                        }
                    }
                },
                null
            );
        }

        #endregion

        #region Export and Import

        /// <summary>
        /// Exports the member to a package file the user chooses.
        /// </summary>
        public void Export(IWorkspaceMember member)
        {
            using (TraceTopics.Workspace.scope("Workspace.Export"))
            {
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                if (IsBusy)
                {
                    return;
                }

                string fileName = PromptForExportFile(Resources.Export_Import_Filter,
                    ExportImport.GetDefaultNameForExport(member.Name, member.Version, GetFilterExtension(Resources.Export_Import_Filter), true));
                if (fileName == null)
                {
                    return;
                }

                AsyncTaskHelper.StartTask
                (
                    delegate
                    {
                        using (WorkspaceTask task = new WorkspaceTask("Workspace.Export"))
                        {
                            try
                            {
                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Exporting, member.Name), Cms.Commands[Constants.Menus.Export].Icon);

                                // A checked-out member may hold changes the server does not have
                                // yet, so its loaded object is exported.
                                if (member.IsCheckedOut && member.IsLoaded)
                                {
                                    ExportImport.ExportFlowFromVersionedObject(member.RevisionedDesignableObject, fileName, ExportType.Full);
                                }
                                else
                                {
                                    ExportImport.ExportFlowFromServer(new VersionKey(member.Category, member.Id, member.Version), ExportType.Full, fileName);
                                }

                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Exported, member.Name, fileName), Cms.Commands[Constants.Menus.Export].Icon);
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Exporting_Failed, member.Name), Cms.Commands[Constants.Menus.Export].Icon);
                                MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Export_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                            }
                        }
                    },
                    null
                );
            }
        }

        /// <summary>
        /// Exports a copy of the loaded member as a template package, with the name,
        /// description, image and licence the user enters in the export template form.
        /// </summary>
        public void ExportTemplate(IWorkspaceMember member)
        {
            using (TraceTopics.Workspace.scope("Workspace.ExportTemplate"))
            {
                GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

                if (IsBusy || !member.IsLoaded)
                {
                    return;
                }

                string name;
                string description;
                string license;
                Image image;
                using (var form = new ExportTemplateForm(member))
                {
                    if (form.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow) != DialogResult.OK)
                    {
                        return;
                    }

                    name = form.TemplateName.Trim();
                    description = form.TemplateDescription.Trim();
                    license = form.TemplateLicense;
                    // The form disposes its own image.
                    image = (Image)form.TemplateImage.Clone();
                }

                string fileName = PromptForExportFile(Resources.Export_Import_Template_Filter,
                    ExportImport.GetDefaultNameForExport(name, member.Version, GetFilterExtension(Resources.Export_Import_Template_Filter), false));
                if (fileName == null)
                {
                    image.Dispose();
                    return;
                }

                AsyncTaskHelper.StartTask
                (
                    delegate
                    {
                        using (WorkspaceTask task = new WorkspaceTask("Workspace.ExportTemplate"))
                        using (image)
                        {
                            try
                            {
                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Template_Exporting, member.Name), Cms.Commands[Constants.Menus.Export_Template].Icon);

                                // The template is written under the template category, which is what the
                                // new-flow dialog imports templates from.
                                IRevisionedDesignableObject source = member.RevisionedDesignableObject;
                                byte[] templateXml = CreateTemplateXml(source, name, description, license);
                                using (var template = LoadRevisionedObjectFromMemoryStream(source.Definition.TemplateCategory, new MemoryStream(templateXml)))
                                {
                                    if (template == null)
                                    {
                                        throw new InvalidOperationException("No template definition could read the template.");
                                    }

                                    template.CustomImage = image;
                                    ExportImport.ExportFlowFromVersionedObject(template, fileName, ExportType.Full);
                                }

                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Template_Exported, member.Name, fileName), Cms.Commands[Constants.Menus.Export_Template].Icon);
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                                StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Template_Exporting_Failed, member.Name), Cms.Commands[Constants.Menus.Export_Template].Icon);
                                MessageBoxHelper.SafeShowErrorMessageBox(Resources.Error_Export_Template_Failed, ProcessAutomationEnvironment.NativeParentWindow);
                            }
                        }
                    },
                    null
                );
            }
        }

        /// <summary>
        /// The template's XML: its own id, name, description, revision and required licence, and
        /// the flow inside a RevisionedTemplateObject element, where the new-flow dialog reads it.
        /// </summary>
        private static byte[] CreateTemplateXml(IRevisionedDesignableObject flow, string name, string description, string license)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                using (var flowReader = DoXmlHelper.GetXmlTextReader(new MemoryStream(DoXmlHelper.Serialize(flow))))
                {
                    writer.WriteStartElement("RevisionedTemplate", DoXmlHelper.DefaultNamespace);
                    writer.WriteAttributeString("id", Guid.NewGuid().ToString());
                    writer.WriteAttributeString("name", name);
                    writer.WriteAttributeString("description", description);
                    writer.WriteAttributeString("revision", RevisionedDesignableObject.Versions.GetRevisionForNewFlow().ToString());
                    writer.WriteStartElement("ICRequirements", DoXmlHelper.DefaultNamespace);
                    writer.WriteAttributeString("requiredLicense", license ?? string.Empty);
                    writer.WriteEndElement();
                    writer.WriteStartElement("RevisionedTemplateObject", DoXmlHelper.DefaultNamespace);
                    flowReader.MoveToContent();
                    writer.WriteNode(flowReader, true);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Imports the flows of a package file the user chooses and adds them to the workspace.
        /// </summary>
        public void Import()
        {
            using (TraceTopics.Workspace.scope("Workspace.Import"))
            {
                if (IsBusy)
                {
                    return;
                }

                string fileName;
                using (var dialog = new OpenFileDialog())
                {
                    dialog.CheckFileExists = true;
                    dialog.Title = Resources.Import_Title;
                    dialog.Filter = Resources.Export_Import_Filter;
                    if (dialog.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow) != DialogResult.OK)
                    {
                        return;
                    }
                    fileName = dialog.FileName;
                }

                ExportManifest manifest = null;
                try
                {
                    manifest = ExportImport.ExtractManifest(fileName, ExportType.Full);
                    if (manifest.Category == FlowItemCategory.Template)
                    {
                        manifest.Dispose();
                        MessageBoxHelper.SafeShowErrorMessageBox(string.Format(Resources.Workspace_Error_Import_Template_As_Export, fileName), ProcessAutomationEnvironment.NativeParentWindow);
                        return;
                    }

                    // Runs here on the UI thread because a name clash is answered in a dialog.
                    bool replace;
                    string noReplaceName;
                    if (!ExportImport.PreImportFile(fileName, true, manifest, out replace, out noReplaceName))
                    {
                        manifest.Dispose();
                        return;
                    }

                    List<IWorkspaceMember> importedMembers = null;
                    AsyncTaskHelper.StartTask
                    (
                        delegate
                        {
                            using (WorkspaceTask task = new WorkspaceTask("Workspace.Import"))
                            using (manifest)
                            {
                                try
                                {
                                    StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Importing, Path.GetFileName(fileName)), Cms.Commands[Constants.Menus.Import].Icon);

                                    List<IWorkspaceMember> members;
                                    ExportImport.ImportFile(fileName, manifest, replace, noReplaceName, out members);

                                    // The imported content is only in memory so far.
                                    foreach (var member in members)
                                    {
                                        if (!InternalSave(member))
                                        {
                                            throw new InvalidOperationException(string.Format("Unable to save the imported member {0}", member));
                                        }
                                    }

                                    AddMembers(new ReadOnlyCollection<IWorkspaceMember>(members));
                                    importedMembers = members;

                                    StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Imported, Path.GetFileName(fileName)), Cms.Commands[Constants.Menus.Import].Icon);
                                }
                                catch (Exception ex)
                                {
                                    ShowImportFailed(fileName, ex);
                                }
                            }
                        },
                        delegate
                        {
                            if (importedMembers != null && importedMembers.Count == 1 && importedMembers[0].RevisionedDesignableObject != null)
                            {
                                Open(importedMembers[0].RevisionedDesignableObject);
                            }
                        }
                    );
                }
                catch (Exception ex)
                {
                    if (manifest != null)
                    {
                        manifest.Dispose();
                    }
                    ShowImportFailed(fileName, ex);
                }
            }
        }

        private static void ShowImportFailed(string fileName, Exception ex)
        {
            TraceTopics.Workspace.exception(ex);
            StatusMessageHelper.ShowSimpleMessage(string.Format(Resources.StatusBar_Item_Importing_Failed, Path.GetFileName(fileName)), Cms.Commands[Constants.Menus.Import].Icon);

            string message;
            if (ex is LicenseUnavailableException)
            {
                message = string.Format(Resources.Import_License_Check_Failed, ex.Message);
            }
            else
            {
                Exception userFriendlyException = Pas.FindFirstUserFriendlyExceptionInInnerExceptionPath(ex);
                message = userFriendlyException != null
                    ? string.Format(Resources.Error_Import_Failed_User_Friendly_Exception, userFriendlyException.Message)
                    : Resources.Error_Import_Failed;
            }
            MessageBoxHelper.SafeShowErrorMessageBox(message, ProcessAutomationEnvironment.NativeParentWindow);
        }

        /// <summary>
        /// Builds the message for a user-friendly exception raised while a template package was
        /// read or imported (the new-flow dialog reads templates as <see cref="ExportType.Full"/>).
        /// </summary>
        internal static string CreateLoadMessageErrorLine(ExportType exportType, Exception ex)
        {
            TraceTopics.Workspace.status("Template failure on a package of type {}: {}", exportType, ex.Message);
            return string.Format(Resources.Error_Import_Template_Failed_User_Friendly_Exception, ex.Message);
        }

        /// <summary>
        /// Asks for the file to export to; null when the user cancels.
        /// </summary>
        private static string PromptForExportFile(string filter, string defaultFileName)
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.AddExtension = true;
                dialog.OverwritePrompt = true;
                dialog.Title = Resources.Export_Title;
                dialog.Filter = filter;
                dialog.DefaultExt = GetFilterExtension(filter);
                dialog.FileName = defaultFileName;
                return dialog.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Gets the extension, without its dot, of the first pattern of a file dialog filter
        /// ("Packages (*.ext)|*.ext|..." gives "ext").
        /// </summary>
        private static string GetFilterExtension(string filter)
        {
            string[] parts = filter.Split('|');
            return parts.Length > 1 ? Path.GetExtension(parts[1].Split(';')[0].Trim()).TrimStart('.') : string.Empty;
        }

        #endregion

        #region Navigation Tree

        /// <summary>
        /// Adds the member, and the newable sub-object lists of its loaded object, to the tree
        /// pane of its definition. Returns null when the member cannot be shown.
        /// </summary>
        internal INavTreeItem AddRevisionedDesignableObjectToNavTree(IWorkspaceMember member)
        {
            GuardTrace.ArgumentNotNull(member, "member", TraceTopics.Workspace);

            INavTreeItem memberItem = null;
            UISyncContextResolver.Send(delegate
            {
                using (TraceTopics.Workspace.scope("Workspace.AddRevisionedDesignableObjectToNavTree"))
                {
                    try
                    {
                        IRevisionedDesignableObjectDefinition definition = Pas.DesignableObjectService.GetRevisionedDefinitionByFlowItemCategory(member.Category);
                        if (_group == null || definition == null)
                        {
                            TraceTopics.Workspace.error("No navigation group or no definition to show member={}", member);
                            return;
                        }

                        var workspaceMember = (WorkspaceMember)member;
                        INavTreeItemCollection items = GetOrAddPane(definition).GetProvider<INavPaneTreeProvider>().Items;
                        INavTreeItem item = items.AddNew(member, member.Id, member.Name, workspaceMember.Tooltip, workspaceMember.Icon);
                        items.Sort(new DesignableObjectComparer());

                        if (!PropertyChangedWeakEventManager.IsListening(workspaceMember, this))
                        {
                            PropertyChangedWeakEventManager.AddListener(workspaceMember, this);
                        }
                        member.OnOtherUserUnlocked -= MemberUnlockedByOther;
                        member.OnOtherUserUnlocked += MemberUnlockedByOther;

                        IRevisionedDesignableObject revisionedDesignableObject = member.RevisionedDesignableObject;
                        if (revisionedDesignableObject != null)
                        {
                            AddNewableSubObjectsToNavTree(item.Items, revisionedDesignableObject.Definition, revisionedDesignableObject, revisionedDesignableObject);
                        }

                        item.Expanded = member.IsExpanded;
                        memberItem = item;
                    }
                    catch (Exception ex)
                    {
                        // The caller removes the member, and with it anything added so far.
                        TraceTopics.Workspace.exception(ex);
                    }
                }
            }, null);
            return memberItem;
        }

        /// <summary>
        /// Adds a list row for each newable sub-object list of the container, with a row for each
        /// object in it, and watches the lists and objects (StopWatchingNewableSubObjsContainerLists
        /// and UnwatchNavItem undo this).
        /// </summary>
        private void AddNewableSubObjectsToNavTree(INavTreeItemCollection items, INavPaneDesignableObjectDefinitionWithNewableSubObjects definition, IProvideDesignableObjectListContainers container, IRevisionedDesignableObject topParent)
        {
            if (definition == null || container == null || definition.NewableSubDesignableObjectDefinitions == null)
            {
                return;
            }

            foreach (var subDefinition in definition.NewableSubDesignableObjectDefinitions)
            {
                IDesignableObjectList subList = container.GetObjectListForContainer(subDefinition);
                if (subList == null)
                {
                    continue;
                }

                INavTreeItem listItem = items.AddNew(subList, GetNavItemIdFromObjectWithTopParent(subList, topParent), subDefinition.DisplayTypeName, null, subDefinition.ImageContainer.Icon);
                ListChangedWeakEventManager.AddListener(subList, this);

                foreach (IDesignableObject designableObject in subList)
                {
                    AddDesignableObjectToNavTree(listItem.Items, designableObject, topParent);
                }
                listItem.Items.Sort(new DesignableObjectComparer());
            }
        }

        private void AddDesignableObjectToNavTree(INavTreeItemCollection items, IDesignableObject designableObject, IRevisionedDesignableObject topParent)
        {
            INavTreeItem item = items.AddNew(designableObject, GetNavItemIdFromObjectWithTopParent(designableObject, topParent), designableObject.Name, null, designableObject.Definition.ImageContainer.Icon);
            PropertyChangedWeakEventManager.AddListener(designableObject, this);

            AddNewableSubObjectsToNavTree(item.Items, designableObject.Definition as INavPaneDesignableObjectDefinitionWithNewableSubObjects, designableObject as IProvideDesignableObjectListContainers, topParent);
        }

        /// <summary>
        /// Gets the tree pane of the definition, creating and watching it on first use
        /// (RemoveMember drops it again with its last item).
        /// </summary>
        private INavBarGroupPane GetOrAddPane(IRevisionedDesignableObjectDefinition definition)
        {
            INavBarGroupPane pane = _group.Panes.FirstOrDefault(p => p.Id == definition.Id);
            if (pane == null)
            {
                pane = _group.AddNew(definition, definition.Id, definition.DisplayTypeName, definition.DisplayTypeDescription, definition.ImageContainer.Icon);

                INavPaneTreeProvider provider = pane.GetProvider<INavPaneTreeProvider>();
                provider.ItemDoubleClicked += OnItemDoubleClicked;
                provider.ContextMenuOpen += OnContextMenuOpen;
                provider.ContextMenuClosed += OnContextMenuClosed;
                provider.SelectedItemChanged += OnNavTreeSelectionChanged;
                provider.Renaming += OnNavTreeItemRenaming;
            }
            return pane;
        }

        private void StopWatchingPane(INavBarGroupPane pane)
        {
            INavPaneTreeProvider provider = pane.GetProvider<INavPaneTreeProvider>();
            if (provider != null)
            {
                provider.ItemDoubleClicked -= OnItemDoubleClicked;
                provider.ContextMenuOpen -= OnContextMenuOpen;
                provider.ContextMenuClosed -= OnContextMenuClosed;
                provider.SelectedItemChanged -= OnNavTreeSelectionChanged;
                provider.Renaming -= OnNavTreeItemRenaming;
            }
        }

        /// <summary>
        /// Removes the row of the object, and the rows below it, from the tree.
        /// </summary>
        private void RemoveDesignableObjectFromNavTree(IDesignableObject designableObject, IRevisionedDesignableObject topParent)
        {
            UISyncContextResolver.Send(delegate
            {
                var navTreeItem = FindNavItemById(GetNavItemIdFromObjectWithTopParent(designableObject, topParent)) as INavTreeItem;
                if (navTreeItem != null)
                {
                    DetachNavItem(navTreeItem);
                }
            }, null);
        }

        private INavItem FindNavItemById(string id)
        {
            return (_group == null || string.IsNullOrEmpty(id)) ? null : _group.FindNavItem(id);
        }

        private INavTreeItem FindNavItemByTag(object tag)
        {
            if (_group == null || tag == null)
            {
                return null;
            }

            foreach (INavBarGroupPane pane in _group.Panes)
            {
                INavPaneTreeProvider provider = pane.GetProvider<INavPaneTreeProvider>();
                INavTreeItem item = provider != null ? FindNavItemInNavItemsCollection(tag, provider.Items) : null;
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        private static void SortSiblings(INavTreeItem navTreeItem)
        {
            INavTreeItemCollection siblings = navTreeItem.Parent != null ? navTreeItem.Parent.Items : navTreeItem.Pane.GetProvider<INavPaneTreeProvider>().Items;
            siblings.Sort(new DesignableObjectComparer());
        }

        private void OnNavTreeSelectionChanged(object sender, EventArgs e)
        {
            var provider = sender as INavPaneTreeProvider;
            if (provider != null)
            {
                ChangeActiveObject(provider.GetSelectedItem());
            }
        }

        /// <summary>
        /// Ends the in-place rename of a row (the Rename command): a valid name goes to the
        /// member or object; an invalid one is refused with its message.
        /// </summary>
        private void OnNavTreeItemRenaming(object sender, NavItemRenameEventArgs<INavTreeItem> e)
        {
            var member = e.Data.Tag as IWorkspaceMember;
            var designableObject = e.Data.Tag as IDesignableObject;

            NameValidationError error = NameValidationError.None;
            string errorMessage = null;
            if (member != null)
            {
                IRevisionedDesignableObjectDefinition definition = Pas.DesignableObjectService.GetRevisionedDefinitionByFlowItemCategory(member.Category);
                if (e.NewTitle != member.Name && definition != null)
                {
                    definition.IsValidName(e.NewTitle, out error, out errorMessage);
                }
            }
            else if (designableObject != null && designableObject.Parent != null && e.NewTitle != designableObject.Name)
            {
                designableObject.Parent.IsValidName(e.NewTitle, out error, out errorMessage);
            }

            if (error != NameValidationError.None || (member == null && designableObject == null))
            {
                e.Cancel = true;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    MessageBoxHelper.SafeShowErrorMessageBox(errorMessage, ProcessAutomationEnvironment.NativeParentWindow);
                }
                return;
            }

            if (member != null)
            {
                member.Name = e.NewTitle;
            }
            else
            {
                designableObject.Name = e.NewTitle;
            }
        }

        /// <summary>
        /// Brings the rows under a watched list in line with the list's objects.
        /// </summary>
        private void containerList_ListChanged(IDesignableObjectList list, DesignableObjectListChangedEventArgs e)
        {
            if (list == null)
            {
                return;
            }

            // Synchronous, so a row for a new object is there for the caller to select.
            UISyncContextResolver.Send(delegate
            {
                var listItem = FindNavItemById(GetNavItemIdFromObject(list)) as INavTreeItem;
                if (listItem == null)
                {
                    return;
                }

                foreach (INavTreeItem child in listItem.Items.Items.ToList())
                {
                    var designableObject = child.Tag as IDesignableObject;
                    if (designableObject == null || !list.Contains(designableObject))
                    {
                        DetachNavItem(child);
                    }
                }

                foreach (IDesignableObject designableObject in list)
                {
                    if (!listItem.Items.Items.Any(child => child.Tag == designableObject))
                    {
                        AddDesignableObjectToNavTree(listItem.Items, designableObject, list.TopParent);
                    }
                }
                listItem.Items.Sort(new DesignableObjectComparer());
            }, null);
        }

        /// <summary>
        /// Keeps the member's row (title, icon, tooltip) and, for the active member, the command
        /// states in line with the member.
        /// </summary>
        private void MemberPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var member = sender as WorkspaceMember;
            if (member == null || e == null)
            {
                return;
            }

            UISyncContextResolver.Post(delegate
            {
                var navTreeItem = FindNavItemById(member.Id) as INavTreeItem;
                if (navTreeItem != null)
                {
                    switch (e.PropertyName)
                    {
                        case WorkspaceMember.PropertyNames.Name:
                            navTreeItem.Title = member.Name;
                            SortSiblings(navTreeItem);
                            break;
                        case WorkspaceMember.PropertyNames.Icon:
                            navTreeItem.Icon = member.Icon;
                            break;
                        case WorkspaceMember.PropertyNames.Tooltip:
                            navTreeItem.Description = member.Tooltip;
                            break;
                    }
                }

                // Icon and Tooltip follow every other change, so they need no command update.
                if (member == ActiveWorkspaceMember && e.PropertyName != WorkspaceMember.PropertyNames.Icon && e.PropertyName != WorkspaceMember.PropertyNames.Tooltip)
                {
                    UpdateCommands(false);
                }
            }, null);
        }

        /// <summary>
        /// Retitles the row of a renamed designable object.
        /// </summary>
        private void DesignableObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var designableObject = sender as IDesignableObject;
            if (designableObject == null || e == null || e.PropertyName != "Name")
            {
                return;
            }

            UISyncContextResolver.Post(delegate
            {
                var navTreeItem = FindNavItemById(GetNavItemIdFromObject(designableObject)) as INavTreeItem;
                if (navTreeItem != null)
                {
                    navTreeItem.Title = designableObject.Name;
                }
            }, null);
        }

        #endregion
    }
}
