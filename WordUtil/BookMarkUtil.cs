/*
 * Hands out one bookmark per file-and-bookmark pair from shared static state: names already taken,
 * a map from key to bookmark, and an id counter. CreateBookMark reuses a stored entry or builds a
 * new one, and Clean resets all three.
 */
using System.Collections.Generic;
namespace WordUtil;

public static class BookMarkUtil {
  public static List<string> bookMarkNames = new List<string>();
  public static Dictionary<string, BookMark> bkMarkMap = new Dictionary<string, BookMark>();
  /// <summary>
  /// Ids start at 10 and rise by one for each new bookmark, and Clean restores 10.
  /// </summary>
  public static int linkCounter = 10;

  public static void Clean() {
    bookMarkNames.Clear();
    bkMarkMap.Clear();
    linkCounter = 10;
  }

  public static string GetBookMarkKey(string filePath, string bookMark) {
    if (Util.isEmpty(bookMark)) {
      return filePath;
    }
    return filePath + bookMark;
  }

  public static BookMark CreateBookMark(string filePath, string bookMark) {
    int bkMarkCnt = 0;
    string bookMarkBase = Util.isEmpty(bookMark) ? "file" : bookMark;
    if (bookMarkBase.Length > 30) {
      bookMarkBase = bookMarkBase.Substring(0, 30);
    }
    
    string bookMarKey = BookMarkUtil.GetBookMarkKey(filePath, bookMarkBase);
    if (BookMarkUtil.bkMarkMap.ContainsKey(bookMarKey)) {
      return BookMarkUtil.bkMarkMap[bookMarKey];
    }
    
    // Names run base, base2, base3 (never base1) until one is free, so with "intro" taken the
    // second try gives "intro2".
    string bookmarkName = Util.GetNextWithPrefix(bookMarkBase, ref bkMarkCnt);
    while (BookMarkUtil.bookMarkNames.Contains(bookmarkName)) {
      bookmarkName = Util.GetNextWithPrefix(bookMarkBase, ref bkMarkCnt);
    }
    bookMarkNames.Add(bookmarkName);

    BookMark result = new BookMark(filePath, bookMarkBase, bookmarkName, (BookMarkUtil.linkCounter++).ToString());
    BookMarkUtil.bkMarkMap.Add(BookMarkUtil.GetBookMarkKey(filePath, bookMarkBase), result);
    return result;
  }
}
