using ValdeRa.ZalnoLor.FileManager.FileFolders;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

/// <summary>
/// The explorer's state: location with back/forward history, view, sorting, contents, clipboard,
/// selection and rename.
/// </summary>
public class FileManagerState
{
    private readonly Stack<(Guid? FolderId, string Path)> _back = new();
    private readonly Stack<(Guid? FolderId, string Path)> _forward = new();

    public Guid? CurrentFolderId { get; private set; }
    public string CurrentPath { get; private set; } = "/";
    public FileExplorerSourceMode SourceMode { get; set; }
    public FileViewMode ViewMode { get; set; }
    public string SortField { get; set; } = "Name";
    public bool SortDescending { get; set; }
    public string? SearchFilter { get; set; }
    public FolderContentsDto? Contents { get; set; }
    public ClipboardStateDto? Clipboard { get; set; }
    public bool IsLoading { get; set; }
    public HashSet<Guid> SelectedFiles { get; set; } = new();
    public HashSet<Guid> SelectedFolders { get; set; } = new();
    public bool IsRenaming { get; set; }
    public Guid? RenamingItemId { get; set; }

    public bool CanPaste => Clipboard?.HasContent == true;
    public bool CanGoBack => _back.Count > 0;
    public bool CanGoForward => _forward.Count > 0;
    public int SelectionCount => SelectedFiles.Count + SelectedFolders.Count;
    public bool HasSelection => SelectionCount > 0;

    /// <summary>
    /// Goes to a new location; the one left is remembered for Back and the Forward history is
    /// dropped. Going to where the state already is changes nothing. In tree mode the unnamed root
    /// "/" only leads on to the first backend root, so it is not remembered for Back.
    /// </summary>
    public void NavigateTo(Guid? folderId, string path)
    {
        if (folderId == CurrentFolderId && path == CurrentPath) return;
        if (SourceMode != FileExplorerSourceMode.Tree || CurrentFolderId != null || CurrentPath != "/")
            _back.Push((CurrentFolderId, CurrentPath));
        _forward.Clear();
        MoveTo(folderId, path);
    }

    public void GoBack()
    {
        if (!CanGoBack) return;
        _forward.Push((CurrentFolderId, CurrentPath));
        var (folderId, path) = _back.Pop();
        MoveTo(folderId, path);
    }

    public void GoForward()
    {
        if (!CanGoForward) return;
        _back.Push((CurrentFolderId, CurrentPath));
        var (folderId, path) = _forward.Pop();
        MoveTo(folderId, path);
    }

    public void ClearSelection()
    {
        SelectedFiles.Clear();
        SelectedFolders.Clear();
    }

    private void MoveTo(Guid? folderId, string path)
    {
        CurrentFolderId = folderId;
        CurrentPath = path;
        ClearSelection();
    }
}
