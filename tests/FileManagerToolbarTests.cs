/*
 * Renders the toolbar alone over its own state object to check that Back follows the navigation
 * history.
 */
using Bunit;
using ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;
using Xunit;

namespace FileManager.Tests;

public class FileManagerToolbarTests : FileManagerTestContext
{
    [Fact]
    public void Back_is_enabled_after_a_navigation_and_raises_OnNavigateBack()
    {
        var state = new FileManagerState();
        var backClicks = 0;
        var toolbar = Render<FileManagerToolbar>(p => p
            .Add(t => t.State, state)
            .Add(t => t.OnNavigateBack, () => backClicks++));

        Assert.True(toolbar.Find("button[title=Back]").HasAttribute("disabled"));

        // Two navigations leave a previous location to go back to.
        state.NavigateTo(Guid.NewGuid(), "/docs");
        state.NavigateTo(Guid.NewGuid(), "/docs/Reports");
        // The state changed outside the component, so it has to be rendered again.
        toolbar.Render();
        toolbar.Find("button[title=Back]").Click();

        Assert.Equal(1, backClicks);
    }
}
