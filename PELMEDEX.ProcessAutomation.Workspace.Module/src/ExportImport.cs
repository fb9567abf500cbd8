#region Using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.IceLib.People;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.Security.Cryptography;

using Image = System.Drawing.Image;

#endregion

namespace PELMEDEX.ProcessAutomation.Workspace
{
    /// <summary>
    /// Exports/Imports flows to a package
    /// </summary>
    public static class ExportImport
    {
        /// <summary>
        /// The process automation service.
        /// </summary>
        private static readonly ProcessAutomationService Pas = ServicesManager.Get<ProcessAutomationService>();

        /// <summary>
        /// The flow cache service.
        /// </summary>
        private static readonly IFlowCache FlowCache = ServicesManager.Get<IFlowCache>();

        /// <summary>
        /// The designable object service.
        /// </summary>
        private static readonly IDesignableObjectService DesignableObjectService =
            ServicesManager.Get<IDesignableObjectService>();

        /// <summary>
        /// An extracted object
        /// </summary>
        internal struct ExportedVersionedObject
        {
            /// <summary>
            /// The revisioned designable object for the flow.
            /// </summary>
            internal IRevisionedDesignableObject RevisionedDesignableObject;
            
            /// <summary>
            /// The flow buffer.
            /// </summary>
            internal byte[] FlowBuffer;

            /// <summary>
            /// The hash of the flow.
            /// </summary>
            internal string Hash;

            /// <summary>
            /// The file name.
            /// </summary>
            internal string FileName;

            /// <summary>
            /// The image buffer.
            /// </summary>
            internal byte[] ImageBuffer;
        }
        
