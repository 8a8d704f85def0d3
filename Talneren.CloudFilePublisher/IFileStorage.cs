using System.IO;

namespace Talneren.CloudFilePublisher
{
    /// <summary>
    /// Storage operations addressed either by storage and file identifiers or by a path relative to
    /// the storage.
    /// </summary>
    public interface IFileStorage
    {
        /// <summary>
        /// Uploads the file
        /// By default the file assigned to personal storage
        /// </summary>
        UploadResult UploadFile(string fileName, byte[] byteArray);

        /// <summary>
        /// Uploads the file
        /// By default the file assigned to personal storage
        /// </summary>
        UploadResult UploadFile(string schemaName, string parentEntityName, string fileName, byte[] byteArray);

        /// <summary>
        /// Publish the file to shared storage
        /// </summary>
        /// <param name="path">File path relative to the storage</param>
        string PublishFile(string path);

        string GetFileStorageName();

        /// <summary>
        /// Writes the file content into the supplied writer rather than returning it; the writer
        /// belongs to the caller.
        /// </summary>
        void GetExternalFile(string fileName, int fileNumber, string filePath, BinaryWriter binaryWriter);

        void DeleteExternalFile(string fileName, string filePath, bool isVersion, int number);

        void DeleteExternalFolder(string folder);

        /// <summary>
        /// Returns nothing, so any lock result can only surface through an exception.
        /// </summary>
        void IsFileLockedInStorage(string fileName, int version, string path);

        byte[] GetExternalFileBytes(string fileName, string path, int version);

        string UploadExternalFile(string fileName, byte[] byteArray,
            int size, string entitySchemaName, string parentEntityName, int versionNumber);

        /// <summary>
        /// Same name as the path-based overload; callers choose by passing identifiers, typically
        /// from an UploadResult.
        /// </summary>
        string PublishFile(string storageId, string fileId);

        void RenameFile(string storageId, string fileId, string fileName);

        void RenameFile(string filePath);

        byte[] DownloadFileFromPersonalStorage(string fileId);

        byte[] DownloadFileFromSharedStorage(string fileId);

        byte[] DownloadFileFromStorage(string storageId, string fileId);

        byte[] DownloadFileFromStorage(string path);
    }
}
