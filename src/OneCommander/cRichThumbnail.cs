using System.Windows.Media;

namespace OneCommander
{
    /// <summary>
    /// A file's rendered thumbnail, as the thumbnail tile shows it. The name, path and group the
    /// file list hands in are not kept: nothing reads them.
    /// </summary>
    public class cRichThumbnail
    {
        public cRichThumbnail(string name, string path, ImageSource tn, int group)
        {
            Thumbnail = tn;
        }

        public ImageSource Thumbnail { get; }
    }
}
