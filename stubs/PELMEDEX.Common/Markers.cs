// Stand-in for namespaces that the workspace module imports without using any of their types:
// PELMEDEX.Common.Extensions and PELMEDEX.Workspace.Controls. A marker type keeps each in the metadata.
namespace PELMEDEX.Common.Extensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace PELMEDEX.Workspace.Controls
{
    internal static class NamespaceMarker
    {
    }
}
