// Stand-in for the file manager backend's file item contracts: the DTOs and inputs the module uses.
using ValdeRa.ZalnoLor.Application.Dtos;
using ValdeRa.ZalnoLor.FileManager.FileTypes;

namespace ValdeRa.ZalnoLor.FileManager.FileItems;

public class FileItemDto
{
    public Guid Id { get; set; }
    public Guid? TenantId { get; set; }
    public string? Name { get; set; }
    public string OriginalName { get; set; } = "";
    public string MimeType { get; set; } = "";
    public FileType FileType { get; set; }
    public long Size { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public TimeSpan? Duration { get; set; }
    public string? Alt { get; set; }
    public List<string>? Tags { get; set; }
    public string? BlobName { get; set; }
    public string? ThumbnailBlobName { get; set; }
    public string? StructureKey { get; set; }
    public string? StructureBaseUrl { get; set; }
    public bool StructureIsPublicAccess { get; set; }
    public string? StructureStorageProvider { get; set; }
    public Guid? SourceEntityId { get; set; }
    public bool IsTemp { get; set; }
    public bool IsArchived { get; set; }
    public DateTime? ArchivedAt { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime? LastModificationTime { get; set; }
}

public class UpdateFileMetadataInput
{
    public string? Name { get; set; }
    public string? Alt { get; set; }
    public string[]? Tags { get; set; }
}

public class UploadFileInput
{
    public string FileName { get; set; } = "";
    public string MimeType { get; set; } = "";
    public byte[] Content { get; set; } = [];
    public string? FolderPath { get; set; }
    public string? StructureKey { get; set; }
    public bool AutoConfirm { get; set; }
}

public class ReplaceFileContentInput
{
    public byte[] Content { get; set; } = [];
    public string FileName { get; set; } = "";
    public string MimeType { get; set; } = "";
}

public class SaveAsFileInput
{
    public Guid SourceId { get; set; }
    public string FileName { get; set; } = "";
    public byte[] Content { get; set; } = [];
    public string MimeType { get; set; } = "";
    public Guid? FolderId { get; set; }
}

public class GetArchivedFilesInput : PagedResultRequestDto
{
    public string? FileName { get; set; }
    public string? StructureKey { get; set; }
}
