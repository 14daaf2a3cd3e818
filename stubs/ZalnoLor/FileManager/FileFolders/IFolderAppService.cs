// Stand-in for the file manager backend's folder service contract.
namespace ValdeRa.ZalnoLor.FileManager.FileFolders;

public interface IFolderAppService
{
    Task<List<FolderTreeNodeDto>> GetTreeAsync();

    Task<List<FolderTreeNodeDto>> GetChildrenAsync(Guid? id, string path);

    Task<FolderContentsDto> GetContentsAsync(GetFolderContentsInput input);

    Task<FolderTreeNodeDto> CreateAsync(CreateFolderInput input);

    Task RenameAsync(Guid id, RenameFolderInput input);
}