        /// <summary>
        /// Final checks on the import file, checks against manifest and then the upper part of the importflow to determine what the user should be presented with.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="showUi">if set to <c>true</c> [show ui].</param>
        /// <param name="manifest">The manifest.</param>
        /// <param name="replace">if set to <c>true</c> [replace].</param>
        /// <param name="noReplaceName">Name of the no replace.</param>
        /// <returns>Whether it passed it pre-import checks.</returns>
        /// <exception cref="InvalidOperationException">Invalid operation meaning components weren't right</exception>
        internal static bool PreImportFile(string fileName, bool showUi, ExportManifest manifest, out bool replace, out string noReplaceName)
        {
            GuardTrace.ArgumentNotNull(manifest, "manifest", TraceTopics.Workspace);
            
            replace = false;
            noReplaceName = null;

            try
            {
                if (!File.Exists(fileName))
                {
                    throw new InvalidOperationException(string.Format("Import File Path '{0}' doesn't exist.", fileName));
                }

                TraceTopics.Workspace.status("Attempting to pre-import {}", fileName);
               
                if (manifest == null || manifest.ExportedFiles == null || manifest.ExportedFiles.Count == 0)
                {
                    throw new InvalidOperationException("The were no exported files in the manifest.");
                }

                foreach (var manifestFile in manifest.ExportedFiles)
                {
                                // check for an import version conflict
                    if(!string.IsNullOrEmpty(manifestFile.XmlVersion) && 
                        new Version(manifestFile.XmlVersion) > SupportedVersions.Processes.LatestVersion)
                    {
                        throw new UnsupportedProcessXmlFormatException(new Version(manifestFile.XmlVersion),
                                                                       manifestFile.ICRequirements);
                    }
                    
                    if (manifestFile.ICRequirements != null && !string.IsNullOrEmpty(manifestFile.ICRequirements.RequiredLicense))
                    {
                        TraceTopics.Workspace.status("Checking for a required feature license={}", manifestFile.ICRequirements.RequiredLicense);
                        var requests = new System.Collections.Generic.List<PELMEDEX.IceLib.People.LicenseRequest>();
                        requests.Add(new PELMEDEX.IceLib.People.LicenseRequest(manifestFile.ICRequirements.RequiredLicense));
                        var license = new PELMEDEX.IceLib.People.LicenseManagement(PELMEDEX.IceLib.People.PeopleManager.GetInstance(PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.GetInstance().Session));
                        var licenseResponse = license.LicenseOperation(requests);
                        // Only single requests exist.  Returned list size should equal request size. 
                        if (licenseResponse == null || licenseResponse.Count != requests.Count)
                        {
                            TraceTopics.Workspace.error("No response for license request: responses={}", licenseResponse);
                            throw new PELMEDEX.ProcessAutomation.Core.LicenseUnavailableException(manifestFile.ICRequirements.RequiredLicense);
                        }
                        // normally only 1 response 
                        var isLicensed = licenseResponse[0];
                        TraceTopics.Workspace.status("Got license info isLicensed={}, FEATURE={}", isLicensed, licenseResponse[0]);
                        if (!isLicensed)
                        {
                            throw new PELMEDEX.ProcessAutomation.Core.LicenseUnavailableException(manifestFile.ICRequirements.RequiredLicense);
                        }
                    }

                    //only public flows can be imported now + this allows us to import flows with different category than the manifest category
                    FlowItem itemByName = FlowCache.GetFlowItemByName(manifest.Category, manifestFile.Name);

                    // itemById is looked up but not used in this method; DeserializeForImport
                    // repeats both lookups.
                    FlowItem itemById = FlowCache.GetFlowItemById(manifest.Category, manifestFile.Id);

                    if (itemByName != null)
                    {
                        if (showUi)
                        {
                            ImportOptionsPrompt optionsPrompt = new ImportOptionsPrompt(itemByName);

                            optionsPrompt.ShowDialog(PELMEDEX.ProcessAutomation.Core.ProcessAutomationEnvironment.NativeParentWindow);
                            
                            if (optionsPrompt.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                            {
                                // Cancelling any one clash aborts the entire import and returns
                                // false.
                                return false; // we can return here, because we can't mix replace and new names
                            }

                            // The replace and name out values are shared by all manifest entries.
                            // If several entries clash, the last answer given is the one returned.
                            replace = optionsPrompt.Replace;

                            if (!replace)
                            {
                                noReplaceName = optionsPrompt.NewName;
                            }
                        }
                        else
                        {
                            // Without a UI, a name clash always resolves to replace.
                            replace = true;
                        }
                    }
                }

                TraceTopics.Workspace.status("Completing pre-import with the following info, replace={}, noReplaceName={}", replace, noReplaceName);
                
                return true;
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Imports a generic file which is the same format as normal exports
        /// </summary>
        /// <param name="fileName">The path to create.</param>
        /// <param name="manifest">The manifest.</param>
        /// <param name="importedWorkspaceMembersList">The imported workspace members list.</param>
        /// <param name="replace">if set to <c>true</c> [replace].</param>
        /// <param name="noReplaceName">Name of the no replace.</param>
        internal static void ImportFile(string fileName, ExportManifest manifest, bool replace, string noReplaceName, out System.Collections.Generic.List<IWorkspaceMember> importedWorkspaceMembersList)
        {
            try
            {
                TraceTopics.Workspace.status("Attempting to import {}", fileName);

                importedWorkspaceMembersList = new System.Collections.Generic.List<IWorkspaceMember>();

                foreach (var file in manifest.ExportedFiles)
                {
                    Collection<ExportedVersionedObject> exportedVersionedObjects;

                    bool resetVersion;
                    string newName;
                    FlowItem existingItem;

                    DeserializeForImport(fileName, manifest, file, replace, noReplaceName, out exportedVersionedObjects, out resetVersion, out newName, out existingItem);

                    IWorkspaceMember importedWorkspaceMember;

                    // Each pass extracts every flow of the package; this entry imports its own one.
                    var entryObjects = new Collection<ExportedVersionedObject>(exportedVersionedObjects.Where(exported => exported.FileName == file.FileName).ToList());
                    foreach (var other in exportedVersionedObjects.Where(exported => exported.FileName != file.FileName))
                    {
                        other.RevisionedDesignableObject.Dispose();
                    }

                    FinishImport(existingItem, entryObjects, resetVersion, newName, out importedWorkspaceMember);

                    importedWorkspaceMembersList.Add(importedWorkspaceMember);
                }
                
                TraceTopics.Workspace.status("Successfully imported and loaded {}", fileName);
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
                throw;
            }
        }

        /// <summary>
        /// Deserializes a buffer, used by PAG file watching, it deserializes the flow first (which should be faster then importing first)
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="manifest">The manifest.</param>
        /// <param name="manifestFile"></param>
        /// <param name="replace">if set to <c>true</c> [replace].</param>
        /// <param name="noReplaceName">Name of the no replace.</param>
        /// <param name="exportedVersionedObjects">The exported versioned objects.</param>
        /// <param name="resetVersion">if set to <c>true</c> [reset version].</param>
        /// <param name="newName">The new name.</param>
        /// <param name="existingItem">The existing item.</param>
        /// <exception cref="System.InvalidOperationException">The import file doesn't exist.
        /// or
        /// No versioned objects extracted from the package.
        /// </exception>
        internal static void DeserializeForImport(string fileName, ExportManifest manifest, ExportedManifestFile manifestFile, bool replace, string noReplaceName, out Collection<ExportedVersionedObject> exportedVersionedObjects, out bool resetVersion, out string newName, out FlowItem existingItem)
        {
            TraceTopics.Workspace.status("Attempting to deserialize: {}", fileName);

            if (!File.Exists(fileName))
            {
                throw new InvalidOperationException(string.Format("Import File Path '{0}' doesn't exist.", fileName));
            }

            //only public flows are allowed for imports
            FlowItem itemByName = FlowCache.GetFlowItemByName(manifest.Category, manifestFile.Name);

            FlowItem itemById = FlowCache.GetFlowItemById(manifest.Category, manifestFile.Id);

            // queue data that we are going to pass to finishimport
            existingItem = null;
            resetVersion = false;
            bool generateNewIds = false;
            newName = null;

            // The outcomes are as follows. Same name with replace: overwrite that item, and use
            // new ids if its id differs. Same name without replace: new ids, new revision and the
            // rename. Same id only, and deleted: restore it under the packaged name. Same id only,
            // and live: new ids and a new revision. No match: import as new with a new revision.
            if (itemByName != null)
            {
                if (replace)
                {
                    existingItem = itemByName;

                    if (existingItem.Id != manifestFile.Id)
                    {
                        generateNewIds = true;
                    }
                }
                else
                {
                    generateNewIds = true;
                    resetVersion = true;
                    newName = noReplaceName;
                }
            }
            else if (itemById != null)
            {
                if (itemById.IsDeleted)
                {
                    existingItem = itemById;
                    newName = manifestFile.Name;
                }
                else
                {
                    generateNewIds = true;
                    resetVersion = true;
                }
            }
            else
            {
                resetVersion = true;
            }

            exportedVersionedObjects = null;
            // Flows are loaded into objects here because load is true. New ids are applied only
            // when the item is not overwriting or restoring the one with the same id.
            ExtractPackageParts(fileName, ExportType.Full, out exportedVersionedObjects, true, manifest, generateNewIds);

            if (exportedVersionedObjects == null || exportedVersionedObjects.Count == 0)
            {
                throw new InvalidOperationException("No versioned objects extracted from the package");
            }

            TraceTopics.Workspace.status("Successfully deserialized: {}", fileName);

            return;
        }

        /// <summary>
        /// Finishes the import after deserialize for import has been called, update cache, deal with deleted items, etc.
        /// </summary>
        /// <param name="existingItem">The existing item.</param>
        /// <param name="exportedVersionedObjects">The exported versioned objects.</param>
        /// <param name="resetVersion">if set to <c>true</c> [reset version].</param>
        /// <param name="newName">The new name.</param>
        /// <param name="importedWorkspaceMember">The imported workspace member.</param
        ///                                                  >
        /// <exception cref="System.InvalidOperationException">Unable to check out flow for import!</exception>
        internal static void FinishImport(FlowItem existingItem, Collection<ExportedVersionedObject> exportedVersionedObjects, bool resetVersion, string newName, out IWorkspaceMember importedWorkspaceMember)
        {
            importedWorkspaceMember = null;

            // The caller passes the entry's own extracted object.
            var versionedObject = exportedVersionedObjects[0].RevisionedDesignableObject;

            if (resetVersion)
            {
                versionedObject.Revision = RevisionedDesignableObject.Versions.GetRevisionForNewFlow();
            }

            if (newName != null)
            {
                versionedObject.Name = newName;
            }

            WorkspaceMember workspaceMember = null;

            if (existingItem != null)
            {
                // The existing item's id always wins, so replacing or restoring keeps the server
                // identity even when new ids were generated in the XML.
                versionedObject.Id = existingItem.Id;

                workspaceMember = new WorkspaceMember(existingItem, default(FlowItemVersion));

                // Any existing lock, whether ours or another user's, is broken first so the
                // checkout below can succeed. A failed unlock is only logged, because the lock may
                // have been released in between.
                if (workspaceMember.IsCheckedOut || workspaceMember.IsLockedByOther)
                {
                    if (!workspaceMember.ForceUnlock())
                    {
                        TraceTopics.Workspace.warning("Failed to unlock flow during import.  Maybe a timing issue where it was unlocked right as importing by another user.");
                    }
                }
                
                // Checkout failure is the point where an import onto an existing item fails.
                if (!workspaceMember.CheckOut(false))
                {
                    TraceTopics.Workspace.error("Unable to check out flow for import!");
                    throw new InvalidOperationException("Unable to check out flow for import!");
                }

                if (!string.IsNullOrEmpty(newName))
                {
                    workspaceMember.Name = newName;
                }

                workspaceMember.CustomImage = versionedObject.CustomImage;
                workspaceMember.RevisionedDesignableObject = versionedObject;
                // The revision is taken from the checked-out member, which overrides any reset
                // applied above for existing items.
                workspaceMember.RevisionedDesignableObject.Revision = workspaceMember.Version;

                workspaceMember.IsReadOnly = false;
            }
            else
            {
                workspaceMember = new WorkspaceMember(versionedObject);
            }

            importedWorkspaceMember = workspaceMember;
        }

        /// <summary>
        /// Gets the default name of the file which is used in the save dialog.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="version">The version of the flow.</param>
        /// <param name="extension">The file extension.</param>
        /// <param name="includeVersionInFilename">Whether to include the version, think about PAGs.</param>
        /// <returns></returns>
        public static string GetDefaultNameForExport(string name, Version version, string extension, bool includeVersionInFilename)
        {
            if (includeVersionInFilename)
            {
                return string.Format(Properties.Resources.Export_Filename, RemoveInvalidFilenameCharacters(name), version.ToString(ProcessAutomationEnvironment.GetInstance().IsPASv2 ? 4 : 1), extension);
            }

            return string.Format(Properties.Resources.Export_Filename_No_Version, RemoveInvalidFilenameCharacters(name), extension);
        }

        /// <summary>
        /// Exports the flow from byte buffer.
        /// </summary>
        /// <param name="flowBuffer">The flow buffer.</param>
        /// <param name="category">The category.</param>
        /// <param name="exportType">Type of the export.</param>
        /// <param name="filename">The filename/path to the exported object.</param>
        public static void ExportFlowFromByteBuffer(byte[] flowBuffer, FlowItemCategory category, ExportType exportType, string filename)
        {

            GuardTrace.ArgumentNotNullOrEmptyString(filename, "filename", TraceTopics.Workspace);
            GuardTrace.ArgumentNotNull(flowBuffer, "flowBuffer", TraceTopics.Workspace);
            // None is only meaningful when reading, where it means "take the manifest's type", so
            // it is refused for writing.
            if (exportType == ExportType.None)
            {
                throw new System.ArgumentException("ExportType cannot be None");
            }
            using (var ms = new MemoryStream(flowBuffer))
            {
                // figure out manifest values
                string xmlId;
                string processXmlVersion;
                string name;
                Version version;
                IICRequirements icRequirements;
                // The manifest fields are read from the raw flow XML because a bare buffer carries
                // no other metadata.
                ExtractManifestInfoFromRawBuffer(ms, exportType, out processXmlVersion, out xmlId, out version, out name, out icRequirements);
                try
                {
                    using (var package = Package.Open(filename, FileMode.Create))
                    {
                        InternalExport(name,
                                       version,
                                       xmlId,
                                       processXmlVersion,
                                       flowBuffer,
                                       null,
                                       icRequirements,
                                       category,
                                       package,
                                       exportType);
                    }
                } 
                catch(Exception)
                {
                    // Any failure during export deletes the partly written file and then rethrows
                    // the original error. A failure to delete is only logged.
                    try
                    {
                        File.Delete(filename);
                    }
                    catch(Exception ex)
                    {
                        TraceTopics.Workspace.exception(ex);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Exports the versioned object from the server
        /// </summary>
        /// <param name="versionKey">The version key.</param>
        /// <param name="exportType">Type of the export.</param>
        /// <param name="filename">The filename.</param>
        /// <exception cref="System.InvalidOperationException">FlowCache.GetFlowItemById returned null</exception>
        public static void ExportFlowFromServer(VersionKey versionKey, ExportType exportType, string filename)
        {
            GuardTrace.ArgumentNotNullOrEmptyString(filename, "filename", TraceTopics.Workspace);
            GuardTrace.ArgumentNotNull(versionKey, "versionKey", TraceTopics.Workspace);
            if (exportType == ExportType.None)
            {
                throw new System.ArgumentException("ExportType cannot be None");
            }

            TraceTopics.Workspace.status("Attempting to export from server versionkey: {}, exportType: {}, filename: {}", versionKey, exportType, filename);

            var flowItem = FlowCache.GetFlowItemById(versionKey.Category, versionKey.Id);

            if (flowItem == null)
            {
                throw new InvalidOperationException("FlowCache.GetFlowItemById returned null");
            }
            
            // get flow, xml id, XmlProccessFormat
            byte[] flowBuffer;

            var status = GetXmlForVersionKey(versionKey, out flowBuffer);

            if (status != ConfigStatus.Ok || flowBuffer == null)
            {
                throw new InvalidOperationException(string.Format("ExportImport.GetXmlForVersionKey returned status: {0}", status));
            }

            // get image
            Image image = null;

            // The image is fetched only for full exports of items that have an icon file.
            // Config-only exports never contain an image part.
            if (exportType == ExportType.Full && !string.IsNullOrEmpty(flowItem.IconFile))
            {
                status = GetImageForVersionKey(versionKey, out image);

                if(status != ConfigStatus.Ok)
                {
                    throw new InvalidOperationException(string.Format("ExportImport.GetImageForVersionKey returned status: {0}", status));
                }
            }
    
            string processXmlVersion;
            Version version;
            string name;
            IICRequirements icRequirements;

            using (var ms = new MemoryStream(flowBuffer))
            {
                string xmlId;
                ExtractManifestInfoFromRawBuffer(ms, exportType, out processXmlVersion, out xmlId, out version, out name, out icRequirements);
            }

            try
            {
                using (var package = Package.Open(filename, FileMode.Create))
                {
                    InternalExport(flowItem.DisplayName, 
                                    versionKey.Version, 
                                    versionKey.Id,
                                    processXmlVersion, 
                                    flowBuffer, 
                                    image, 
                                    icRequirements, 
                                    versionKey.Category,
                                    package, 
                                    exportType);
                }
            } 
            catch (Exception)
            {
                try
                {
                    File.Delete(filename);
                }
                catch(Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Gets the XML for version key.
        /// </summary>
        /// <param name="versionKey">The version key.</param>
        /// <param name="xmlBytes">The XML bytes.</param>
        /// <returns></returns>
        internal static ConfigStatus GetXmlForVersionKey(VersionKey versionKey, out byte[] xmlBytes)
        {
            xmlBytes = null;
            var request = new GetVersionedFlowItemsRequest();
            var info = new VersionedFlowItemInfo(versionKey)
            {
                IncludeFlowXml = true,
                IncludeInputsOutputs = false,
                IncludeEvents = false
            };

            request.Add(info);

            GetVersionedFlowItemsResults queryResults = FlowCache.FlowCatalog.GetVersionedFlowItems(request);

            VersionedFlowItemResult infoResult = queryResults.GetResult(versionKey);

            ConfigStatus returnStatus = ConfigStatus.UnspecifiedError;

            // When the result has no item, the status stays UnspecifiedError and the output stays
            // null.
            if (infoResult.Item != null)
            {
                returnStatus = infoResult.Status;
                // The stored blob may be a package or plain flow XML; ExtractExport returns the
                // flow XML in both cases.
                xmlBytes = ExtractExport(ExportType.ConfigOnly, infoResult.Item.Blob);
            }

            return returnStatus;
        }

        /// <summary>
        /// Gets the image for version key.
        /// </summary>
        /// <param name="versionKey">The version key.</param>
        /// <param name="image">The image.</param>
        /// <returns></returns>
        internal static ConfigStatus GetImageForVersionKey(VersionKey versionKey, out Image image)
        {
            image = null;
            var request = new GetVersionedFlowItemsRequest();
            var info = new VersionedFlowItemInfo(versionKey)
            {
                IncludeFlowXml = true,
                IncludeInputsOutputs = false,
                IncludeEvents = false
            };

            request.Add(info);

            GetVersionedFlowItemsResults queryResults = FlowCache.FlowCatalog.GetVersionedFlowItems(request);

            VersionedFlowItemResult infoResult = queryResults.GetResult(versionKey);

            ConfigStatus returnStatus = ConfigStatus.UnspecifiedError;

            if (infoResult.Item != null)
            {
                returnStatus = infoResult.Status;
                // A clone is returned, so the caller's image is not tied to the catalog item.
                image = infoResult.Item.Image.Clone() as Image;
            }

            return returnStatus;
        }

        /// <summary>
        /// Exports from a versioned object
        /// </summary>
        /// <param name="versionedObject">The versioned object.</param>
        /// <param name="filename">The filename.</param>
        /// <param name="exportType">Type of the export.</param>
        public static void ExportFlowFromVersionedObject(IRevisionedDesignableObject versionedObject, string filename, ExportType exportType)
        {
            GuardTrace.ArgumentNotNull(versionedObject, "versionedObject", TraceTopics.Workspace);

            try
            {
                // FileMode.Create overwrites any existing file at this path.
                using (var package = Package.Open(filename, FileMode.Create))
                {
                    try
                    {

                        var definition = versionedObject.Definition as IRevisionedDesignableObjectDefinition;
                        if (definition == null)
                        {
                            TraceTopics.Workspace.error("Failed to export a versioned object because the definition wasn't a revisioned def.  Probably wrong object passed to Export.");
                            throw new InvalidOperationException("Failed to export a versioned object because the definition wasn't a revisioned def.  Probably wrong object passed to Export.");
                        }

                        var flowBuffer = DoXmlHelper.Serialize(versionedObject);

                        if (flowBuffer == null)
                        {
                            TraceTopics.Workspace.error("Failed to serialize the object passed to import, giving up on exporting from RevisionedDesignableObject.");
                            throw new InvalidOperationException("Failed to serialize the object passed to import, giving up on exporting from RevisionedDesignableObject.");
                        }

                        InternalExport(versionedObject.Name, versionedObject.Revision, versionedObject.Id,
                                       versionedObject.MetaData.ProcessXmlFormat, flowBuffer, versionedObject.CustomImage, versionedObject.ICRequirements, definition.Category,
                                       package, exportType);
                    }
                    catch (Exception ex)
                    {
                        TraceTopics.Workspace.exception(ex);
                        throw;
                    }
                }
            }
            catch (Exception)
            {
                try
                {
                    File.Delete(filename);
                }
                catch( Exception ex)
                {
                    TraceTopics.Workspace.exception(ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Internals the export.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        /// <param name="id">The id.</param>
        /// <param name="processVersion">The process version</param>
        /// <param name="flowBuffer">The flow buffer.</param>
        /// <param name="image">The image.</param>
        /// <param name="icRequirements"></param>
        /// <param name="category">The category.</param>
        /// <param name="package">The package.</param>
        /// <param name="exportType">Type of the export.</param>
        internal static void InternalExport(string name, Version version, string id, string processVersion, byte[] flowBuffer, Image image, IICRequirements icRequirements, FlowItemCategory category, Package package, ExportType exportType)
        {
                Uri flowUri = null;

                string hash = string.Empty;

                using (var memoryStream = new MemoryStream(flowBuffer))
                {
                    memoryStream.Position = 0;

                    hash = ComputeHashForByteStream(memoryStream);

                    string flowPartLocation;

                    // The part name decides the lookup key used on import. It is
                    // "<Category>s/<escaped name>.xml" here, for example "Publics/My%20Flow.xml".
                    // Otherwise the major version is appended, as in "Publics/My%20Flow-v2.xml".
                    if (ProcessAutomationEnvironment.GetInstance().IsPASv2)
                    {
                        // Invalid file name characters are stripped before URI escaping, so the
                        // part name is usable both as a pack URI and as a file name.
                        flowPartLocation = string.Format("{0}s/{1}.xml", category, Uri.EscapeDataString(RemoveInvalidFilenameCharacters(name)));
                    }
                    else
                    {
                        flowPartLocation = string.Format("{0}s/{1}-v{2}.xml", category, Uri.EscapeDataString(RemoveInvalidFilenameCharacters(name)), version.ToString(1));
                    }

                    flowUri = new Uri(flowPartLocation, UriKind.Relative);

                    var flowPart = package.CreatePart(PackUriHelper.CreatePartUri(flowUri), "text/xml", CompressionOption.Normal);

                    package.CreateRelationship(flowPart.Uri, TargetMode.Internal, "Flows");

                    

                    // The stream was rewound by the hash step, so the whole buffer is written to
                    // the part.
                    CopyStream(memoryStream, flowPart.GetStream());

                    if (image != null)
                    {
                        // The image part name uses the full version string, while the flow part
                        // uses at most the major version.
                        string imagePartLocation = string.Format("Images/{0}-v{1}.png", Uri.EscapeDataString(RemoveInvalidFilenameCharacters(name)), version);

                        var imagePart = package.CreatePart(PackUriHelper.CreatePartUri(new Uri(imagePartLocation, UriKind.Relative)), "image/png", CompressionOption.Normal);

                        using (var imageMemoryStream = new MemoryStream())
                        {
                            image.Save(imageMemoryStream, System.Drawing.Imaging.ImageFormat.Png);

                            imageMemoryStream.Position = 0;

                            CopyStream(imageMemoryStream, imagePart.GetStream());

                            package.CreateRelationship(imagePart.Uri, TargetMode.Internal, "FlowsImages");
                        }
                    }

                }

                // The manifest is written after the flow part, so it can carry that part's
                // resolved URI and hash.
                using (var memoryStream = new MemoryStream())
                {
                    using (var xmlTextWriter = new XmlTextWriter(memoryStream, new UTF8Encoding(false)))
                    {
                        // Manifests written here are always version 3. ExtractManifest treats
                        // anything below 2 as legacy and rebuilds it.
                        var manifest = new ExportManifest(exportType, category, 3);

                        // This resolves to the absolute part URI, for example
                        // "/Publics/MyFlow.xml". That is the same string ExtractPackageParts
                        // compares against flowPart.Uri.OriginalString on import.
                        string manifestPath = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), flowUri).OriginalString;

                        manifest.ExportedFiles.Add(new ExportedManifestFile(manifestPath, hash, id, name, processVersion, icRequirements, category));

                        var serializer = new XmlSerializer(typeof(ExportManifest));

                        serializer.Serialize(xmlTextWriter, manifest);

                        var manifestPart =
                            package.CreatePart(
                                PackUriHelper.CreatePartUri(new Uri("Manifest.xml", UriKind.Relative)), "text/xml",
                                CompressionOption.Normal);

                        // The serializer has written to the stream; rewinding to 0 makes sure the
                        // whole manifest is copied into the part.
                        memoryStream.Position = 0;

                        CopyStream(memoryStream, manifestPart.GetStream());

                        package.CreateRelationship(manifestPart.Uri, TargetMode.Internal, "Manifest");
                    }
                }
            
        }

        /// <summary>
        /// Returns the Base64 MD5 of the stream from its current position to the end. It then
        /// rewinds to 0, so the same stream can be copied or parsed next without a manual reset.
        /// </summary>
        private static string ComputeHashForByteStream(Stream stream)
        {
            var result = Convert.ToBase64String(MD5Provider.ComputeHash(stream));
            
            stream.Position = 0;

            return result;
        }

        /// <summary>
        /// Extracts an export to an xml buffer (the actual flow xml in a byte[]
        /// </summary>
        /// <param name="exportType">Type of the export.</param>
        /// <param name="blob">A blob of either a package, or xml data</param>
        /// <returns>the actual flow data</returns>
        internal static byte[] ExtractExport(ExportType exportType, byte[] blob)
        {
            // if it isn't a package, let it fall through and replicate the existing behavior
            try
            {
                using (var ms = new MemoryStream(blob))
                {
                    using (var package = Package.Open(ms, FileMode.Open))
                    {
                        return ExtractExport(ExportType.ConfigOnly, package);
                    }
                }
            }
            catch (FileFormatException)
            {
                // it is supposedly not a package export so fall through
                return blob;
            }
        }

        /// <summary>
        /// Extracts an export to an xml buffer (the actual flow xml in a byte[]
        /// </summary>
        /// <param name="exportType">Type of the export.</param>
        /// <param name="package">The package.</param>
        /// <returns></returns>
        internal static byte[] ExtractExport(ExportType exportType, Package package)
        {
            Collection<ExportedVersionedObject> extractedObjects;

            ExportManifest manifest = null;
            try
            {
                ExtractManifest(package, exportType, out manifest);

                ExtractPackageParts(package, exportType, out extractedObjects, false, manifest, false);

                // Exactly one flow is expected; otherwise null is returned and the caller must
                // handle it.
                if (extractedObjects.Count != 1)
                {
                    TraceTopics.Workspace.error("Error reading export, extracted objects count={}", extractedObjects.Count);
                    return null;
                }

                return extractedObjects[0].FlowBuffer;
            }
            finally
            {
                // The manifest is disposed on every path, including when extraction throws.
                if (manifest != null)
                {
                    manifest.Dispose();
                }
            }
        }

        /// <summary>
        /// Extracts the parts of a package and returns a collection of what it got back.
        /// </summary>
        /// <param name="packagePath">The package path.</param>
        /// <param name="expectedExportType">Type of the expected export.</param>
        /// <param name="extractedObjects">The extracted objects.</param>
        /// <param name="load">if set to <c>true</c> [load].</param>
        /// <param name="manifest">The manifest.</param>
        /// <param name="changeIds">if set to <c>true</c> [change ids].</param>
        private static void ExtractPackageParts(string packagePath, ExportType expectedExportType, out Collection<ExportedVersionedObject> extractedObjects, bool load, ExportManifest manifest, bool changeIds)
        {
            TraceTopics.Workspace.status("Openning package at: {}", packagePath);

            // The package is opened read-only, so several readers can inspect the same file. It is
            // disposed even when extraction throws.
            Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read);
            try
            {
                ExtractPackageParts(package, expectedExportType, out extractedObjects, load, manifest, changeIds);
            }
            finally
            {
                if (package != null)
                {
                    ((IDisposable)package).Dispose();
                }
            }
        }

        /// <summary>
        /// Extracts the manifest.
        /// </summary>
        /// <param name="fileName">The full path to the package.</param>
        /// <param name="expectedExportType">Type of the expected export type to validate against.</param>
        /// <returns></returns>
        public static ExportManifest ExtractManifest(string fileName, ExportType expectedExportType)
        {
            TraceTopics.Workspace.status("Openning package at: {}", fileName);

            ExportManifest manifest = null;

            // This check gives a clearer error than Package.Open would give for a missing file.
            if (!File.Exists(fileName))
            {
                throw new InvalidOperationException(string.Format("Manifest File Path '{0}' doesn't exist.", fileName));
            }

            Package package = Package.Open(fileName, FileMode.Open, FileAccess.Read);
            try
            {
                ExtractManifest(package, expectedExportType, out manifest);
            }
            finally
            {
                if (package != null)
                {
                    ((IDisposable)package).Dispose();
                }
            }

            return manifest;
        }

        /// <summary>
        /// Extracts the manifest.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="expectedExportType">Type of the expected export.</param>
        /// <param name="manifest">The manifest.</param>
        private static void ExtractManifest(Package package, ExportType expectedExportType, out ExportManifest manifest)
        {
            manifest = null;

            PackagePart packagePart = null;

            try
            {
                var manifestUri = new Uri("/Manifest.xml", UriKind.Relative);
                // A missing manifest part, or an error reading it, is not fatal; it falls through
                // to the legacy rebuild below.
                if (package.PartExists(manifestUri))
                {
                    packagePart = package.GetPart(manifestUri);
                }
                else
                {
                    TraceTopics.Workspace.status("This package does not contain a manifest.  It should be an old package.");
                }
            }
            catch (InvalidOperationException ex)
            {
                TraceTopics.Workspace.exception(ex, "An error occurred while attempting to load the manifest.  It should be an old package.");
            }

            if (packagePart != null)
            {
                var serializer = new XmlSerializer(typeof(ExportManifest));

                manifest = serializer.Deserialize(packagePart.GetStream()) as ExportManifest;

                TraceTopics.Workspace.status("Loaded a v{} manifest.", manifest.Version);
            }

            if (manifest != null)
            {
                // If our requested export type is None (default value), and we have a manifest, export type should be whatever is in the manifest
                if (expectedExportType == ExportType.None)
                {
                    expectedExportType = manifest.Type;
                }

                // If we have a manifest of a different type, log a warning
                else if (manifest.Type != expectedExportType)
                {
                    TraceTopics.Workspace.warning("Expected export type of {}, but got {} instead.", expectedExportType, manifest.Type);
                }
            }
            
            // Packages with no manifest, or one below version 2, get a rebuilt version 3 manifest.
            // Its category is forced to Public, and its entries are taken from the flow parts
            // themselves.
            if(manifest == null || manifest.Version < 2)
            {
                TraceTopics.Workspace.status("This package was made before manifest v2, so we're going to build one up off the actual flow xml");
                if (manifest == null)
                {
                    manifest = new ExportManifest(expectedExportType, FlowItemCategory.Public, 3);
                }
                else
                {
                    manifest.Version = 3;

                    manifest.Category = FlowItemCategory.Public;
                }

                foreach (PackageRelationship relationship in package.GetRelationshipsByType("Flows"))
                {
                    Uri flowUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);

                    PackagePart flowPart = package.GetPart(flowUri);

                    // In a rebuilt manifest the hashes come from the parts as they are now, so the
                    // later hash check cannot detect changes in legacy packages.
                    string hash = ComputeHashForByteStream(flowPart.GetStream());
                    flowPart.GetStream().Position = 0;
                    string filename = flowPart.Uri.OriginalString;

                    string xmlVersion;
                    string id;
                    Version version;
                    string name;
                    IICRequirements icRequirements;
                    ExtractManifestInfoFromRawBuffer(flowPart.GetStream(), expectedExportType, out xmlVersion, out id,
                                                     out version, out name, out icRequirements);
                    // An existing entry for the same part keeps its stored hash. Its id, name, XML
                    // version, requirements and category are refreshed from the flow XML.
                    var existingFile = manifest.ExportedFiles.FirstOrDefault(file => file.FileName == filename);
                    if(existingFile == null)
                    {
                        existingFile = new ExportedManifestFile(filename,
                                                                hash,
                                                                id,
                                                                name,
                                                                xmlVersion,
                                                                icRequirements, manifest.Category);
                        manifest.ExportedFiles.Add(existingFile);
                    }
                    else
                    {
                        existingFile.Id = id;
                        existingFile.Name = name;
                        existingFile.XmlVersion = xmlVersion;
                        existingFile.ICRequirements = icRequirements;
                        existingFile.Category = manifest.Category;
                    }
                }
            }
        }

        /// <summary>
        /// Extracts the manifest info from raw buffer.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="exportType">Type of the export.</param>
        /// <param name="processXmlFormat">The process XML format.</param>
        /// <param name="id">The id.</param>
        /// <param name="version">The version.</param>
        /// <param name="name">The name.</param>
        /// <param name="icRequirements"></param>
        private static void ExtractManifestInfoFromRawBuffer(Stream stream, ExportType exportType, out string processXmlFormat, out string id, out Version version, out string name, out IICRequirements icRequirements)
        {
            ExtractManifestAndResourceInfoFromRawBuffer(stream, exportType, out processXmlFormat, out id, out version, out name, out icRequirements);
        }

        /// <summary>
        /// Extracts the manifest and resource info from raw buffer.
        /// </summary>
        /// <param name="stream">The stream to a flow xml.</param>
        /// <param name="exportType">Type of the export.</param>
        /// <param name="processXmlFormat">The process process XML format in the metadata.</param>
        /// <param name="id">The id of the flow xml.</param>
        /// <param name="version">The version of the flow xml.</param>
        /// <param name="name">The name of the flow xml.</param>
        /// <param name="icRequirements"></param>
        private static void ExtractManifestAndResourceInfoFromRawBuffer(Stream stream, ExportType exportType, out string processXmlFormat, out string id, out Version version, out string name,
                                                                        out IICRequirements icRequirements)
        {
            processXmlFormat = string.Empty;
            id = string.Empty;
            name = string.Empty;
            icRequirements = null;
            version = null;

            // Every parse failure is logged and swallowed. The outputs then keep whatever was set
            // before the failure: empty strings, a null version or null requirements. A missing
            // id, revision or name attribute ends parsing at that point.
            try
            {
                using (var xmlTextReader = DoXmlHelper.GetXmlTextReader(stream))
                {
                    var document = new XmlDocument();
                    document.Load(xmlTextReader);
                    var namespaceManager = new XmlNamespaceManager(document.NameTable);
                    namespaceManager.AddNamespace("ipa", DoXmlHelper.DefaultNamespace);
                    namespaceManager.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                    XmlElement element = document.DocumentElement;

                    if (element != null)
                    {
                        var idAttribute = element.Attributes["id"];
                        id = idAttribute.Value;

                        var versionAttribute = element.Attributes["revision"];
                        version = VersionHelper.ParseRelaxed(versionAttribute.Value);

                        var nameAttribute = element.Attributes["name"];
                        name = nameAttribute.Value;

                        // Both lookups are anchored to the actual root element name, inside the
                        // DoXmlHelper default namespace under the "ipa" prefix.
                        XmlNode metaDataXmlNode = document.SelectSingleNode("/ipa:" + element.Name + "/ipa:MetaData", namespaceManager);

                        if (metaDataXmlNode != null && metaDataXmlNode.Attributes != null)
                        {
                            var attribute = metaDataXmlNode.Attributes["processXmlFormat"];

                            if (attribute != null)
                            {
                                processXmlFormat = attribute.Value;
                            }
                        }
                        var icRequirementsNode = document.SelectSingleNode("/ipa:" + element.Name + "/ipa:ICRequirements", namespaceManager);
                        if (icRequirementsNode != null)
                        {
                            // Requirements are built only when the node exists. Otherwise they
                            // stay null, which PreImportFile treats as no licence needed.
                            icRequirements = new ICRequirements(null);
                            using (XmlTextReader reader = DoXmlHelper.GetXmlStringReader(icRequirementsNode.OuterXml))
                                DoXmlHelper.ReadXml(reader, icRequirements, string.Empty);
                        }
                    }
                    else
                    {
                        TraceTopics.Workspace.error("Unable to get root element when getting process xml format, odd.");
                    }
                }
            }
            catch (Exception ex)
            {
                TraceTopics.Workspace.exception(ex);
            }
        }

        /// <summary>
        /// Extracts the parts from a passed in package, only intended to be used internally
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="expectedExportType">Type of the expected export type to validate against.</param>
        /// <param name="extractedObjects">The extracted objects collection to return</param>
        /// <param name="load">if set to <c>true</c> if we should load the flows in the export.</param>
        /// <param name="manifest">The manifest.</param>
        /// <param name="changeIds">if set to <c>true</c> [change ids].</param>
        private static void ExtractPackageParts(System.IO.Packaging.Package package, ExportType expectedExportType, out Collection<ExportedVersionedObject> extractedObjects, bool load, ExportManifest manifest, bool changeIds)
        {
            extractedObjects = new Collection<ExportedVersionedObject>();

            foreach (PackageRelationship relationship in package.GetRelationshipsByType("Flows"))
            {
                Uri flowUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);

                PackagePart flowPart = package.GetPart(flowUri);

                MemoryStream memoryStream = new MemoryStream();
                try
                {
                    CopyStream(flowPart.GetStream(), memoryStream);

                    // The hash is taken from the bytes as stored, before any id rewrite. That way
                    // it still matches the hash the exporter wrote into the manifest.
                    string hash = ComputeHashForByteStream(memoryStream);

                    // if we're generating new ids, change them now
                    if (changeIds)
                    {
                        // Rewrites the ids in the flow XML so the import does not reuse ids that
                        // already exist. The rewritten bytes replace the stream, and the old
                        // stream is disposed here so the finally block only disposes the new one.
                        byte[] flowBuffer = PELMEDEX.ProcessAutomation.Core.ClipboardOperations.ClipboardContentsCache.UpdateIds(memoryStream);
                        memoryStream.Dispose();
                        memoryStream = new MemoryStream(flowBuffer);
                    }

                    string category = null;
                    string id = null;

                    // A part URI such as "/Publics/MyFlow.xml" splits into "", "Publics" and
                    // "MyFlow.xml". That gives the category "Public" and the id "MyFlow". Any URI
                    // with fewer than three segments is rejected.
                    string[] segments = flowUri.OriginalString.Split(new char[] { '/' });
                    
                    if (segments.Length > 2)
                    {
                        // we don't need the final s in the type (so we can do an easy enum.Parse below)
                        category = segments[1];
                        // The folder name is the category enum name plus "s", as written by
                        // InternalExport. Dropping the last character lets Enum.Parse match the
                        // enum name.
                        category = category.Substring(0, category.Length - 1);
                        
                        id = segments[2];
                        // This assumes the part name ends with the four characters ".xml". The
                        // result is the escaped file name, not the flow's XML id, and it is the
                        // key used to look up the image.
                        id = id.Substring(0, id.Length - 4); // trim off the .xml off the end of the id line
                        
                    }
                    else
                    {
                        TraceTopics.Workspace.error("There's an error with the paa file format.");
                        throw new InvalidOperationException("There's an error with the paa file format.");
                    }

                    ExportedVersionedObject version;
                    if (load)
                    {
                        FlowItemCategory enumCategory = (FlowItemCategory)Enum.Parse(typeof(FlowItemCategory), category, true);

                        IRevisionedDesignableObject versionedObject = Workspace.LoadRevisionedObjectFromMemoryStream(enumCategory, memoryStream);

                        if (versionedObject == null)
                        {
                            TraceTopics.Workspace.error("Unable to deserialize export!");
                            throw new InvalidOperationException("Unable to deserialize export!");
                        }

                        // A corrupt image is logged and skipped, so the flow still imports without
                        // its custom image.
                        byte[] imageBytes = FindImageBufferForExportedFlow(package, id);
                        if (imageBytes != null)
                        {
                            // The stream stays open, as the image reads from it for as long as it lives.
                            var imageMemoryStream = new MemoryStream(imageBytes);
                            try
                            {
                                versionedObject.CustomImage = Image.FromStream(imageMemoryStream);
                            }
                            catch (Exception ex)
                            {
                                TraceTopics.Workspace.exception(ex);
                            }
                        }
                       
                        version = new ExportedVersionedObject
                        {
                            RevisionedDesignableObject = versionedObject,
                            Hash = hash,
                            FileName = flowUri.OriginalString
                        };
                    }
                    else
                    {
                        
                        // When not loading, the raw bytes, possibly with rewritten ids, and the
                        // image bytes are returned without parsing.
                        var flowByteBuffer = memoryStream.ToArray();
                        var imageByteBuffer = FindImageBufferForExportedFlow(package, id);

                        version = new ExportedVersionedObject
                        {
                            Hash = hash,
                            FlowBuffer = flowByteBuffer,
                            ImageBuffer = imageByteBuffer,
                            FileName = flowUri.OriginalString
                        };
                    }

                    // Every flow part must have a manifest entry with the same part URI and an
                    // equal hash. A missing entry or a differing hash aborts the whole extraction.
                    if (manifest != null)
                    {
                        bool foundInManifest = false;

                        foreach (ExportedManifestFile file in manifest.ExportedFiles)
                        {
                            if (file.FileName == version.FileName)
                            {
                                if (version.Hash != file.Hash)
                                {
                                    TraceTopics.Workspace.error("Hashes for \"{}\" didn't match.", version.FileName);
                                    throw new InvalidOperationException(
                                        string.Format("Hash for \"{0}\" didn't match.", version.FileName));
                                }

                                foundInManifest = true;

                                break;
                            }
                        }

                        if (!foundInManifest)
                        {
                            TraceTopics.Workspace.error("Unable to find \"{}\" in manifest!", version.FileName);
                            throw new InvalidOperationException(
                                string.Format("Unable to find \"{0}\" in manifest!", version.FileName));
                        }
                    
                    }
                    else if(expectedExportType == ExportType.ConfigOnly)
                    {
                        TraceTopics.Workspace.error("No manifest found in a config export.");
                        throw new InvalidOperationException("Config exports should have a manifest!");
                    }
                    
                    extractedObjects.Add(version);
                }
                finally
                {
                    if (memoryStream != null)
                    {
                        memoryStream.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the image buffer for exported flow.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="name">The name.</param>
        private static byte[] FindImageBufferForExportedFlow(Package package, string name)
        {
            // find the image
            foreach (PackageRelationship relationship in package.GetRelationshipsByType("FlowsImages"))
            {
                Uri imageUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), relationship.TargetUri);

                string[] splitFilename = imageUri.OriginalString.Split(new[] {'/'});

                // Image paths must have at least three '/' segments, such as "", "Images" and
                // "name.png". A malformed image entry stops the search with no image rather than
                // failing the import.
                if (splitFilename.Length < 3)
                {
                    TraceTopics.Workspace.error("There's an error with an image in the export file format.");
                    return null;
                }

                // The image is "<name>-v<version>.png"; the flow's key is "<name>" or "<name>-v<major>".
                string imageName = Path.GetFileNameWithoutExtension(splitFilename[2]);
                int versionStart = imageName.LastIndexOf("-v", StringComparison.Ordinal);

                if(versionStart < 0)
                {
                    TraceTopics.Workspace.error("There's an error with an image in the export file format.");
                    return null;
                }

                // The first image whose key matches wins, and its bytes are copied out before the
                // package is closed.
                if(name == imageName.Substring(0, versionStart) || name == imageName.Substring(0, versionStart) + "-v" + imageName.Substring(versionStart + 2).Split('.')[0])
                {
                    PackagePart imagePart = package.GetPart(imageUri);
                    
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        CopyStream(imagePart.GetStream(), memoryStream);
                        return memoryStream.ToArray();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies from the source's current position to its end in 4 KB chunks, then rewinds the
        /// target to 0. Callers depend on that rewind: the hash computed right after a copy reads
        /// the whole buffer. The target must therefore be seekable.
        /// </summary>
        private static void CopyStream(Stream source, Stream target)
        {
            const int bufferSize = 4096;
            byte[] buffer = new byte[bufferSize];
            int numRead;
            while ((numRead = source.Read(buffer, 0, bufferSize)) > 0)
            {
                target.Write(buffer, 0, numRead);
            }

            target.Position = 0;
        }

        /// <summary>
        /// Null or empty names are returned as they are. Otherwise every character that is invalid
        /// in a file name is removed, for example "a:b?c" becomes "abc".
        /// </summary>
        private static string RemoveInvalidFilenameCharacters(string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                var invalidChars = Path.GetInvalidFileNameChars();

                foreach (var invalidChar in invalidChars)
                {
                    filename = filename.Replace(invalidChar.ToString(), string.Empty);
                }
            }

            return filename;
        }
    }
}
