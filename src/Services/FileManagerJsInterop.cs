using Microsoft.JSInterop;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Services;

/// <summary>
/// The module's browser helpers (wwwroot/fileManager.js).
/// </summary>
public class FileManagerJsInterop(IJSRuntime jsRuntime)
{
    public const string ModulePath = "./_content/ValdeRa.ZalnoLor.FileManager.Blazor/fileManager.js";

    private Task<IJSObjectReference>? _module;

    /// <summary>
    /// True when the browser took the text onto the clipboard.
    /// </summary>
    public async Task<bool> CopyToClipboard(string text)
    {
        _module ??= jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath).AsTask();
        return await (await _module).InvokeAsync<bool>("copyToClipboard", text);
    }
}
