/*
 * Walks the file manager from its first root, Documents, into a folder and back out by breadcrumb,
 * Back, Forward and Up, checking the listed names after each step.
 */
using Bunit;
using Xunit;

namespace FileManager.Tests;

public class FileManagerBrowseTests : FileManagerTestContext
{
    [Fact]
    public void Opens_the_first_root_and_navigates_by_double_click_breadcrumb_back_forward_and_up()
    {
        var cut = RenderFileManager();

        // Folders are listed before files.
        Assert.Equal(["Drafts", "Reports", "photo.png", "readme.txt"], ItemNames(cut));
        Assert.Contains("Documents", cut.Find(".fm-breadcrumb").TextContent);
        Assert.Equal("2 folder(s), 2 file(s)", cut.Find(".status-item-count").TextContent);

        // Folder index 1 is Reports. Index 0, Drafts, is empty.
        cut.FindAll(".fm-item.fm-folder")[1].DoubleClick();
        Assert.Equal(["q1.pdf"], ItemNames(cut));
        Assert.Contains("Reports", cut.Find(".fm-breadcrumb .active").TextContent);

        // The first breadcrumb link returns to Documents.
        cut.Find(".fm-breadcrumb a").Click();
        Assert.Equal(4, ItemNames(cut).Length);

        cut.Find(".fm-toolbar-desktop button[title=Back]").Click();
        Assert.Equal(["q1.pdf"], ItemNames(cut));
        cut.Find(".fm-toolbar-desktop button[title=Forward]").Click();
        Assert.Equal(4, ItemNames(cut).Length);

        cut.FindAll(".fm-item.fm-folder")[0].DoubleClick();
        Assert.Empty(ItemNames(cut));
        // Up from Drafts lands back on Documents.
        cut.Find(".fm-toolbar-desktop button[title=Up]").Click();
        Assert.Equal(4, ItemNames(cut).Length);
    }
}
