// Stand-in for PELMEDEX.ResourcesCommon: an image in the forms the clients ask for (Windows Forms
// image and icons, WPF bitmap), made from one System.Drawing image. The WPF form is handed out as a
// WpfBitmap that converts to a BitmapSource, so that no signature here names a WPF type and the
// classes load (and the other forms work) where WPF is missing, e.g. under Mono.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace PELMEDEX.ResourcesCommon
{
    /// <summary>
    /// An image in several forms.
    /// </summary>
    public interface IImageContainer
    {
        /// <summary>The image as an icon of the image's own size.</summary>
        Icon Icon { get; }

        /// <summary>The image as a 16 x 16 icon.</summary>
        Icon Icon16 { get; }

        /// <summary>The image at 16 x 16.</summary>
        Image Image16 { get; }

        /// <summary>The image as a WPF bitmap (converts to a BitmapSource).</summary>
        WpfBitmap BitmapSource { get; }
    }

    /// <summary>
    /// A WPF bitmap of an image, made on the first conversion to <see cref="BitmapSource"/> and kept.
    /// </summary>
    public sealed class WpfBitmap
    {
        private readonly Image _image;
        private readonly object _lock;
        private object _bitmapSource;

        public WpfBitmap(Image image)
            : this(image, new object())
        {
        }

        internal WpfBitmap(Image image, object imageLock)
        {
            _image = image;
            _lock = imageLock;
        }

        public static implicit operator BitmapSource(WpfBitmap bitmap)
        {
            return bitmap == null ? null : bitmap.GetBitmapSource();
        }

        private BitmapSource GetBitmapSource()
        {
            lock (_lock)
            {
                if (_bitmapSource == null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        _image.Save(stream, ImageFormat.Png);
                        stream.Position = 0;
                        BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                        frame.Freeze();
                        _bitmapSource = frame;
                    }
                }
                return (BitmapSource)_bitmapSource;
            }
        }
    }

    /// <summary>
    /// Image container over a System.Drawing image; each form is made on first use and kept.
    /// </summary>
    public class ImageImageContainer : IImageContainer
    {
        private readonly Image _image;
        private readonly object _lock = new object();
        private Icon _icon;
        private Icon _icon16;
        private Image _image16;
        private readonly WpfBitmap _bitmapSource;

        public ImageImageContainer(Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            _image = image;
            _bitmapSource = new WpfBitmap(image, _lock);
        }

        public Icon Icon
        {
            get
            {
                lock (_lock)
                {
                    return _icon ?? (_icon = CreateIcon(_image, _image.Width, _image.Height));
                }
            }
        }

        public Icon Icon16
        {
            get
            {
                lock (_lock)
                {
                    return _icon16 ?? (_icon16 = CreateIcon(_image, 16, 16));
                }
            }
        }

        public Image Image16
        {
            get
            {
                lock (_lock)
                {
                    if (_image16 == null)
                    {
                        _image16 = _image.Width == 16 && _image.Height == 16 ? _image : Scale(_image, 16, 16);
                    }
                    return _image16;
                }
            }
        }

        public WpfBitmap BitmapSource
        {
            get { return _bitmapSource; }
        }

        private static Bitmap Scale(Image image, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return bitmap;
        }

        /// <summary>
        /// Writes the image as a one-entry 32-bit icon file (colour rows bottom-up, then the
        /// transparency mask) and loads it.
        /// </summary>
        private static Icon CreateIcon(Image image, int width, int height)
        {
            byte[] pixels = new byte[width * height * 4];
            using (Bitmap bitmap = Scale(image, width, height))
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, (height - 1 - y) * width * 4, width * 4);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(data);
                }
            }

            int maskStride = (width + 31) / 32 * 4;
            byte[] mask = new byte[maskStride * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (pixels[(y * width + x) * 4 + 3] == 0)
                    {
                        mask[y * maskStride + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }

            using (MemoryStream stream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write((byte)(width % 256));
                writer.Write((byte)(height % 256));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(40 + pixels.Length + mask.Length);
                writer.Write(6 + 16);
                writer.Write(40);
                writer.Write(width);
                writer.Write(height * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(pixels.Length + mask.Length);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(pixels);
                writer.Write(mask);
                writer.Flush();
                stream.Position = 0;
                return new Icon(stream);
            }
        }
    }
}
