using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace SlidePlusCore.Utility
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Converts a resource bitmap for WPF through a PNG in memory; a frozen one can be used on
        /// any thread.
        /// </summary>
        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap bitmap, bool freeze)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                if (freeze) source.Freeze();
                return source;
            }
        }
    }
}
