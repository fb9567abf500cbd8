/*
 * Supplies this module's Resources manager to a generic localization extension, so the
 * LocalizationExtension base can resolve keys against the module's own strings.
 */
using System.Resources;
using PELMEDEX.ProcessAutomation.Workspace.Properties;

namespace PELMEDEX.ProcessAutomation.Workspace
{
    internal class ResourceManagerAccessor : Windows.Controls.Globalization.IResourceManagerAccessor
    {
        public ResourceManager ResourceManager
        {
            get { return Resources.ResourceManager; }
        }
    }

    internal class ResourcesExtension : Windows.Controls.Globalization.LocalizationExtension<ResourceManagerAccessor>
    {
        public ResourcesExtension(){}
        /// <summary>
        /// The key constructor hands the resource key to the base class; the parameterless one
        /// passes none.
        /// </summary>
        public ResourcesExtension(string key): base(key) {}
    }
}
