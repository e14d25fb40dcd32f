using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OneCommander
{
    public static class IconExtensions
    {
        /// <summary>
        /// Copies the icon into a WPF image at the icon's own size, so the icon can be disposed
        /// afterwards. A null icon throws.
        /// </summary>
        public static ImageSource ToImageSource(this Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
