/*
 * Reads an upload result saved as JSON and prints its version, storage id, file id and path, one
 * per line.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Talneren.CloudFilePublisher;

/// <summary>
/// upload-result &lt;json file&gt;
/// </summary>
static class UploadResultExample
{
    public static int Read(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: upload-result <json file>");
            return 1;
        }
        // Properties absent from the JSON keep their defaults and print as such.
        var result = JsonConvert.DeserializeObject<UploadResult>(File.ReadAllText(args[0]));
        Console.WriteLine("version: {0}\nstorageId: {1}\nfileId: {2}\nfilePath: {3}",
            result.Version, result.StorageId, result.FileId, result.FilePath);
        return 0;
    }
}
