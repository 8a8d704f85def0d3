/*
 * Two commands over the WordUtil helpers: bookmarks builds a bookmark for each file and anchor
 * pair, and url prints what the Url helpers report for one URL, adding the full path when a base
 * URL is given.
 */
using System;
using WordUtil;

/// <summary>
/// bookmarks &lt;file&gt; &lt;anchor&gt; [&lt;file&gt; &lt;anchor&gt; ...]; url &lt;url&gt; [&lt;base url&gt;]
/// </summary>
static class WordUtilExample
{
    public static int BookMarks(string[] args)
    {
        // Arguments must come in pairs, so an empty or odd-length list is a usage error.
        if (args.Length == 0 || args.Length % 2 != 0)
        {
            Console.Error.WriteLine("usage: bookmarks <file> <anchor> [<file> <anchor> ...]  (\"\" for no anchor)");
            return 1;
        }
        // Steps by two: args[i] is the file and args[i + 1] is its anchor.
        for (int i = 0; i < args.Length; i += 2)
        {
            var bookMark = BookMarkUtil.CreateBookMark(args[i], args[i + 1]);
            Console.WriteLine("{0}#{1} -> name {2}, link {3}", bookMark.FilePath, bookMark.Bookmark, bookMark.Name, bookMark.Id);
        }
        return 0;
    }

    public static int Url(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.Error.WriteLine("usage: url <url> [<base url>]");
            return 1;
        }
        var url = args[0];
        // Inside this class, Url names the method, so the helper class is reached through
        // global::WordUtil.Url.
        Console.WriteLine("relative: " + global::WordUtil.Url.IsRelativeUrl(url));
        Console.WriteLine("scheme: " + global::WordUtil.Url.Scheme(url));
        Console.WriteLine("file path: " + global::WordUtil.Url.FilePath(url));
        Console.WriteLine("after file: " + global::WordUtil.Url.ExtractAfterFile(url));
        Console.WriteLine("forward slashes: " + global::WordUtil.Url.ToFwdSlash(url));
        if (args.Length == 2)
        {
            Console.WriteLine("full path: " + global::WordUtil.Url.MakeFullPath(url, args[1]));
        }
        return 0;
    }
}
