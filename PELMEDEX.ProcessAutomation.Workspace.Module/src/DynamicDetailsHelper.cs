/*
 * Keeps a dynamic-details object's preview text, expression and validation state in step with the
 * data items its manifest names. The helper listens through weak property-changed events to three
 * kinds of object: the details object, each data type resolved from a manifest entry, and their
 * complex type definitions. A relevant change runs RebuildDyanmicDetailsExpression, which drops
 * entries that no longer resolve, rebuilds the preview and expression strings, writes the
 * expression into the details' value source, validates it and raises DetailsChanged. The
 * constructor only listens to the details object, so Initialize must run to set up the item
 * watches and the first computed values, and Dispose removes every listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using PELMEDEX.IceLib.ProcessAutomation;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.DataTypes;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Interop.DataBlobs;
using ServerDataType = PELMEDEX.IceLib.ProcessAutomation.DataTypes;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// All property-change notifications arrive through ReceiveWeakEvent, which picks a handler by
    /// sender.
    /// </summary>
    public class DynamicDetailsHelper : IDisposable, PELMEDEX.WeakEvents.IWeakEventListener
	{
        #region external property names

        /// <summary>
        /// The DetailsManifest name matches a case in DataDetails_PropertyChanged, where a change
        /// to that property makes the helper register its item watches again.
        /// </summary>
        public abstract class ExternalPropertyNames
        {
            public const string DetailsManifest = "DetailsManifest";
        }

        #endregion

        #region Details Changed Event

        /// <summary>
        /// Carries the preview and validation result computed by the last UpdateData to
        /// DetailsChanged handlers.
        /// </summary>
        public class DetailsChangedEventArgs : EventArgs
        {
            private readonly string _previewString;
            private ValidationException _validationException;

            internal DetailsChangedEventArgs(string previewString, ValidationException validationException)
			{
                // An empty preview is rejected just like a null one, with ArgumentNullException in
                // both cases.
                if (string.IsNullOrEmpty(previewString))
                {
                    throw new System.ArgumentNullException("previewString");
                }

                _previewString = previewString;
                _validationException = validationException;
            }

            public string PreviewString
            {
                get { return _previewString; }
            }

            public ValidationException ValidationException
            {
                get { return _validationException; }
            }
		}

        /// <summary>
        /// Raised after every rebuild, whether or not the preview or the validation result actually
        /// changed.
        /// </summary>
        public event EventHandler<DetailsChangedEventArgs> DetailsChanged;

        #endregion

        #region Private members

        private IDataDetails _dataDetails;
        private string _previewString;
        private string _expressionString;
        private ValidationException _validationException;
        /// <summary>
        /// These lists are null while no item watches are registered.
        /// AddExistingManifestDataTypeEventHandlers fills them, and
        /// RemoveExistingManifestDataTypeEventHandlers unregisters each entry and sets them back to
        /// null.
        /// </summary>
        private List<IDataType> _watchedDataTypes;
        private List<IComplexDataTypeDefinition> _watchedComplexDataTypeDefinitions;

        #endregion

        public DynamicDetailsHelper(PELMEDEX.ProcessAutomation.Base.IDataDetails dataDetails)
        {
            if (dataDetails == null)
            {
                throw new ArgumentNullException("dataDetails");
            }

            _watchedDataTypes = null;
            _watchedComplexDataTypeDefinitions = null;
            _previewString = null;
            _expressionString = null;
            _validationException = null;
            _dataDetails = dataDetails;
            // Only the details object is watched here; watches on manifest items are added by
            // Initialize or by a later Mode or DetailsManifest change.
            PELMEDEX.WeakEvents.PropertyChangedWeakEventManager.AddListener(dataDetails, this);
        }

        public PELMEDEX.ProcessAutomation.Base.IDataDetails DataDetails
        {
            get { return _dataDetails; }
        }

        #region Dynamic Details Form Related

        /// <summary>
        /// Shows the details prompt modally over the native parent window and returns the user's
        /// choice; the details are touched only on OK.
        /// </summary>
        public DialogResult ShowDetailsForm(bool editable)
        {
            DetailsPrompt detailsPrompt = DetailsPrompt.CreateDetailsPrompt(_dataDetails, editable);

            DialogResult result = detailsPrompt.ShowDialog(ProcessAutomationEnvironment.NativeParentWindow);
            if (result == DialogResult.OK)
            {
                // Only update it if the user clicked okay.
                _dataDetails.DetailsExpression.SetExpressionText(_expressionString, true, true);
                // The rebuild recomputes the expression from the manifest as the prompt left it,
                // writes it again and raises DetailsChanged.
                RebuildDyanmicDetailsExpression();
            }

            // The prompt is disposed for both OK and non-OK results.
            detailsPrompt.Dispose();

            return result;
        }

        #endregion

        #region Dynamic Details Helper

        /// <summary>
        /// Searches for a data item by Id, starting at designableObject and climbing the hierarchy.
        /// At each level that provides data providers, each provider's expanded data list is
        /// searched, so a nearer level wins over an outer one with the same Id. Returns null when
        /// no level has the item; a null or empty Id throws.
        /// </summary>
        public static PELMEDEX.ProcessAutomation.Interface.IDataType FindDataItemById(string Id, PELMEDEX.ProcessAutomation.Interface.IDesignableObject designableObject)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new System.ArgumentNullException("Id");
            }

            // outter most loop trips the provide data providers section of all parents.
            while (designableObject != null)
            {
                // Levels that do not provide data providers are passed over, but the climb still
                // continues above them.
                PELMEDEX.ProcessAutomation.Interface.IProvideDataProviders provideDataProviders = designableObject as PELMEDEX.ProcessAutomation.Interface.IProvideDataProviders;

                if (provideDataProviders != null && provideDataProviders.DataProviders != null)
                {
                    foreach (PELMEDEX.ProcessAutomation.Interface.IDataProvider dataProvider in provideDataProviders.DataProviders)
                    {
                        PELMEDEX.ProcessAutomation.Interface.IDataTypeList list = dataProvider.DataList.ExpandedList;

                        if (list != null)
                        {
                            int index = list.IndexOf(Id);
                            if (index >= 0)
                            {
                                // The first match ends the search. It is cast with as, so a match
                                // that is not an IDataType returns null instead of searching
                                // further.
                                return list[index] as PELMEDEX.ProcessAutomation.Interface.IDataType;
                            }
                        }
                    }
                }

                // Each pass moves two steps up, to the parent's parent; the loop ends at a level
                // with no parent.
                designableObject = designableObject.Parent == null ? null : designableObject.Parent.Parent;
            }

            // if we got here we have not found what we were looking for, so return null
            return null;
        }

        #endregion

        #region Event Handlers And Notificaiton Methods

        /// <summary>
        /// Mode and manifest changes can change which data items are referenced, so watches are
        /// rebuilt before the expression. A Name change only needs new text, and other properties
        /// are ignored.
        /// </summary>
        private void DataDetails_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Mode":
                case "DetailsManifest":
                    ModifyManifestEventHandlers();
                    RebuildDyanmicDetailsExpression();
                    break;

                case "Name":
                    RebuildDyanmicDetailsExpression();
                    break;
            }
        }

        /// <summary>
        /// For each manifest entry, this resolves its data type, refreshes the entry's Name from
        /// the data type's PathName, and listens to the data type and its complex type definition.
        /// Entries that do not resolve get no watch. When the manifest is null, both lists stay as
        /// they were.
        /// </summary>
        private void AddExistingManifestDataTypeEventHandlers()
        {
            using (TraceTopics.Workspace.scope("DynamicDetailsHelper.AddExistingManifestDataTypeEventHandlers"))
            {
                if (_dataDetails.DetailsManifest != null)
			    {
                    TraceTopics.Workspace.status("Dynamic Details Helper - DetailsManifest is not null.");

                    // store the lists so we can remove the event handlers later
                    _watchedDataTypes = new List<PELMEDEX.ProcessAutomation.Interface.IDataType>();
                    _watchedComplexDataTypeDefinitions = new List<PELMEDEX.ProcessAutomation.Interface.IComplexDataTypeDefinition>();

                    // loop through all the data types and defintiions and add event handlers so we can rebuild if things change
                    foreach (PELMEDEX.ProcessAutomation.Interface.IDesignableObject designableObject in (PELMEDEX.ProcessAutomation.Interface.IDesignableObjectList)_dataDetails.DetailsManifest)
                    {
                        // Every manifest entry is assumed to be a DetailsItem; any other type
                        // makes this cast throw InvalidCastException.
                        DetailsItem item = (DetailsItem)designableObject;

                        PELMEDEX.ProcessAutomation.Interface.IDataType dataType = FindDataItemById(item.Id, _dataDetails);
                        if (dataType != null)
                        {
                            // while we are here, go ahead and update the item name...
                            item.Name = dataType.PathName;

                            PELMEDEX.WeakEvents.PropertyChangedWeakEventManager.AddListener(dataType, this);
                            _watchedDataTypes.Add(dataType);

                            PELMEDEX.ProcessAutomation.Interface.IComplexDataTypeDefinition existingDefinition = dataType.Definition as PELMEDEX.ProcessAutomation.Interface.IComplexDataTypeDefinition;
                            // if the definition is null, look for cpd information.
                            if (existingDefinition == null && dataType.IsComplexPropertyDefinitionDataType)
                            {
                                // A complex-property data type with no complex definition takes
                                // its definition from two levels above its complex property
                                // definition.
                                existingDefinition = dataType.ComplexPropertyDefinition.Parent.Parent as PELMEDEX.ProcessAutomation.Interface.IComplexDataTypeDefinition;
                            }
                            // add a watch for the complex data type defintion
                            if (existingDefinition != null && !_watchedComplexDataTypeDefinitions.Contains(existingDefinition))
                            {
                                // The Contains check keeps one listener per definition when
                                // several manifest entries share that definition.
                                _watchedComplexDataTypeDefinitions.Add(existingDefinition);
                                PELMEDEX.WeakEvents.PropertyChangedWeakEventManager.AddListener(existingDefinition, this);
                            }
                        }
                    }

                    TraceTopics.Workspace.status("Set up {} data type property changed event handlers and {} complex data type definition property changed event handlers.", _watchedDataTypes.Count, _watchedComplexDataTypeDefinitions.Count);
			    }
			    else
			    {
                    TraceTopics.Workspace.status("Dynamic Details Helper - DetailsManifest is null.");
			    }
            }
        }
        /// <summary>
        /// Unregisters every stored listener and sets both lists to null, so calling it again with
        /// nothing stored does nothing. The listener on the details object itself is left in place.
        /// </summary>
        private void RemoveExistingManifestDataTypeEventHandlers()
        {
            using (TraceTopics.Workspace.scope("DynamicDetailsHelper.RemoveExistingManifestDataTypeEventHandlers"))
            {
                if (_watchedComplexDataTypeDefinitions != null)
                {
                    TraceTopics.Workspace.status("Removing {} complex data type definition changed watches for the dynamic details helper.", _watchedComplexDataTypeDefinitions.Count);

                    foreach (IComplexDataTypeDefinition complexDataTypeDefinition in _watchedComplexDataTypeDefinitions)
                    {
                        PELMEDEX.WeakEvents.PropertyChangedWeakEventManager.RemoveListener(complexDataTypeDefinition, this);
                    }

                    TraceTopics.Workspace.status("Complex data type definition property changed watches removed.");

                    _watchedComplexDataTypeDefinitions = null;
                }

                if (_watchedDataTypes != null)
                {
                    TraceTopics.Workspace.status("Removing {} data type property changed watches for the dynamic details helper.", _watchedDataTypes.Count);
                    foreach (PELMEDEX.ProcessAutomation.Interface.IDataType dataType in _watchedDataTypes)
                    {
                        PELMEDEX.WeakEvents.PropertyChangedWeakEventManager.RemoveListener(dataType, this);
                    }

                    TraceTopics.Workspace.status("Data type property changed watches removed.");
                    _watchedDataTypes = null;
                }
            }
        }

        /// <summary>
        /// Removing first releases listeners for entries that have left the manifest, before the
        /// lists are replaced with fresh ones.
        /// </summary>
        private void ModifyManifestEventHandlers()
        {
            using (TraceTopics.Workspace.scope("DynamicDetailsHelper.ModifyManifestEventHandlers"))
            {
                TraceTopics.Workspace.status("Removing any existing dynamic detail event handlers.");
                RemoveExistingManifestDataTypeEventHandlers();

                TraceTopics.Workspace.status("Adding new dynamic detail event handlers based on new manifest data.");
                AddExistingManifestDataTypeEventHandlers();
            }
        }

        /// <summary>
        /// Any property change on a watched complex type definition triggers a rebuild, with no
        /// filtering by property name.
        /// </summary>
        private void manifestVariable_DefinitionChanged(object sender, PropertyChangedEventArgs e)
        {
            RebuildDyanmicDetailsExpression();
        }

        /// <summary>
        /// Parent, Label and IsDisposing changes rebuild directly. A Name change first copies the
        /// new PathName into the manifest entry with the same Id and then rebuilds. Other
        /// properties are ignored.
        /// </summary>
        private void DataType_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "Parent":
                case "Label":
                case "IsDisposing":
                    RebuildDyanmicDetailsExpression();
                    break;

                case "Name":
                    // The sender is taken as an IDataType because ReceiveWeakEvent routes here
                    // only for senders that are one.
                    IDataType dataType = sender as IDataType;
                    int index = _dataDetails.DetailsManifest.IndexOf(dataType.Id);
                    if (index >= 0)
                    {
                        _dataDetails.DetailsManifest[index].Name = dataType.PathName;
                    }
                    RebuildDyanmicDetailsExpression();
                    break;
            }
        }

        /// <summary>
        /// Public entry for recomputing. It runs after the dialog closes with OK and on every
        /// watched change that the handlers act on.
        /// </summary>
        public void RebuildDyanmicDetailsExpression()
        {
            UpdateData();
            OnDetailsChanged();
        }

        /// <summary>
        /// The arguments are built from the current property values; nothing is built or raised
        /// when there is no subscriber.
        /// </summary>
        private void OnDetailsChanged()
        {
            EventHandler<DetailsChangedEventArgs> handler = this.DetailsChanged;
            if (handler != null)
            {
                DetailsChangedEventArgs args = new DetailsChangedEventArgs(PreviewString, ValidationException);

                try
                {
                    handler(this, args);
                }
                catch (Exception)
                {
                    throw;
                }

            }
        }

        #endregion

        /// <summary>
        /// Order matters here. Dead entries are removed first so the preview and expression only
        /// reference data types that resolve. The expression is written into DetailsExpression
        /// before validation because GetValidationException validates that value source, not the
        /// string.
        /// </summary>
        private void UpdateData()
        {
            RemoveDeadDataTypes();

            PreviewString = GetPreviewString(_dataDetails);
            ExpressionString = GetExpressionString(_dataDetails);

            IValueSource source = _dataDetails.DetailsExpression;
            if (source != null)
            {
                source.SetExpressionText(ExpressionString, true, true);
            }

            ValidationException = GetValidationException(_dataDetails);
        }

        /// <summary>
        /// Call once after construction. It registers the item watches and computes the first
        /// values, but unlike RebuildDyanmicDetailsExpression it does not raise DetailsChanged.
        /// </summary>
        public void Initialize()
        {
            ModifyManifestEventHandlers();
            UpdateData();
        }

        /// <summary>
        /// Removes each manifest entry whose data type is not found from the details object, or
        /// whose found data type has no Parent. Does nothing when the manifest is missing or empty.
        /// </summary>
        private void RemoveDeadDataTypes()
        {
            if (_dataDetails == null || _dataDetails.DetailsManifest == null || _dataDetails.DetailsManifest.Count < 1)
            {
                return;
            }

            // backwards through the list so we can remove as many as possible while loop.
            for (int i = _dataDetails.DetailsManifest.Count - 1; i >= 0; --i)
            {
                // Walking from the last index down keeps the indexes still to be visited valid
                // after RemoveAt. For example, with 3 entries, removing index 2 leaves entries 0
                // and 1 where they were.
                PELMEDEX.ProcessAutomation.Interface.IDataType dataType = FindDataItemById(_dataDetails.DetailsManifest[i].Id, _dataDetails);
                if (dataType == null || dataType.Parent == null)
                {
                    _dataDetails.DetailsManifest.RemoveAt(i, true);
                }
            }
        }

        #region Properties

        /// <summary>
        /// These setters are private and only UpdateData assigns them; they raise no notification,
        /// since changes are reported through DetailsChanged.
        /// </summary>
        public string PreviewString
        {
            get { return _previewString; }
            private set
            {
                if (value == _previewString)
                {
                    return;
                }
                _previewString = value;
            }
        }

        public string ExpressionString
        {
            get { return _expressionString; }
            private set
            {
                if (value == _expressionString)
                {
                    return;
                }
                _expressionString = value;
            }
        }

        public ValidationException ValidationException
        {
            get { return _validationException; }
            private set
            {
                if (value == _validationException)
                {
                    return;
                }
                _validationException = value;
            }
        }
        #endregion

        #region Static String/Validation Building Methods

        private static string GetPreviewString(IDataDetails dataDetails)
        {
            return BuildDetailsPreview(dataDetails, dataDetails.DetailsManifest);
        }

        private static string GetExpressionString(IDataDetails dataDetails)
        {
            return BuildDetailsExpression(dataDetails, dataDetails.DetailsManifest);
        }

        /// <summary>
        /// An empty manifest yields the no-dynamic-details error without further checks. Otherwise
        /// the DetailsExpression value source is validated, and the collected error exception is
        /// returned, or null when there is no error.
        /// </summary>
        private static ValidationException GetValidationException(IDataDetails dataDetails)
        {
            if (dataDetails.DetailsManifest.Count < 1)
            {
                return new ValidationException(Properties.Resources.Error_No_Dynamic_Details);
            }

            ValidationResults validationResult = new ValidationResults();

            ValidateDynamicDetailsStringValueSource(dataDetails.DetailsExpression, validationResult);

            if (validationResult.HasError)
            {
                return validationResult.ValidationErrorException;
            }

            return null;
        }

        /// <summary>
        /// Builds display text from each manifest entry that resolves from designableObject, using
        /// the data type's label with fallback. ShowName picks the message format with or without
        /// the name. Unresolved entries are skipped, and an empty manifest returns the
        /// empty-details text.
        /// </summary>
        public static string BuildDetailsPreview(IDesignableObject designableObject, DetailsManifest detailsManifest)
        {
            if (designableObject == null)
            {
                throw new System.ArgumentNullException("designableObject");
            }

            if (detailsManifest == null)
            {
                throw new System.ArgumentNullException("detailsManifest");
            }

            if (detailsManifest.Count == 0)
            {
                return Properties.Resources.Workspace_Dynamic_Details_Empty;
            }

            string returnString = string.Empty;

            for (int detailsItemIndex = 0; detailsItemIndex < detailsManifest.Count; ++detailsItemIndex)
            {
                IDataType dataType = FindDataItemById(detailsManifest[detailsItemIndex].Id, designableObject);

                if (dataType != null)
                {
                    string valueMessage = (detailsManifest[detailsItemIndex] as DetailsItem).ShowName ? string.Format(Properties.Resources.Workspace_Dynamic_Details_Entry_Name, dataType.GetLabelWithFallback()) : string.Format(Properties.Resources.Workspace_Dynamic_Details_Entry_NoName, dataType.GetLabelWithFallback());

                    // The first entry starts the string; each later entry is combined with the
                    // text built so far through the entry format resource.
                    if (detailsItemIndex != 0)
                    {
                        returnString = string.Format(Properties.Resources.Workspace_Dynamic_Details_Entry_Format, returnString, valueMessage);
                    }
                    else
                    {
                        returnString += valueMessage;
                    }
                }
            }

            return returnString;
        }

        /// <summary>
        /// Builds the expression text. Each entry becomes a guarded item from BuildItemDetails,
        /// formatted with the first-item format or, for later entries, the entry format together
        /// with the check chain and the entry's path name. The result is wrapped as If(chain,
        /// expression, "empty text"), where chain is the or-joined !IsNotSetOrEmpty term of every
        /// entry.
        /// </summary>
        public static string BuildDetailsExpression(IDesignableObject designableObject, DetailsManifest detailsManifest)
        {
            if (designableObject == null)
            {
                throw new System.ArgumentNullException("designableObject");
            }

            if (detailsManifest == null)
            {
                throw new System.ArgumentNullException("detailsManifest");
            }

            if (detailsManifest.Count == 0)
            {
                return string.Format("\"{0}\"", Properties.Resources.Workspace_Dynamic_Details_Empty);
            }

            string returnStringExpression = string.Empty;
            StringBuilder EmptyCheckerBuilder = null;

            for (int detailsItemIndex = 0; detailsItemIndex < detailsManifest.Count; ++detailsItemIndex)
            {
                IDataType dataType = FindDataItemById(detailsManifest[detailsItemIndex].Id, designableObject);

                // At index i, the chain holds only entries 0 to i-1, because the current entry's
                // term is appended after formatting. With entries at paths A and B, B is formatted
                // with "!IsNotSetOrEmpty(A)", and the final chain is "!IsNotSetOrEmpty(A) or
                // !IsNotSetOrEmpty(B)".
                if (detailsItemIndex != 0)
                {
                    returnStringExpression = string.Format(Properties.Resources.CAREFUL_TRANSLATION_ASK_HELP_Workflow_Dynamic_Details_Expression_Entry_Format,returnStringExpression, EmptyCheckerBuilder.ToString(), dataType.PathName, BuildItemDetails(detailsManifest[detailsItemIndex] as DetailsItem, dataType));
                }
                else
                {
                    returnStringExpression = string.Format(Properties.Resources.CAREFUL_TRANSLATION_ASK_HELP_Workflow_Dynamic_Details_Expression_Entry_Format_First_Item, BuildItemDetails(detailsManifest[detailsItemIndex] as DetailsItem, dataType));
                }
                BuildIsExpressionDataEmptyCheck(ref EmptyCheckerBuilder, dataType);
               
            }
            returnStringExpression += ")";
            return string.Format("If({0},{1},\"{2}\")", EmptyCheckerBuilder.ToString(),returnStringExpression, Properties.Resources.Workspace_Dynamic_Details_Empty);
        }
        
        /// <summary>
        /// The builder is passed by ref so the first call can create it with a bare term; each
        /// later call appends an " or " term.
        /// </summary>
        private static void BuildIsExpressionDataEmptyCheck(ref StringBuilder emptyParamsToCheckBuilder, IDataType dataType)
        {
            if (emptyParamsToCheckBuilder == null)
            {
                emptyParamsToCheckBuilder = new StringBuilder();
                emptyParamsToCheckBuilder.AppendFormat("!IsNotSetOrEmpty({0})", dataType.PathName);
            }
            else
            {
                emptyParamsToCheckBuilder.AppendFormat(" or !IsNotSetOrEmpty({0})", dataType.PathName);
            }
        }

        /// <summary>
        /// Wraps one entry as If(!IsNotSetOrEmpty(path), value, ""). With ShowName, the value is
        /// the name-entry format of the label and path; otherwise it is the path, wrapped in
        /// ToDisplay unless the definition is the string definition. For example, a non-string item
        /// at path X without ShowName gives If(!IsNotSetOrEmpty(X), ToDisplay(X),"").
        /// </summary>
        private static string BuildItemDetails(DetailsItem item, IDataType dataType)
        {
            // the source expression should verify that all data types in the expression are valid, so it is save to just use path name
            string name = string.Empty;

            bool addConvert = false;

            if (item.ShowName)
            {
                name = string.Format(PELMEDEX.ProcessAutomation.Workspace.Properties.Resources.CAREFUL_TRANSLATION_ASK_HELP_Workflow_Dynamic_Details_Expression_Entry_Name, dataType.GetLabelWithFallback(), dataType.PathName);
            }
            else
            {
                name = dataType.PathName;
                // The definition is compared by reference against the string data type's
                // definition object.
                addConvert = StringDataType.DESIGNABLE_OBJECT_DEFINITION != dataType.Definition; // Do not ToDisplay if it is already a string.
            }

            if (addConvert)
            {
                return string.Format("If(!IsNotSetOrEmpty({0}), ToDisplay({1}),\"\")", dataType.PathName, name);
            }
            
            return string.Format("If(!IsNotSetOrEmpty({0}),{1},\"\")", dataType.PathName, name);
        }

        /// <summary>
        /// Returns true only when the value source exists, its source type is not None, and
        /// Validate(null) succeeds. On failure it adds one of two errors to validationResults, if
        /// that is not null.
        /// </summary>
        public static bool ValidateDynamicDetailsStringValueSource(IValueSource stringValueSource, IValidationResults validationResults)
        {
            bool returnValue = false;

            if (stringValueSource == null ||
                stringValueSource.SourceType == DataType.BlobSourceType.None)
            {
                if (validationResults != null)
                {
                    validationResults.AddValidationError(Properties.Resources.DynamicDetails_NoValueSource);
                }
            }
            else
            {
                returnValue = stringValueSource.Validate(null);
                if (!returnValue && validationResults != null)
                {
                    validationResults.AddValidationError(Properties.Resources.DynamicDetails_ExpressionInError);
                }
            }

            return returnValue;
        }

        #endregion

        /// <summary>
        /// Acts only on events from PropertyChangedWeakEventManager and routes them by sender: the
        /// details object first, then any data type, then any complex type definition. Returns true
        /// when handled and false otherwise. Because the details check comes first, its events
        /// reach DataDetails_PropertyChanged even if it also matches a later type.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PELMEDEX.WeakEvents.PropertyChangedWeakEventManager))
            {
                PropertyChangedEventArgs propertyEvent = e as PropertyChangedEventArgs;
                if (sender == this._dataDetails)
                {
                    DataDetails_PropertyChanged(sender, propertyEvent);
                    return true;
                }
                else if (sender is PELMEDEX.ProcessAutomation.Interface.IDataType)
                {
                    DataType_PropertyChanged(sender, propertyEvent);
                    return true;
                }
                else if (sender is PELMEDEX.ProcessAutomation.Interface.IComplexDataTypeDefinition)
                {
                    manifestVariable_DefinitionChanged(sender, propertyEvent);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the item watches and the details listener; any exception is traced and not
        /// rethrown.
        /// </summary>
        public void Dispose()
        {
            using (TraceTopics.Workspace.scope("DynamicDetailsHelper.Dispose"))
            {
                try
                {
                    RemoveExistingManifestDataTypeEventHandlers();
                    PELMEDEX.WeakEvents.PropertyChangedWeakEventManager.RemoveListener(this._dataDetails, this);
                }
                catch (Exception ex)
                {
                    TraceTopics.Workspace.exception(ex, "Exception caught disposing dynamic details.");
                }

            }
        }
    }
}
