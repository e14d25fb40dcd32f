/*
 * Holds the strings Mp3MetadataReader reads for a music file, and each property is a plain get and
 * set over its backing field. Values are the shell's display text, except Length, which the reader
 * may rewrite as minutes and seconds.
 */
namespace OneCommander
{
  public class cMetadataMP3
  {
    private string _Artist;
    private string _Album;
    private string _Song;
    private string _Year;
    private string _Length;
    private string _Bitrate;
    private string _Number;

    public string Artist { get => _Artist; set => _Artist = value; }

    public string Album { get => _Album; set => _Album = value; }

    public string Song { get => _Song; set => _Song = value; }

    public string Year { get => _Year; set => _Year = value; }

    public string Length { get => _Length; set => _Length = value; }

    public string Bitrate { get => _Bitrate; set => _Bitrate = value; }

    public string Number { get => _Number; set => _Number = value; }
  }
}
