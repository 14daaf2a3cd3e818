// Stand-in for the file manager backend (database and blob storage): one in-memory store that
// implements the module's four service contracts.
using System.Security.Cryptography;
using ValdeRa.ZalnoLor.Application.Dtos;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.FileStructures;
using ValdeRa.ZalnoLor.FileManager.FileTypes;
using ValdeRa.ZalnoLor.UI.Timing;

namespace ValdeRa.ZalnoLor.FileManager.InMemory;

public class InMemoryFileManagerStore(IClock clock)
    : IFolderAppService, IFileItemAppService, IFileManagerAppService, IFileStructureAppService
{
    public const string FilesRoute = "/api/file-manager/files";
    public const string ShareRoute = "/api/file-manager/share";
    public const string BlobRoute = "/api/file-manager/blobs";

    private readonly List<Structure> _structures = new();
    private readonly Dictionary<Guid, Folder> _folders = new();
    private readonly Dictionary<Guid, StoredFile> _files = new();
    private readonly Dictionary<string, (Guid FileId, DateTime ExpiresAt)> _shareLinks = new();
    private readonly List<Guid> _clipboardFiles = new();
    private readonly List<Guid> _clipboardFolders = new();
    private bool _clipboardIsCut;

    private record Structure(string Key, string DisplayName, string? BaseUrl, Guid FolderId);

    private class Folder
    {
        public Guid Id { get; init; }
        public Guid? ParentId { get; set; }
        public string Name { get; set; } = "";
        public string StructureKey { get; set; } = "";
    }

    private class StoredFile
    {
        public required FileItemDto Item { get; init; }
        public Guid FolderId { get; set; }
        public byte[] Content { get; set; } = [];
    }

    #region Seeding

    /// <summary>
    /// Adds a structure with its top folder at "/{key}". A public structure's files are linked
    /// straight at its base URL.
    /// </summary>
    public Guid AddStructure(string key, string displayName, bool isPublicAccess = false)
    {
        var folder = new Folder { Id = Guid.NewGuid(), Name = displayName, StructureKey = key };
        _folders[folder.Id] = folder;
        _structures.Add(new Structure(key, displayName, isPublicAccess ? BlobRoute : null, folder.Id));
        return folder.Id;
    }

    public Task ArchiveAsync(Guid id)
    {
        var file = GetFile(id).Item;
        file.IsArchived = true;
        file.ArchivedAt = clock.Now;
        return Task.CompletedTask;
    }

    #endregion

    #region Folders

    public Task<List<FolderTreeNodeDto>> GetTreeAsync()
    {
        var nodes = TopNodes();
        foreach (var node in nodes)
        {
            node.Children = ChildrenOf(node.Id!.Value).Select(ToNode).ToList();
        }
        return Task.FromResult(nodes);
    }

    public Task<List<FolderTreeNodeDto>> GetChildrenAsync(Guid? id, string path)
    {
        var folder = FindFolder(id, path) ?? throw new KeyNotFoundException($"No folder at {path}");
        return Task.FromResult(ChildrenOf(folder.Id).Select(ToNode).ToList());
    }

    public Task<FolderContentsDto> GetContentsAsync(GetFolderContentsInput input)
    {
        var (field, descending) = ParseSorting(input.Sorting);
        var contents = input.SourceMode == FileExplorerSourceMode.Flat
            ? GetFlatContents(input)
            : GetTreeContents(input);

        contents.Folders = descending && field == "Name"
            ? contents.Folders.OrderByDescending(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList()
            : contents.Folders.OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToList();
        var files = contents.Files.Where(f => Matches(DisplayName(f), input.Filter));
        files = field switch
        {
            "CreationTime" => descending ? files.OrderByDescending(f => f.CreationTime) : files.OrderBy(f => f.CreationTime),
            "FileType" => descending ? files.OrderByDescending(f => f.FileType) : files.OrderBy(f => f.FileType),
            "Size" => descending ? files.OrderByDescending(f => f.Size) : files.OrderBy(f => f.Size),
            _ => descending
                ? files.OrderByDescending(DisplayName, StringComparer.OrdinalIgnoreCase)
                : files.OrderBy(DisplayName, StringComparer.OrdinalIgnoreCase)
        };
        contents.Files = files.ToList();
        contents.TotalFileCount = contents.Files.Count;
        return Task.FromResult(contents);
    }

    private FolderContentsDto GetTreeContents(GetFolderContentsInput input)
    {
        var folder = FindFolder(input.FolderId, input.VirtualPath);
        if (folder == null)
        {
            // Above the structures: their top folders.
            return new FolderContentsDto { Folders = TopNodes() };
        }

        var breadcrumbs = new List<BreadcrumbItemDto>();
        for (var f = folder; f != null; f = Parent(f))
        {
            breadcrumbs.Insert(0, new BreadcrumbItemDto { Id = f.Id, Name = f.Name, Path = PathOf(f) });
        }

        return new FolderContentsDto
        {
            CurrentFolder = ToNode(folder),
            ParentFolder = Parent(folder) is { } parent ? ToNode(parent) : null,
            Breadcrumbs = breadcrumbs,
            Folders = ChildrenOf(folder.Id).Where(f => Matches(f.Name, input.Filter)).Select(ToNode).ToList(),
            Files = FilesIn(folder.Id).Select(f => f.Item).ToList()
        };
    }

    /// <summary>
    /// The blob listing has no folder records: it is worked out from the files' virtual paths.
    /// </summary>
    private FolderContentsDto GetFlatContents(GetFolderContentsInput input)
    {
        var path = string.IsNullOrEmpty(input.VirtualPath) ? "/" : input.VirtualPath.TrimEnd('/');
        if (path == "") path = "/";
        var prefix = path == "/" ? "/" : path + "/";
        var files = _files.Values
            .Where(f => !f.Item.IsArchived && (input.StructureKey == null || f.Item.StructureKey == input.StructureKey))
            .Select(f => (File: f.Item, Path: PathOf(_folders[f.FolderId])))
            .ToList();

        var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        return new FolderContentsDto
        {
            Breadcrumbs = segments
                .Select((s, i) => new BreadcrumbItemDto { Name = s, Path = "/" + string.Join('/', segments[..(i + 1)]) })
                .ToList(),
            Folders = files
                .Where(f => f.Path.StartsWith(prefix, StringComparison.Ordinal))
                .Select(f => f.Path[prefix.Length..].Split('/')[0])
                .Distinct()
                .Where(name => Matches(name, input.Filter))
                .Select(name => new FolderTreeNodeDto { Name = name, Path = prefix + name })
                .ToList(),
            Files = files.Where(f => f.Path == path).Select(f => f.File).ToList()
        };
    }

    public Task<FolderTreeNodeDto> CreateAsync(CreateFolderInput input)
    {
        var parent = FindFolder(input.ParentId, input.ParentPath)
            ?? throw new InvalidOperationException("Folders are created inside a structure.");
        var name = input.Name.Trim();
        EnsureNameIsFree(parent.Id, name, null);
        var folder = new Folder { Id = Guid.NewGuid(), ParentId = parent.Id, Name = name, StructureKey = parent.StructureKey };
        _folders[folder.Id] = folder;
        return Task.FromResult(ToNode(folder));
    }

    public Task RenameAsync(Guid id, RenameFolderInput input)
    {
        var folder = GetFolder(id);
        var name = input.NewName.Trim();
        if (folder.ParentId.HasValue)
        {
            EnsureNameIsFree(folder.ParentId.Value, name, folder.Id);
        }
        // Paths are worked out from the names, so the folders and files below follow.
        folder.Name = name;
        return Task.CompletedTask;
    }

    #endregion

    #region Files

    public Task<FileItemDto> GetAsync(Guid id) => Task.FromResult(GetFile(id).Item);

    public Task<FileItemDto> UploadAsync(UploadFileInput input)
    {
        var structureKey = input.StructureKey
            ?? input.FolderPath?.Split('/', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        var structure = _structures.FirstOrDefault(s => s.Key == structureKey)
            ?? throw new InvalidOperationException($"Unknown structure '{structureKey}'.");
        var folder = input.FolderPath == null
            ? _folders[structure.FolderId]
            : FindFolder(input.FolderPath) ?? throw new KeyNotFoundException($"No folder at {input.FolderPath}");

        var file = new StoredFile
        {
            Item = new FileItemDto { Id = Guid.NewGuid(), CreationTime = clock.Now, IsTemp = !input.AutoConfirm }
        };
        SetContent(file, input.Content, input.FileName, input.MimeType);
        AddToFolder(file, folder);
        return Task.FromResult(file.Item);
    }

    /// <summary>
    /// A null field keeps its value.
    /// </summary>
    public Task<FileItemDto> UpdateMetadataAsync(Guid id, UpdateFileMetadataInput input)
    {
        var file = GetFile(id).Item;
        file.Name = input.Name ?? file.Name;
        file.Alt = input.Alt ?? file.Alt;
        file.Tags = input.Tags?.ToList() ?? file.Tags;
        file.LastModificationTime = clock.Now;
        return Task.FromResult(file);
    }

    public Task<FileItemDto> ReplaceContentAsync(Guid id, ReplaceFileContentInput input)
    {
        var file = GetFile(id);
        SetContent(file, input.Content, input.FileName, input.MimeType);
        file.Item.LastModificationTime = clock.Now;
        return Task.FromResult(file.Item);
    }

    public Task<FileItemDto> SaveAsAsync(Guid id, SaveAsFileInput input)
    {
        var source = GetFile(id);
        var folder = input.FolderId.HasValue ? GetFolder(input.FolderId.Value) : _folders[source.FolderId];
        var file = new StoredFile { Item = new FileItemDto { Id = Guid.NewGuid(), CreationTime = clock.Now } };
        SetContent(file, input.Content, input.FileName, input.MimeType);
        AddToFolder(file, folder);
        return Task.FromResult(file.Item);
    }

    /// <summary>
    /// A link with a random token that serves the file until the minutes have passed.
    /// </summary>
    public Task<string> GetTemporaryAccessUrlAsync(Guid id, int minutes)
    {
        GetFile(id);
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        _shareLinks[token] = (id, clock.Now.AddMinutes(minutes));
        return Task.FromResult($"{ShareRoute}/{token}");
    }

    public Task<PagedResultDto<FileItemDto>> GetArchivedFilesAsync(GetArchivedFilesInput input)
    {
        var matches = _files.Values.Select(f => f.Item)
            .Where(f => f.IsArchived
                        && Matches(f.OriginalName, input.FileName)
                        && (input.StructureKey == null || f.StructureKey == input.StructureKey))
            .OrderByDescending(f => f.ArchivedAt)
            .ToList();
        return Task.FromResult(new PagedResultDto<FileItemDto>
        {
            TotalCount = matches.Count,
            Items = matches.Skip(input.SkipCount).Take(input.MaxResultCount).ToList()
        });
    }

    public Task RestoreFromArchiveAsync(Guid id)
    {
        var file = GetFile(id).Item;
        file.IsArchived = false;
        file.ArchivedAt = null;
        return Task.CompletedTask;
    }

    #endregion

    #region Clipboard and bulk operations

    public Task<ClipboardOperationResultDto> CutAsync(ClipboardOperationInput input) => KeepOnClipboard(input, true);

    public Task<ClipboardOperationResultDto> CopyAsync(ClipboardOperationInput input) => KeepOnClipboard(input, false);

    private Task<ClipboardOperationResultDto> KeepOnClipboard(ClipboardOperationInput input, bool isCut)
    {
        _clipboardFiles.Clear();
        _clipboardFiles.AddRange(input.FileIds);
        _clipboardFolders.Clear();
        _clipboardFolders.AddRange(input.FolderIds);
        _clipboardIsCut = isCut;
        var count = input.FileIds.Count + input.FolderIds.Count;
        return Task.FromResult(new ClipboardOperationResultDto
        {
            Message = $"{count} item(s) {(isCut ? "cut" : "copied")} to the clipboard"
        });
    }

    public Task<ClipboardStateDto> GetClipboardStateAsync()
        => Task.FromResult(new ClipboardStateDto { HasContent = _clipboardFiles.Count + _clipboardFolders.Count > 0 });

    public Task<PasteResultDto> PasteAsync(PasteInput input)
    {
        var result = new PasteResultDto();
        var target = FindFolder(input.TargetFolderId, input.TargetPath);
        if (target == null)
        {
            result.Errors.Add("Paste needs a target folder.");
            return Task.FromResult(result);
        }

        foreach (var id in _clipboardFiles)
        {
            if (!_files.TryGetValue(id, out var file))
            {
                result.Errors.Add($"File {id} no longer exists.");
            }
            else if (_clipboardIsCut)
            {
                AddToFolder(file, target);
                result.FilesMoved++;
            }
            else
            {
                CopyFile(file, target);
                result.FilesCopied++;
            }
        }

        foreach (var id in _clipboardFolders)
        {
            var error = CheckFolderTarget(id, target);
            if (error != null)
            {
                result.Errors.Add(error);
            }
            else if (_clipboardIsCut)
            {
                MoveFolder(_folders[id], target);
                result.FoldersMoved++;
            }
            else
            {
                CopyFolder(_folders[id], target);
                result.FoldersCopied++;
            }
        }

        if (_clipboardIsCut)
        {
            _clipboardFiles.Clear();
            _clipboardFolders.Clear();
        }
        result.Success = result.Errors.Count == 0;
        return Task.FromResult(result);
    }

    public Task<BulkOperationResultDto> DeleteItemsAsync(BulkDeleteInput input)
    {
        var result = new BulkOperationResultDto();
        foreach (var id in input.FileIds)
        {
            Count(result, _files.Remove(id));
        }
        foreach (var id in input.FolderIds)
        {
            var exists = _folders.ContainsKey(id);
            if (exists)
            {
                DeleteFolder(id);
            }
            Count(result, exists);
        }
        result.Success = result.FailedCount == 0;
        return Task.FromResult(result);
    }

    public Task<BulkOperationResultDto> MoveItemsAsync(BulkMoveInput input)
    {
        var result = new BulkOperationResultDto();
        var target = FindFolder(input.TargetFolderId, input.TargetPath)
            ?? throw new InvalidOperationException("Move needs a target folder.");
        foreach (var id in input.FileIds)
        {
            var exists = _files.TryGetValue(id, out var file);
            if (exists)
            {
                AddToFolder(file!, target);
            }
            Count(result, exists);
        }
        foreach (var id in input.FolderIds)
        {
            var canMove = CheckFolderTarget(id, target) == null;
            if (canMove)
            {
                MoveFolder(_folders[id], target);
            }
            Count(result, canMove);
        }
        result.Success = result.FailedCount == 0;
        return Task.FromResult(result);
    }

    private static void Count(BulkOperationResultDto result, bool succeeded)
    {
        if (succeeded) result.SuccessCount++;
        else result.FailedCount++;
    }

    #endregion

    #region Structures

    public Task<PagedResultDto<FileStructureDto>> GetListAsync(PagedAndSortedResultRequestDto input)
    {
        var (field, descending) = ParseSorting(input.Sorting);
        Func<Structure, string> key = field == "Key" ? s => s.Key : s => s.DisplayName;
        var sorted = descending ? _structures.OrderByDescending(key) : _structures.OrderBy(key);
        return Task.FromResult(new PagedResultDto<FileStructureDto>
        {
            TotalCount = _structures.Count,
            Items = sorted.Skip(input.SkipCount).Take(input.MaxResultCount)
                .Select(s => new FileStructureDto { Key = s.Key, DisplayName = s.DisplayName })
                .ToList()
        });
    }

    #endregion

    #region Content for the file routes

    public bool TryGetContent(Guid id, out FileItemDto file, out byte[] content)
    {
        var found = _files.TryGetValue(id, out var stored);
        file = stored?.Item!;
        content = stored?.Content ?? [];
        return found;
    }

    /// <summary>
    /// The file behind a share token, while the link has not expired.
    /// </summary>
    public bool TryGetShared(string token, out FileItemDto file, out byte[] content)
    {
        file = null!;
        content = [];
        return _shareLinks.TryGetValue(token, out var link) && clock.Now < link.ExpiresAt
            && TryGetContent(link.FileId, out file, out content);
    }

    /// <summary>
    /// A file of a public structure by its blob name.
    /// </summary>
    public bool TryGetPublicBlob(string blobName, out FileItemDto file, out byte[] content)
    {
        var stored = _files.Values.FirstOrDefault(f => f.Item.BlobName == blobName && f.Item.StructureIsPublicAccess);
        file = stored?.Item!;
        content = stored?.Content ?? [];
        return stored != null;
    }

    #endregion

    #region Helpers

    private Folder GetFolder(Guid id)
        => _folders.TryGetValue(id, out var folder) ? folder : throw new KeyNotFoundException($"Folder {id} was not found.");

    private StoredFile GetFile(Guid id)
        => _files.TryGetValue(id, out var file) ? file : throw new KeyNotFoundException($"File {id} was not found.");

    /// <summary>
    /// The folder with the id, or else the one at the path.
    /// </summary>
    private Folder? FindFolder(Guid? id, string? path) => id.HasValue ? GetFolder(id.Value) : FindFolder(path);

    private Folder? FindFolder(string? path)
        => string.IsNullOrEmpty(path) ? null : _folders.Values.FirstOrDefault(f => PathOf(f) == path.TrimEnd('/'));

    private Folder? Parent(Folder folder) => folder.ParentId.HasValue ? _folders[folder.ParentId.Value] : null;

    private List<FolderTreeNodeDto> TopNodes() => _structures.Select(s => ToNode(_folders[s.FolderId])).ToList();

    private IEnumerable<Folder> ChildrenOf(Guid id)
        => _folders.Values.Where(f => f.ParentId == id).OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A top folder sits at "/{structure key}"; below it each folder adds "/{name}".
    /// </summary>
    private string PathOf(Folder folder)
        => Parent(folder) is { } parent ? PathOf(parent) + "/" + folder.Name : "/" + folder.StructureKey;

    private bool IsSameOrBelow(Folder folder, Guid ancestorId)
    {
        for (Folder? f = folder; f != null; f = Parent(f))
        {
            if (f.Id == ancestorId) return true;
        }
        return false;
    }

    private string? CheckFolderTarget(Guid id, Folder target)
    {
        if (!_folders.TryGetValue(id, out var folder)) return $"Folder {id} no longer exists.";
        if (IsSameOrBelow(target, id)) return $"The folder '{folder.Name}' can't go into itself or a folder below it.";
        if (NameIsTaken(target.Id, folder.Name, id))
            return $"A folder named '{folder.Name}' already exists in '{target.Name}'.";
        return null;
    }

    private void EnsureNameIsFree(Guid parentId, string name, Guid? self)
    {
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A folder needs a name.");
        if (NameIsTaken(parentId, name, self))
            throw new InvalidOperationException($"A folder named '{name}' already exists here.");
    }

    /// <summary>
    /// Another folder than self under the parent has the name, in any case.
    /// </summary>
    private bool NameIsTaken(Guid parentId, string name, Guid? self)
        => ChildrenOf(parentId).Any(f => f.Id != self && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The folder's files that are not archived.
    /// </summary>
    private IEnumerable<StoredFile> FilesIn(Guid folderId)
        => _files.Values.Where(f => f.FolderId == folderId && !f.Item.IsArchived);

    private FolderTreeNodeDto ToNode(Folder folder) => new()
    {
        Id = folder.Id,
        Name = folder.Name,
        Path = PathOf(folder),
        Type = folder.ParentId.HasValue ? FolderTypeDto.Regular : FolderTypeDto.Structure,
        StructureKey = folder.StructureKey,
        HasChildren = ChildrenOf(folder.Id).Any(),
        FileCount = FilesIn(folder.Id).Count()
    };

    /// <summary>
    /// Puts a file into a folder, where it takes the folder's structure.
    /// </summary>
    private void AddToFolder(StoredFile file, Folder folder)
    {
        var structure = _structures.First(s => s.Key == folder.StructureKey);
        file.FolderId = folder.Id;
        file.Item.StructureKey = structure.Key;
        file.Item.StructureBaseUrl = structure.BaseUrl;
        file.Item.StructureIsPublicAccess = structure.BaseUrl != null;
        _files[file.Item.Id] = file;
    }

    private void SetContent(StoredFile file, byte[] content, string fileName, string mimeType)
    {
        var item = file.Item;
        item.OriginalName = fileName;
        item.MimeType = string.IsNullOrEmpty(mimeType) ? "application/octet-stream" : mimeType;
        item.FileType = ToFileType(item.MimeType);
        item.Size = content.LongLength;
        item.BlobName = $"{item.Id:N}{Path.GetExtension(fileName)}";
        // An image serves as its own thumbnail.
        item.ThumbnailBlobName = item.FileType == FileType.Image ? item.BlobName : null;
        file.Content = content;
    }

    private void CopyFile(StoredFile source, Folder target)
    {
        var copy = new StoredFile
        {
            Item = new FileItemDto
            {
                Id = Guid.NewGuid(),
                CreationTime = clock.Now,
                Name = source.Item.Name,
                Alt = source.Item.Alt,
                Tags = source.Item.Tags?.ToList(),
                Width = source.Item.Width,
                Height = source.Item.Height,
                Duration = source.Item.Duration
            }
        };
        SetContent(copy, source.Content, source.Item.OriginalName, source.Item.MimeType);
        AddToFolder(copy, target);
    }

    private void CopyFolder(Folder source, Folder target)
    {
        var copy = new Folder { Id = Guid.NewGuid(), ParentId = target.Id, Name = source.Name, StructureKey = target.StructureKey };
        var children = ChildrenOf(source.Id).ToList();
        var files = FilesIn(source.Id).ToList();
        _folders[copy.Id] = copy;
        files.ForEach(f => CopyFile(f, copy));
        children.ForEach(c => CopyFolder(c, copy));
    }

    private void MoveFolder(Folder folder, Folder target)
    {
        folder.ParentId = target.Id;
        foreach (var f in _folders.Values.Where(f => IsSameOrBelow(f, folder.Id)).ToList())
        {
            f.StructureKey = target.StructureKey;
            foreach (var file in _files.Values.Where(x => x.FolderId == f.Id).ToList())
            {
                AddToFolder(file, f);
            }
        }
    }

    private void DeleteFolder(Guid id)
    {
        foreach (var child in ChildrenOf(id).ToList())
        {
            DeleteFolder(child.Id);
        }
        foreach (var file in _files.Values.Where(f => f.FolderId == id).ToList())
        {
            _files.Remove(file.Item.Id);
        }
        _folders.Remove(id);
        _structures.RemoveAll(s => s.FolderId == id);
    }

    private static FileType ToFileType(string mimeType) => mimeType switch
    {
        _ when mimeType.StartsWith("image/") => FileType.Image,
        _ when mimeType.StartsWith("video/") => FileType.Video,
        _ when mimeType.StartsWith("audio/") => FileType.Audio,
        _ when mimeType.StartsWith("text/") || mimeType.Contains("pdf") || mimeType.Contains("word")
               || mimeType.Contains("officedocument") || mimeType.Contains("opendocument")
               || mimeType.Contains("json") || mimeType.Contains("xml") => FileType.Document,
        _ => FileType.Other
    };

    private static (string Field, bool Descending) ParseSorting(string? sorting)
    {
        var parts = (sorting ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return (parts.FirstOrDefault() ?? "Name", parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase));
    }

    private static string DisplayName(FileItemDto file) => string.IsNullOrWhiteSpace(file.Name) ? file.OriginalName : file.Name;

    private static bool Matches(string text, string? filter)
        => string.IsNullOrWhiteSpace(filter) || text.Contains(filter.Trim(), StringComparison.OrdinalIgnoreCase);

    #endregion
}
