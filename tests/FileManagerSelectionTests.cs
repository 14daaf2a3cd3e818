/*
 * Checks how the file manager reports selection and open actions to its host through callbacks,
 * and how the properties panel follows the selection once the host turns it on.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Web;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using Xunit;

namespace FileManager.Tests;

public class FileManagerSelectionTests : FileManagerTestContext
{
    [Fact]
    public void Selection_changes_reach_the_host_and_open_raises_OnFileOpen()
    {
        List<FileItemDto>? selected = null;
        FileItemDto? opened = null;
        var cut = RenderFileManager(p => p
            .Add(f => f.OnSelectionChanged, files => selected = files)
            .Add(f => f.OnFileOpen, file => opened = file));
        var files = cut.FindAll(".fm-item.fm-file");

        files[0].Click();
        // Shift-click extends the selection from photo.png to readme.txt, giving two items.
        cut.FindAll(".fm-item.fm-file")[1].Click(new MouseEventArgs { ShiftKey = true });
        Assert.Equal(2, selected!.Count);
        // Ctrl-click toggles photo.png out again.
        cut.FindAll(".fm-item.fm-file")[0].Click(new MouseEventArgs { CtrlKey = true });
        Assert.Equal(["readme.txt"], selected.Select(f => f.OriginalName));
        Assert.Single(cut.FindAll(".fm-item.selected"));

        // A click on the empty file view clears the selection and passes an empty list to the
        // host.
        cut.Find(".fm-file-view").Click();
        Assert.Empty(selected);

        cut.FindAll(".fm-item.fm-file")[0].DoubleClick();
        Assert.Equal(Photo.Id, opened!.Id);

        ContextMenu(cut, "readme.txt", "Open");
        Assert.Equal(Readme.Id, opened.Id);
    }

    [Fact]
    public void Properties_button_asks_the_host_and_the_panel_shows_file_folder_or_summary()
    {
        bool? requested = null;
        var cut = RenderFileManager(p => p
            .Add(f => f.ShowPropertiesPanel, false)
            .Add(f => f.ShowPropertiesPanelChanged, value => requested = value));

        // The button does not open the panel itself; it asks the host by raising
        // ShowPropertiesPanelChanged with true, and the host re-renders with the new value below.
        cut.Find(".fm-toolbar-desktop button[title=Properties]").Click();
        Assert.True(requested);

        cut.Render(p => p.Add(f => f.ShowPropertiesPanel, true));
        cut.FindAll(".fm-item.fm-file")[0].Click();
        Assert.Equal("photo.png", cut.Find(".fm-properties-title").TextContent);
        Assert.Contains("image/png", cut.Find(".fm-properties-body").TextContent);

        cut.FindAll(".fm-item.fm-folder")[1].Click();
        Assert.Contains("/docs/Reports", cut.Find(".fm-properties-body").TextContent);

        // Adding readme.txt to the selected Reports folder switches the panel to a count summary.
        cut.FindAll(".fm-item.fm-file")[1].Click(new MouseEventArgs { CtrlKey = true });
        Assert.Equal("2 items selected", cut.Find(".fm-properties-title").TextContent);
    }
}
