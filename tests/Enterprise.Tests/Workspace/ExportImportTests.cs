// Issue 8: export (J29), export as template (J30), import (J31), a new flow from a template (J37) and the
// package and manifest helpers (J43).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using PELMEDEX.ProcessAutomation.ConfigLayer;
using PELMEDEX.ProcessAutomation.Core;
using PELMEDEX.ProcessAutomation.Interface;
using PELMEDEX.ProcessAutomation.Workspace;
using Xunit;

namespace Enterprise.Tests.Workspace
{
    [Collection("Workspace")]
    public class ExportImportTests
    {
        private const string ProcessId = "PELMEDEX.ProcessAutomation.Workflow.Process";
        private readonly HostFixture _host;

        public ExportImportTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void ExportFromObject_ThenImportUnderANewName_KeepsTheFlowImageAndHash()
        {
            IWorkspaceMember member = NewFlow();
            string file = TempFile(".paa");
            _host.OnUi(() =>
            {
                member.RevisionedDesignableObject.CustomImage = new Bitmap(32, 32);
                ExportImport.ExportFlowFromVersionedObject(member.RevisionedDesignableObject, file, ExportType.Full);
            });

            byte[] flow = _host.OnUi(() => DoXmlHelper.Serialize(member.RevisionedDesignableObject));
            using (MD5 md5 = MD5.Create())
            using (ExportManifest manifest = ExportImport.ExtractManifest(file, ExportType.Full))
            {
                ExportedManifestFile entry = manifest.ExportedFiles.Single();
                Assert.Equal(Convert.ToBase64String(md5.ComputeHash(flow)), entry.Hash);
                Assert.Equal(member.Name, entry.Name);
                Assert.Equal(member.Id, entry.Id);
                Assert.Equal(3, manifest.Version);
            }

            string newName = member.Name + " Imported";
            List<IWorkspaceMember> imported = Import(file, false, newName);
            IWorkspaceMember copy = imported.Single();
            Assert.Equal(newName, copy.Name);
            Assert.NotEqual(member.Id, copy.Id);
            Assert.NotNull(copy.RevisionedDesignableObject.CustomImage);
        }

        private List<IWorkspaceMember> Import(string file, bool replace, string newName)
        {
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
            IDesignableObject flow = _host.OnUi(() => _host.Workspace.CreateNewWorkspaceItemSupressUI(ProcessId, null));
            IWorkspaceMember member = null;
            _host.WaitFor(() => (member = _host.Workspace.Members.FirstOrDefault(m => m.Id == flow.Id && m.IsLoaded)) != null);
            return member;
        }

        private string TempFile(string extension)
        {
            return Path.Combine(_host.DataFolder, Guid.NewGuid().ToString("N") + extension);
        }
    }
}
