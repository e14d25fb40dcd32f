/*
 * Holds the document metadata strings that DocumentMetadataReader fills and DocumentMetadataView
 * draws. Each property is a plain get and set over its own backing field, with no checks.
 */
namespace OneCommander
{
  public class cMetadataDocument
  {
    private string _Author;
    private string _Characters;
    private string _Pages;
    private string _Details;

    public string Author { get => _Author; set => _Author = value; }
    public string Characters { get => _Characters; set => _Characters = value; }
    public string Pages { get => _Pages; set => _Pages = value; }
    public string Details { get => _Details; set => _Details = value; }
  }
}
