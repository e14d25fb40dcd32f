/*
 * Carries six audio details as ready-to-show strings from AudioMetadataReader, which fills them
 * from shell property columns, to AudioMetadataPanel, which draws them on one line; no value is
 * parsed or checked here.
 */
namespace OneCommander
{
    public class cMetadataAudio
    {
        string _Format;
        string _SampleRate;
        string _SampleSize;
        string _Bitrate;
        string _Channels;
        string _Length;


        public string Format { get => _Format; set => _Format = value; }
        public string SampleRate { get => _SampleRate; set => _SampleRate = value; }
        public string SampleSize { get => _SampleSize; set => _SampleSize = value; }
        public string Bitrate { get => _Bitrate; set => _Bitrate = value; }
        public string Channels { get => _Channels; set => _Channels = value; }
        public string Length { get => _Length; set => _Length = value; }
    }
}
