// Export, export as template, import, a new flow from a template and the package and manifest helpers. Under
// Mono a file dialog is a form (CommonDialog+DialogForm) and is answered like one; the round trips call the
// ExportImport steps behind the dialogs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using PELMEDEX.Cafe.Interface.Navigation;
using PELMEDEX.Cafe.Interface.Services;
using PELMEDEX.ProcessAutomation.Base;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workflow.Main;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;

namespace Enterprise.Tests.Workspace
{
    [Collection("Workspace")]
    public class ExportImportTests : IDisposable
    {
        /// <summary>
        /// Definition id of the flow type; NewFlow creates flows of it, and the template test looks
        /// up its definition to find the template category and the source type.
        /// </summary>
        private const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        /// <summary>
        /// Shared across the "Workspace" collection, so the workspace and its members persist
        /// between tests of every class in it.
        /// </summary>
        private readonly HostFixture _host;
        /// <summary>
        /// Ids of the workspace members that existed before this test ran. Dispose removes every
        /// member whose id is missing from this set.
        /// </summary>
        private readonly HashSet<string> _before;

        /// <summary>
        /// xUnit builds a new instance for each test, so this setup and Dispose bracket every
        /// single test.
        /// </summary>
        public ExportImportTests(HostFixture host)
        {
            _host = host;
            // Mono's file dialog opens the folder it remembers in ~/.mono/mwf_config, and stalls when that
            // folder is gone (an earlier run's): it starts in this run's data folder instead.
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig")
                .GetMethod("SetValue", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new object[] { "FileDialog", "LastFolder", _host.DataFolder });
            // Waiting for idle first keeps the snapshot from being taken while earlier background
            // work is still adding or removing members.
            _host.WaitFor(() => !_host.Workspace.IsBusy);
            // The member list is read and copied into a list on the UI thread. Only the ids leave
            // it.
            _before = new HashSet<string>(_host.OnUi(() => _host.Workspace.Members.Select(m => m.Id).ToList()));
        }

        /// <summary>The next test (of any class) starts with no background work of this one and without the
        /// members this one added.</summary>
        public void Dispose()
        {
            // Waiting for idle lets members that this test's background work is still adding
            // appear in Members, so the loop below removes them too.
            _host.WaitFor(() => !_host.Workspace.IsBusy);
            _host.OnUi(() =>
            {
                // ToList copies the filtered members before any removal, because RemoveMember
                // changes the Members collection that Where is reading.
                foreach (IWorkspaceMember member in _host.Workspace.Members.Where(m => !_before.Contains(m.Id)).ToList())
                {
                    _host.Workspace.RemoveMember(member, true);
                }
            });
            // A second wait lets the background work that removal starts finish before the next
            // test takes its snapshot.
            _host.WaitFor(() => !_host.Workspace.IsBusy);
        }

        [Fact]
        public void ExportFromObject_ThenImportUnderANewName_KeepsTheFlowImageAndHash()
        {
            IWorkspaceMember member = NewFlow();
            string file = TempFile(".paa");
            _host.OnUi(() =>
            {
                // A blank 32 by 32 image is set, so the import at the end can show that the image
                // survives the round trip.
                member.RevisionedDesignableObject.CustomImage = new Bitmap(32, 32);
                ExportImport.ExportFlowFromVersionedObject(member.RevisionedDesignableObject, file, ExportType.Full);
            });

            // The flow is serialized again after the export. The manifest hash can only match if
            // the export hashed exactly these bytes.
            byte[] flow = _host.OnUi(() => DoXmlHelper.Serialize(member.RevisionedDesignableObject));
            using (MD5 md5 = MD5.Create())
            using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
            {
                ExportedManifestFile entry = manifest.ExportedFiles.Single();
                // The entry hash is the Base64 text of the MD5 digest of the flow bytes: 16 digest
                // bytes give 24 characters.
                Assert.Equal(Convert.ToBase64String(md5.ComputeHash(flow)), entry.Hash);
                Assert.Equal(member.Name, entry.Name);
                Assert.Equal(member.Id, entry.Id);
                Assert.Equal(3, manifest.Version);
            }

            string newName = member.Name + " Imported";
            // Passing replace false with a new name imports a copy. The helper reads the manifest
            // and returns the members the import created.
            IWorkspaceMember copy = Import(file, false, newName).Single();
            Assert.Equal(newName, copy.Name);
            // A different id proves the import made a new member instead of overwriting the
            // exported one.
            Assert.NotEqual(member.Id, copy.Id);
            Assert.NotNull(copy.RevisionedDesignableObject.CustomImage);
        }

