/*
 * Shows a paged, searchable list of archived file items, with an optional filter by structure key,
 * and lets the user restore files one at a time or as a selection. On start, the structure filter
 * options load first, then the first page of files. Every change to the search text, filter or
 * page calls LoadArchivedFilesAsync again. That call replaces the visible items and clears the
 * selection, so selections never carry over from one page to another. The two restore paths call
 * the file item service and then reload the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using ValdeRa.ZalnoLor.UI.Messages;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.FileStructures;
using ValdeRa.ZalnoLor.FileManager.FileTypes;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Pages;

/// <summary>
/// صفحه نمایش فایل‌های آرشیو شده
/// </summary>
[Authorize("FileManager.FileItems")]
[Route("/admin/file-manager/archived")]
public partial class ArchivedFiles
{
    [Inject]
    private IFileStructureAppService FileStructureAppService { get; set; } = null!;

    [Inject]
    private IFileItemAppService FileItemAppService { get; set; } = null!;

    private List<FileItemDto> _archivedFiles = [];
    /// <summary>
    /// Holds the ids of the checked rows; it is cleared on every reload.
    /// </summary>
    private HashSet<Guid> _selectedFiles = [];

    /// <summary>
    /// One-based page number, used to work out how many records to skip.
    /// </summary>
    private int _currentPage = 1;
    private int _pageSize = 20;
    private bool _selectAll;
    private bool _isLoading;
    private bool _isRestoring;
    private int _totalCount;
    private string _searchText = "";
    private string? _structureKeyFilter;
    private List<StructureFilterOption> _structureFilterOptions = [];

    private record StructureFilterOption(string Key, string DisplayName);

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await LoadStructureFilterOptionsAsync();
        await LoadArchivedFilesAsync();
    }

    private async Task LoadStructureFilterOptionsAsync()
    {
        try
        {
            // Asks for at most 100 structures sorted by display name; each display name is passed
            // through the localizer L.
            var result = await FileStructureAppService.GetListAsync(new()
            {
                MaxResultCount = 100,
                Sorting = "DisplayName"
            });

            _structureFilterOptions = result.Items
                .Select(s => new StructureFilterOption(s.Key, L[s.DisplayName].Value))
                .ToList();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
            // On failure, the filter falls back to an empty option list so the page can still
            // load.
            _structureFilterOptions = [];
        }
    }

    private async Task LoadArchivedFilesAsync()
    {
        _isLoading = true;

        try
        {
            // SkipCount is (page − 1) × page size, so page 3 with 20 per page skips 40 records; an
            // empty structure filter is sent as null.
            var input = new GetArchivedFilesInput
            {
                FileName = _searchText,
                StructureKey = string.IsNullOrEmpty(_structureKeyFilter) ? null : _structureKeyFilter,
                SkipCount = (_currentPage - 1) * _pageSize,
                MaxResultCount = _pageSize
            };

            var result = await FileItemAppService.GetArchivedFilesAsync(input);

            _archivedFiles = result.Items.ToList();
            _totalCount = (int)result.TotalCount;
            // The selection is reset because the rows it referred to have just been replaced.
            _selectedFiles.Clear();
            _selectAll = false;
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
        finally
        {
            // Runs on success and on failure, so the loading state is always switched off.
            _isLoading = false;
        }
    }

    private async Task OnSearchTextChangedAsync()
    {
        // Goes back to the first page, since the old page number may be past the end of the new
        // result set.
        _currentPage = 1;
        await LoadArchivedFilesAsync();
    }

    private async Task OnStructureKeyFilterChanged(string? value)
    {
        _structureKeyFilter = value;
        _currentPage = 1;
        await LoadArchivedFilesAsync();
    }

    private async Task OnPageChangedAsync(int page)
    {
        _currentPage = page;
        await LoadArchivedFilesAsync();
    }

    private Task ToggleFileSelection(Guid fileId, bool selected)
    {
        if (selected)
        {
            _selectedFiles.Add(fileId);
        }
        else
        {
            _selectedFiles.Remove(fileId);
        }

        // Select-all shows as checked only when every row on the current page is selected.
        _selectAll = _selectedFiles.Count == _archivedFiles.Count;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Reads the current _selectAll value and either selects every row on the page or clears the
    /// selection.
    /// </summary>
    private void ToggleSelectAll()
    {
        if (_selectAll)
        {
            _selectedFiles = _archivedFiles.Select(f => f.Id).ToHashSet();
        }
        else
        {
            _selectedFiles.Clear();
        }
    }

    private async Task RestoreFileAsync(Guid fileId)
    {
        try
        {
            await FileItemAppService.RestoreFromArchiveAsync(fileId);
            await Message.SuccessAsync(L["FileRestored"]);
            await LoadArchivedFilesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
    }

    private async Task RestoreSelectedAsync()
    {
        // Does nothing when no rows are selected.
        if (!_selectedFiles.Any())
        {
            return;
        }

        _isRestoring = true;

        try
        {
            // Restores files one after another; if a call throws, the loop stops, the error is
            // handled and the list is not reloaded.
            foreach (var fileId in _selectedFiles)
            {
                await FileItemAppService.RestoreFromArchiveAsync(fileId);
            }

            await Message.SuccessAsync(L["FilesRestored"].Value
                .Replace("{0}", _selectedFiles.Count.ToString()));
            await LoadArchivedFilesAsync();
        }
        catch (Exception ex)
        {
            await HandleErrorAsync(ex);
        }
        finally
        {
            _isRestoring = false;
        }
    }

    private string GetFileIcon(FileItemDto file)
    {
        // File types not listed here get the generic "file" icon.
        return file.FileType switch
        {
            FileType.Image => "file-image",
            FileType.Video => "file-video",
            FileType.Audio => "file-audio",
            FileType.Document => "file-text",
            _ => "file"
        };
    }

    private string FormatFileSize(long bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];
        double len = bytes;
        int order = 0;

        // Divides by 1024 until the value is below 1024 or the unit reaches TB; for example 1536
        // gives 1.5 KB.
        while (len >= 1024 && order < sizes.Length - 1)
        {
            order++;
            len /= 1024;
        }

        // Shows at most two decimals, so 1048576 bytes prints as "1 MB".
        return $"{len:0.##} {sizes[order]}";
    }
}
