/*
 * Drives a Blazor file browser around one FileManagerState that holds the current folder and path,
 * history, selection, sort, search filter, source mode and clipboard. Navigation handlers move
 * that state and then call RefreshAsync, which asks the folder service for the contents of the
 * current location. Clipboard, delete, rename, upload, edit and move handlers call the application
 * services first, then reload and report the outcome through Notify. Handlers that change folder
 * structure bump _treeRefreshTrigger so the folder tree reloads. In Flat source mode, the handlers
 * for paste, new folder, delete, rename, upload and drag-drop return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.Blazor;
using ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.Upload;
using ValdeRa.VelneNix.Components.Overlays;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Components;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Layout;
using ValdeRa.VelneNix.Components.Feedback;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

/// <summary>
/// Complete file manager component with all UI and operations.
/// </summary>
public partial class FileManager : FileManagerComponentBase, IDisposable
{
    #region Injected Services

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    [Inject] private IFileItemUrlProvider FileItemUrlProvider { get; set; } = null!;

    [Inject] private IFileItemAppService FileItemAppService { get; set; } = null!;

    [Inject] private IFileManagerAppService FileManagerAppService { get; set; } = null!;

    [Inject] private IFolderAppService FolderAppService { get; set; } = null!;

    #endregion

    #region Parameters

    [Parameter] public bool ShowFolderTree { get; set; } = true;
    [Parameter] public bool ShowTenantTree { get; set; } = false;
    [Parameter] public bool ShowPropertiesPanel { get; set; } = false;
    /// <summary>
    /// ShowPropertiesPanel is never set here; HandleShowProperties sends the negated value through
    /// this callback, so the parent owns the flag and must pass it back for the panel to change.
    /// </summary>
    [Parameter] public EventCallback<bool> ShowPropertiesPanelChanged { get; set; }
    [Parameter] public bool AllowCreateFolders { get; set; } = true;
    [Parameter] public bool AllowDragDrop { get; set; } = true;
    [Parameter] public bool AllowMultiSelect { get; set; } = true;
    [Parameter] public FileViewMode InitialViewMode { get; set; }
    [Parameter] public string? Class { get; set; }
    /// <summary>
    /// The structure key to use for uploads and file operations.
    /// </summary>
    [Parameter] public string? StructureKey { get; set; }
    [Parameter] public EventCallback<FileItemDto> OnFileOpen { get; set; }
    /// <summary>
    /// Receives only selected files as DTOs; selected folders are not included in the list.
    /// </summary>
    [Parameter] public EventCallback<List<FileItemDto>> OnSelectionChanged { get; set; }
    [Parameter] public EventCallback<FileItemDto> OnEditImage { get; set; }

    /// <summary>
    /// When incremented, triggers a data refresh. Useful for modal dialogs where
    /// the parent page can restart the explorer each time the modal is opened.
    /// </summary>
    [Parameter] public int RefreshTrigger { get; set; }
    /// <summary>
    /// Starts at 0, so a RefreshTrigger of 0 never causes a reload on its own.
    /// </summary>
    private int _lastRefreshTrigger;

    #endregion

    #region State

    /// <summary>
    /// The single state object every handler reads and mutates; RefreshAsync replaces its Contents
    /// after each operation.
    /// </summary>
    private FileManagerState _state = new();
    private bool _foldersDrawerOpen;
    private FileManagerContextMenu? _contextMenu;
    private bool _newFolderModalOpen;
    private string _newFolderName = "";
    private bool _uploadModalOpen;
    private bool _deleteModalOpen;
    private bool _editModalOpen;
    private FileItemDto? _editingFile;
    private string _editFileName = "";
    private string _editFileAlt = "";
    private string _editFileTags = "";
    private bool _quickShareModalOpen;
    private Guid? _quickShareFileId;
    private bool _disposed;
    /// <summary>
    /// Bumped after folder creation, folder rename, paste or move that touched folders, and any
    /// delete with at least one success.
    /// </summary>
    private int _treeRefreshTrigger; // Increment this to trigger tree refresh
    /// <summary>
    /// Only cancelled and disposed, once, in Dispose.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    #endregion

    #region Lifecycle

    /// <summary>
    /// Order matters: view mode and root location are set before the first load, and clipboard
    /// state is fetched after contents.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _state.ViewMode = InitialViewMode;
        // Start at the root.
        _state.NavigateTo(null, "/");

        await RefreshAsync();
        await LoadClipboardState();
    }

    protected override async Task OnParametersSetAsync()
    {
        // React to external refresh trigger (e.g. from a modal on open)
        if (RefreshTrigger != _lastRefreshTrigger)
        {
            // The new value is recorded even when it is 0 or negative, so a later return to a
            // positive value is still seen as a change.
            _lastRefreshTrigger = RefreshTrigger;

            // Example: parent sets 1, so 1 != 0 and the view reloads; the same 1 on the next
            // render is skipped; a reset to 0 is recorded without reloading.
            if (RefreshTrigger > 0)
            {
                await RefreshAsync();
                await LoadClipboardState();
            }
        }
    }

    /// <summary>
    /// Loads the current folder's contents into _state.Contents; errors are reported through Notify
    /// instead of thrown, and IsLoading is cleared in finally on both paths.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            _state.IsLoading = true;
            // Renders before the awaits so the loading state is visible while the service calls
            // run.
            StateHasChanged();

            // In tree mode, start from the root folder returned by the backend.
            if (_state.CurrentFolderId == null &&
                _state.CurrentPath == "/" &&
                _state.SourceMode == FileExplorerSourceMode.Tree)
            {
                // Only at the unresolved root in Tree mode: the first folder from the tree becomes
                // the real starting location. If the tree is empty or its first Id is default, the
                // view stays at null and "/".
                var rootFolders = await FolderAppService.GetTreeAsync();
                var root = rootFolders.FirstOrDefault();
                if (root != null && root.Id != default)
                {
                    _state.NavigateTo(root.Id, root.Path);
                }
            }

            // Sorting is built as "field direction", e.g. SortField "Name" with SortDescending
            // true gives "Name DESC".
            var input = new GetFolderContentsInput
            {
                FolderId = _state.CurrentFolderId,
                VirtualPath = _state.CurrentPath,
                Sorting = $"{_state.SortField} {(_state.SortDescending ? "DESC" : "ASC")}",
                Filter = _state.SearchFilter,
                StructureKey = GetCurrentStructureKey(),
                SourceMode = _state.SourceMode
            };

            _state.Contents = await FolderAppService.GetContentsAsync(input);
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Failed to load folder contents: {ex.Message}");
        }
        finally
        {
            _state.IsLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Any failure falls back to an empty clipboard state, so a refresh still completes without an
    /// error message.
    /// </summary>
    private async Task LoadClipboardState()
    {
        try
        {
            _state.Clipboard = await FileManagerAppService.GetClipboardStateAsync();
        }
        catch
        {
            // Ignore clipboard state errors
            _state.Clipboard = new ClipboardStateDto { HasContent = false };
        }
    }

    #endregion

    #region Navigation Handlers

    private async Task HandleNavigateBack()
    {
        _state.GoBack();
        await RefreshAsync();
    }

    private async Task HandleNavigateForward()
    {
        _state.GoForward();
        await RefreshAsync();
    }

    /// <summary>
    /// Prefers the parent folder DTO from the loaded contents; without one, only Flat mode moves up
    /// by path, and in Tree mode nothing happens.
    /// </summary>
    private async Task HandleNavigateUp()
    {
        if (_state.Contents?.ParentFolder != null)
        {
            _state.NavigateTo(_state.Contents.ParentFolder.Id, _state.Contents.ParentFolder.Path);
            await RefreshAsync();
            return;
        }

        // Flat mode navigates up by path when there is no parent folder DTO.
        if (_state.SourceMode == FileExplorerSourceMode.Flat && _state.CurrentPath != "/")
        {
            // Example: "/docs/img" gives "/docs"; "/docs" has its last slash at index 0, so
            // GetParentPath returns "" and the view goes to "/".
            var parentPath = GetParentPath(_state.CurrentPath);
            _state.NavigateTo(null, string.IsNullOrEmpty(parentPath) ? "/" : parentPath);
            await RefreshAsync();
        }
    }

    private async Task HandleFolderSelected(FolderTreeNodeDto folder)
    {
        _state.NavigateTo(folder.Id, folder.Path);
        await RefreshAsync();
    }

    private async Task HandleFolderSelectedFromDrawer(FolderTreeNodeDto folder)
    {
        // Closes the drawer before loading, so it is already shut when the new contents render.
        _foldersDrawerOpen = false;
        _state.NavigateTo(folder.Id, folder.Path);
        await RefreshAsync();
    }

    private void HandleOpenFoldersDrawer()
    {
        _foldersDrawerOpen = true;
    }

    private async Task HandleFolderOpen(FolderTreeNodeDto folder)
    {
        _state.NavigateTo(folder.Id, folder.Path);
        await RefreshAsync();
    }

    private async Task HandleFileOpen(FileItemDto file)
    {
        await OnFileOpen.InvokeAsync(file);
    }

    private async Task HandleBreadcrumbNavigate(BreadcrumbItemDto item)
    {
        _state.NavigateTo(item.Id, item.Path);
        await RefreshAsync();
    }

    #endregion

    #region Selection Handlers

    /// <summary>
    /// The incoming sets replace the state's selection sets outright rather than being merged.
    /// </summary>
    private async Task HandleSelectionChanged((HashSet<Guid> Files, HashSet<Guid> Folders) selection)
    {
        _state.SelectedFiles = selection.Files;
        _state.SelectedFolders = selection.Folders;
        StateHasChanged();

        // Notify parent component of selection change
        await OnSelectionChanged.InvokeAsync(GetSelectedFiles());
    }

    /// <summary>
    /// Maps selected ids to DTOs from the loaded contents; ids not in the current listing are
    /// dropped, and nothing loaded gives an empty list.
    /// </summary>
    private List<FileItemDto> GetSelectedFiles()
    {
        if (_state.Contents == null) return new List<FileItemDto>();
        return _state.Contents.Files
            .Where(f => _state.SelectedFiles.Contains(f.Id))
            .ToList();
    }

    /// <summary>
    /// Folders without an Id can never match the selection and are skipped.
    /// </summary>
    private List<FolderTreeNodeDto> GetSelectedFolderNodes()
    {
        if (_state.Contents == null) return new List<FolderTreeNodeDto>();
        return _state.Contents.Folders
            .Where(f => f.Id.HasValue && _state.SelectedFolders.Contains(f.Id.Value))
            .ToList();
    }

    #endregion

    #region Clipboard Operations

    /// <summary>
    /// The clipboard is held by the server; after cutting, the local clipboard state is reloaded
    /// from it.
    /// </summary>
    private async Task HandleCut()
    {
        if (!_state.HasSelection) return;

        try
        {
            var result = await FileManagerAppService.CutAsync(new ClipboardOperationInput
            {
                FileIds = _state.SelectedFiles.ToList(),
                FolderIds = _state.SelectedFolders.ToList()
            });

            await LoadClipboardState();
            // Uses the server's message when it supplies one, otherwise a fixed text.
            await Notify.SuccessAsync(result.Message ?? "Items cut to clipboard");
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Cut failed: {ex.Message}");
        }
    }

    private async Task HandleCopy()
    {
        if (!_state.HasSelection) return;

        try
        {
            var result = await FileManagerAppService.CopyAsync(new ClipboardOperationInput
            {
                FileIds = _state.SelectedFiles.ToList(),
                FolderIds = _state.SelectedFolders.ToList()
            });

            await LoadClipboardState();
            await Notify.SuccessAsync(result.Message ?? "Items copied to clipboard");
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Copy failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Pastes into the current folder id and path; both are sent because Tree mode uses the id and
    /// path-based locations may have none.
    /// </summary>
    private async Task HandlePaste()
    {
        if (!_state.CanPaste || _state.SourceMode == FileExplorerSourceMode.Flat) return;

        try
        {
            var result = await FileManagerAppService.PasteAsync(new PasteInput
            {
                TargetFolderId = _state.CurrentFolderId,
                TargetPath = _state.CurrentPath
            });

            await LoadClipboardState();
            // Copied or moved folders change the folder structure, so the tree reloads.
            if (result.FoldersCopied + result.FoldersMoved > 0)
            {
                _treeRefreshTrigger++; // Trigger tree refresh
            }
            // The listing reloads after the clipboard state, whether the paste fully succeeded or
            // not.
            await RefreshAsync();

            if (result.Success)
            {
                // Example: FilesCopied 2 + FilesMoved 1 gives 3 files, FoldersCopied 0 +
                // FoldersMoved 1 gives 1 folder.
                await Notify.SuccessAsync(L["PastedSuccessfully", result.FilesCopied+result.FilesMoved, result.FoldersCopied+result.FoldersMoved]);
            }
            else
            {
                // A partial result is a warning listing the server's errors joined by commas, not
                // an exception.
                await Notify.WarnAsync(L["PasteCompletedWithErrors", string.Join(", ", result.Errors)]);
            }
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync(L["PasteFailed", ex.Message]);
        }
    }

    #endregion

    #region Folder/File Operations

    private void HandleNewFolderInDrawer()
    {
        // Shares every rule of HandleNewFolder, including the Flat mode and AllowCreateFolders
        // checks.
        HandleNewFolder();
    }

    private void HandleNewFolder()
    {
        if (!AllowCreateFolders || _state.SourceMode == FileExplorerSourceMode.Flat) return;
        // Prefills a default name each time, so a previous attempt's text is discarded.
        _newFolderName = "New Folder";
        _newFolderModalOpen = true;
    }

    private async Task CreateNewFolder()
    {
        // Blank or whitespace-only names are rejected with a warning and the modal stays open.
        if (string.IsNullOrWhiteSpace(_newFolderName))
        {
            await Notify.WarnAsync(L["PleaseEnterFolderName"]);
            return;
        }

        try
        {
            await FolderAppService.CreateAsync(new CreateFolderInput
            {
                Name = _newFolderName,
                ParentId = _state.CurrentFolderId,
                ParentPath = _state.CurrentPath
            });

            // The modal closes only after a successful create; on failure it stays open so the
            // name can be corrected.
            _newFolderModalOpen = false;
            _treeRefreshTrigger++; // Trigger tree refresh
            await RefreshAsync();
            await Notify.SuccessAsync(L["FolderCreatedSuccessfully"]);
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync(L["FailedToCreateFolder", ex.Message]);
        }
    }

    private void HandleDelete()
    {
        // Only opens the confirmation; ConfirmDelete does the work using the selection as it is at
        // confirm time.
        if (!_state.HasSelection || _state.SourceMode == FileExplorerSourceMode.Flat) return;
        _deleteModalOpen = true;
    }

    private async Task ConfirmDelete()
    {
        try
        {
            var result = await FileManagerAppService.DeleteItemsAsync(new BulkDeleteInput
            {
                FileIds = _state.SelectedFiles.ToList(),
                FolderIds = _state.SelectedFolders.ToList()
            });

            _deleteModalOpen = false;
            // Selection is cleared before the reload so ids of removed items do not linger in the
            // state.
            _state.ClearSelection();

            // Any success bumps the tree refresh, even when only files were deleted.
            if (result.SuccessCount > 0)
            {
                _treeRefreshTrigger++; // Trigger tree refresh
            }

            await RefreshAsync();

            // A partial delete is a warning with both success and failure counts.
            if (result.Success)
            {
                await Notify.SuccessAsync(L["DeletedItemsCount", result.SuccessCount]);
            }
            else
            {
                await Notify.WarnAsync(L["DeletedWithFailures", result.SuccessCount, result.FailedCount]);
            }
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync(L["DeleteFailed", ex.Message]);
        }
    }

    private void StartRename()
    {
        if (_state.SourceMode == FileExplorerSourceMode.Flat) return;

        // Rename starts only when exactly one item, file or folder, is selected.
        if (_state.SelectionCount == 1)
        {
            _state.IsRenaming = true;
            // FirstOrDefault on an empty set yields Guid.Empty, so a non-empty file selection wins
            // and otherwise the single folder id is used.
            _state.RenamingItemId = _state.SelectedFiles.FirstOrDefault() != default 
                ? _state.SelectedFiles.First() 
                : _state.SelectedFolders.FirstOrDefault();
            StateHasChanged();
        }
    }

    private async Task HandleRename((Guid Id, string NewName, bool IsFolder) args)
    {
        try
        {
            // Folders are renamed through the folder service and refresh the tree; files are
            // renamed by updating metadata with only Name set.
            if (args.IsFolder)
            {
                await FolderAppService.RenameAsync(args.Id, new RenameFolderInput { NewName = args.NewName });
                _treeRefreshTrigger++; // Trigger tree refresh
            }
            else
            {
                await FileItemAppService.UpdateMetadataAsync(args.Id, new UpdateFileMetadataInput { Name = args.NewName });
            }

            // Rename mode is left only on success; after a failure the item stays in rename mode.
            _state.IsRenaming = false;
            _state.RenamingItemId = null;
            await RefreshAsync();
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Rename failed: {ex.Message}");
        }
    }

    private void HandleUpload()
    {
        if (_state.SourceMode == FileExplorerSourceMode.Flat) return;
        _uploadModalOpen = true;
    }

    private async Task OnUploadCompleted(List<FileItemDto> uploadedItems)
    {
        // The modal closes and the listing reloads even when nothing was uploaded; the success
        // message needs at least one item.
        _uploadModalOpen = false;
        await RefreshAsync();

        if (uploadedItems.Count > 0)
        {
            await Notify.SuccessAsync(L["UploadedFilesSuccessfully", uploadedItems.Count]);
        }
    }

    /// <summary>
    /// Uses the file DTO already in the listing when present, otherwise loads it from the service
    /// by id before raising OnEditImage.
    /// </summary>
    private async Task HandleEditImage(Guid fileId)
    {
        if (_state.Contents != null)
        {
            var file = _state.Contents.Files?.FirstOrDefault(f => f.Id == fileId);
            if (file != null)
            {
                await OnEditImage.InvokeAsync(file);
                return;
            }
        }

        var loadedFile = await FileItemAppService.GetAsync(fileId);
        await OnEditImage.InvokeAsync(loadedFile);
    }

    private async Task HandleEditFile(Guid fileId)
    {
        try
        {
            // Find the file in current contents or fetch it
            _editingFile = _state.Contents?.Files?.FirstOrDefault(f => f.Id == fileId);
            // Falls back to the service when the file is not in the loaded listing.
            if (_editingFile == null)
            {
                _editingFile = await FileItemAppService.GetAsync(fileId);
            }

            if (_editingFile != null)
            {
                // An unset Name falls back to OriginalName, so the edit field shows the name the
                // file was uploaded with.
                _editFileName = _editingFile.Name ?? _editingFile.OriginalName;
                _editFileAlt = _editingFile.Alt ?? "";
                // Tags are shown as one comma-separated string, e.g. ["a","b"] becomes "a, b".
                _editFileTags = _editingFile.Tags != null ? string.Join(", ", _editingFile.Tags) : "";
                _editModalOpen = true;
            }
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Failed to load file: {ex.Message}");
        }
    }

    private async Task SaveFileEdit()
    {
        if (_editingFile == null) return;

        try
        {
            // Blank input sends null tags; otherwise e.g. " a, b,,c " splits into "a", "b", "c"
            // with empties removed and entries trimmed.
            var tags = string.IsNullOrWhiteSpace(_editFileTags) 
                ? null 
                : _editFileTags.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            await FileItemAppService.UpdateMetadataAsync(_editingFile.Id, new UpdateFileMetadataInput
            {
                Name = _editFileName,
                Alt = _editFileAlt,
                Tags = tags
            });

            _editModalOpen = false;
            await RefreshAsync();
            await Notify.SuccessAsync("File updated successfully");
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Failed to update file: {ex.Message}");
        }
    }

    #endregion

    #region View Handlers

    private void HandleViewModeChanged(FileViewMode mode)
    {
        // View mode is display-only and needs no reload.
        _state.ViewMode = mode;
        StateHasChanged();
    }

    private async Task HandleSourceModeChanged(FileExplorerSourceMode mode)
    {
        // Switching source mode resets to the root; in Tree mode RefreshAsync then resolves the
        // backend's root folder.
        _state.SourceMode = mode;
        _state.NavigateTo(null, "/");
        await RefreshAsync();
    }

    private async Task HandleSearch(string query)
    {
        // The filter stays in state and is sent with every later refresh until changed.
        _state.SearchFilter = query;
        await RefreshAsync();
    }

    #endregion

    #region Context Menu

    private void HandleContextMenu((double X, double Y, Guid? FileId, Guid? FolderId) args)
    {
        // Does nothing until the context menu component reference has been bound.
        _contextMenu?.Show(args.X, args.Y, args.FileId, args.FolderId);
    }

    /// <summary>
    /// Opens the single selected file or folder.
    /// </summary>
    private async Task HandleContextMenuOpen()
    {
        // Files are checked first: with exactly one file selected, a selected folder is ignored.
        if (_state.SelectedFiles.Count == 1)
        {
            var file = _state.Contents?.Files.FirstOrDefault(f => _state.SelectedFiles.Contains(f.Id));
            if (file != null)
            {
                await HandleFileOpen(file);
            }
            return;
        }

        if (_state.SelectedFolders.Count == 1)
        {
            var folder = _state.Contents?.Folders.FirstOrDefault(f => f.Id.HasValue && _state.SelectedFolders.Contains(f.Id.Value));
            if (folder != null)
            {
                await HandleFolderOpen(folder);
            }
        }
    }

    #endregion

    #region Drag and Drop

    private async Task HandleDrop(DragDropEventArgs args)
    {
        // Both guards return silently, without any notification.
        if (!AllowDragDrop) return;
        if (_state.SourceMode == FileExplorerSourceMode.Flat) return;

        try
        {
            var result = await FileManagerAppService.MoveItemsAsync(new BulkMoveInput
            {
                FileIds = args.FileIds,
                FolderIds = args.FolderIds,
                TargetFolderId = args.TargetFolderId,
                TargetPath = args.TargetPath
            });

            // Moved folders change the folder structure, so the tree reloads.
            if (args.FolderIds.Count > 0 && result.SuccessCount > 0)
            {
                // Only a move that included folders and had at least one success reloads the tree.
                _treeRefreshTrigger++; // Trigger tree refresh
            }
            await RefreshAsync();

            // A move with failures is reported as a warning, as the other operations do.
            if (result.Success)
            {
                await Notify.SuccessAsync($"Moved {result.SuccessCount} item(s)");
            }
            else
            {
                await Notify.WarnAsync($"Moved {result.SuccessCount} item(s), {result.FailedCount} failed");
            }
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync($"Move failed: {ex.Message}");
        }
    }

    #endregion

    #region Utility Actions

    private async Task HandleDownload()
    {
        // Downloads only a single selected file; a multi-item selection gets a warning and an
        // empty selection does nothing.
        if (_state.SelectedFiles.Count == 1 && _state.Contents != null)
        {
            var fileId = _state.SelectedFiles.First();
            var file = _state.Contents.Files?.FirstOrDefault(f => f.Id == fileId);

            // With the DTO loaded, the URL is built from its storage details; otherwise only the
            // id is passed to the URL provider.
            var downloadUrl = file != null
                ? FileItemUrlProvider.GetDownloadUrl(file.Id, file.StructureBaseUrl, file.StructureIsPublicAccess, file.BlobName, file.TenantId, file.StructureStorageProvider)
                : FileItemUrlProvider.GetDownloadUrl(fileId);

            // forceLoad makes the browser request the URL directly instead of routing it inside
            // the Blazor app.
            NavigationManager.NavigateTo(downloadUrl, forceLoad: true);
        }
        else if (_state.HasSelection)
        {
            await Notify.WarnAsync("Multi-file download not yet implemented");
        }
    }

    private void HandleQuickShare()
    {
        // Requires exactly one selected file; selected folders do not count toward this check.
        if (_state.SelectedFiles.Count != 1)
            return;

        _quickShareFileId = _state.SelectedFiles.First();
        _quickShareModalOpen = true;
    }

    /// <summary>
    /// Bound to the modal's open-state change; the file id is cleared only when the modal closes.
    /// </summary>
    private void OnQuickShareModalClosed(bool open)
    {
        _quickShareModalOpen = open;
        if (!open)
        {
            _quickShareFileId = null;
        }
    }

    private async Task HandleShowProperties()
    {
        await ShowPropertiesPanelChanged.InvokeAsync(!ShowPropertiesPanel);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Folder count is the number of loaded folder DTOs, while the file count comes from
    /// TotalFileCount rather than the loaded file list.
    /// </summary>
    private string GetStatusText()
    {
        if (_state.Contents == null) return "";

        var folderCount = _state.Contents.Folders.Count;
        var fileCount = _state.Contents.TotalFileCount;

        return L["FoldersAndFilesCount", folderCount, fileCount].Value;
    }

    /// <summary>
    /// Gets the current structure key for file operations.
    /// Priority: 1) StructureKey parameter, 2) Current folder's StructureKey from API, 3) First path segment
    /// </summary>
    private string? GetCurrentStructureKey()
    {
        // 1. Parameter takes precedence
        if (!string.IsNullOrWhiteSpace(StructureKey))
            return StructureKey;

        // Flat mode uses no structure key unless the parameter supplies one.
        if (_state.SourceMode == FileExplorerSourceMode.Flat)
            return null;

        // 2. Try to get from current folder DTO (populated by API)
        var currentFolder = _state.Contents?.CurrentFolder;
        // Uses the key the service reported for the current folder before falling back to the
        // path.
        if (!string.IsNullOrWhiteSpace(currentFolder?.StructureKey))
            return currentFolder.StructureKey;

        // 3. Parse from path (backend handles this, but as fallback)
        var rootSegment = _state.CurrentPath
            .Split('/', StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault();

        // Example: "/media/photos" gives "media"; "/" splits into nothing and gives null.
        if (string.IsNullOrWhiteSpace(rootSegment))
            return null;

        return rootSegment;
    }

    /// <summary>
    /// Keeps everything before the last slash; a slash at index 0 or none at all yields "", which
    /// callers treat as root.
    /// </summary>
    private static string GetParentPath(string path)
    {
        var lastSlash = path.LastIndexOf('/');
        return lastSlash > 0 ? path[..lastSlash] : "";
    }

    /// <summary>
    /// Divides by 1024 until below 1024 or at GB, e.g. 1536 gives "1.5 KB"; sizes beyond GB stay in
    /// GB, and negative values stay in B.
    /// </summary>
    private string FormatFileSize(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB"];
        double len = bytes;
        int order = 0;
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }
        return $"{len:0.##} {sizes[order]}";
    }

    #endregion

    public void Dispose()
    {
        // The _disposed flag makes repeated Dispose calls no-ops.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // An ObjectDisposedException from the token source is swallowed so disposal never throws.
        try
        {
            _cts.Cancel();
            _cts.Dispose();
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
