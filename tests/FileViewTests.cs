/*
 * Tests the file view's drag-and-drop moves, details sorting, right-click selection and inline
 * rename, partly through the whole file manager and partly by rendering the view alone over a
 * hand-built state.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using Xunit;
using FileManagerComponent = ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager.FileManager;

namespace FileManager.Tests;

public class FileViewTests : FileManagerTestContext
{
    private static AngleSharp.Dom.IElement Item(IRenderedComponent<FileManagerComponent> cut, string name)
        => cut.FindAll(".fm-item").First(e => e.QuerySelector(".fm-item-name")!.TextContent.Trim() == name);

    [Fact]
    public async Task Dropping_selected_items_on_a_folder_moves_them_and_a_failed_move_is_reported()
    {
        var cut = RenderFileManager();

        // Dragging readme.txt onto Drafts moves it out of the current listing and into Drafts in
        // the store.
        Item(cut, "readme.txt").DragStart();
        Item(cut, "Drafts").Drop();

        Assert.DoesNotContain("readme.txt", ItemNames(cut));
        var drafts = await Store.GetContentsAsync(new() { FolderId = DraftsId });
        Assert.Equal(["readme.txt"], drafts.Files.Select(f => f.OriginalName));

        // Drafts now already holds a Reports folder, so moving Reports into it fails.
        await Store.CreateAsync(new() { ParentId = DraftsId, Name = "Reports" });
        Item(cut, "Reports").Click();
        // No drag starts here; the drop moves the current selection, which is Reports.
        Item(cut, "Drafts").Drop();
        Assert.Equal("warning", Feedback.Entries[^1].Kind);
        Assert.Contains("Reports", ItemNames(cut));
    }

    [Fact]
    public void A_details_header_click_reloads_the_rows_in_that_order()
    {
        // Sizes are the name lengths: photo.png 9, readme.txt 10, huge-file-name.txt 18 bytes,
        // while name order puts the new file first.
        Upload("huge-file-name.txt", "text/plain", "/docs");
        var cut = RenderFileManager(p => p.Add(f => f.InitialViewMode, FileViewMode.Details));
        var files = () => cut.FindAll("tr.fm-file td.fm-col-name").Select(td => td.TextContent).ToArray();
        Assert.Equal(["huge-file-name.txt", "photo.png", "readme.txt"], files());

        // The first click sorts by size ascending, the second descending, and the header then
        // shows the down arrow.
        cut.Find("th.fm-col-size").Click();
        Assert.Equal(["photo.png", "readme.txt", "huge-file-name.txt"], files());
        cut.Find("th.fm-col-size").Click();
        Assert.Equal(["huge-file-name.txt", "readme.txt", "photo.png"], files());
        Assert.Contains("↓", cut.Find("th.fm-col-size").TextContent);
    }

    [Fact]
    public void A_right_click_outside_the_selection_reaches_the_host()
    {
        List<FileItemDto>? selected = null;
        var cut = RenderFileManager(p => p.Add(f => f.OnSelectionChanged, files => selected = files));
        Item(cut, "photo.png").Click();

        // Right-clicking an item outside the selection replaces the selection with that item.
        Item(cut, "readme.txt").ContextMenu();

        Assert.Equal(["readme.txt"], selected!.Select(f => f.OriginalName));
    }

    [Fact]
    public async Task Enter_then_blur_renames_once()
    {
        // Rename mode is switched on directly in the state, so the inline input renders without
        // going through the context menu.
        var state = new FileManagerState { IsRenaming = true, RenamingItemId = Readme.Id };
        state.Contents = await Store.GetContentsAsync(new() { FolderId = DocsId });
        var renames = new List<string>();
        AngleSharp.Dom.IElement? input = null;
        var cut = Render<FileView>(p => p
            .Add(v => v.State, state)
            .Add(v => v.OnRename, args =>
            {
                renames.Add(args.Name);
                // The input's blur arrives while the host is still renaming.
                if (renames.Count == 1) input!.Blur();
            }));
        input = cut.Find(".fm-rename-input");
        input.Change("notes.txt");

        // Enter fires OnRename, whose handler blurs the input; that blur must not send the same
        // rename a second time.
        input.KeyUp("Enter");

        Assert.Equal(["notes.txt"], renames);
    }
}
