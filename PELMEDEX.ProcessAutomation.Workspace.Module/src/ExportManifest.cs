/*
 * Describes one export: its type, its flow-item category, a version that is 1 unless set, and the
 * list of exported files, which it disposes.
 */
using System;
using System.Collections.Generic;
using PELMEDEX.ProcessAutomation.ConfigLayer;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    public class ExportManifest : IDisposable
    {
        private ExportType _exportType;
        private FlowItemCategory _category;
        private int _version = 1;
        /// <summary>
        /// The list starts empty, so a manifest made with either constructor can be added to
        /// directly; the setter can replace it with null.
        /// </summary>
        private List<ExportedManifestFile> _exportedFiles = new List<ExportedManifestFile>();

        public ExportManifest()
        {
        }

        public ExportManifest(ExportType exportType, FlowItemCategory category, int version)
        {
            _exportType = exportType;
            _version = version;
            _category = category;
        }

        public ExportType Type
        {
            get { return _exportType; }
            set { _exportType = value; }
        }

        public List<ExportedManifestFile> ExportedFiles
        {
            get { return _exportedFiles; }
            set { _exportedFiles = value; }
        }

        public int Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public FlowItemCategory Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Disposes every file and then nulls the list, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_exportedFiles != null)
            {
                _exportedFiles.ForEach(ef => ef.Dispose());
                _exportedFiles = null;
            }
        }
    }
}
