/*
 * Lists the five layouts a file list can be shown in, from large icons to tiles.
 */
namespace ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager;

public enum FileViewMode
{
    LargeIcons,
    SmallIcons,
    List,
    Details,
    Tiles
}
