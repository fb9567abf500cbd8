// Stand-in for the client's image library: its images are not in the repository, so each one is a
// blank (fully transparent) placeholder of the asked size, made anew on every call.
using System.Drawing;
using System.Drawing.Imaging;
using PELMEDEX.ResourcesCommon;

namespace PELMEDEX.Client.Resources
{
    internal static class Placeholder
    {
        public static Image Image(int size)
        {
            return new Bitmap(size, size, PixelFormat.Format32bppArgb);
        }

        public static Icon Icon(int size)
        {
            return new ImageImageContainer(Image(size)).Icon;
        }
    }
}

namespace PELMEDEX.Client.Common
{
    // Stand-in for the namespace PELMEDEX.Client.Common, which the workspace module imports without
    // using any of its types; the marker keeps it in the metadata.
    internal static class NamespaceMarker
    {
    }
}
