// Stand-in for the file manager backend's clipboard and bulk operation contract.
namespace ValdeRa.ZalnoLor.FileManager.FileFolders;

public interface IFileManagerAppService
{
    Task<ClipboardOperationResultDto> CutAsync(ClipboardOperationInput input);

    Task<ClipboardOperationResultDto> CopyAsync(ClipboardOperationInput input);

    Task<ClipboardStateDto> GetClipboardStateAsync();

    Task<PasteResultDto> PasteAsync(PasteInput input);

    Task<BulkOperationResultDto> DeleteItemsAsync(BulkDeleteInput input);

    Task<BulkOperationResultDto> MoveItemsAsync(BulkMoveInput input);
}

public class ClipboardOperationInput
{
    public List<Guid> FileIds { get; set; } = new();
    public List<Guid> FolderIds { get; set; } = new();
}

public class ClipboardOperationResultDto
{
    public string? Message { get; set; }
}

public class ClipboardStateDto
{
    public bool HasContent { get; set; }
}

public class PasteInput
{
    public Guid? TargetFolderId { get; set; }
    public string? TargetPath { get; set; }
}

public class PasteResultDto
{
    public bool Success { get; set; }
    public int FilesCopied { get; set; }
    public int FilesMoved { get; set; }
    public int FoldersCopied { get; set; }
    public int FoldersMoved { get; set; }
    public List<string> Errors { get; set; } = new();
}

public class BulkDeleteInput
{
    public List<Guid> FileIds { get; set; } = new();
    public List<Guid> FolderIds { get; set; } = new();
}

public class BulkMoveInput
{
    public List<Guid> FileIds { get; set; } = new();
    public List<Guid> FolderIds { get; set; } = new();
    public Guid? TargetFolderId { get; set; }
    public string? TargetPath { get; set; }
}

public class BulkOperationResultDto
{
    public bool Success { get; set; }
    public int SuccessCount { get; set; }
    public int FailedCount { get; set; }
}
