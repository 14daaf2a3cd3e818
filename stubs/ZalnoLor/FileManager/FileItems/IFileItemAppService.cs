// Stand-in for the file manager backend's file item service contract.
using ValdeRa.ZalnoLor.Application.Dtos;

namespace ValdeRa.ZalnoLor.FileManager.FileItems;

public interface IFileItemAppService
{
    Task<FileItemDto> GetAsync(Guid id);

    Task<FileItemDto> UploadAsync(UploadFileInput input);

    Task<FileItemDto> UpdateMetadataAsync(Guid id, UpdateFileMetadataInput input);

    Task<FileItemDto> ReplaceContentAsync(Guid id, ReplaceFileContentInput input);

    Task<FileItemDto> SaveAsAsync(Guid id, SaveAsFileInput input);

    Task<string> GetTemporaryAccessUrlAsync(Guid id, int minutes);

    Task<PagedResultDto<FileItemDto>> GetArchivedFilesAsync(GetArchivedFilesInput input);

    Task RestoreFromArchiveAsync(Guid id);
}
