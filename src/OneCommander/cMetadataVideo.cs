/*
 * Holds the display strings that VideoMetadataReader.ReadMetadata builds for one video file.
 */
namespace OneCommander
{
    public class cMetadataVideo
    {
        public string Resolution { get; set; }
        public string Framerate { get; set; }
        public string FourCC { get; set; }
        public string Bitrate { get; set; }
        public string Length { get; set; }

    }
}
