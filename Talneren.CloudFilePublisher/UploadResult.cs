/*
 * Carries the version, storage id, file id and path returned by IFileStorage.UploadFile,
 * serialized by Newtonsoft.Json under camelCase keys.
 */
using Newtonsoft.Json;

namespace Talneren.CloudFilePublisher
{
    public class UploadResult
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("storageId")]
        public string StorageId { get; set; }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }
    }
}
