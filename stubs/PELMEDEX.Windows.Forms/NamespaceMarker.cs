// Stand-in for the product's Windows Forms library: 002 imports its namespace and takes nothing from it.
namespace PELMEDEX.Windows.Forms
{
    internal static class NamespaceMarker { }
}
