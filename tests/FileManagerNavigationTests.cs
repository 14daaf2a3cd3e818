/*
 * Exercises the file manager's navigation paths: the desktop folder tree, the history buttons, the
 * mobile folders drawer, the view menu with debounced search, and the switch to blob-storage mode.
 * Each test renders a fresh manager over the shared test data, and the first test also renders a
 * single tree node on its own to check how selection is decided.
 */
using Bunit;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using Xunit;

namespace FileManager.Tests;

public class FileManagerNavigationTests : FileManagerTestContext
{
    [Fact]
    public async Task Folder_tree_click_navigates_and_expanding_loads_children_lazily()
    {
        // Adding 2026 under Reports before rendering shows that the tree holds it back until
        // Reports is expanded.
        await Store.CreateAsync(new() { ParentId = ReportsId, Name = "2026" });
        var cut = RenderFileManager();
        var tree = cut.Find(".fm-tree-desktop");

        Assert.DoesNotContain("2026", tree.TextContent);
        // The toggle of the Reports node is what loads its children.
        tree.QuerySelectorAll(".fm-tree-node-content").First(n => n.TextContent.Contains("Reports"))
            .QuerySelector(".fm-tree-toggle")!.Click();
        Assert.Contains("2026", cut.Find(".fm-tree-desktop").TextContent);

        cut.Find(".fm-tree-desktop").QuerySelectorAll(".fm-tree-node-content").First(n => n.TextContent.Contains("Media")).Click();
        Assert.Equal(["clip.mp4"], ItemNames(cut));

        // With no folder selected, a node without an id (such as a tenant root) is selected only at "/".
        bool Selected(string path) => Render<FolderTreeNode>(p => p.Add(n => n.Node, new FolderTreeNodeDto { Name = "Tenant", Path = path }))
            .Find("li").ClassList.Contains("selected");
        // A tuple keeps both cases in one assertion: the node is selected at the root path and not
        // at another.
        Assert.Equal((true, false), (Selected("/"), Selected("/tenant")));
    }

    [Fact]
    public void Back_starts_disabled_in_tree_mode_and_returns_from_a_subfolder_to_the_first_root()
    {
        var cut = RenderFileManager();
        // Back is disabled while there is no earlier location to return to.
        Assert.True(cut.Find(".fm-toolbar-desktop button[title=Back]").HasAttribute("disabled"));

        cut.FindAll(".fm-item.fm-folder")[1].DoubleClick();
        cut.Find(".fm-toolbar-desktop button[title=Back]").Click();

        Assert.Equal(["Drafts", "Reports", "photo.png", "readme.txt"], ItemNames(cut));
        // After returning to the first root, Back is disabled again, so it does not go past the
        // starting location.
        Assert.True(cut.Find(".fm-toolbar-desktop button[title=Back]").HasAttribute("disabled"));
    }

    [Fact]
    public void Folders_drawer_opens_navigates_and_closes_and_offers_a_new_folder()
    {
        var cut = RenderFileManager();

        cut.Find(".fm-toolbar-mobile button[title=Folders]").Click();
        var drawer = cut.Find(".sb-drawer");
        // Choosing a node in the drawer both navigates and closes the drawer.
        drawer.QuerySelectorAll(".fm-tree-node-content").First(n => n.TextContent.Contains("Media")).Click();
        Assert.Empty(cut.FindAll(".sb-drawer"));
        Assert.Equal(["clip.mp4"], ItemNames(cut));

        cut.Find(".fm-toolbar-mobile button[title=Folders]").Click();
        // The drawer toolbar's button opens the new-folder dialog, filled in with a default name.
        cut.Find(".fm-folders-drawer-toolbar button").Click();
        Assert.Contains("New Folder", cut.Find(".sb-dialog input").GetAttribute("value"));
    }

    [Fact]
    public void View_menu_switches_to_details_and_search_filters_after_the_debounce()
    {
        var cut = RenderFileManager();

        cut.Find(".fm-toolbar-desktop button[title=View]").Click();
        cut.FindAll(".fm-toolbar-desktop .sb-menu-item").First(i => i.TextContent.Contains("Details")).Click();
        Assert.NotNull(cut.Find("table.fm-details-table"));
        // Picking an item also closes the menu.
        Assert.Empty(cut.FindAll(".fm-toolbar-desktop .sb-menu-items"));

        cut.Find(".fm-toolbar-desktop .fm-toolbar-search input").Input("READ");
        // Search applies only after a debounce, so the check is retried for up to five seconds.
        // Matching ignores case, as READ finds readme.txt.
        cut.WaitForAssertion(() => Assert.Equal(["readme.txt"], ItemNames(cut)), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void Source_mode_lists_blob_paths_walks_up_and_disables_writes()
    {
        var cut = RenderFileManager();

        // Blob storage mode lists top-level blob path segments in place of folders and hides the
        // tree.
        cut.Find(".fm-toolbar-desktop button[title='Blob storage']").Click();
        Assert.Empty(cut.FindAll(".fm-tree-desktop"));
        Assert.Equal(["docs", "media"], ItemNames(cut));
        Assert.True(cut.Find(".fm-toolbar-btn-newfolder").HasAttribute("disabled"));

        // This goes into docs, then into its Reports. Drafts, which holds no files, is absent from
        // this listing.
        cut.FindAll(".fm-item.fm-folder")[0].DoubleClick();
        cut.FindAll(".fm-item.fm-folder")[0].DoubleClick();
        Assert.Equal(["q1.pdf"], ItemNames(cut));
        cut.Find(".fm-toolbar-desktop button[title=Up]").Click();
        Assert.Equal(["Reports", "photo.png", "readme.txt"], ItemNames(cut));

        // Upload is a write, so in this mode clicking it opens no dialog.
        cut.Find(".fm-toolbar-desktop .fm-toolbar-btn-upload").Click();
        Assert.Empty(cut.FindAll(".sb-dialog"));

        // Clicking the same button again returns to tree mode at the first root.
        cut.Find(".fm-toolbar-desktop button[title='Blob storage']").Click();
        Assert.NotNull(cut.Find(".fm-tree-desktop"));
        Assert.Equal(4, ItemNames(cut).Length);
    }
}
