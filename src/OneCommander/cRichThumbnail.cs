using System.Windows.Media;

namespace OneCommander
{
    /// <summary>
    /// A file's rendered thumbnail together with the file's name, full path and the group the
    /// file was listed in when the thumbnail was made.
    /// </summary>
    public class cRichThumbnail
    {
        public cRichThumbnail(string name, string path, ImageSource tn, int group)
        {
            Name = name;
            Path = path;
            Thumbnail = tn;
            Group = group;
        }

        public string Name { get; }

        public string Path { get; }

        public ImageSource Thumbnail { get; }

        public int Group { get; }
    }
}
