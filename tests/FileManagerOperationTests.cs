/*
 * Drives the rendered file manager through its toolbar, dialogs and context menu and checks each
 * operation twice: in what the component shows and in the in-memory store behind it, plus the last
 * feedback entry where the operation reports one. Every test starts in /docs, where folders list
 * as Drafts then Reports and files as photo.png then readme.txt, so the index-based lookups below
 * rely on that order.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FileManager.Tests;

public class FileManagerOperationTests : FileManagerTestContext
{
    [Fact]
    public async Task New_folder_is_created_in_the_current_folder_and_an_empty_name_is_refused()
    {
        var cut = RenderFileManager();

        cut.Find(".fm-toolbar-btn-newfolder").Click();
        // A name of only whitespace is refused with a warning and the dialog stays open, which is
        // why its input can be found again below.
        cut.Find(".sb-dialog input").Input(" ");
        // The second footer button confirms the dialog.
        cut.FindAll(".sb-dialog-footer button")[1].Click();
        Assert.Equal("warning", Feedback.Entries[^1].Kind);

        cut.Find(".sb-dialog input").Input("Invoices");
        cut.FindAll(".sb-dialog-footer button")[1].Click();

        // The new folder must show up in three places: the store's children of /docs, the file
        // view and the desktop folder tree.
        Assert.Contains((await Store.GetChildrenAsync(DocsId, "/docs")), f => f.Name == "Invoices");
        Assert.Contains("Invoices", ItemNames(cut));
        Assert.Contains("Invoices", cut.Find(".fm-tree-desktop").TextContent);
    }

    [Fact]
    public async Task Upload_stores_the_chosen_files_in_the_current_folder()
    {
        var cut = RenderFileManager();
        // Index 1 is Reports, so the upload lands beside q1.pdf.
        cut.FindAll(".fm-item.fm-folder")[1].DoubleClick();

        cut.Find(".fm-toolbar-desktop .fm-toolbar-btn-upload").Click();
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("numbers", "q2.csv", contentType: "text/csv"));

        Assert.Equal(["q1.pdf", "q2.csv"], ItemNames(cut));
        var contents = await Store.GetContentsAsync(new() { FolderId = ReportsId });
        // IsTemp false shows the upload was confirmed rather than left pending.
        Assert.False(contents.Files.Single(f => f.OriginalName == "q2.csv").IsTemp);
        Assert.Equal("success", Feedback.Entries[^1].Kind);
        // A successful upload leaves no dialog open.
        Assert.Empty(cut.FindAll(".sb-dialog"));
    }

    [Fact]
    public async Task Delete_removes_the_selected_items_after_the_confirmation()
    {
        var cut = RenderFileManager();
        // A plain click selects Drafts and the Ctrl-click adds readme.txt, so both go in one
        // delete.
        cut.FindAll(".fm-item.fm-folder")[0].Click();
        cut.FindAll(".fm-item.fm-file")[1].Click(new MouseEventArgs { CtrlKey = true });

        cut.Find(".fm-toolbar-desktop button[title=Delete]").Click();
        cut.FindAll(".sb-dialog-footer button")[1].Click();

        Assert.Equal(["Reports", "photo.png"], ItemNames(cut));
        // The store throws KeyNotFoundException for an id it no longer holds.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Store.GetAsync(Readme.Id));
        Assert.Equal("success", Feedback.Entries[^1].Kind);
    }

    [Fact]
    public void Copy_and_cut_paste_into_the_current_folder_and_paste_waits_for_the_clipboard()
    {
        var cut = RenderFileManager();
        // With nothing on the clipboard, Paste starts disabled.
        Assert.True(cut.Find(".fm-toolbar-desktop button[title=Paste]").HasAttribute("disabled"));

        ContextMenu(cut, "readme.txt", "Copy");
        Assert.False(cut.Find(".fm-toolbar-desktop button[title=Paste]").HasAttribute("disabled"));
        // Cut replaces the earlier copy on the clipboard, so only photo.png is pasted into Drafts.
        ContextMenu(cut, "photo.png", "Cut");
        cut.FindAll(".fm-item.fm-folder")[0].DoubleClick();
        cut.Find(".fm-toolbar-desktop button[title=Paste]").Click();

        Assert.Equal(["photo.png"], ItemNames(cut));
        // A cut is used up by its paste, so Paste is disabled again.
        Assert.True(cut.Find(".fm-toolbar-desktop button[title=Paste]").HasAttribute("disabled"));

        // Back returns to /docs, where photo.png is gone because it was moved, not copied.
        cut.Find(".fm-toolbar-desktop button[title=Back]").Click();
        Assert.DoesNotContain("photo.png", ItemNames(cut));
    }

    [Fact]
    public async Task Rename_from_the_context_menu_renames_on_Enter_and_Escape_cancels()
    {
        // Alt text and tags are set first so the rename can be shown to keep them.
        await Store.UpdateMetadataAsync(Readme.Id, new() { Alt = "Read me", Tags = ["intro"] });
        var cut = RenderFileManager();

        ContextMenu(cut, "readme.txt", "Rename");
        cut.Find(".fm-rename-input").Change("notes.txt");
        // The new name is committed by releasing Enter on the inline input.
        cut.Find(".fm-rename-input").KeyUp("Enter");
        var readme = await Store.GetAsync(Readme.Id);
        Assert.Equal("notes.txt", readme.Name);
        Assert.Equal("Read me", readme.Alt);
        Assert.Equal(["intro"], readme.Tags);

        ContextMenu(cut, "Drafts", "Rename");
        cut.Find(".fm-rename-input").Change("Old");
        // Escape closes the inline input without saving, so Drafts keeps its name.
        cut.Find(".fm-rename-input").KeyUp("Escape");
        Assert.Empty(cut.FindAll(".fm-rename-input"));
        Assert.Contains("Drafts", ItemNames(cut));
    }

    [Fact]
    public async Task Edit_properties_saves_name_alt_text_and_tags()
    {
        var cut = RenderFileManager();

        ContextMenu(cut, "photo.png", "Edit Properties");
        // The inputs are name, alt text and tags in that order; the name is left as it is.
        var inputs = cut.FindAll(".sb-dialog input");
        inputs[1].Input("A photo");
        // The tag text is split on commas and blank entries, including the one of only a space,
        // are dropped, so "red, ,blue," yields exactly red and blue.
        inputs[2].Input("red, ,blue,");
        cut.FindAll(".sb-dialog-footer button")[1].Click();

        var photo = await Store.GetAsync(Photo.Id);
        Assert.Equal("photo.png", photo.Name);
        Assert.Equal("A photo", photo.Alt);
        Assert.Equal(["red", "blue"], photo.Tags);
    }

    [Fact]
    public void Download_sends_the_browser_to_the_file_download_route()
    {
        var cut = RenderFileManager();

        ContextMenu(cut, "readme.txt", "Download");

        // Download is a navigation to the API route for the file id, read back from the test
        // NavigationManager.
        Assert.EndsWith($"/api/file-manager/files/{Readme.Id}/download", Services.GetRequiredService<NavigationManager>().Uri);
        // The store still holds the file's bytes for that route to serve.
        Assert.True(Store.TryGetContent(Readme.Id, out _, out var content) && content.Length > 0);
    }

    [Fact]
    public void Quick_share_creates_a_link_that_serves_the_file_until_it_expires()
    {
        var cut = RenderFileManager();

        // "share" matches the quick-share menu entry by substring.
        ContextMenu(cut, "readme.txt", "share");
        cut.Find(".sb-dialog .sb-form-field button").Click();
        // Confirming the dialog creates the link, which is then shown in the link section's input.
        cut.FindAll(".sb-dialog-footer button")[1].Click();

        var link = cut.Find(".fm-quick-share-link-section input").GetAttribute("value")!;
        // The share token is the last path segment of the link.
        Assert.True(Store.TryGetShared(link.Split('/')[^1], out var file, out _));
        Assert.Equal(Readme.Id, file.Id);

        // Moving the manual clock 61 minutes ahead makes the same token stop resolving, so the
        // link's lifetime is shorter than that.
        Time.Now = Time.Now.AddMinutes(61);
        Assert.False(Store.TryGetShared(link.Split('/')[^1], out _, out _));
    }

    [Fact]
    public void A_folder_cut_and_pasted_into_another_folder_moves_in_the_tree()
    {
        var cut = RenderFileManager();

        // Drafts is cut and then pasted into Reports, the folder at index 1.
        ContextMenu(cut, "Drafts", "Cut");
        cut.FindAll(".fm-item.fm-folder")[1].DoubleClick();
        cut.Find(".fm-toolbar-desktop button[title=Paste]").Click();

        // Under the root only Reports remains; expanding it shows Drafts nested one level down.
        Assert.Equal(["Reports"], cut.FindAll(".fm-tree-desktop .fm-tree-children .fm-tree-label").Select(l => l.TextContent));
        cut.Find(".fm-tree-desktop .fm-tree-children .fm-tree-toggle").Click();
        Assert.Equal(["Drafts"], cut.FindAll(".fm-tree-desktop .fm-tree-children .fm-tree-children .fm-tree-label").Select(l => l.TextContent));
    }

    [Fact]
    public async Task Pasting_a_folder_into_itself_is_refused_with_a_warning()
    {
        var cut = RenderFileManager();

        ContextMenu(cut, "Reports", "Copy");
        // Opening Reports and pasting its own copy there makes the destination the folder itself.
        cut.FindAll(".fm-item.fm-folder")[1].DoubleClick();
        cut.Find(".fm-toolbar-desktop button[title=Paste]").Click();

        Assert.Equal("warning", Feedback.Entries[^1].Kind);
        // The message names the folder that could not be pasted.
        Assert.StartsWith("Paste finished with errors: The folder 'Reports'", Feedback.Entries[^1].Text);
        // Nothing was created inside Reports.
        Assert.Empty(await Store.GetChildrenAsync(ReportsId, "/docs/Reports"));
    }
}
