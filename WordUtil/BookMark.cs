/*
 * Plain mutable record for one bookmark: the file path it points into, the bookmark text it was
 * built from, its unique name and its id string.
 */
namespace WordUtil;

public class BookMark {
  private string name;
  private string id;
  private string bookmark;
  private string filePath;

  public BookMark (string _filePath, string _bookmark, string _name, string _id)
  {
    name = _name;
    id = _id;
    bookmark = _bookmark;
    filePath = _filePath;
  }

  public string Id { get => id; set => id = value; }
  public string FilePath { get => filePath; set => filePath = value; }
  public string Bookmark { get => bookmark; set => bookmark = value; }
  public string Name { get => name; set => name = value; }
}
