namespace OneCommander
{
  /// <summary>
  /// Holds ready-to-display text for a document's metadata line; any value may be empty when the
  /// shell reports nothing.
  /// </summary>
  public class cMetadataDocument
  {
    private string _wContainerAuthor;
    private string _wContainerCharacters;
    private string _wContainerPages;
    /// <summary>
    /// Holds the combined subject and details text built by the reader.
    /// </summary>
    private string _wContainerDetails;

    public string Author { get => _wContainerAuthor; set => _wContainerAuthor = value; }
    public string Characters { get => _wContainerCharacters; set => _wContainerCharacters = value; }
    public string Pages { get => _wContainerPages; set => _wContainerPages = value; }
    public string Details { get => _wContainerDetails; set => _wContainerDetails = value; }
  }
}
