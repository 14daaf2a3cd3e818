using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;

/// <summary>
/// The browser-side image editor (wwwroot/imageEditor.js), one editor per id.
/// </summary>
public class ImageEditorInterop(IJSRuntime jsRuntime)
{
    public const string ModulePath = "./_content/ValdeRa.ZalnoLor.FileManager.Blazor/imageEditor.js";

    private Task<IJSObjectReference>? _module;

    public Task<string> InitAsync(ElementReference image) => InvokeAsync<string>("init", image);

    public Task<bool> CanUndoAsync(string editorId) => InvokeAsync<bool>("canUndo", editorId);

    public Task<bool> CanRedoAsync(string editorId) => InvokeAsync<bool>("canRedo", editorId);

    public Task RotateAsync(string editorId, double degrees) => InvokeVoidAsync("rotate", editorId, degrees);

    public Task FlipXAsync(string editorId) => InvokeVoidAsync("flipX", editorId);

    public Task FlipYAsync(string editorId) => InvokeVoidAsync("flipY", editorId);

    public Task ResetAsync(string editorId) => InvokeVoidAsync("reset", editorId);

    public Task UndoAsync(string editorId) => InvokeVoidAsync("undo", editorId);

    public Task RedoAsync(string editorId) => InvokeVoidAsync("redo", editorId);

    public Task ZoomAsync(string editorId, double ratio) => InvokeVoidAsync("zoom", editorId, ratio);

    /// <summary>
    /// Shows or hides the crop box; true when it now shows.
    /// </summary>
    public Task<bool> ToggleCropBoxAsync(string editorId) => InvokeAsync<bool>("toggleCropBox", editorId);

    /// <summary>
    /// Width divided by height; NaN frees the ratio. JSON has no NaN, so it goes over as null.
    /// </summary>
    public Task SetAspectRatioAsync(string editorId, double ratio)
        => InvokeVoidAsync("setAspectRatio", editorId, double.IsNaN(ratio) ? null : ratio);

    /// <summary>
    /// brightness, contrast or saturation, from -100 to 100 with 0 neutral.
    /// </summary>
    public Task ApplyFilterAsync(string editorId, string name, int value) => InvokeVoidAsync("applyFilter", editorId, name, value);

    /// <summary>
    /// grayscale or sepia, on or off.
    /// </summary>
    public Task ApplyFilterAsync(string editorId, string name, bool value) => InvokeVoidAsync("applyFilter", editorId, name, value);

    /// <summary>
    /// The cropped area with the filters applied, as a data URL of the MIME type.
    /// </summary>
    public Task<string> GetCroppedDataUrlAsync(string editorId, string format, double quality)
        => InvokeAsync<string>("getCroppedDataUrl", editorId, format, quality);

    public Task DestroyAsync(string editorId) => InvokeVoidAsync("destroy", editorId);

    private Task<IJSObjectReference> Module => _module ??= jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath).AsTask();

    private async Task<T> InvokeAsync<T>(string identifier, params object?[] args)
        => await (await Module).InvokeAsync<T>(identifier, args);

    private async Task InvokeVoidAsync(string identifier, params object?[] args)
        => await (await Module).InvokeVoidAsync(identifier, args);
}
