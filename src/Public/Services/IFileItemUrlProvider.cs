namespace ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;

/// <summary>
/// Builds the URLs the browser loads a file's thumbnail, stream and download from.
/// </summary>
public interface IFileItemUrlProvider
{
    string GetThumbnailUrl(Guid id, long version, string? structureBaseUrl, bool structureIsPublicAccess,
        string? thumbnailBlobName, Guid? tenantId, string? storageProvider);

    string GetStreamUrl(Guid id, long version, string? structureBaseUrl, bool structureIsPublicAccess,
        string? blobName, Guid? tenantId, string? storageProvider);

    string GetDownloadUrl(Guid id, string? structureBaseUrl, bool structureIsPublicAccess,
        string? blobName, Guid? tenantId, string? storageProvider);

    string GetDownloadUrl(Guid id);
}
