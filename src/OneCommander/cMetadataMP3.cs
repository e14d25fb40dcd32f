namespace OneCommander
{
  /// <summary>
  /// Holds ready-to-display song metadata as text; any field may be null or empty when the shell
  /// reports nothing.
  /// </summary>
  public class cMetadataMP3
  {
    private string _wContainerArtist;
    private string _wContainerAlbum;
    private string _wContainerSong;
    private string _wContainerYear;
    private string _wContainerLength;
    private string _wContainerBitrate;
    private string _wContainerNumber;

    public string Artist { get => _wContainerArtist; set => _wContainerArtist = value; }

    public string Album { get => _wContainerAlbum; set => _wContainerAlbum = value; }

    public string Song { get => _wContainerSong; set => _wContainerSong = value; }

    public string Year { get => _wContainerYear; set => _wContainerYear = value; }

    /// <summary>
    /// Either minutes and seconds for songs under an hour, or the shell's original text.
    /// </summary>
    public string Length { get => _wContainerLength; set => _wContainerLength = value; }

    public string Bitrate { get => _wContainerBitrate; set => _wContainerBitrate = value; }

    public string Number { get => _wContainerNumber; set => _wContainerNumber = value; }
  }
}
