/*
 * Registers the file manager services the way a host does, swapping in a manual clock and a
 * feedback log, then seeds the in-memory store and offers helpers for rendering the component and
 * finding items by name.
 */
using System.Text;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using ValdeRa.ZalnoLor.FileManager.Blazor;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.InMemory;
using ValdeRa.ZalnoLor.UI.Messages;
using ValdeRa.ZalnoLor.UI.Notifications;
using ValdeRa.ZalnoLor.UI.Timing;
using FileManagerComponent = ValdeRa.ZalnoLor.FileManager.Blazor.Components.FileManager.FileManager;

namespace FileManager.Tests;

/// <summary>
/// A bUnit context with the services registered the way a host registers them, over a small
/// seeded store: /docs (Documents) with readme.txt, photo.png and the folders Reports (q1.pdf)
/// and Drafts; /media (Media) with clip.mp4.
/// </summary>
public abstract class FileManagerTestContext : BunitContext
{
    /// <summary>
    /// One log stands in for the notification and message services, so tests read its last entry to
    /// see what the user was told.
    /// </summary>
    protected readonly UiFeedbackLog Feedback = new();
    protected readonly ManualClock Time = new();
    protected readonly InMemoryFileManagerStore Store;
    protected readonly Guid DocsId, ReportsId, DraftsId, MediaId;
    protected readonly FileItemDto Readme, Photo, Q1, Clip;

    protected FileManagerTestContext()
    {
        // Loose mode answers any JavaScript call nobody set up with a default result instead of
        // failing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLocalization();
        Services.AddFileManagerBlazor();
        Services.AddSingleton<IClock>(Time);
        Services.AddInMemoryFileManagerBackend();
        Services.AddSingleton(Feedback);
        Services.AddSingleton<IUiNotificationService>(Feedback);
        Services.AddSingleton<IUiMessageService>(Feedback);

        // The registrations above come first because this resolution builds the service provider.
        Store = Services.GetRequiredService<InMemoryFileManagerStore>();
        DocsId = Store.AddStructure("docs", "Documents");
        MediaId = Store.AddStructure("media", "Media");
        // The constructor cannot await, so the seeding blocks on each task's Result.
        ReportsId = Store.CreateAsync(new() { ParentId = DocsId, Name = "Reports" }).Result.Id!.Value;
        DraftsId = Store.CreateAsync(new() { ParentId = DocsId, Name = "Drafts" }).Result.Id!.Value;
        Readme = Upload("readme.txt", "text/plain", "/docs");
        Photo = Upload("photo.png", "image/png", "/docs");
        Q1 = Upload("q1.pdf", "application/pdf", "/docs/Reports");
        Clip = Upload("clip.mp4", "video/mp4", "/media");
    }

    /// <summary>
    /// The content is the file name's UTF-8 bytes, so sizes follow name length: photo.png is 9
    /// bytes, readme.txt 10. AutoConfirm keeps the file from staying temporary.
    /// </summary>
    protected FileItemDto Upload(string name, string mimeType, string folderPath) =>
        Store.UploadAsync(new UploadFileInput
        {
            FileName = name, MimeType = mimeType, Content = Encoding.UTF8.GetBytes(name), FolderPath = folderPath, AutoConfirm = true
        }).Result;

    protected IRenderedComponent<FileManagerComponent> RenderFileManager(
        Action<ComponentParameterCollectionBuilder<FileManagerComponent>>? parameters = null)
        => Render<FileManagerComponent>(p => parameters?.Invoke(p));

    protected static string[] ItemNames(IRenderedComponent<FileManagerComponent> cut)
        => cut.FindAll(".fm-file-view .fm-item-name, .fm-file-view .fm-list-name, .fm-file-view td.fm-col-name")
            .Select(e => e.TextContent.Trim()).ToArray();

    protected static void ContextMenu(IRenderedComponent<FileManagerComponent> cut, string itemName, string command)
    {
        // The item must match by exact name but the menu command only by substring; First throws
        // when nothing matches.
        cut.FindAll(".fm-item").First(e => e.QuerySelector(".fm-item-name")!.TextContent.Trim() == itemName).ContextMenu();
        cut.FindAll(".fm-menu-item").First(e => e.TextContent.Contains(command)).Click();
    }

    protected sealed class ManualClock : IClock
    {
        /// <summary>
        /// A fixed start time; tests move time forward by setting Now.
        /// </summary>
        public DateTime Now { get; set; } = new(2026, 1, 1, 12, 0, 0);
    }
}
