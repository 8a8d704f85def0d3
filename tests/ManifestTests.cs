/*
 * Runs the lengthandMD5 program's Main by reflection on a temp file and checks the digest and
 * length it writes into the XML manifest, and its exit code when an argument is missing.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

public class ManifestTests
{
    /// <summary>
    /// The args array is wrapped in an object array so Invoke passes it as Main's single parameter.
    /// </summary>
    static int Run(params string[] args) =>
        (int)Assembly.Load("lengthandMD5").GetType("lengthandMD5.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });

    [Fact]
    public void WritesMd5AndLengthToManifest()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(dir, "pkg.zip");
        File.WriteAllText(file, "hello");
        var manifest = Path.Combine(dir, "manifest-data.xml");
        Assert.Equal(0, Run(file, manifest));
        var root = XDocument.Load(manifest).Root;
        Assert.Equal("5d41402abc4b2a76b9719d911017c592", root.Element("manifest-md5").Value);
        Assert.Equal("5", root.Element("manifest-length").Value);
    }

    [Fact]
    public void TooFewArgumentsExitWithOne()
    {
        Assert.Equal(1, Run("only-one"));
    }
}
