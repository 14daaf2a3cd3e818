/*
 * Tests the image editor and quick share dialogs with their JavaScript modules mocked, checking
 * what ends up in the store, and the file manager's image-edit and refresh parameters. The editor
 * mock returns image data only when asked for WebP, so each editor test first picks that format.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;
using ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;
using ValdeRa.ZalnoLor.FileManager.Blazor.Services;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using Xunit;

namespace FileManager.Tests;

public class ImageEditorTests : FileManagerTestContext
{
    /// <summary>
    /// Four bytes, unlike photo.png's nine, so overwritten and untouched content can be told apart.
    /// </summary>
    private static readonly byte[] Edited = [1, 2, 3, 4];

    private IRenderedComponent<ImageEditorModal> RenderEditor(Action<FileItemDto> onSaved)
    {
        var editor = JSInterop.SetupModule(ImageEditorInterop.ModulePath);
        // init answers any arguments with an editor handle.
        editor.Setup<string>("init", _ => true).SetResult("editor-1");
        // The cropped image is returned only when the second argument asks for image/webp, as a
        // data URL wrapping Edited in Base64.
        editor.Setup<string>("getCroppedDataUrl", i => (string)i.Arguments[1]! == "image/webp")
            .SetResult("data:image/webp;base64," + Convert.ToBase64String(Edited));
        // Every other void call on the module succeeds.
        editor.SetupVoid(_ => true).SetVoidResult();

        var cut = Render<ImageEditorModal>(p => p
            .Add(m => m.File, Photo)
            .Add(m => m.Open, true)
            .Add(m => m.OnSaved, onSaved));
        // Firing the image's load event starts the editor.
        cut.Find("#imageEditorImg").TriggerEvent("onload", new ProgressEventArgs());
        // The second select in the desktop editor toolbar chooses the output format.
        cut.FindAll(".fm-editor-toolbar-desktop select")[1].Change("image/webp");
        return cut;
    }

    [Fact]
    public void Save_overwrites_the_file_with_the_edited_image_in_the_chosen_format()
    {
        FileItemDto? saved = null;
        var cut = RenderEditor(f => saved = f);

        cut.Render(); // a host render while the dialog is open keeps the editor and the chosen format
        // The last footer button saves over the source file.
        cut.FindAll(".sb-dialog-footer button")[^1].Click();

        Assert.Equal(Photo.Id, saved!.Id);
        Assert.True(Store.TryGetContent(Photo.Id, out var file, out var content));
        Assert.Equal(Edited, content);
        // The name's extension and the MIME type follow the new format.
        Assert.Equal(("photo.webp", "image/webp"), (file.OriginalName, file.MimeType));
    }

    [Fact]
    public async Task Save_as_stores_a_new_file_under_the_chosen_name_beside_the_source()
    {
        FileItemDto? saved = null;
        var cut = RenderEditor(f => saved = f);

        cut.FindAll(".sb-dialog-footer button").First(b => b.TextContent.Contains("Save as")).Click();
        // Only the base name is typed; saving adds the format's extension, giving cover.webp in
        // the source's folder.
        cut.Find(".sb-dialog-small input").Input("cover");
        cut.FindAll(".sb-dialog-small .sb-dialog-footer button")[1].Click();

        Assert.Equal("cover.webp", saved!.OriginalName);
        Assert.True(Store.TryGetContent(saved.Id, out _, out var content));
        Assert.Equal(Edited, content);
        var docs = await Store.GetContentsAsync(new() { FolderId = DocsId });
        Assert.Contains(docs.Files, f => f.Id == saved.Id);
        // The source keeps its own content.
        Assert.True(Store.TryGetContent(Photo.Id, out _, out var original) && original.Length != Edited.Length);
    }

    [Fact]
    public void Quick_share_copy_puts_the_link_on_the_clipboard()
    {
        var clipboard = JSInterop.SetupModule(FileManagerJsInterop.ModulePath);
        clipboard.Setup<bool>("copyToClipboard", _ => true).SetResult(true);
        var cut = Render<QuickShareModal>(p => p.Add(m => m.Open, true).Add(m => m.FileId, Readme.Id));

        // The second footer button creates the link.
        cut.FindAll(".sb-dialog-footer button")[1].Click();
        cut.Render(); // a host render while the dialog is open keeps the link
        // The icon button in the link section copies the link.
        cut.Find(".fm-quick-share-link-section .sb-icon-btn").Click();

        var copied = (string)clipboard.Invocations["copyToClipboard"].Single().Arguments[0]!;
        Assert.Equal(cut.Find(".fm-quick-share-link-section input").GetAttribute("value"), copied);
        Assert.Equal("success", Feedback.Entries[^1].Kind);
    }

    [Fact]
    public void Edit_image_raises_OnEditImage_and_RefreshTrigger_reloads_the_view()
    {
        FileItemDto? edited = null;
        var cut = RenderFileManager(p => p.Add(f => f.OnEditImage, file => edited = file));

        // "image" matches the image-edit menu entry by substring.
        ContextMenu(cut, "photo.png", "image");
        Assert.Equal(Photo.Id, edited!.Id);

        Upload("new.txt", "text/plain", "/docs");
        // Changing RefreshTrigger reloads the listing, so the file uploaded straight to the store
        // appears.
        cut.Render(p => p.Add(f => f.RefreshTrigger, 1));
        Assert.Contains("new.txt", ItemNames(cut));
    }
}
