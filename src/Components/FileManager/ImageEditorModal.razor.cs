/*
 * A full-screen dialog for editing an image held by the file manager. It loads the file's stream
 * URL into an img element and, once the image has loaded, starts a browser-side editor on that
 * element through ImageEditorInterop. Rotate, flip, zoom, crop, aspect-ratio and filter actions
 * are then sent to that editor by the id it returned. The component keeps its own copy of the
 * filter, crop-box, format and quality values, so the desktop toolbar, the adjustments panel and
 * the mobile menu all render from one state, and each edit action refreshes the undo and redo
 * flags afterwards. Saving sends all filters again, exports a data URL in the chosen format,
 * decodes its base64 payload and either replaces the file's content or stores it as a new file,
 * then closes the dialog and passes the result to OnSaved. Each editor action needs the editor id,
 * so each one returns quietly until the editor has started.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;
using ValdeRa.ZalnoLor.UI.Timing;
using ValdeRa.VelneNix.Components;
using ValdeRa.VelneNix.Components.Actions;
using ValdeRa.VelneNix.Components.Common;
using ValdeRa.VelneNix.Components.Feedback;
using ValdeRa.VelneNix.Components.Forms;
using ValdeRa.VelneNix.Components.Layout;
using ValdeRa.VelneNix.Components.Overlays;
using ValdeRa.VelneNix.Components.Surfaces;
using ValdeRa.VelneNix.Components.Typography;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

/// <summary>
/// Notify and L are not declared here and are reached through FileManagerComponentBase; the markup
/// is produced entirely in BuildRenderTree, with no separate markup file.
/// </summary>
public class ImageEditorModal : FileManagerComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to the elements this class renders, so that stylesheet rules
    /// keyed to that attribute match them. The same text is written literally inside the divider
    /// and spacer markup strings, so those strings must change together with this constant.
    /// </summary>
    private const string CssScope = "b-3yxydvy89s";

    /// <summary>
    /// The file being edited. Its Id, storage fields and OriginalName feed the image URL, the save
    /// calls and the default Save As name.
    /// </summary>
    [Parameter] public FileItemDto? File { get; set; }
    /// <summary>
    /// Bound two-way with OpenChanged. Closing from inside always goes through OpenChanged(false)
    /// and never sets this directly.
    /// </summary>
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    /// <summary>
    /// Receives the updated item after Save, or the newly created item after Save As, once the
    /// dialog has already asked to close.
    /// </summary>
    [Parameter] public EventCallback<FileItemDto> OnSaved { get; set; }
    /// <summary>
    /// Used only as the target folder for Save As; Save replaces content in place and ignores it.
    /// </summary>
    [Parameter] public Guid? CurrentFolderId { get; set; }

    /// <summary>
    /// Read only for its tick count when a different file is opened, so the stream URL is built
    /// once per opening and not on every render.
    /// </summary>
    [Inject] private IClock Clock { get; set; } = null!;
    [Inject] private IFileItemUrlProvider FileItemUrlProvider { get; set; } = null!;
    [Inject] private IFileItemAppService FileItemAppService { get; set; } = null!;
    /// <summary>
    /// Wraps every call into the browser-side editor; all of its methods except InitAsync take the
    /// editor id returned by InitAsync.
    /// </summary>
    [Inject] private ImageEditorInterop ImageEditorInterop { get; set; } = null!;

    /// <summary>
    /// Filled by the element reference capture on the img and handed to InitAsync when the image
    /// fires its load event.
    /// </summary>
    private ElementReference _imageElement;
    /// <summary>
    /// Set only when a different file is opened, so parent re-renders keep the same src and do not
    /// reload the image.
    /// </summary>
    private string _imageSrc = "";
    /// <summary>
    /// While true, the img stays in the DOM with opacity 0 and a spinner sits over it; the load or
    /// error handler clears it.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Null until InitAsync succeeds and reset to null when another file opens. Every editor action
    /// checks it first and does nothing while it is empty.
    /// </summary>
    private string? _editorId;
    /// <summary>
    /// The file id shown during the last parameter pass, or null while closed, used to tell a new
    /// file or a reopening from a plain parent re-render.
    /// </summary>
    private Guid? _shownFileId;
    /// <summary>
    /// Drives the Loading state of the footer Save button during both save paths and is cleared in
    /// their finally blocks.
    /// </summary>
    private bool _isSaving;
    /// <summary>
    /// Mirrors the editor's history after each action; the undo and redo buttons and menu items are
    /// disabled from the negated values.
    /// </summary>
    private bool _canUndo;
    private bool _canRedo;
    /// <summary>
    /// Brightness, contrast and saturation are slider values from -100 to 100, with 0 as the
    /// default that Reset and a new file restore.
    /// </summary>
    private int _brightness;
    private int _contrast;
    private int _saturation;
    /// <summary>
    /// Effect flags set when the checkboxes change, and sent to the editor again before each
    /// export.
    /// </summary>
    private bool _grayscale;
    private bool _sepia;
    /// <summary>
    /// Holds the visibility that ToggleCropBoxAsync last got back from the editor, and picks the
    /// crop button's icon and title.
    /// </summary>
    private bool _cropBoxVisible;
    /// <summary>
    /// Shared by the desktop Adjustments popover and the mobile adjustments drawer, so both are
    /// bound to this one flag.
    /// </summary>
    private bool _moreMenuOpen;
    private bool _mobileEditorMenuOpen;
    private bool _saveAsDialogOpen;

    /// <summary>
    /// One of "free", "1", "4:3" or "16:9"; OnAspectRatioChanged turns it into a numeric ratio.
    /// </summary>
    private string _aspectRatioKey = "free";
    /// <summary>
    /// The MIME type used for export and upload. It also picks the file extension, and the quality
    /// slider is hidden while it is "image/png".
    /// </summary>
    private string _saveFormat = "image/png";
    /// <summary>
    /// Export quality from 0.1 to 1.0, passed to GetCroppedDataUrlAsync together with the format.
    /// </summary>
    private double _saveQuality = 0.92;
    /// <summary>
    /// Text bound to the Save As dialog's field; OpenSaveAsDialog fills it with a suggested name
    /// each time the dialog opens.
    /// </summary>
    private string _saveAsFileName = "";

    /// <summary>
    /// This runs when the dialog opens or is given another file while open. It destroys an editor
    /// left from before, resets the toolbar, filter and save state to defaults and drops _editorId,
    /// so the editor is set up again once the new image loads. A parent re-render with the same
    /// open file keeps the editor and the user's edits.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The previous value is captured before it is overwritten. For example, opening file A
        // moves it from null to A and resets the editor; a later parent render with A open finds A
        // equal to A and keeps the edits; closing stores null, so opening A again counts as new.
        var shownFileId = _shownFileId;
        _shownFileId = Open ? File?.Id : null;
        // Any of Open false, File null or an unchanged id skips the reset, so the current editor
        // and its history stay as they are.
        if (Open && File != null && File.Id != shownFileId)
        {
            var previousEditorId = _editorId;
            // The URL gets the clock's current ticks together with the file's storage fields; the
            // result sits in _imageSrc and is bound to the img src.
            _imageSrc = FileItemUrlProvider.GetStreamUrl(File.Id, Clock.Now.Ticks,
                File.StructureBaseUrl, File.StructureIsPublicAccess, File.BlobName,
                File.TenantId, File.StructureStorageProvider);
            _isLoading = true;
            // Clearing the id before the new image loads makes every toolbar action a no-op until
            // OnImageLoaded starts a fresh editor.
            _editorId = null;
            _cropBoxVisible = false;
            _moreMenuOpen = false;
            _mobileEditorMenuOpen = false;
            _aspectRatioKey = "free";
            // Filter, format and quality go back to their defaults along with the toolbar flags,
            // so the controls match a freshly started editor. _saveAsFileName and _isSaving are
            // left as they are.
            _brightness = _contrast = _saturation = 0;
            _grayscale = _sepia = false;
            _saveFormat = "image/png";
            _saveQuality = 0.92;
            StateHasChanged();
            // The old editor goes only after the state above stops referring to its image.
            if (!string.IsNullOrEmpty(previousEditorId))
                await ImageEditorInterop.DestroyAsync(previousEditorId);
        }
    }

    private async Task OnImageLoaded()
    {
        // A load event that comes with no file or no source is ignored, so no editor starts on an
        // empty img.
        if (File == null || string.IsNullOrEmpty(_imageSrc)) return;
        // Cleared before the editor starts, so a failing InitAsync still leaves the image visible
        // and the spinner gone.
        _isLoading = false;
        try
        {
            // The returned id keys all later interop calls. If InitAsync throws, the id stays null
            // and every tool stays inert.
            _editorId = await ImageEditorInterop.InitAsync(_imageElement);
            await UpdateCanUndoRedoAsync();
        }
        catch (Exception ex)
        {
            // Falls back to the raw exception message when the localized entry gives no value.
            await Notify.ErrorAsync(L["FailedToLoadImageEditor", ex.Message].Value ?? ex.Message);
        }
        StateHasChanged();
    }

    private async Task OnImageError()
    {
        // A failed load still hides the spinner; _editorId stays null, so no editor action runs
        // for this file.
        _isLoading = false;
        await Notify.ErrorAsync(L["FailedToLoadImage"].Value ?? "Failed to load image.");
        StateHasChanged();
    }

    private async Task UpdateCanUndoRedoAsync()
    {
        // Leaves both flags unchanged while no editor exists, so they keep their last values.
        if (string.IsNullOrEmpty(_editorId)) return;
        // The two calls run one after the other. The UI re-renders once the event handler that
        // awaited this finishes, which is how the disabled states catch up.
        _canUndo = await ImageEditorInterop.CanUndoAsync(_editorId);
        _canRedo = await ImageEditorInterop.CanRedoAsync(_editorId);
    }

    private async Task RotateAsync(double deg)
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        // The toolbar passes 90 for rotate right and -90 for rotate left; the angle is handed to
        // the editor unchanged.
        await ImageEditorInterop.RotateAsync(_editorId, deg);
        await UpdateCanUndoRedoAsync();
    }

    private async Task FlipXAsync()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.FlipXAsync(_editorId);
        await UpdateCanUndoRedoAsync();
    }

    private async Task FlipYAsync()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.FlipYAsync(_editorId);
        await UpdateCanUndoRedoAsync();
    }

    private async Task ResetAsync()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.ResetAsync(_editorId);
        // After the editor resets, the local slider and checkbox values go back to their defaults
        // so the panel matches the editor. The aspect-ratio key and crop-box flag are left as they
        // are.
        _brightness = _contrast = _saturation = 0;
        _grayscale = _sepia = false;
        await UpdateCanUndoRedoAsync();
        StateHasChanged();
    }

    private async Task UndoAsync()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.UndoAsync(_editorId);
        await UpdateCanUndoRedoAsync();
    }

    private async Task RedoAsync()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.RedoAsync(_editorId);
        await UpdateCanUndoRedoAsync();
    }

    private async Task ZoomAsync(double ratio)
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        // Positive steps zoom in and negative steps zoom out by the same 0.1. The undo and redo
        // flags are not refreshed here.
        await ImageEditorInterop.ZoomAsync(_editorId, ratio);
    }

    private async Task ToggleCropBoxAsync()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        // The editor returns the new visibility, and that value is stored rather than a locally
        // flipped one, so the button cannot drift from the editor.
        _cropBoxVisible = await ImageEditorInterop.ToggleCropBoxAsync(_editorId);
        StateHasChanged();
    }

    private async Task OnAspectRatioChanged(string? value)
    {
        // The key is stored and rendered before the editor check, so the select shows the choice
        // even when no editor exists yet; a null selection falls back to "free".
        _aspectRatioKey = value ?? "free";
        StateHasChanged();
        if (string.IsNullOrEmpty(_editorId)) return;
        // Worked values: "1" gives 1.0, "4:3" gives about 1.3333, "16:9" gives about 1.7778.
        // "free" and any unknown key give NaN, which is passed to the editor as is.
        var ratio = _aspectRatioKey switch
        {
            "1" => 1.0,
            "4:3" => 4.0 / 3,
            "16:9" => 16.0 / 9,
            _ => double.NaN
        };
        await ImageEditorInterop.SetAspectRatioAsync(_editorId, ratio);
        await UpdateCanUndoRedoAsync();
    }

    private async Task OnFilterChanged()
    {
        if (string.IsNullOrEmpty(_editorId)) return;
        // All three sliders are sent each time, so moving one slider also sends the other two's
        // current values again.
        await ImageEditorInterop.ApplyFilterAsync(_editorId, "brightness", _brightness);
        await ImageEditorInterop.ApplyFilterAsync(_editorId, "contrast", _contrast);
        await ImageEditorInterop.ApplyFilterAsync(_editorId, "saturation", _saturation);
        await UpdateCanUndoRedoAsync();
    }

    private async Task OnBrightnessChanged(int? value)
    {
        // A cleared slider value counts as 0, the neutral setting.
        _brightness = value ?? 0;
        await OnFilterChanged();
    }

    private async Task OnContrastChanged(int? value)
    {
        _contrast = value ?? 0;
        await OnFilterChanged();
    }

    private async Task OnSaturationChanged(int? value)
    {
        _saturation = value ?? 0;
        await OnFilterChanged();
    }

    private void OnSaveQualityChanged(double? value)
    {
        // A cleared quality falls back to 0.92, the same value a new file starts with.
        _saveQuality = value ?? 0.92;
    }

    private async Task OnGrayscaleChanged(bool value)
    {
        // The flag is stored before the editor check, so the checkbox keeps its state, and
        // SaveAsync sends it later even if the editor was missing at the time.
        _grayscale = value;
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.ApplyFilterAsync(_editorId, "grayscale", value);
        await UpdateCanUndoRedoAsync();
    }

    private async Task OnSepiaChanged(bool value)
    {
        _sepia = value;
        if (string.IsNullOrEmpty(_editorId)) return;
        await ImageEditorInterop.ApplyFilterAsync(_editorId, "sepia", value);
        await UpdateCanUndoRedoAsync();
    }

    private async Task SaveAsync()
    {
        if (File == null || string.IsNullOrEmpty(_editorId)) return;
        _isSaving = true;
        try
        {
            // All five filters are sent again right before export, so the image matches the panel
            // values even if an earlier per-change call was skipped.
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "brightness", _brightness);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "contrast", _contrast);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "saturation", _saturation);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "grayscale", _grayscale);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "sepia", _sepia);

            // The editor exports the current cropped result as a data URL in _saveFormat at
            // _saveQuality.
            var dataUrl = await ImageEditorInterop.GetCroppedDataUrlAsync(_editorId, _saveFormat, _saveQuality);
            // Only the part after the first comma is kept. For example
            // "data:image/png;base64,iVBOR" becomes "iVBOR"; a string with no comma is taken whole
            // as base64.
            var base64 = dataUrl.Contains(",") ? dataUrl.Split(',', 2)[1] : dataUrl;
            // Text that is not valid base64 makes this throw a FormatException, which the catch
            // below reports as a save failure.
            var bytes = Convert.FromBase64String(base64);
            // image/jpeg maps to .jpg and image/webp to .webp, and every other format to .png; the
            // same mapping is repeated in both Save As methods.
            var ext = _saveFormat switch { "image/jpeg" => ".jpg", "image/webp" => ".webp", _ => ".png" };
            // For example "photo.jpeg" saved as WebP becomes "photo.webp"; a name with no
            // extension just gets one added.
            var fileName = Path.ChangeExtension(File.OriginalName, ext);

            // Content is replaced on the same file id, so the returned item is the same file with
            // new bytes, name and MIME type.
            var updated = await FileItemAppService.ReplaceContentAsync(File.Id,
                new ReplaceFileContentInput { Content = bytes, FileName = fileName, MimeType = _saveFormat });

            // The dialog is closed before OnSaved runs, so the parent receives the updated item
            // after the editor has already been dismissed and destroyed.
            await CancelAsync();
            await OnSaved.InvokeAsync(updated);
            await Notify.SuccessAsync(L["SavedSuccessfully"].Value ?? "Saved");
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync(L["SaveFailed", ex.Message].Value ?? ex.Message);
        }
        finally
        {
            // Runs on success and on failure alike, so the Save button leaves its loading state in
            // either case.
            _isSaving = false;
        }
    }

    private void OpenSaveAsDialog()
    {
        // The extension follows the chosen export format, not the original file's extension.
        var ext = _saveFormat switch { "image/jpeg" => ".jpg", "image/webp" => ".webp", _ => ".png" };
        // For example "photo.png" with JPEG selected gives "photo - Copy.jpg" when CopySuffix has
        // no localized value. A missing file gives just the suffix and extension.
        _saveAsFileName = Path.GetFileNameWithoutExtension(File?.OriginalName ?? "") + (L["CopySuffix"].Value ?? " - Copy") + ext;
        _saveAsDialogOpen = true;
    }

    private async Task SaveAsAsync()
    {
        // Does nothing without a file or a started editor, even from the dialog's Save button.
        if (File == null || string.IsNullOrEmpty(_editorId)) return;

        // Called while the name dialog is closed, this only opens the dialog with a suggested
        // name; the dialog's own Save button calls back in with it open, and that call does the
        // save.
        if (!_saveAsDialogOpen)
        {
            OpenSaveAsDialog();
            return;
        }

        // Surrounding spaces are trimmed; a blank name returns with the dialog still open so the
        // user can correct it.
        var newName = _saveAsFileName?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(newName)) return;

        var ext = _saveFormat switch { "image/jpeg" => ".jpg", "image/webp" => ".webp", _ => ".png" };
        // The check ignores case. With WebP selected, "holiday" becomes "holiday.webp" and
        // "holiday.WEBP" is kept as typed, while "holiday.png" becomes "holiday.png.webp".
        if (!newName.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
            newName += ext;

        // The name dialog closes before the save starts, so a failure is shown only as a
        // notification.
        _saveAsDialogOpen = false;
        _isSaving = true;
        try
        {
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "brightness", _brightness);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "contrast", _contrast);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "saturation", _saturation);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "grayscale", _grayscale);
            await ImageEditorInterop.ApplyFilterAsync(_editorId, "sepia", _sepia);

            var dataUrl = await ImageEditorInterop.GetCroppedDataUrlAsync(_editorId, _saveFormat, _saveQuality);
            var base64 = dataUrl.Contains(",") ? dataUrl.Split(',', 2)[1] : dataUrl;
            var bytes = Convert.FromBase64String(base64);

            // The source id is passed both as the first argument and as SourceId, and the bytes go
            // to CurrentFolderId, which may be null.
            var newFile = await FileItemAppService.SaveAsAsync(File.Id, new SaveAsFileInput
            {
                SourceId = File.Id,
                FileName = newName,
                Content = bytes,
                MimeType = _saveFormat,
                FolderId = CurrentFolderId
            });

            await CancelAsync();
            await OnSaved.InvokeAsync(newFile);
            await Notify.SuccessAsync(L["SavedSuccessfully"].Value ?? "Saved");
        }
        catch (Exception ex)
        {
            await Notify.ErrorAsync(L["SaveFailed", ex.Message].Value ?? ex.Message);
        }
        finally
        {
            _isSaving = false;
        }
    }

    /// <summary>
    /// Closing tears down the browser-side editor when one was created, then tells the parent the
    /// dialog is closed. The close button, the footer Cancel and a finished save end up here.
    /// </summary>
    private async Task CancelAsync()
    {
        // A dialog closed before any editor started skips the destroy call and only reports the
        // close.
        if (!string.IsNullOrEmpty(_editorId))
            await ImageEditorInterop.DestroyAsync(_editorId);
        await OpenChanged.InvokeAsync(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The main dialog's header, body and footer are render fragments that the dialog renders
        // itself, so their sequence numbers only have to be distinct within each fragment.
        builder.OpenComponent<SbDialog>(0);
        builder.AddComponentParameter(1, "Open", Open);
        // The parent's OpenChanged is wrapped so that changes the dialog reports reach the
        // parent's binding directly.
        builder.AddComponentParameter(2, "OpenChanged", EventCallback.Factory.Create<bool>(this, OpenChanged));
        // The close button goes through CancelAsync so the browser-side editor is destroyed before
        // the parent hears about the close.
        builder.AddComponentParameter(3, "OnCloseButtonClick", EventCallback.Factory.Create(this, CancelAsync));
        builder.AddComponentParameter(4, "Size", SbDialogSize.FullScreen);
        builder.AddComponentParameter(5, "AllowDropdownOverflow", true);
        builder.AddComponentParameter(6, "Class", "fm-image-editor-modal");
        builder.AddAttribute(7, "Header", (RenderFragment)BuildHeader);
        builder.AddAttribute(606, "ChildContent", (RenderFragment)BuildBody);
        builder.AddAttribute(636, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();

        // The Save As dialog is rendered after the main dialog, as its sibling rather than inside
        // it, and is shown only through _saveAsDialogOpen.
        BuildSaveAsDialog(builder);
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "fm-image-editor-header");
        // Each element produced here carries the scope attribute so the toolbar styles apply.
        builder.AddAttribute(10, CssScope);
        builder.OpenComponent<SbSurface>(11);
        builder.AddComponentParameter(12, "Elevation", 0);
        builder.AddComponentParameter(13, "Padding", "10px 16px");
        builder.AddComponentParameter(14, "Class", "fm-image-editor-toolbar");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "fm-editor-toolbar-desktop");
        builder.AddAttribute(18, CssScope);
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "fm-editor-toolbar-row");
        builder.AddAttribute(21, CssScope);
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "fm-editor-toolbar-scroll");
        builder.AddAttribute(24, CssScope);

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "fm-editor-toolbar-group");
        builder.AddAttribute(27, CssScope);
        // AddGroupLabel takes four sequence numbers from its base, which is why the next element
        // starts several numbers later.
        AddGroupLabel(builder, 28, L["Transform"].Value);
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "fm-editor-toolbar-buttons");
        builder.AddAttribute(35, CssScope);
        // Icon buttons are placed eight sequence numbers apart because AddToolbarIconButton takes
        // its base through base plus five.
        AddToolbarIconButton(builder, 36, () => RotateAsync(90), L["RotateRight"].Value, "rotate-right");
        AddToolbarIconButton(builder, 44, () => RotateAsync(-90), L["RotateLeft"].Value, "rotate-left");
        AddToolbarIconButton(builder, 52, FlipXAsync, L["FlipHorizontal"].Value, "flip-horizontal");
        AddToolbarIconButton(builder, 60, FlipYAsync, L["FlipVertical"].Value, "flip-vertical");
        builder.OpenComponent<SbButton>(68);
        builder.AddComponentParameter(69, "Size", SbSize.Small);
        builder.AddComponentParameter(70, "Color", SbColor.Default);
        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetAsync));
        // Title gets the localized entry itself, while the label text inside the button uses its
        // Value.
        builder.AddComponentParameter(72, "Title", L["Reset"]);
        builder.AddAttribute(73, "ChildContent", IconWithLabelContent("refresh", L["Reset"].Value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Markup strings skip AddAttribute, so the scope attribute is spelled out in the string
        // and must match CssScope.
        builder.AddMarkupContent(80, "<div class=\"fm-editor-toolbar-divider\" aria-hidden=\"true\" b-3yxydvy89s></div>");
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "fm-editor-toolbar-group");
        builder.AddAttribute(83, CssScope);
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "fm-editor-toolbar-buttons");
        builder.AddAttribute(86, CssScope);
        // Disabled comes from the latest undo and redo flags, so these buttons only update after
        // UpdateCanUndoRedoAsync has run and the component re-renders.
        AddToolbarIconButton(builder, 87, UndoAsync, L["Undo"].Value, "undo", !_canUndo);
        AddToolbarIconButton(builder, 96, RedoAsync, L["Redo"].Value, "redo", !_canRedo);
        AddToolbarIconButton(builder, 105, () => ZoomAsync(0.1), L["Zoom"].Value, "zoom-in");
        AddToolbarIconButton(builder, 113, () => ZoomAsync(-0.1), L["Zoom"].Value, "zoom-out");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(120, "<div class=\"fm-editor-toolbar-divider\" aria-hidden=\"true\" b-3yxydvy89s></div>");
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "fm-editor-toolbar-group");
        builder.AddAttribute(123, CssScope);
        AddGroupLabel(builder, 124, L["Crop"].Value);
        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "fm-editor-toolbar-buttons");
        builder.AddAttribute(131, CssScope);
        builder.OpenComponent<SbButton>(132);
        builder.AddComponentParameter(133, "Size", SbSize.Small);
        builder.AddComponentParameter(134, "Color", SbColor.Default);
        builder.AddComponentParameter(135, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCropBoxAsync));
        // The title and icon follow _cropBoxVisible, which ToggleCropBoxAsync sets from the
        // editor's reply.
        builder.AddComponentParameter(136, "Title", _cropBoxVisible ? L["HideCropBox"] : L["ShowCropBox"]);
        builder.AddAttribute(137, "ChildContent", IconWithLabelContent(_cropBoxVisible ? "crop" : "expand",
            (_cropBoxVisible ? L["HideCropBox"] : L["ShowCropBox"]).Value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(144, "<div class=\"fm-editor-toolbar-divider\" aria-hidden=\"true\" b-3yxydvy89s></div>");
        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "fm-editor-toolbar-group");
        builder.AddAttribute(147, CssScope);
        AddGroupLabel(builder, 148, L["AspectRatio"].Value);
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "fm-editor-toolbar-buttons");
        builder.AddAttribute(155, CssScope);
        builder.OpenComponent<SbFormField>(156);
        builder.AddComponentParameter(157, "Class", "fm-editor-form-field-inline");
        // The select is built inside the form field's own fragment, so BuildAspectRatioSelect can
        // start numbering from 0.
        builder.AddAttribute(158, "ChildContent", (RenderFragment)(field => BuildAspectRatioSelect(field, "min-width: 90px;")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(183, "<div class=\"fm-editor-toolbar-divider\" aria-hidden=\"true\" b-3yxydvy89s></div>");
        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "fm-editor-toolbar-group");
        builder.AddAttribute(186, CssScope);
        AddGroupLabel(builder, 187, L["Format"].Value);
        builder.OpenElement(192, "div");
        builder.AddAttribute(193, "class", "fm-editor-toolbar-buttons");
        builder.AddAttribute(194, CssScope);
        // BuildFormatSelect numbers from 0 but is written straight into this builder; the region
        // gives it its own sequence range so it cannot clash with the numbers around it.
        builder.OpenRegion(195);
        BuildFormatSelect(builder, "min-width: 90px;");
        builder.CloseRegion();
        // Quality only matters for the lossy formats, so the slider is left out while PNG is
        // selected.
        if (_saveFormat != "image/png")
        {
            builder.OpenComponent<SbFormField>(214);
            builder.AddComponentParameter(215, "Label", L["Quality"].Value);
            builder.AddComponentParameter(216, "Class", "fm-editor-form-field-inline fm-editor-slider-field");
            builder.AddAttribute(217, "ChildContent", (RenderFragment)BuildQualityField);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(237, "<div class=\"fm-editor-toolbar-divider\" aria-hidden=\"true\" b-3yxydvy89s></div>");
        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "fm-editor-toolbar-group fm-editor-toolbar-group--fixed");
        builder.AddAttribute(240, CssScope);
        // The popover's open state is the same flag as the mobile drawer's, so both are opened and
        // closed through _moreMenuOpen.
        builder.OpenComponent<SbPopover>(241);
        builder.AddComponentParameter(242, "Placement", SbPlacement.Bottom);
        builder.AddComponentParameter(243, "Class", "fm-editor-more-popover");
        builder.AddComponentParameter(244, "Open", _moreMenuOpen);
        builder.AddComponentParameter(245, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _moreMenuOpen = value));
        builder.AddAttribute(246, "AnchorContent", (RenderFragment)BuildMoreButton);
        builder.AddAttribute(264, "ChildContent", (RenderFragment)BuildMorePanel);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The mobile toolbar is emitted on every render right after the desktop one; nothing in
        // this code picks one over the other.
        BuildMobileToolbar(builder);
    }

    private void BuildQualityField(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbStack>(218);
        builder.AddComponentParameter(219, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(220, "Gap", 2);
        builder.AddComponentParameter(221, "Style", "align-items: center; min-width: 100px;");
        builder.AddAttribute(222, "ChildContent", (RenderFragment)(stack =>
        {
            // The slider runs from 0.1 to 1.0 in 0.1 steps and binds to _saveQuality through
            // OnSaveQualityChanged.
            stack.OpenComponent<SbSlider<double>>(223);
            stack.AddComponentParameter(224, "Value", _saveQuality);
            stack.AddComponentParameter(225, "ValueChanged", EventCallback.Factory.Create<double?>(this, OnSaveQualityChanged));
            stack.AddComponentParameter(226, "Min", 0.1);
            stack.AddComponentParameter(227, "Max", 1.0);
            stack.AddComponentParameter(228, "Step", 0.1);
            stack.AddComponentParameter(229, "Style", "flex: 1;");
            stack.CloseComponent();
            stack.OpenComponent<SbText>(231);
            stack.AddComponentParameter(232, "Variant", SbTextVariant.Caption);
            stack.AddComponentParameter(233, "Color", SbColor.Secondary);
            stack.AddAttribute(234, "ChildContent", (RenderFragment)(text =>
            {
                // The cast truncates rather than rounds; the default 0.92 shows as 92%.
                text.AddContent(235, (int)(_saveQuality * 100));
                text.AddContent(236, "%");
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildMoreButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbButton>(247);
        builder.AddComponentParameter(248, "Size", SbSize.Small);
        builder.AddComponentParameter(249, "Color", SbColor.Default);
        // The button flips the shared flag, so clicking it while the panel is open closes it.
        builder.AddComponentParameter(250, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _moreMenuOpen = !_moreMenuOpen));
        builder.AddComponentParameter(251, "Class", "fm-editor-more-btn");
        builder.AddAttribute(252, "StartIcon", IconContent("sliders"));
        builder.AddAttribute(255, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(256, "span");
            content.AddAttribute(257, "class", "fm-editor-btn-label");
            content.AddAttribute(258, CssScope);
            content.AddContent(259, L["Adjustments"].Value);
            content.CloseElement();
        }));
        builder.AddAttribute(260, "EndIcon", (RenderFragment)(icon =>
        {
            icon.OpenComponent<SbIcon>(261);
            icon.AddComponentParameter(262, "Name", "chevron-down");
            icon.AddComponentParameter(263, "Size", SbSize.Small);
            icon.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildMorePanel(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbSurface>(265);
        builder.AddComponentParameter(266, "Elevation", 1);
        builder.AddComponentParameter(267, "Padding", "16");
        builder.AddComponentParameter(268, "Class", "fm-editor-more-panel");
        builder.AddAttribute(269, "ChildContent", (RenderFragment)(surface =>
        {
            surface.OpenComponent<SbStack>(270);
            surface.AddComponentParameter(271, "Gap", 3);
            surface.AddAttribute(272, "ChildContent", (RenderFragment)(stack =>
            {
                AddSectionTitle(stack, 273, L["Adjustments"].Value);
                // BuildAdjustmentFields numbers from 0, so the region keeps those numbers apart
                // from the section title written just before it.
                stack.OpenRegion(278);
                BuildAdjustmentFields(stack);
                stack.CloseRegion();
            }));
            surface.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The mobile layout has two rows inside a column stack, plus a bottom drawer that holds the
    /// same adjustment fields as the desktop popover.
    /// </summary>
    private void BuildMobileToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(328, "div");
        builder.AddAttribute(329, "class", "fm-editor-toolbar-mobile");
        builder.AddAttribute(330, CssScope);
        builder.OpenComponent<SbStack>(331);
        builder.AddComponentParameter(332, "Direction", SbStackDirection.Column);
        builder.AddComponentParameter(333, "Gap", 2);
        builder.AddComponentParameter(334, "Class", "fm-editor-toolbar-mobile__stack");
        builder.AddAttribute(335, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<SbStack>(336);
            stack.AddComponentParameter(337, "Direction", SbStackDirection.Row);
            stack.AddComponentParameter(338, "Gap", 2);
            stack.AddComponentParameter(339, "Align", SbAlign.Center);
            stack.AddAttribute(340, "ChildContent", (RenderFragment)BuildMobileActions);
            stack.CloseComponent();

            // The second row puts the aspect-ratio and format selects in separate form-field
            // fragments, with a zero minimum width.
            stack.OpenElement(492, "div");
            stack.AddAttribute(493, "class", "fm-editor-toolbar-mobile-row2");
            stack.AddAttribute(494, CssScope);
            stack.OpenComponent<SbFormField>(495);
            stack.AddComponentParameter(496, "Class", "fm-editor-form-field-inline fm-editor-form-field--mobile");
            stack.AddAttribute(497, "ChildContent", (RenderFragment)(field => BuildAspectRatioSelect(field, "min-width: 0;")));
            stack.CloseComponent();
            stack.OpenComponent<SbFormField>(523);
            stack.AddComponentParameter(524, "Class", "fm-editor-form-field-inline fm-editor-form-field--mobile");
            stack.AddAttribute(525, "ChildContent", (RenderFragment)(field => BuildFormatSelect(field, "min-width: 0;")));
            stack.CloseComponent();
            stack.CloseElement();
        }));
        builder.CloseComponent();

        // The drawer sits inside the mobile toolbar div, which closes after it, and is bound to
        // the same _moreMenuOpen flag as the desktop popover.
        builder.OpenComponent<SbDrawer>(546);
        builder.AddComponentParameter(547, "Placement", SbDrawerPlacement.Bottom);
        builder.AddComponentParameter(548, "Title", L["Adjustments"].Value);
        builder.AddComponentParameter(549, "Height", "280px");
        builder.AddComponentParameter(550, "Class", "fm-editor-adjustments-drawer");
        builder.AddComponentParameter(551, "Open", _moreMenuOpen);
        builder.AddComponentParameter(552, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _moreMenuOpen = value));
        builder.AddAttribute(553, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<SbStack>(554);
            drawer.AddComponentParameter(555, "Gap", 3);
            drawer.AddComponentParameter(556, "Class", "fm-editor-adjustments-drawer-body");
            drawer.AddAttribute(557, "ChildContent", (RenderFragment)BuildAdjustmentFields);
            drawer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Crop, Adjustments and an overflow menu are the only mobile controls outside the menu; the
    /// other actions are menu items.
    /// </summary>
    private void BuildMobileActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbButton>(341);
        builder.AddComponentParameter(342, "Size", SbSize.Small);
        builder.AddComponentParameter(343, "Color", SbColor.Default);
        builder.AddComponentParameter(344, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCropBoxAsync));
        builder.AddComponentParameter(345, "Title", _cropBoxVisible ? L["HideCropBox"] : L["ShowCropBox"]);
        builder.AddAttribute(346, "StartIcon", IconContent(_cropBoxVisible ? "crop" : "expand"));
        builder.AddAttribute(349, "ChildContent", TextContent(L["Crop"].Value));
        builder.CloseComponent();

        builder.OpenComponent<SbButton>(352);
        builder.AddComponentParameter(353, "Size", SbSize.Small);
        builder.AddComponentParameter(354, "Color", SbColor.Default);
        // Unlike the desktop button, this one always opens the panel and never toggles it.
        builder.AddComponentParameter(355, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _moreMenuOpen = true));
        builder.AddComponentParameter(356, "Title", L["Adjustments"]);
        builder.AddAttribute(357, "StartIcon", IconContent("sliders"));
        builder.AddAttribute(360, "ChildContent", TextContent(L["Adjustments"].Value));
        builder.CloseComponent();

        // The spacer between the buttons and the overflow menu is also raw markup, so its scope
        // attribute is written literally.
        builder.AddMarkupContent(362, "<div class=\"fm-editor-toolbar-spacer\" b-3yxydvy89s></div>");

        builder.OpenComponent<SbMenu>(363);
        builder.AddComponentParameter(364, "Placement", SbPlacement.BottomEnd);
        builder.AddComponentParameter(365, "Class", "fm-editor-toolbar-mobile-menu");
        builder.AddComponentParameter(366, "Open", _mobileEditorMenuOpen);
        builder.AddComponentParameter(367, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _mobileEditorMenuOpen = value));
        builder.AddAttribute(368, "AnchorContent", (RenderFragment)(anchor =>
        {
            anchor.OpenComponent<SbButton>(369);
            anchor.AddComponentParameter(370, "Color", SbColor.Default);
            anchor.AddComponentParameter(371, "Size", SbSize.Small);
            anchor.AddComponentParameter(372, "AriaLabel", L["MoreActions"]);
            anchor.AddComponentParameter(373, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mobileEditorMenuOpen = !_mobileEditorMenuOpen));
            anchor.AddAttribute(374, "StartIcon", IconContent("more-horizontal"));
            anchor.CloseComponent();
        }));
        builder.AddAttribute(377, "ChildContent", (RenderFragment)BuildMobileMenuItems);
        builder.CloseComponent();
    }

    /// <summary>
    /// Menu items call the same handlers as the desktop toolbar, so state and undo flags update the
    /// same way on both layouts.
    /// </summary>
    private void BuildMobileMenuItems(RenderTreeBuilder builder)
    {
        AddMenuItem(builder, 378, EventCallback.Factory.Create(this, () => RotateAsync(90)), MenuItemContent("rotate-right", L["RotateRight"].Value));
        AddMenuItem(builder, 386, EventCallback.Factory.Create(this, () => RotateAsync(-90)), MenuItemContent("rotate-left", L["RotateLeft"].Value));
        AddMenuItem(builder, 394, EventCallback.Factory.Create(this, FlipXAsync), MenuItemContent("flip-horizontal", L["FlipHorizontal"].Value));
        AddMenuItem(builder, 402, EventCallback.Factory.Create(this, FlipYAsync), MenuItemContent("flip-vertical", L["FlipVertical"].Value));
        AddMenuItem(builder, 410, EventCallback.Factory.Create(this, ResetAsync), MenuItemContent("refresh", L["Reset"].Value));
        builder.AddMarkupContent(417, "<div class=\"fm-menu-divider\" b-3yxydvy89s></div>");
        AddMenuItem(builder, 418, EventCallback.Factory.Create(this, UndoAsync), MenuItemContent("undo", L["Undo"].Value), !_canUndo);
        AddMenuItem(builder, 427, EventCallback.Factory.Create(this, RedoAsync), MenuItemContent("redo", L["Redo"].Value), !_canRedo);
        AddMenuItem(builder, 436, EventCallback.Factory.Create(this, () => ZoomAsync(0.1)), MenuItemContent("zoom-in", L["Zoom"].Value + " +"));
        AddMenuItem(builder, 445, EventCallback.Factory.Create(this, () => ZoomAsync(-0.1)), MenuItemContent("zoom-out", L["Zoom"].Value + " -"));
        builder.AddMarkupContent(453, "<div class=\"fm-menu-divider\" b-3yxydvy89s></div>");
        // Choosing a ratio here goes through OnAspectRatioChanged with the same keys the select
        // uses, so the select shows the choice too.
        AddMenuItem(builder, 454, EventCallback.Factory.Create(this, () => OnAspectRatioChanged("free")), MenuItemContent("crop", L["FreeCrop"].Value));
        AddMenuItem(builder, 462, EventCallback.Factory.Create(this, () => OnAspectRatioChanged("1")), TextContent("1:1"));
        AddMenuItem(builder, 467, EventCallback.Factory.Create(this, () => OnAspectRatioChanged("4:3")), TextContent("4:3"));
        AddMenuItem(builder, 472, EventCallback.Factory.Create(this, () => OnAspectRatioChanged("16:9")), TextContent("16:9"));
        builder.AddMarkupContent(476, "<div class=\"fm-menu-divider\" b-3yxydvy89s></div>");
        // Format items set the field directly and re-render, which shows or hides the desktop
        // quality slider; no editor call is involved.
        AddMenuItem(builder, 477, EventCallback.Factory.Create(this, () => { _saveFormat = "image/png"; StateHasChanged(); }), TextContent("PNG"));
        AddMenuItem(builder, 482, EventCallback.Factory.Create(this, () => { _saveFormat = "image/jpeg"; StateHasChanged(); }), TextContent("JPEG"));
        AddMenuItem(builder, 487, EventCallback.Factory.Create(this, () => { _saveFormat = "image/webp"; StateHasChanged(); }), TextContent("WebP"));
    }

    /// <summary>
    /// The fields are emitted into whichever builder calls this: the popover's region or the
    /// drawer's fragment.
    /// </summary>
    private void BuildAdjustmentFields(RenderTreeBuilder builder)
    {
        // Sliders are placed ten sequence numbers apart; AddFilterSlider uses its base through
        // base plus two.
        AddFilterSlider(builder, 0, L["Brightness"].Value, _brightness, OnBrightnessChanged);
        AddFilterSlider(builder, 10, L["Contrast"].Value, _contrast, OnContrastChanged);
        AddFilterSlider(builder, 20, L["Saturation"].Value, _saturation, OnSaturationChanged);
        builder.OpenComponent<SbDivider>(30);
        builder.CloseComponent();
        AddSectionTitle(builder, 31, L["Effects"].Value);
        // The checkboxes sit in their own fragment, so AddEffectCheckbox can restart numbering at
        // 0 there.
        builder.OpenComponent<SbStack>(40);
        builder.AddComponentParameter(41, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(42, "Gap", 2);
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(effects =>
        {
            AddEffectCheckbox(effects, 0, L["Grayscale"].Value, _grayscale, OnGrayscaleChanged);
            AddEffectCheckbox(effects, 10, L["Sepia"].Value, _sepia, OnSepiaChanged);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shared by the three filter sliders; each passes its own handler, which stores the value and
    /// then sends all filters again.
    /// </summary>
    private void AddFilterSlider(RenderTreeBuilder builder, int sequence, string label, int value, Func<int?, Task> onChanged)
    {
        builder.OpenComponent<SbFormField>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<SbSlider<int>>(0);
            // The value is captured when this fragment is built, so the slider shows the value
            // from the latest render.
            field.AddComponentParameter(1, "Value", value);
            field.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<int?>(this, onChanged));
            field.AddComponentParameter(3, "Min", -100);
            field.AddComponentParameter(4, "Max", 100);
            field.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses its base through base plus three; callers space checkboxes ten apart.
    /// </summary>
    private void AddEffectCheckbox(RenderTreeBuilder builder, int sequence, string label, bool value, Func<bool, Task> onChanged)
    {
        builder.OpenComponent<SbCheckbox>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddComponentParameter(sequence + 2, "ValueChanged", EventCallback.Factory.Create<bool>(this, onChanged));
        builder.AddComponentParameter(sequence + 3, "Label", label);
        builder.CloseComponent();
    }

    /// <summary>
    /// The option keys here must match the cases in OnAspectRatioChanged, since an unknown key ends
    /// up as NaN.
    /// </summary>
    private void BuildAspectRatioSelect(RenderTreeBuilder builder, string style)
    {
        builder.OpenComponent<SbSimpleSelect<string>>(0);
        builder.AddComponentParameter(1, "Value", _aspectRatioKey);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, OnAspectRatioChanged));
        builder.AddComponentParameter(3, "Style", style);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(options =>
        {
            // Options are placed five apart because AddSelectOption uses its base through base
            // plus two.
            AddSelectOption(options, 0, "free", L["FreeCrop"].Value);
            AddSelectOption(options, 5, "1", "1:1");
            AddSelectOption(options, 10, "4:3", "4:3");
            AddSelectOption(options, 15, "16:9", "16:9");
        }));
        builder.CloseComponent();
    }

    private void BuildFormatSelect(RenderTreeBuilder builder, string style)
    {
        builder.OpenComponent<SbSimpleSelect<string>>(0);
        builder.AddComponentParameter(1, "Style", style);
        builder.AddComponentParameter(2, "Value", _saveFormat);
        // Only the field is set here; the save paths later map these three values to .png, .jpg
        // and .webp.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _saveFormat = value));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(options =>
        {
            AddSelectOption(options, 0, "image/png", "PNG");
            AddSelectOption(options, 5, "image/jpeg", "JPEG");
            AddSelectOption(options, 10, "image/webp", "WebP");
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The editor layout is rendered only while a file is set; without one the body is an empty
    /// div.
    /// </summary>
    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(607, "div");
        builder.AddAttribute(608, "class", "fm-image-editor-body");
        builder.AddAttribute(609, CssScope);
        if (File != null)
        {
            builder.OpenComponent<SbStack>(610);
            builder.AddComponentParameter(611, "Gap", 0);
            builder.AddComponentParameter(612, "Class", "fm-image-editor-layout");
            builder.AddAttribute(613, "ChildContent", (RenderFragment)BuildCanvas);
            // Keying the layout by file id makes a different file produce a fresh subtree, with a
            // new img element, instead of reusing the old one.
            builder.SetKey(File.Id);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void BuildCanvas(RenderTreeBuilder builder)
    {
        builder.OpenElement(614, "div");
        builder.AddAttribute(615, "class", "fm-image-editor-canvas");
        builder.AddAttribute(616, CssScope);
        builder.OpenElement(617, "div");
        builder.AddAttribute(618, "class", "fm-cropper-wrapper");
        builder.AddAttribute(619, CssScope);
        builder.OpenElement(620, "img");
        // The img has a fixed id, so only one such element is expected on the page at a time.
        builder.AddAttribute(621, "id", "imageEditorImg");
        builder.AddAttribute(622, "src", _imageSrc);
        builder.AddAttribute(623, "alt", File?.OriginalName);
        // The image stays in layout but invisible while loading, so it can load and fire onload
        // before it is shown.
        builder.AddAttribute(624, "style", "max-width: 100%; max-height: 100%; display: block; " + (_isLoading ? "opacity: 0;" : ""));
        // The load event is what starts the editor, so any src change that reloads the image runs
        // OnImageLoaded again.
        builder.AddAttribute(625, "onload", EventCallback.Factory.Create<ProgressEventArgs>(this, OnImageLoaded));
        builder.AddAttribute(626, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, OnImageError));
        builder.AddAttribute(627, CssScope);
        // The captured reference is what InitAsync receives; it is valid only after the img has
        // been rendered.
        builder.AddElementReferenceCapture(628, value => _imageElement = value);
        builder.CloseElement();
        builder.CloseElement();
        // The spinner is rendered beside the wrapper, not inside it, and only while the image is
        // loading.
        if (_isLoading)
        {
            builder.OpenComponent<SbStack>(629);
            builder.AddComponentParameter(630, "Justify", SbJustify.Center);
            builder.AddComponentParameter(631, "Align", SbAlign.Center);
            builder.AddComponentParameter(632, "Class", "fm-image-editor-loading");
            builder.AddAttribute(633, "ChildContent", (RenderFragment)(loading =>
            {
                loading.OpenComponent<SbProgress>(634);
                loading.AddComponentParameter(635, "Type", SbProgressType.Circular);
                loading.CloseComponent();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbStack>(637);
        builder.AddComponentParameter(638, "Direction", SbStackDirection.Row);
        builder.AddComponentParameter(639, "Gap", 2);
        builder.AddComponentParameter(640, "Justify", SbJustify.End);
        builder.AddAttribute(641, "ChildContent", (RenderFragment)(footer =>
        {
            footer.OpenComponent<SbButton>(642);
            footer.AddComponentParameter(643, "Color", SbColor.Default);
            // Cancel shares CancelAsync with the close button, so edits are dropped and the editor
            // destroyed.
            footer.AddComponentParameter(644, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            footer.AddAttribute(645, "ChildContent", TextContent(L["Cancel"].Value));
            footer.CloseComponent();

            footer.OpenComponent<SbButton>(648);
            footer.AddComponentParameter(649, "Color", SbColor.Secondary);
            // This button only opens the name dialog; the save itself happens from that dialog's
            // Save button.
            footer.AddComponentParameter(650, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSaveAsDialog));
            footer.AddAttribute(651, "ChildContent", TextContent(L["SaveAs"].Value));
            footer.CloseComponent();

            footer.OpenComponent<SbButton>(654);
            footer.AddComponentParameter(655, "Color", SbColor.Primary);
            // Loading follows _isSaving, which is set before the first awaited call so the button
            // shows progress while the export runs.
            footer.AddComponentParameter(656, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            footer.AddComponentParameter(657, "Loading", _isSaving);
            footer.AddAttribute(658, "ChildContent", TextContent(L["Save"].Value));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// A small dialog bound to _saveAsDialogOpen that edits _saveAsFileName; it stays mounted and
    /// is shown or hidden by that flag.
    /// </summary>
    private void BuildSaveAsDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SbDialog>(661);
        builder.AddComponentParameter(662, "Title", L["SaveAs"].Value);
        builder.AddComponentParameter(663, "Size", SbDialogSize.Small);
        builder.AddComponentParameter(664, "Open", _saveAsDialogOpen);
        builder.AddComponentParameter(665, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => _saveAsDialogOpen = value));
        builder.AddAttribute(666, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SbFormField>(667);
            content.AddComponentParameter(668, "Label", L["FileName"].Value);
            content.AddAttribute(669, "ChildContent", (RenderFragment)(field =>
            {
                field.OpenComponent<SbTextField<string>>(670);
                field.AddComponentParameter(671, "Placeholder", L["EnterFileName"].Value);
                field.AddComponentParameter(672, "Value", _saveAsFileName);
                field.AddComponentParameter(673, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _saveAsFileName = value));
                // The value expression gives the text field the bound member's identity for form
                // handling, alongside Value and ValueChanged.
                field.AddComponentParameter(674, "ValueExpression", (Expression<Func<string>>)(() => _saveAsFileName));
                field.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(675, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenComponent<SbStack>(676);
            footer.AddComponentParameter(677, "Direction", SbStackDirection.Row);
            footer.AddComponentParameter(678, "Gap", 2);
            footer.AddComponentParameter(679, "Justify", SbJustify.End);
            footer.AddAttribute(680, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<SbButton>(681);
                buttons.AddComponentParameter(682, "Color", SbColor.Default);
                // Cancel here closes only the name dialog; the editor and its edits remain.
                buttons.AddComponentParameter(683, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _saveAsDialogOpen = false));
                buttons.AddAttribute(684, "ChildContent", TextContent(L["Cancel"].Value));
                buttons.CloseComponent();

                buttons.OpenComponent<SbButton>(687);
                buttons.AddComponentParameter(688, "Color", SbColor.Primary);
                // Reached while the dialog is open, so SaveAsAsync goes on to validate the name
                // and save.
                buttons.AddComponentParameter(689, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsAsync));
                buttons.AddAttribute(690, "ChildContent", TextContent(L["Save"].Value));
                buttons.CloseComponent();
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sequence numbers run from base to base plus five. Disabled is set only when a value is
    /// given, so buttons without it never receive the parameter.
    /// </summary>
    private void AddToolbarIconButton(RenderTreeBuilder builder, int sequence, Func<Task> onClick, string title, string icon, bool? disabled = null)
    {
        builder.OpenComponent<SbIconButton>(sequence);
        builder.AddComponentParameter(sequence + 1, "Size", SbSize.Small);
        builder.AddComponentParameter(sequence + 2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // When disabled is null, base plus three is left unused, which keeps the numbers of the
        // later frames the same either way.
        if (disabled.HasValue)
            builder.AddComponentParameter(sequence + 3, "Disabled", disabled.Value);
        builder.AddComponentParameter(sequence + 4, "Title", title);
        builder.AddAttribute(sequence + 5, "ChildContent", IconContent(icon));
        builder.CloseComponent();
    }

    /// <summary>
    /// Static like the other content helpers: it only builds frames and touches no component state,
    /// since the callback is created by the caller.
    /// </summary>
    private static void AddMenuItem(RenderTreeBuilder builder, int sequence, EventCallback onClick, RenderFragment content, bool? disabled = null)
    {
        builder.OpenComponent<SbMenuItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "OnClick", onClick);
        if (disabled.HasValue)
            builder.AddComponentParameter(sequence + 2, "Disabled", disabled.Value);
        builder.AddAttribute(sequence + 3, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Used by both selects; the option value is the key or MIME type, and the text is what the
    /// user sees.
    /// </summary>
    private static void AddSelectOption(RenderTreeBuilder builder, int sequence, string value, string text)
    {
        builder.OpenComponent<SbSelectOption<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", TextContent(text));
        builder.CloseComponent();
    }

    /// <summary>
    /// Spans four sequence numbers; the label carries the scope attribute like the rest of the
    /// toolbar.
    /// </summary>
    private static void AddGroupLabel(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenElement(sequence, "span");
        builder.AddAttribute(sequence + 1, "class", "fm-editor-toolbar-group__label");
        builder.AddAttribute(sequence + 2, CssScope);
        builder.AddContent(sequence + 3, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Uses its base through base plus three, which is why callers leave gaps after it.
    /// </summary>
    private static void AddSectionTitle(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<SbText>(sequence);
        builder.AddComponentParameter(sequence + 1, "Weight", SbFontWeight.SemiBold);
        builder.AddComponentParameter(sequence + 2, "Size", SbSize.ExtraSmall);
        builder.AddAttribute(sequence + 3, "ChildContent", TextContent(text));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds the fragment from the text it is given, so the value is fixed when the fragment is
    /// created.
    /// </summary>
    private static RenderFragment TextContent(string text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Each call returns a new fragment for a single icon, used as button content and as StartIcon.
    /// </summary>
    private static RenderFragment IconContent(string name) => builder =>
    {
        builder.OpenComponent<SbIcon>(0);
        builder.AddComponentParameter(1, "Name", name);
        builder.CloseComponent();
    };

    /// <summary>
    /// Icon followed by a scoped label span, used for the Reset and crop buttons on the desktop
    /// toolbar.
    /// </summary>
    private static RenderFragment IconWithLabelContent(string icon, string label) => builder =>
    {
        builder.OpenComponent<SbIcon>(0);
        builder.AddComponentParameter(1, "Name", icon);
        builder.CloseComponent();
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "fm-editor-btn-label");
        builder.AddAttribute(4, CssScope);
        builder.AddContent(5, label);
        builder.CloseElement();
    };

    /// <summary>
    /// The icon gets the class me-2 to separate it from the text that follows within the menu item.
    /// </summary>
    private static RenderFragment MenuItemContent(string icon, string text) => builder =>
    {
        builder.OpenComponent<SbIcon>(0);
        builder.AddComponentParameter(1, "Name", icon);
        builder.AddComponentParameter(2, "Class", "me-2");
        builder.CloseComponent();
        builder.AddContent(3, text);
    };
}
