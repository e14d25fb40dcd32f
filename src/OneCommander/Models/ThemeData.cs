using System.Windows.Media.Imaging;

namespace OneCommander.Models
{
    /// <summary>
    /// Holds information about a theme
    /// </summary>
    public class ThemeData
    {
        /// <summary>
        /// Human-read-friendly name of the theme
        /// </summary>
        public string ThemeName { get; set; }

        /// <summary>
        /// Theme path on user hard drive
        /// </summary>
        public string ThemePath { get; set; }

        /// <summary>
        /// Thumbnail image of the theme
        /// </summary>
        public BitmapSource Thumbnail { get; set; }

    }
}