        [Fact]
        public void Import_OfAFlowWhoseNameHasADot_KeepsItsImage()
        {
            // The name holds a dot ("Release 2.1 …") plus eight hex characters of a Guid, so
            // reruns never clash. The flow is built in memory and never added to the workspace.
            Process flow = new Process { Name = "Release 2.1 " + Guid.NewGuid().ToString("N").Substring(0, 8), CustomImage = new Bitmap(32, 32) };
            string file = TempFile(".paa");
            _host.OnUi(() => ExportImport.ExportFlowFromVersionedObject(flow, file, ExportType.Full));
            // Importing with replace and no new name must still bring the custom image across
            // despite the dot in the name.
            Assert.NotNull(Import(file, true, null).Single().RevisionedDesignableObject.CustomImage);
        }

        [Fact]
        public void ExportFromServer_ThenImportWithReplace_OverwritesTheSameFlow()
        {
            IWorkspaceMember member = NewFlow();
            // Checking in gives the server a version, so ExportFlowFromServer can fetch it by
            // category, id and version.
            Assert.True(_host.OnUi(() => ((WorkspaceMember)member).CheckIn()));
            string file = TempFile(".paa");
            _host.OnUi(() => ExportImport.ExportFlowFromServer(new VersionKey(member.Category, member.Id, member.Version), ExportType.Full, file));

            using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
            {
                bool replace;
                string newName;
                // False asks for pre-import without UI, as the template test also does. True means
                // the package may be imported.
                Assert.True(_host.OnUi(() => ExportImport.PreImportFile(file, false, manifest, out replace, out newName)));
            }
            // With replace, the import keeps the id and name of the existing flow and leaves it
            // checked out.
            IWorkspaceMember replaced = Import(file, true, null).Single();
            Assert.Equal(member.Id, replaced.Id);
            Assert.Equal(member.Name, replaced.Name);
            Assert.True(replaced.IsCheckedOut);
        }

        [Fact]
        public void PreImport_RefusesANewerXmlFormatAndALicenceTheServerDoesNotGrant()
        {
            IWorkspaceMember member = NewFlow();
            string file = TempFile(".paa");
            _host.OnUi(() =>
            {
                // The licence set here is the one the manifest must report as RequiredLicense. The
                // test expects the server not to grant it.
                member.RevisionedDesignableObject.ICRequirements.RequiredLicenseNoValidation = "I3_FEATURE_TEMPLATE_TEST";
                ExportImport.ExportFlowFromVersionedObject(member.RevisionedDesignableObject, file, ExportType.Full);
            });

            using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
            {
                bool replace;
                string newName;
                Assert.Equal("I3_FEATURE_TEMPLATE_TEST", manifest.ExportedFiles[0].ICRequirements.RequiredLicense);
                // PreImportFile reports a refused licence as an InvalidOperationException that
                // wraps a LicenseUnavailableException.
                Exception licence = Assert.Throws<InvalidOperationException>(() => _host.OnUi(() => ExportImport.PreImportFile(file, false, manifest, out replace, out newName)));
                Assert.IsType<LicenseUnavailableException>(licence.InnerException);

                // Only the in-memory manifest changes, not the file. If the latest supported
                // version had major 4, the XmlVersion becomes "5.0". The licence is still missing
                // at this point, so the expected format exception shows the XML version is checked
                // before the licence.
                manifest.ExportedFiles[0].XmlVersion = new Version(SupportedVersions.Processes.LatestVersion.Major + 1, 0).ToString();
                Exception newer = Assert.Throws<InvalidOperationException>(() => _host.OnUi(() => ExportImport.PreImportFile(file, false, manifest, out replace, out newName)));
                Assert.IsType<UnsupportedProcessXmlFormatException>(newer.InnerException);
            }
        }

