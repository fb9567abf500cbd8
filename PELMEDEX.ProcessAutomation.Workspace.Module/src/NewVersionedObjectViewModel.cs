/*
 * Drives the dialog that creates a new revisioned workspace object, either blank or from a
 * template, and that imports and deletes templates. The constructor builds the template list from
 * a fixed blank entry, the template builder's entries and the local flow cache. It then picks the
 * first selection from the user profile or a default. Choosing OK with a non-blank template runs
 * CreateWorker, which builds the new object into _template and closes the dialog. Importing a
 * template file runs ImportWorker, which imports and checks in the file and merges it into the
 * list; both workers set IsWorking, which disables OK, and poll CancellationPending between
 * stages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using PELMEDEX.Cafe.Interface.Application;
using PELMEDEX.Cafe.Interface.Persistence;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.Client.Resources;
using PELMEDEX.Cafe.Interface;
using PELMEDEX.IceLib;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using static PELMEDEX.ProcessAutomation.Core.ClipboardOperations;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Help;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ResourcesCommon;
using PELMEDEX.Windows.Controls;
using PELMEDEX.Windows.Controls.Dialog;
using PELMEDEX.Windows.Input;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    #region Public Classes

    /// <summary>
    /// View model for the dialog that allows a user to create a new workspace item.
    /// </summary>
    public class NewVersionedObjectViewModel : DialogWindowViewModelBase
    {
        #region Private Fields

        /// <summary>
        /// Id of the blank entry added in the constructor. OnOkButtonClick treats this Id, or an
        /// empty one, as creating from scratch instead of fetching a template, and it is the
        /// fallback selection when no default matches.
        /// </summary>
        private const string BLANK_FLOW_ID = "Default";
        private readonly IFlowCache _flowCache;
        private readonly ProcessAutomationService _pas;
        private readonly IPersistenceService _pms;
        /// <summary>
        /// Runs DoImportTemplate off the UI thread with the chosen file path as its argument;
        /// DoImportTemplate checks its CancellationPending flag between import stages.
        /// </summary>
        internal readonly BackgroundWorker ImportWorker;
        /// <summary>
        /// Runs DoCreateFromTemplate off the UI thread when OK is pressed with a real template
        /// selected; its CancellationPending flag is polled between the fetch, parse, id update and
        /// deserialize steps.
        /// </summary>
        internal readonly BackgroundWorker CreateWorker;
        private readonly IDesignableObjectList _parentList;
        /// <summary>
        /// Holds the object built by DoCreateFromTemplate and is exposed as ImportedTemplate; only
        /// that method assigns it, so the blank OK path does not set it.
        /// </summary>
        private IRevisionedDesignableObject _template;
        /// <summary>
        /// Backing collection for Templates. Entries are looked up by Id throughout, and
        /// AddUpdateFromFlowItems replaces an entry with the same Id by removing it before adding
        /// the new one.
        /// </summary>
        private ObservableCollection<ITemplate> _templateList;

        #endregion

        #region Constructor (s)

        /// <summary>
        /// Initializes a new instance of the <see cref="NewVersionedObjectViewModel"/> class.
        /// </summary>
        public NewVersionedObjectViewModel(IRevisionedDesignableObjectDefinition definition, IDesignableObjectList parentList)
        {
            _flowCache = ServicesManager.Get<IFlowCache>(true);
            _pas = ServicesManager.Get<ProcessAutomationService>(true);
            _pms = ServicesManager.Get<IPersistenceService>();

            // Both workers are created and wired before anything can trigger OK or import; each
            // do-work handler applies the UI culture to its thread before delegating.
            ImportWorker = new BackgroundWorker();
            CreateWorker = new BackgroundWorker();
            ImportWorker.DoWork += ImportWorkerDoWork;
            ImportWorker.WorkerSupportsCancellation = true;
            CreateWorker.DoWork += CreateWorkerDoWork;
            CreateWorker.WorkerSupportsCancellation = true;

            // The fields are set directly, so no validation runs yet; the real name goes through
            // the Name setter at the end of the constructor, after _parentList is available for
            // ValidateName.
            _name = String.Empty;
            _description = String.Empty;
            _parentList = parentList;

            DialogWindowButtons = DialogWindowButtons.OkCancel;
            HelpButtonIsVisible = true;

            DialogButtonCommands = new DialogButtonCommandCollection(new List<RelayUICommand>
                {
                    CreateOkCommand(this),
                    CreateCancelCommand(this)
                });

            // Definition must be set before the blank entry below, which reads its DisplayTypeName
            // and ImageContainer.
            Definition = definition;

            // The blank entry is added first and marked system and top-most; it is what the
            // selection falls back to when no other default matches.
            _templateList = new ObservableCollection<ITemplate>
                {
                    new Template
                        {
                            Id = BLANK_FLOW_ID,
                            Name = String.Format(Properties.Resources.Create_From_Blank_Template_Name, Definition.DisplayTypeName),
                            Description = String.Format(Properties.Resources.Create_From_Blank_Template_Description, definition.DisplayTypeName),
                            Image = Definition.ImageContainer,
                            IsSystem = true,
                            IsTopMost = true
                        }
                };

            var templateBuilder = ServicesManager.Get<ITemplateBuilder>(true);
            string defaultTemplateId;
            // The builder also reports its own default template Id through the out parameter,
            // which the profile value can override further down.
            var templates = templateBuilder.GetTemplatesForDefinition(definition, out defaultTemplateId);

            foreach (var template in templates)
            {
                _templateList.Add(template);
            }

            // Templates is only assigned when the default view is a ListCollectionView. The
            // CompareTemplates sort applies to that view, while _templateList itself keeps
            // insertion order.
            var collectionView = CollectionViewSource.GetDefaultView(_templateList);
            var lcv = collectionView as ListCollectionView;

            if (lcv != null)
            {
                lcv.CustomSort = new CompareTemplates();
                Templates = lcv;
            }
    
            // we need to merge the local flow items onto the returned list
            if (AreTemplatesSupported)
            {
                // Cache items in the definition's template category are merged after the builder's
                // entries, so a cached item with the same Id replaces the builder's version;
                // deleted items are filtered out first.
                var flowItemList = _flowCache.GetAllFlowItemsByCategory(definition.TemplateCategory);
                var undeletedFlowItems = from item in flowItemList where !item.IsDeleted select item;

                AddUpdateFromFlowItems(undeletedFlowItems);
            }
            else
            {
                TraceTopics.Workspace.warning("Templates aren't supported by the server, so this may be an old build.");
            }

            var profileDefaultTemplateId = default(string);
            // Default selection order is the Id stored in the user profile, then the builder's
            // default, then the blank entry. For example, an empty profile value and a null
            // builder default give "Default".
            _pms.GetProfileValue("ProcessAutomation.New", "DefaultTemplate", ref profileDefaultTemplateId);
            if (!String.IsNullOrEmpty(profileDefaultTemplateId))
            {
                defaultTemplateId = profileDefaultTemplateId;
            }
            else if (String.IsNullOrEmpty(defaultTemplateId))
            {
                // if the default template wasn't set, then use the blank one
                defaultTemplateId = BLANK_FLOW_ID;
            }

            // The chosen Id may not be in the list, such as a deleted template still stored in the
            // profile. It then falls back to the blank entry, which is still present because a
            // same-Id replacement keeps the Id "Default".
            var selected = _templateList.FirstOrDefault(t => t.Id == defaultTemplateId);

            if (selected == null)
            {
                selected = _templateList.First(t => t.Id == BLANK_FLOW_ID);
            }

            // Assigning SelectedTemplate also writes its Id back to the user profile, so opening
            // the dialog stores the chosen default again.
            SelectedTemplate = selected;
            // Setting Name runs ValidateName, so IsNameValid and NameError hold a result from the
            // start.
            Name = Definition.GenerateUniqueName(Definition.DisplayTypeName);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the owner window of the dialog.
        /// </summary>
        public Window Owner { get; set; }

        /// <summary>
        /// Gets the imported template.
        /// </summary>
        /// <value>
        /// The imported template.
        /// </value>
        public IRevisionedDesignableObject ImportedTemplate
        {
            get { return _template; }
        }

        /// <summary>
        /// Read from the flow cache. When false, the constructor skips merging cached items and
        /// DoImportTemplate returns without importing.
        /// </summary>
        public bool AreTemplatesSupported
        {
            get { return _flowCache.AreTemplatesSupported; }
        }
        #endregion

        #region Public Functions

        #region IDialogWindowViewModel Interface Implementation

        /// <summary>
        /// Determines whether [is help button enabled].
        /// </summary>
        /// <returns>
        ///     <c>true</c> if [is help button enabled]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsHelpButtonEnabled()
        {
            return true;
        }

        protected override bool IsOkButtonEnabled()
        {
            // OK needs no worker running, a name without error and a selection; the Name and
            // SelectedTemplate setters call InvalidateRequerySuggested so this is re-evaluated.
            return !IsWorking && IsNameValid && SelectedTemplate != null;
        }

        protected override void OnHelpButtonClick()
        {
            HelpUtilities.ShowTopic(typeof (HelpIds), (int) HelpIds.NewFlowDlg);
        }
        #endregion

        #endregion

        #region Private Functions

        /// <summary>
        /// Runs on a worker thread, so the UI culture is applied to that thread before the object
        /// is built.
        /// </summary>
        private void CreateWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            AsyncTaskHelper.SetThreadUiCulture(Thread.CurrentThread);
            DoCreateFromTemplate();
        }

        protected override void OnOkButtonClick()
        {
            // Validation is repeated on click, and an error stops here with a message box before
            // any worker starts.
            ValidateName();
            if (!String.IsNullOrEmpty(NameError))
            {
                MessageBoxHelper.SafeShowErrorMessageBox(NameError, Owner);
                return;
            }

            // Only a selection with a non-empty Id other than the blank one needs the background
            // create; the blank path finishes through the base OK handling.
            if (!String.IsNullOrEmpty(SelectedTemplate.Id) && SelectedTemplate.Id != BLANK_FLOW_ID)
            {
                CreateWorker.RunWorkerAsync();
            }
            else
            {
                base.OnOkButtonClick();
            }
        }

        /// <summary>
        /// Builds the new object in stages. The template's own CustomCreate runs first; if it
        /// declines, the published version of its flow item is fetched from the catalog and its
        /// template XML is deserialized. Any failure is logged and shown in a message box, and
        /// IsWorking is reset in finally.
        /// </summary>
        private void DoCreateFromTemplate()
        {
            IsWorking = true;
            ProgressLabel = String.Format(Properties.Resources.Template_Creating_Progress, Name);

            try
            {
                // Stays null when CustomCreate succeeds or the blob has no ICRequirements node,
                // and is copied onto the new object's ICRequirements either way.
                string requiredLicense = null;
                if (!SelectedTemplate.CustomCreate(out _template))
                {
                    var flowItem = _flowCache.GetFlowItemById(Definition.TemplateCategory, SelectedTemplate.Id);
                    if (flowItem != null)
                    {
                        var gvr = new GetVersionedFlowItemsRequest();
                        // The published version of the flow item is requested here, not the
                        // checked-in one used for images in AddUpdateFromFlowItems.
                        var versionKey = new VersionKey(Definition.TemplateCategory, flowItem.Id, flowItem.PublishedVersion);
                        gvr.Add(new VersionedFlowItemInfo(versionKey));
                        var rtn = _flowCache.FlowCatalog.GetVersionedFlowItems(gvr);

                        if (rtn != null)
                        {
                            var templateResult = rtn.GetResult(versionKey);
                            if (templateResult != null)
                            {
                                var templateXml = String.Empty;
                                // Only the configuration part of the export is extracted from the
                                // blob. A cancel requested by now returns before parsing, with
                                // IsWorking reset by finally and no message shown.
                                var data = ExportImport.ExtractExport(ExportType.ConfigOnly, templateResult.Item.Blob);

                                if (CreateWorker.CancellationPending)
                                {
                                    return;
                                }

                                using (var dataStream = new MemoryStream(data))
                                {
                                    using (var reader = DoXmlHelper.GetXmlTextReader(dataStream))
                                    {
                                        var doc = new XmlDocument();
                                        doc.Load(reader);

                                        // XPath prefixes need a namespace manager: ipa maps to
                                        // DoXmlHelper.DefaultNamespace, so the queries below match
                                        // elements in that namespace, and the root's own name is
                                        // spliced into the path so any root element works.
                                        var nsMgr = new XmlNamespaceManager(doc.NameTable);
                                        nsMgr.AddNamespace("ipa", DoXmlHelper.DefaultNamespace);
                                        nsMgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                                        var documentNode = doc.DocumentElement;
                                        if (documentNode != null)
                                        {
                                            var icRequirements = doc.SelectSingleNode("/ipa:" + documentNode.Name + "/ipa:ICRequirements", nsMgr);
                                            if (icRequirements != null &&
                                                icRequirements.Attributes != null)
                                            {
                                                requiredLicense = icRequirements.Attributes["requiredLicense"].Value;
                                            }

                                            // The template object must sit directly under the
                                            // root; its whole outer XML is kept as the source for
                                            // deserialization.
                                            var templateNode = doc.SelectSingleNode("/ipa:" + documentNode.Name + "/ipa:RevisionedTemplateObject", nsMgr);
                                            if (templateNode == null)
                                            {
                                                throw new InvalidOperationException("Unable to find template object inside raw template blob!");
                                            }

                                            templateXml = templateNode.OuterXml;
                                        }
                                    }
                                }

                                if (String.IsNullOrEmpty(templateXml))
                                {
                                    throw new InvalidOperationException("templateFlowXml was null when attempting to create the template!");
                                }

                                if (CreateWorker.CancellationPending)
                                {
                                    return;
                                }

                                byte[] cleanData;
                                // The template XML is re-encoded as UTF-8 and passed through
                                // ClipboardContentsCache.UpdateIds, and the returned bytes, not
                                // the original XML, are deserialized.
                                using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(templateXml)))
                                {
                                    cleanData = ClipboardContentsCache.UpdateIds(memoryStream);
                                }

                                if (CreateWorker.CancellationPending)
                                {
                                    return;
                                }

                                // Deserialized as the definition's SourceType with
                                // RevisionedTemplateObject as the element name; a result that is
                                // not an IRevisionedDesignableObject becomes null and fails the
                                // check below.
                                _template = DoXmlHelper.Deserialize(Definition.SourceType, cleanData, true, "RevisionedTemplateObject") as IRevisionedDesignableObject;
                            }
                            else
                            {
                                TraceTopics.Workspace.error("Results collection didn't contain the Id we were fetching.");
                                throw new InvalidOperationException("Results collection didn't contain the Id we were fetching.");
                            }
                        }
                        else
                        {
                            TraceTopics.Workspace.error("Results was null from GetVersionedFlowItems");
                            throw new InvalidOperationException("Results was null from GetVersionedFlowItems");
                        }
                    }
                    else
                    {
                        TraceTopics.Workspace.error("Unable to find the flow item for the selected template {}", SelectedTemplate.Id);
                        throw new InvalidOperationException("Unable to find the flow item for the selected template");
                    }
                }

                // Reached by both the CustomCreate path and the fetched path.
                if (_template != null)
                {
                    // A late cancel disposes the freshly built object instead of handing it back.
                    if (CreateWorker.CancellationPending)
                    {
                        _template.Dispose();
                        return;
                    }

                    // The new object is detached from any parent and given the dialog's name,
                    // description, license and a new revision before the dialog closes with OK.
                    _template.Parent = null;
                    _template.Name = Name;
                    _template.Description = Description;
                    _template.ICRequirements.RequiredLicense = requiredLicense;
                    _template.Revision = RevisionedDesignableObject.Versions.GetRevisionForNewFlow();

                    Close("OK");
                }
                else
                {
                    TraceTopics.Workspace.error("RevisionedDesignableObject was null from Deserialization.");
                    throw new InvalidOperationException("RevisionedDesignableObject was null from Deserialization.");
                }
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
                // The inner exception chain is searched for a user-facing exception; if one is
                // found its message is formatted through Workspace.CreateLoadMessageErrorLine,
                // otherwise a generic failure text is shown.
                var userFriendlyException = _pas.FindFirstUserFriendlyExceptionInInnerExceptionPath(ex);

                if (userFriendlyException != null)
                {
                    var message = Workspace.CreateLoadMessageErrorLine(ExportType.Full, userFriendlyException);
                    MessageBoxHelper.SafeShowErrorMessageBox(message, Owner);
                }
                else
                {
                    MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Import_Template_Failed, Owner);
                }
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Merges flow items into _templateList in two passes: first it adds entries without
        /// images, replacing any with the same Id, then it loads each item's image in parallel and
        /// sets it on the matching entry.
        /// </summary>
        private void AddUpdateFromFlowItems(IEnumerable<FlowItem> flowItems)
        {
            // We are building the list of items from the local cache
            // If we already have one with the same ID, the existing one is
            // replaced by the one from the cache
            foreach (var item in flowItems)
            {
                var existing = _templateList.FirstOrDefault(t => t.Id == item.Id);

                if (existing != null)
                {
                    _templateList.Remove(existing);
                }

                // Cached entries are never top-most; IsSystem is copied from the flow item, and
                // DoImportTemplate checks it to refuse an import whose name matches a system
                // template.
                _templateList.Add(new Template
                    {
                        Id = item.Id, 
                        Name = item.DisplayName, 
                        Description = item.Description,
                        Image = null,
                        IsTopMost = false,
                        IsSystem = item.IsSystem
                    });
            }

            // Doing this stuff in parallel, the icons are small enough that we could probably 
            // just do it serially and not really notice the difference
            Parallel.ForEach(flowItems, flow =>
                {
                    var rtnRequest = new GetVersionedFlowItemsRequest();
                    // Images come from the checked-in version of each flow item.
                    var versionKey = new VersionKey(Definition.TemplateCategory, flow.Id, flow.CheckedInVersion);

                    // I should explain why I'm passing in true here:
                    // When legacy flows are deleted, they are uploaded to the server as "Default" flows
                    // so we need to execute a custom create on it because they have an empty blob

                    // If we are on 5.0.2 and we try to send in an empty blob, the server gives us a 
                    // Client.ApplicationException, so we are forced to use this workaround we implemented
                    // for Connect
                    rtnRequest.Add(new VersionedFlowItemInfo(versionKey, false, false, false, true));

                    // Each item's fetch has its own try, so a failure is only logged and leaves
                    // that entry without an image while the other items continue.
                    try
                    {
                        var rtn = _flowCache.FlowCatalog.GetVersionedFlowItems(rtnRequest);
                        var templateResult = rtn.GetResult(versionKey);

                        // The image is only replaced when the catalog returned one; otherwise the
                        // entry keeps the null image set in the first pass.
                        if (templateResult != null && templateResult.Item != null && templateResult.Item.Image != null)
                        {
                            var curTemplate = _templateList.FirstOrDefault(t => t.Id == flow.Id);
                            if (curTemplate != null)
                            {
                                curTemplate.Image = new ImageImageContainer(templateResult.Item.Image);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceTopics.Workspace.exception(ex);
                    }
                });
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the workspace item definition.
        /// </summary>
        /// <value>The workspace item definition.</value>
        public IRevisionedDesignableObjectDefinition Definition { get; set; }
        public ICollectionView Templates { get; set; }

        /// <summary>
        /// Property name strings passed to OnPropertyChanged by the setters below.
        /// </summary>
        public abstract class PropertyNames
        {
            public const string Description = "Description";
            public const string IsNameValid = "IsNameValid";
            public const string Name = "Name";
            public const string NameError = "NameError";
            public const string SelectedTemplate = "SelectedTemplate";
        }

        private string _name;
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            // Trims the value, revalidates it, raises the change and asks WPF to requery commands
            // so the OK state follows the new validity. A null value is stored as null and
            // validated as such.
            set
            {
                _name = value;

                if (_name != null)
                {
                    _name = _name.Trim();
                }

                ValidateName();
                OnPropertyChanged(PropertyNames.Name);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        private string _description;
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get { return _description; }
            set
            {
                // Trimmed like Name but not validated, and it does not affect the OK state.
                _description = value;

                if (_description != null)
                {
                    _description = _description.Trim();
                }

                OnPropertyChanged(PropertyNames.Description);
            }
        }

        private ITemplate _selectedTemplate;
        /// <summary>
        /// Gets or sets the selected template.
        /// </summary>
        /// <value>The selected template.</value>
        public ITemplate SelectedTemplate
        {
            get { return _selectedTemplate; }
            // Every assignment, including the constructor's and a null one, writes the selected Id
            // (empty for null) to the user profile key that the constructor reads as the next
            // default.
            set
            {
                _selectedTemplate = value;

                var templateId = String.Empty;
                if (_selectedTemplate != null)
                {
                    templateId = _selectedTemplate.Id;
                }
                _pms.PutProfileValue(ProfileLocation.User, "ProcessAutomation.New", "DefaultTemplate", templateId, PutProfileOption.None);

                OnPropertyChanged(PropertyNames.SelectedTemplate);
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }
        }

        #region IDialogWindowViewModel Interface Implementation

        /// <summary>
        /// Gets the dynamic title.
        /// </summary>
        /// <value>The dynamic title.</value>
        public string DynamicTitle
        {
            // Formats the title resource with the definition's display type name.
            get { return String.Format(Properties.Resources.Object_New, Definition.DisplayTypeName); }
        }
        #endregion
        #endregion

        #region Commands

        #region ImportTemplate command

        private RelayCommand _importTemplate;
        public RelayCommand ImportTemplate
        {
            // Created on first access and then reused.
            get { return _importTemplate ?? (_importTemplate = new RelayCommand(param => BrowseForTemplate())); }
        }
        #endregion

        #region DeleteTemplate command

        private RelayCommand _deleteTemplate;
        public RelayCommand DeleteTemplate
        {
            get { return _deleteTemplate ?? (_deleteTemplate = new RelayCommand(DeleteSelectedTemplate)); }
        }
        #endregion

        /// <summary>
        /// Deletes a template permanently from the flow catalog after the user confirms, then
        /// removes it from the list on the UI thread and moves the selection. Only Template
        /// instances are accepted; anything else is logged.
        /// </summary>
        private void DeleteSelectedTemplate(object param)
        {
            if (param != null && param is Template)
            {
                var templateToDelete = param as Template;

                if (MessageBoxHelper.SafeShowQuestionMessageBox(String.Format(Properties.Resources.Delete_Verification, templateToDelete.Name), Owner) == DialogResult.No)
                {
                    return;
                }

                var request = new DeleteFlowItemsRequest();
                request.AddFlowItem(Definition.TemplateCategory, templateToDelete.Id, DeleteOperation.Permanent);

                var results = _flowCache.FlowCatalog.DeleteFlowItems(request);

                if (results != null)
                {
                    var result = results.GetResultStatus(templateToDelete.Id);
                    if (result != null)
                    {
                        if (result.Status == ConfigStatus.Success)
                        {
                            TraceTopics.Workspace.status("Deleted template: {}", templateToDelete.Id);
                            UISyncContextResolver.Send(param0 =>
                                {
                                    var index = _templateList.IndexOf(templateToDelete);
                                    _templateList.Remove(templateToDelete);
                                    // Selection moves to the item now at the same index in
                                    // _templateList, or to the one before if the last was removed.
                                    // For example, deleting index 2 of 3 items selects index 1;
                                    // deleting the only item gives index -1 and no new selection.
                                    // Indexes follow collection order, not the sorted view's
                                    // order.
                                    if (index >= _templateList.Count)
                                    {
                                        index--;
                                    }
                                    if (index >= 0)
                                    {
                                        SelectedTemplate = _templateList[index];
                                    }
                                }, null, true);
                        }
                        else
                        {
                            // A status other than success leaves the list unchanged and is only
                            // logged.
                            TraceTopics.Workspace.error("Failed to delete: {} with status: {}", templateToDelete.Id, result.Status);
                        }
                    }
                    else
                    {
                        TraceTopics.Workspace.error("Result object for deleted flow Id is null");
                    }
                }
                else
                {
                    TraceTopics.Workspace.error("Null retunred from FlowCatalog.DeleteFlowItems");
                }
                
            }
            else
            {
                TraceTopics.Workspace.error("templateToDelete was null in DeleteSelectedTemplate");
            }
        }

        private void BrowseForTemplate()
        {
            Microsoft.Win32.OpenFileDialog fd = new Microsoft.Win32.OpenFileDialog
            {
                AddExtension = true,
                CheckPathExists = true,
                DereferenceLinks = true,
                Title = Properties.Resources.Import_Template_Title,
                ValidateNames = true,
                Filter = Properties.Resources.Import_Template_Filter
            };

            // ShowDialog returns a nullable bool whose Value is true only when the user confirmed
            // a file; the trimmed path becomes the import worker's argument.
            if (fd.ShowDialog(Owner).Value)
            {
                ImportWorker.RunWorkerAsync(fd.FileName.Trim());
            }
        }

        private void ImportWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            AsyncTaskHelper.SetThreadUiCulture(Thread.CurrentThread);
            DoImportTemplate(e.Argument as String);
        }

        /// <summary>
        /// Imports a template file: reads its manifest, runs the pre-import check, rejects files
        /// that are not templates and names that match a system template, imports and checks in the
        /// object, then merges its head revision into the list on the UI thread and selects it.
        /// </summary>
        private void DoImportTemplate(string filename)
        {
            if (!AreTemplatesSupported)
            {
                TraceTopics.Workspace.error("DoImportTemplate called when templates aren't supported");
                return;
            }

            var member = default(WorkspaceMember);
            IsWorking = true;
            ProgressLabel = String.Format(Properties.Resources.Template_Importing_Progress, Path.GetFileName(filename));

            try
            {
                using (var manifest = ExportImport.ExtractManifest(filename, ExportType.Full))
                {
                    bool replace;
                    string noReplaceName;
                    if (!ExportImport.PreImportFile(filename, false, manifest, out replace, out noReplaceName))
                    {
                        throw new InvalidOperationException("False retunred from PreImportFile!");
                    }

                    if (ImportWorker.CancellationPending)
                    {
                        return;
                    }

                    if (manifest.Category != FlowItemCategory.Template)
                    {
                        MessageBoxHelper.SafeShowErrorMessageBox(String.Format(Properties.Resources.New_Import_Template_Error_Not_Template, filename), Owner);
                        return;
                    }

                    // The name comparison is case-insensitive with the invariant culture and only
                    // looks at the manifest's first exported file; a non-system template with the
                    // same name does not block the import.
                    var existingTemplate = _templateList.FirstOrDefault(
                        t => String.Compare(t.Name, manifest.ExportedFiles[0].Name, true, CultureInfo.InvariantCulture) == 0);

                    if (existingTemplate != null && existingTemplate.IsSystem)
                    {
                        MessageBoxHelper.SafeShowErrorMessageBox(String.Format(Properties.Resources.Error_Import_Template_System_Template, existingTemplate.Name), Owner);
                        return;
                    }

                    List<IWorkspaceMember> list;
                    // Only the first imported member is used below.
                    ExportImport.ImportFile(filename, manifest, true, String.Empty, out list);

                    if (ImportWorker.CancellationPending)
                    {
                        return;
                    }

                    member = list[0] as WorkspaceMember;

                    if (member != null)
                    {
                        // The imported object is checked in, and the list entry is then built from
                        // its HeadRevisionFlowItem.
                        if (!member.CheckIn())
                        {
                            throw new InvalidOperationException("False returned from check in, this shouldn't happen for a newly imported flow!");
                        }

                        if (ImportWorker.CancellationPending)
                        {
                            return;
                        }

                        // The merge runs through the UI sync context because _templateList backs
                        // the bound view; the new entry then gets its image from the catalog like
                        // the cached ones.
                        UISyncContextResolver.Send(param0 => AddUpdateFromFlowItems(new List<FlowItem> { member.HeadRevisionFlowItem }), null, true);
                        IsWorking = false;
                        // IsWorking is cleared before selecting, so the requery raised by the
                        // SelectedTemplate setter sees the worker as finished; finally clears it
                        // again.
                        SelectedTemplate = _templateList.FirstOrDefault(t => t.Id == member.HeadRevisionFlowItem.Id);
                    }
                    else
                    {
                        throw new InvalidOperationException("Member was null!");
                    }
                }
            }
            catch (Exception ex)
            {
                IsWorking = false;
                TraceTopics.Workspace.exception(ex);
                var userFriendlyException = _pas.FindFirstUserFriendlyExceptionInInnerExceptionPath(ex);

                if (userFriendlyException != null)
                {
                    var message = Workspace.CreateLoadMessageErrorLine(ExportType.Full, userFriendlyException);
                    MessageBoxHelper.SafeShowErrorMessageBox(message, Owner);
                }
                else
                {
                    MessageBoxHelper.SafeShowErrorMessageBox(Properties.Resources.Error_Import_Template_Failed, Owner);
                }
            }
            finally
            {
                // member is disposed on every exit after it was assigned, including cancel and
                // error, after its flow item has been copied into the list.
                IsWorking = false;

                if (member != null)
                {
                    member.Dispose();
                }
            }
        }


        private NameCheckDelgate _isNameValidDelegate;
        /// <summary>
        /// Setting a delegate revalidates the current name at once; while one is set, ValidateName
        /// uses it instead of the parent list check.
        /// </summary>
        public NameCheckDelgate IsNameValidDelegate
        {
            get
            {
                return _isNameValidDelegate;
            }
            set
            {
                _isNameValidDelegate = value;
                ValidateName();
            }
        }

        /// <summary>
        /// Returns an error message for the given name; null or empty means the name is valid.
        /// </summary>
        public delegate string NameCheckDelgate(string name);

        private bool _isNameValid;
        /// <summary>
        /// Gets or sets a value indicating whether the name is valid.
        /// </summary>
        /// <value><c>true</c>, <c>false</c>.</value>
        public bool IsNameValid
        {
            get { return _isNameValid; }
            set
            {
                _isNameValid = value;
                OnPropertyChanged(PropertyNames.IsNameValid);
            }
        }

        private string _nameError;
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public string NameError
        {
            get { return _nameError; }
            set
            {
                _nameError = value;
                // IsNameValid is derived from the error text, so ValidateName changes validity
                // only by setting NameError.
                IsNameValid = String.IsNullOrEmpty(_nameError);
                OnPropertyChanged(PropertyNames.NameError);
            }
        }

        /// <summary>
        /// Runs one check: the parent list's IsValidName when no delegate is set, otherwise the
        /// delegate. With neither, the error stays null and the name counts as valid.
        /// </summary>
        private void ValidateName()
        {
            var error = default(string);

            if (IsNameValidDelegate == null && _parentList != null) 
            {
                var validationError = default(NameValidationError);
                _parentList.IsValidName(Name, out validationError, out error);
            }

            if (String.IsNullOrEmpty(error) && IsNameValidDelegate != null)
            {
                error = IsNameValidDelegate(Name);
            }

            NameError = error;
        }
        #endregion
    }
    #endregion
}
