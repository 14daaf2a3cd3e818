namespace ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;

/// <summary>
/// A public structure with a base URL is linked straight at {base}/{blob}; anything else goes
/// through the module's file API, with the version as a cache-busting query.
/// </summary>
public class FileItemUrlProvider : IFileItemUrlProvider
{
    public const string ApiBase = "/api/file-manager/files";

    public string GetThumbnailUrl(Guid id, long version, string? structureBaseUrl, bool structureIsPublicAccess,
        string? thumbnailBlobName, Guid? tenantId, string? storageProvider)
        => GetPublicUrl(structureBaseUrl, structureIsPublicAccess, thumbnailBlobName) ?? $"{ApiBase}/{id}/thumbnail?v={version}";

    public string GetStreamUrl(Guid id, long version, string? structureBaseUrl, bool structureIsPublicAccess,
        string? blobName, Guid? tenantId, string? storageProvider)
        => GetPublicUrl(structureBaseUrl, structureIsPublicAccess, blobName) ?? $"{ApiBase}/{id}/stream?v={version}";

    public string GetDownloadUrl(Guid id, string? structureBaseUrl, bool structureIsPublicAccess,
        string? blobName, Guid? tenantId, string? storageProvider)
        => GetPublicUrl(structureBaseUrl, structureIsPublicAccess, blobName) ?? GetDownloadUrl(id);

    public string GetDownloadUrl(Guid id) => $"{ApiBase}/{id}/download";

    private static string? GetPublicUrl(string? baseUrl, bool isPublicAccess, string? blobName)
        => isPublicAccess && !string.IsNullOrEmpty(baseUrl) && !string.IsNullOrEmpty(blobName)
            ? $"{baseUrl.TrimEnd('/')}/{blobName}"
            : null;
}
