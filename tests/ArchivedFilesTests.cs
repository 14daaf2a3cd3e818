/*
 * Checks the archived-files page against twenty-two archived uploads: paging of twenty rows with
 * the newest first, filtering by structure and by name, and restoring either a single file or a
 * whole selected page.
 */
using Bunit;
using ValdeRa.ZalnoLor.FileManager.Blazor.Pages;
using Xunit;

namespace FileManager.Tests;

public class ArchivedFilesTests : FileManagerTestContext
{
    public ArchivedFilesTests()
    {
        // Moving the clock on a minute before each archive gives every file its own archive time,
        // so old-21 is the newest. old-00 to old-19 go to /docs, and old-20 and old-21 go to
        // /media.
        for (var i = 0; i < 22; i++)
        {
            Time.Now = Time.Now.AddMinutes(1);
            // Wait() blocks here because a constructor cannot await.
            Store.ArchiveAsync(Upload($"old-{i:00}.txt", "text/plain", i < 20 ? "/docs" : "/media").Id).Wait();
        }
    }

    private static string[] Names(IRenderedComponent<ArchivedFiles> cut)
        => cut.FindAll("tbody tr td:nth-child(3)").Select(td => td.TextContent.Trim()).ToArray();

    [Fact]
    public void Lists_twenty_a_page_with_a_pager_and_filters_by_name_and_structure()
    {
        var cut = Render<ArchivedFiles>();

        Assert.Equal(20, Names(cut).Length);
        Assert.Equal("old-21.txt", Names(cut)[0]);
        // The second pager button is page two, which holds the two oldest files.
        cut.FindAll(".sb-pagination button")[1].Click();
        Assert.Equal(["old-01.txt", "old-00.txt"], Names(cut));

        cut.Find("select").Change("media");
        Assert.Equal(["old-21.txt", "old-20.txt"], Names(cut));
        Assert.Empty(cut.FindAll(".sb-pagination"));

        // The name filter works together with the media choice, so of old-20 and old-21 only
        // old-20 matches.
        cut.Find(".sb-text-field input").Input("20");
        Assert.Equal(["old-20.txt"], Names(cut));
    }

    [Fact]
    public async Task Restores_one_file_or_the_selected_page()
    {
        var cut = Render<ArchivedFiles>();
        // The store's first archived item is expected to be the table's first row, whose icon
        // button restores it.
        var first = (await Store.GetArchivedFilesAsync(new() { MaxResultCount = 1 })).Items[0];

        cut.Find("tbody tr .sb-icon-btn").Click();
        Assert.False((await Store.GetAsync(first.Id)).IsArchived);
        Assert.Equal(21, (await Store.GetArchivedFilesAsync(new())).TotalCount);

        // The header checkbox selects the twenty rows now on the page, so only old-00 is left
        // after the bulk restore.
        cut.Find("thead input[type=checkbox]").Change(true);
        cut.FindAll(".zalnolor-page-toolbar button")[1].Click();
        Assert.Equal(1, (await Store.GetArchivedFilesAsync(new())).TotalCount);
        Assert.Equal(["old-00.txt"], Names(cut));
        Assert.Equal(new("success", "20 file(s) restored"), Feedback.Entries[^1]);
    }
}
