/*
 * A context menu that the parent opens at a position with Show, passing the clicked file or folder
 * id, and closes with Hide. Each action handler hides the menu first and then raises the matching
 * callback, leaving the actual work to the parent. Paste is ignored unless CanPaste is set, and
 * both edit actions pass on the file id and do nothing without one.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.Localization;
using Microsoft.Extensions.Localization;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;
using ValdeRa.ZalnoLor.FileManager.Blazor.Services;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Feedback;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Components.Layout;
using System.Text.Json;
using System.Threading.Tasks;
using System;
namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public partial class FileManagerContextMenu : ComponentBase
{
    // Parameters
    [Parameter] public EventCallback OnOpen { get; set; }
    [Parameter] public EventCallback OnCut { get; set; }
    [Parameter] public EventCallback OnCopy { get; set; }
    [Parameter] public EventCallback OnPaste { get; set; }
    [Parameter] public EventCallback OnDelete { get; set; }
    [Parameter] public EventCallback OnRename { get; set; }
    [Parameter] public EventCallback OnNewFolder { get; set; }
    [Parameter] public EventCallback OnDownload { get; set; }
    [Parameter] public EventCallback OnQuickShare { get; set; }
    [Parameter] public EventCallback<Guid> OnEdit { get; set; }
    [Parameter] public EventCallback<Guid> OnEditImage { get; set; }
    [Parameter] public bool IsImageFile { get; set; }
    [Parameter] public string QuickShareLabel { get; set; } = "Quick Share";
    [Parameter] public string EditImageLabel { get; set; } = "Edit Image";
    [Parameter] public bool CanPaste { get; set; }

    /// <summary>
    /// Set only by Show; both ids may be null, in which case the menu has no selection.
    /// </summary>
    private bool _isVisible;
    private double _posX;
    private double _posY;
    private Guid? _fileId;
    private Guid? _folderId;

    /// <summary>
    /// A file id alone decides _isFile, even when a folder id was passed as well.
    /// </summary>
    private bool _hasSelection => _fileId.HasValue || _folderId.HasValue;
    private bool _isFile => _fileId.HasValue;

    public void Show(double x, double y, Guid? fileId, Guid? folderId)
    {
        _posX = x;
        _posY = y;
        _fileId = fileId;
        _folderId = folderId;
        _isVisible = true;
        // Show and Hide are plain methods rather than event handlers, so the menu only appears or
        // vanishes once StateHasChanged requests a re-render.
        StateHasChanged();
    }

    public void Hide()
    {
        _isVisible = false;
        StateHasChanged();
    }

    private async Task HandleOpen()
    {
        // Hiding before the await keeps the menu from staying open while the parent's handler
        // runs.
        Hide();
        await OnOpen.InvokeAsync();
    }

    private async Task HandleCut()
    {
        Hide();
        await OnCut.InvokeAsync();
    }

    private async Task HandleCopy()
    {
        Hide();
        await OnCopy.InvokeAsync();
    }

    private async Task HandlePaste()
    {
        // When CanPaste is false, the click returns early and the menu stays open.
        if (!CanPaste) return;
        Hide();
        await OnPaste.InvokeAsync();
    }

    private async Task HandleDelete()
    {
        Hide();
        await OnDelete.InvokeAsync();
    }

    private async Task HandleRename()
    {
        Hide();
        await OnRename.InvokeAsync();
    }

    private async Task HandleNewFolder()
    {
        Hide();
        await OnNewFolder.InvokeAsync();
    }

    private async Task HandleDownload()
    {
        Hide();
        await OnDownload.InvokeAsync();
    }

    private async Task HandleQuickShare()
    {
        Hide();
        await OnQuickShare.InvokeAsync();
    }

    private async Task HandleEdit()
    {
        // Without a file id the click is ignored and the menu stays open, because OnEdit needs an
        // id to pass on.
        if (_fileId.HasValue)
        {
            Hide();
            await OnEdit.InvokeAsync(_fileId.Value);
        }
    }

    private async Task HandleEditImage()
    {
        if (_fileId.HasValue)
        {
            Hide();
            await OnEditImage.InvokeAsync(_fileId.Value);
        }
    }
}
