/*
 * Defines the string keys for the file manager's menu entries, all built from one shared prefix so
 * they sort and group together.
 */
namespace ValdeRa.ZalnoLor.FileManager.Blazor.Menus;

public static class FileManagerMenus
{
    /// <summary>
    /// Every key below starts with this value, so changing it renames the group and every entry at
    /// once.
    /// </summary>
    private const string Prefix = "FileManager";

    public const string GroupName = Prefix;

    public const string FileStats = $"{Prefix}.FileStats";
    public const string AssetManager = $"{Prefix}.AssetManager";
    public const string FileStructures = $"{Prefix}.FileStructures";
    public const string ArchivedFiles = $"{Prefix}.ArchivedFiles";
    public const string FileManagerDemo = $"{Prefix}.FileManagerDemo";
    /// <summary>
    /// Demo sub-entries add one more dotted segment under the demo key, giving for example
    /// "FileManager.FileManagerDemo.Overview".
    /// </summary>
    public const string FileManagerDemoOverview = $"{Prefix}.FileManagerDemo.Overview";
    public const string FileManagerDemoFileBrowser = $"{Prefix}.FileManagerDemo.FileBrowser";
    public const string FileManagerDemoUpload = $"{Prefix}.FileManagerDemo.Upload";
    public const string FileManagerDemoRichTextEditor = $"{Prefix}.FileManagerDemo.RichTextEditor";
}
