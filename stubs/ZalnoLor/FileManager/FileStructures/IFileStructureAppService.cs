// Stand-in for the file manager backend's file structure service contract.
using ValdeRa.ZalnoLor.Application.Dtos;

namespace ValdeRa.ZalnoLor.FileManager.FileStructures;

public interface IFileStructureAppService
{
    Task<PagedResultDto<FileStructureDto>> GetListAsync(PagedAndSortedResultRequestDto input);
}

public class FileStructureDto
{
    public string Key { get; set; } = "";
    public string DisplayName { get; set; } = "";
}