        [Fact]
        public void ImportFile_OfAPackageWithTwoFlows_ImportsEachFlowOnce()
        {
            // Eight hex characters of a Guid keep both flow names unique across runs.
            string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
            Process first = new Process { Name = "First " + suffix };
            Process second = new Process { Name = "Second " + suffix };
            string file = TempFile(".paa");
            // The package is written without a manifest, so the import must find the flows from
            // the package parts alone.
            WriteLegacyPackage(file, first, second);

            List<IWorkspaceMember> members = Import(file, true, null);
            // OrderBy puts "First …" before "Second …", so the order in which the import returns
            // members does not matter.
            Assert.Equal(new[] { first.Name, second.Name }, members.Select(m => m.Name).OrderBy(n => n));
            // Two distinct ids mean each flow was imported once, with no duplicate and no merge.
            Assert.Equal(2, members.Select(m => m.Id).Distinct().Count());
        }

        [Fact]
        public void Manifest_SkipsAnElementItDoesNotKnow()
        {
            // Hash comes before the unknown Extra element and Name after it. Extra mixes a child
            // element with text, so the reader must skip the whole element and still read Name,
            // Category and Version.
            string xml = "<ExportManifest><ExportedFiles><ExportedManifestFile><Hash>abc</Hash><Extra><Part>1</Part>text</Extra>"
                + "<Name>Flow</Name><Category>Flow</Category></ExportedManifestFile></ExportedFiles><Version>3</Version></ExportManifest>";
            // The manifest is deserialized straight from the string with XmlSerializer, with no
            // package involved.
            ExportManifest manifest = (ExportManifest)new System.Xml.Serialization.XmlSerializer(typeof(ExportManifest)).Deserialize(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)));
            ExportedManifestFile entry = manifest.ExportedFiles.Single();
            Assert.Equal(new[] { "abc", "Flow" }, new[] { entry.Hash, entry.Name });
            // The element text "Flow" must map onto the FlowItemCategory enum value.
            Assert.Equal(FlowItemCategory.Flow, entry.Category);
            Assert.Equal(3, manifest.Version);
        }

        [Fact]
        public void Templates_SortTheTopMostOnesFirstAndEachGroupByName()
        {
            // Names mix upper and lower case, and top-most and plain templates are interleaved.
            var templates = new List<ITemplate>
            {
                new Template { Name = "Zeta", IsTopMost = true }, new Template { Name = "beta" },
                new Template { Name = "Alpha", IsTopMost = true }, new Template { Name = "Gamma" }, new Template { Name = "Delta", IsTopMost = true },
            };
            templates.Sort(new CompareTemplates().Compare);
            // The top-most templates come first, then the rest, each group sorted by name. "beta"
            // sorting before "Gamma" shows the name comparison ignores case, because an ordinal
            // comparison would put 'G' (0x47) before 'b' (0x62).
            Assert.Equal(new[] { "Alpha", "Delta", "Zeta", "beta", "Gamma" }, templates.Select(t => t.Name));
        }

        [Fact]
        public void ExportCommand_ProposesAPackageNameAndWritesThePackage()
        {
            IWorkspaceMember member = NewFlow();
            // Begin starts the command without waiting for it, because the file dialog it opens
            // blocks until AnswerFileDialog presses its button.
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.Export].Invoke(NavItemOf(member)));
            // Passing null keeps the dialog's proposed name. The returned value is that proposal.
            string proposed = AnswerFileDialog(null);
            // The proposed package name is the flow name followed by "-1.paa".
            Assert.Equal(member.Name + "-1.paa", proposed);
            // The dialog opens in the data folder set in the constructor, so the package is
            // written there.
            string file = Path.Combine(_host.DataFolder, proposed);
            // Waiting only for idle could return before the file is written, so the file's
            // existence is awaited as well.
            _host.WaitFor(() => !_host.Workspace.IsBusy && File.Exists(file));
            using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
            {
                Assert.Equal(member.Id, manifest.ExportedFiles.Single().Id);
            }
        }

        [Fact]
        public void ImportCommand_OnANameClash_AsksAndImportsUnderTheNewName()
        {
            IWorkspaceMember member = NewFlow();
            string file = TempFile(".paa");
            _host.OnUi(() => ExportImport.ExportFlowFromVersionedObject(member.RevisionedDesignableObject, file, ExportType.Full));
            string newName = member.Name + " Again";

            // Import runs without a nav item. It then opens the file dialog and, because a flow of
            // the same name exists, a prompt.
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.Import].Invoke(null));
            AnswerFileDialog(file);
            _host.Answer<ImportOptionsPrompt>(prompt =>
            {
                prompt.Controls.Find("newNameTextBox", true).Single().Text = newName;
                ((RadioButton)prompt.Controls.Find("nameRadio", true).Single()).Checked = true;
                prompt.AcceptButton.PerformClick();
            });
            // The only visible result of the command is a workspace member with the new name,
            // which is waited for.
            _host.WaitFor(() => _host.Workspace.Members.Any(m => m.Name == newName));
        }

        [Fact]
        public void ExportTemplate_ThenImportItAsTemplate_ListsItAndCreatesAFlowFromItUntilDeleted()
        {
            IWorkspaceMember member = NewFlow();
            string templateName = "Template " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Template packages use the .paat extension.
            string file = TempFile(".paat");
            _host.Begin(() => _host.Host.CommandManager.Commands[Constants.Menus.Export_Template].Invoke(NavItemOf(member)));
            _host.Answer<ExportTemplateForm>(form =>
            {
                Button ok = (Button)form.AcceptButton;
                form.Controls.Find("nameTextBox", true).Single().Text = templateName;
                form.Controls.Find("descriptionTextBox", true).Single().Text = "A template";
                CheckBox licensed = (CheckBox)form.Controls.Find("licenseCheckbox", true).Single();
                licensed.CheckState = CheckState.Checked;
                // Checking the licence box disables OK while the form has no licence chosen.
                // Unchecking it enables OK again, so the template is exported with an empty
                // licence.
                Assert.False(ok.Enabled);
                licensed.CheckState = CheckState.Unchecked;
                Assert.True(ok.Enabled);
                ok.PerformClick();
            });
            AnswerFileDialog(file);
            _host.WaitFor(() => !_host.Workspace.IsBusy && File.Exists(file));

            // The new-flow dialog's import: pre-import without UI, import with replace, check in.
            WorkspaceMember template = null;
            _host.OnUi(() =>
            {
                using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
                {
                    // A template export records the Template category in the manifest, not Flow.
                    Assert.Equal(FlowItemCategory.Template, manifest.Category);
                    bool replace;
                    string newName;
                    Assert.True(ExportImport.PreImportFile(file, false, manifest, out replace, out newName));
                    List<IWorkspaceMember> imported;
                    // Replace is true and the new name is empty, so the template is imported under
                    // its own name.
                    ExportImport.ImportFile(file, manifest, true, string.Empty, out imported);
                    template = (WorkspaceMember)imported.Single();
                    // Check-in publishes the template to the server, so the template list below
                    // can find it.
                    Assert.True(template.CheckIn());
                }
            });
            string templateId = template.HeadRevisionFlowItem.Id;
            IRevisionedDesignableObjectDefinition definition = _host.Service.DesignableObjectService.GetRevisionedDefinitionById(ProcessId);
            string defaultTemplateId;
            // The template must appear under the flow definition with the name typed into the
            // form. The default template id is not checked.
            Assert.Contains(ServicesManager.Get<ITemplateBuilder>().GetTemplatesForDefinition(definition, out defaultTemplateId), t => t.Id == templateId && t.Name == templateName);

            // The new-flow dialog's create: the template blob's RevisionedTemplateObject with new ids.
            Process created = _host.OnUi(() =>
            {
                // The template's flow item is found by id in the definition's template category,
                // so its published version can be fetched.
                FlowItem item = ServicesManager.Get<IFlowCache>().GetFlowItemById(definition.TemplateCategory, templateId);
                byte[] blob;
                Assert.Equal(ConfigStatus.Ok, ExportImport.GetXmlForVersionKey(new VersionKey(definition.TemplateCategory, item.Id, item.PublishedVersion), out blob));
                XmlDocument document = new XmlDocument();
                document.Load(new MemoryStream(blob));
                XmlNamespaceManager namespaces = new XmlNamespaceManager(document.NameTable);
                namespaces.AddNamespace("ipa", DoXmlHelper.DefaultNamespace);
                // The requiredLicense attribute is empty because the licence box was left
                // unchecked.
                Assert.Equal(string.Empty, document.SelectSingleNode("/ipa:" + document.DocumentElement.Name + "/ipa:ICRequirements/@requiredLicense", namespaces).Value);
                // The XPath takes the document element's own name, so it works whatever the root
                // is. Both elements sit in DoXmlHelper's default namespace, bound here to the
                // "ipa" prefix.
                string templateXml = document.SelectSingleNode("/ipa:" + document.DocumentElement.Name + "/ipa:RevisionedTemplateObject", namespaces).OuterXml;
                // UpdateIds rewrites the ids in the template XML, which is why the created flow's
                // id differs from the source flow's.
                byte[] clean = ClipboardOperations.ClipboardContentsCache.UpdateIds(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(templateXml)));
                // The RevisionedTemplateObject element is read back as the definition's source
                // type and cast to a Process.
                return (Process)DoXmlHelper.Deserialize(definition.SourceType, clean, true, "RevisionedTemplateObject");
            });
            Assert.Equal(member.Name, created.Name);
            Assert.NotEqual(member.Id, created.Id);

            // The new-flow dialog's delete: a permanent delete on the server.
            var request = new DeleteFlowItemsRequest();
            request.AddFlowItem(definition.TemplateCategory, templateId, DeleteOperation.Permanent);
            Assert.Equal(ConfigStatus.Success, ServicesManager.Get<IFlowCache>().FlowCatalog.DeleteFlowItems(request).GetResultStatus(templateId).Status);
            // The template list is awaited until the deleted id drops out of it, because the list
            // is not assumed to change at once.
            _host.WaitFor(() => !ServicesManager.Get<ITemplateBuilder>().GetTemplatesForDefinition(definition, out defaultTemplateId).Any(t => t.Id == templateId));
            // The imported template member is disposed on the UI thread at the end of the test.
            _host.OnUi(() => template.Dispose());
        }

        private List<IWorkspaceMember> Import(string file, bool replace, string newName)
        {
            // ExtractManifest and ImportFile both run on the UI thread. The manifest is disposed
            // once the import returns its members.
            return _host.OnUi(() =>
            {
                using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
                {
                    List<IWorkspaceMember> members;
                    ExportImport.ImportFile(file, manifest, replace, newName, out members);
                    return members;
                }
            });
        }

        private IWorkspaceMember NewFlow()
        {
            // The flow is created with its UI suppressed. The member for it may appear and load
            // later, which is why the wait below follows.
            IDesignableObject flow = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            IWorkspaceMember member = null;
            // The predicate assigns the member as it checks it. The wait ends only when the member
            // is loaded and the workspace is idle.
            _host.WaitFor(() => (member = _host.Workspace.Members.FirstOrDefault(m => m.Id == flow.Id && m.IsLoaded)) != null && !_host.Workspace.IsBusy);
            return member;
        }

        private INavItem NavItemOf(IWorkspaceMember member)
        {
            // FindNavItemByTag is a non-public instance method, so it is reached by reflection and
            // called with the member as its tag.
            MethodInfo find = typeof(PELMEDEX.ProcessAutomation.Workspace.Workspace).GetMethod("FindNavItemByTag", BindingFlags.Instance | BindingFlags.NonPublic);
            return _host.OnUi(() => (INavItem)find.Invoke(_host.Workspace, new object[] { member }));
        }

        /// <summary>Types the file name, unless null, into the open file dialog and presses its open or save
        /// button; returns the name the dialog proposed.</summary>
        private string AnswerFileDialog(string fileName)
        {
            Form form = null;
            // The open file dialog shows up as a visible form whose type name is DialogForm. The
            // wait polls the open forms until one appears.
            _host.WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "DialogForm")) != null);
            return _host.OnUi(() =>
            {
                // The form's non-public owner field holds the FileDialog, whose own non-public
                // fields hold the name box and the button.
                object dialog = form.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                ComboBox name = (ComboBox)field("fileNameComboBox");
                string proposed = name.Text;
                // With a null argument the proposal stays in the box, so the dialog accepts its
                // own suggestion.
                name.Text = fileName ?? proposed;
                ((Button)field("openSaveButton")).PerformClick();
                return proposed;
            });
        }

        /// <summary>A package of the flows' parts without a manifest, as packages were before manifests.</summary>
        private static void WriteLegacyPackage(string file, params Process[] flows)
        {
            // WindowsBase is loaded by its full name, and its packaging types and methods are then
            // reached only by reflection.
            Assembly windowsBase = Assembly.Load("WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            Type packageType = windowsBase.GetType("System.IO.Packaging.Package");
            object internalTarget = Enum.Parse(windowsBase.GetType("System.IO.Packaging.TargetMode"), "Internal");
            using (IDisposable package = (IDisposable)packageType.GetMethod("Open", new[] { typeof(string), typeof(FileMode) }).Invoke(null, new object[] { file, FileMode.Create }))
            {
                foreach (Process flow in flows)
                {
                    // Each part URI is built from the escaped flow name. For example, "First
                    // ab12cd34" becomes "/Flows/First%20ab12cd34-v1.xml".
                    Uri partUri = new Uri("/Flows/" + Uri.EscapeDataString(flow.Name) + "-v1.xml", UriKind.Relative);
                    object part = packageType.GetMethod("CreatePart", new[] { typeof(Uri), typeof(string) }).Invoke(package, new object[] { partUri, "text/xml" });
                    using (Stream stream = (Stream)part.GetType().GetMethod("GetStream", Type.EmptyTypes).Invoke(part, null))
                    {
                        byte[] xml = DoXmlHelper.Serialize(flow);
                        stream.Write(xml, 0, xml.Length);
                    }
                    // An internal relationship of type "Flows" from the package to each part is
                    // what lets the import find the flows when no manifest exists.
                    packageType.GetMethod("CreateRelationship", new[] { typeof(Uri), internalTarget.GetType(), typeof(string) }).Invoke(package, new[] { partUri, internalTarget, "Flows" });
                }
            }
        }

        private string TempFile(string extension)
        {
            // A Guid name in the data folder gives each test its own file. The extension picks a
            // flow or a template package.
            return Path.Combine(_host.DataFolder, Guid.NewGuid().ToString("N") + extension);
        }
    }
}
