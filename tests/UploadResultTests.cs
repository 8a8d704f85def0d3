/*
 * Checks that Json.NET fills UploadResult's properties from camelCase keys, since it matches
 * property names without regard to case by default.
 */
using Newtonsoft.Json;
using Talneren.CloudFilePublisher;
using Xunit;

public class UploadResultTests
{
    [Fact]
    public void ReadsUploadResultFromCamelCaseJson()
    {
        var r = JsonConvert.DeserializeObject<UploadResult>(
            "{\"version\":\"3\",\"storageId\":\"s1\",\"fileId\":\"f9\",\"filePath\":\"/docs/a.pdf\"}");
        Assert.Equal(("3", "s1", "f9", "/docs/a.pdf"), (r.Version, r.StorageId, r.FileId, r.FilePath));
    }
}
