/*
 * Tests the static bookmark registry of BookMarkUtil and the Url path helpers. The registry is
 * shared state, so the first test clears it at the start and again midway. Bookmark ids start at
 * "10" and rise by one for each new bookmark. A repeated file and anchor pair returns the same
 * object, a name already used by another file gets a numeric suffix, an empty anchor becomes
 * "file", and names are cut to 30 characters. MakeFullPath is checked against parent, current,
 * fragment-only, rooted and base-relative paths.
 */
using WordUtil;
using Xunit;

public class WordUtilTests
{
    [Fact]
    public void BookMarksAreUniquePerFileAndAnchor()
    {
        BookMarkUtil.Clean();
        var a = BookMarkUtil.CreateBookMark("a.htm", "intro");
        var b = BookMarkUtil.CreateBookMark("b.htm", "intro");
        var c = BookMarkUtil.CreateBookMark("b.htm", "");
        var again = BookMarkUtil.CreateBookMark("a.htm", "intro");
        // Registered for a.htm, which makes it the fifth bookmark, after the four before it.
        var longer = BookMarkUtil.CreateBookMark("a.htm", new string('x', 30) + "tail");
        Assert.Equal(("intro", "10"), (a.Name, a.Id));
        Assert.Equal(("intro2", "11"), (b.Name, b.Id));
        Assert.Equal(("file", "12"), (c.Name, c.Id));
        Assert.Same(a, again);
        Assert.Equal(new string('x', 30), longer.Name);
        BookMarkUtil.Clean();
        // After Clean, ids restart at "10" and the plain name "intro" is free again; the second
        // call returns the same bookmark.
        Assert.Equal(("intro", "10"), (BookMarkUtil.CreateBookMark("b.htm", "intro").Name, BookMarkUtil.CreateBookMark("b.htm", "intro").Id));
    }

    [Theory]
    [InlineData("../d.htm", "/a/b/c.htm", "/a/d.htm")]
    [InlineData("./e.htm?x=1#top", "http://h/a/c.htm", "http://h/a/e.htm?x=1#top")]
    [InlineData("#top", "/a/b/c.htm?q", "/a/b/c.htm#top")]
    [InlineData("/root.htm", "a/b/c.htm", "/root.htm")]
    [InlineData("d.htm", "b/c.htm", "d.htm")]
    public void MakeFullPathResolvesAgainstBase(string rel, string baseUrl, string expected)
    {
        Assert.Equal(expected, Url.MakeFullPath(rel, baseUrl));
    }

    [Fact]
    public void UrlPartsAndRelativeness()
    {
        Assert.Equal("http:", Url.Scheme("HTTP://x/y"));
        // The colon follows a slash, so it is not read as a scheme.
        Assert.Equal("", Url.Scheme("./a:b"));
        Assert.True(Url.IsRelativeUrl("a/b.htm"));
        Assert.False(Url.IsRelativeUrl("/a/b.htm"));
        Assert.False(Url.IsRelativeUrl("mailto:x@y"));
        Assert.Equal("a/b.htm", Url.FilePath("a/b.htm#x?y"));
        Assert.Equal("?q=1#f", Url.ExtractAfterFile("a/b.htm?q=1#f"));
        Assert.Equal("c:/x/y", Url.ToFwdSlash(@"c:\x\y"));
        // The first non-null argument is returned.
        Assert.Equal("b", Util.ThisorThat<string>(null, "b", null));
    }
}
