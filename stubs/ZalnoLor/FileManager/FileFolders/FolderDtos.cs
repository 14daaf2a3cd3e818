// Stand-in for the file manager backend's folder contracts: the DTOs and inputs the module uses.
using ValdeRa.ZalnoLor.FileManager.FileItems;

namespace ValdeRa.ZalnoLor.FileManager.FileFolders;

/// <summary>
/// Tree = DirectoryMap and Flat = BlobStorage are one mode each under two names.
/// </summary>
public enum FileExplorerSourceMode
{
    Tree,
    DirectoryMap = Tree,
    Flat,
    BlobStorage = Flat
}

/// <summary>
/// TenantRoot = Tenant, StructureFolder = Structure and DateFolder = Aggregate are one type each
/// under two names.
/// </summary>
public enum FolderTypeDto
{
    Regular,
    Tenant,
    TenantRoot = Tenant,
    Structure,
    StructureFolder = Structure,
    Aggregate,
    DateFolder = Aggregate,
    System,
    TemporaryFiles
}

public class FolderTreeNodeDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = "";
    public string Path { get; set; } = "/";
    public FolderTypeDto Type { get; set; }
    public string? StructureKey { get; set; }
    public string? Icon { get; set; }
    public string? Color { get; set; }
    public bool HasChildren { get; set; }
    public bool IsExpanded { get; set; }
    public List<FolderTreeNodeDto>? Children { get; set; }
    public int FileCount { get; set; }
    public bool IsShared { get; set; }
}

public class BreadcrumbItemDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = "";
    public string Path { get; set; } = "/";
    public string? Icon { get; set; }
}

public class FolderContentsDto
{
    public FolderTreeNodeDto? CurrentFolder { get; set; }
    public FolderTreeNodeDto? ParentFolder { get; set; }
    public List<FolderTreeNodeDto> Folders { get; set; } = new();
    public List<FileItemDto> Files { get; set; } = new();
    public List<BreadcrumbItemDto> Breadcrumbs { get; set; } = new();
    public int TotalFileCount { get; set; }
}

public class GetFolderContentsInput
{
    public Guid? FolderId { get; set; }
    public string? VirtualPath { get; set; }
    public string? Sorting { get; set; }
    public string? Filter { get; set; }
    public string? StructureKey { get; set; }
    public FileExplorerSourceMode SourceMode { get; set; }
}

public class CreateFolderInput
{
    public string Name { get; set; } = "";
    public Guid? ParentId { get; set; }
    public string? ParentPath { get; set; }
}

public class RenameFolderInput
{
    public string NewName { get; set; } = "";
}
