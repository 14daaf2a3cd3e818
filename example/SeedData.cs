using System.Text;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.InMemory;

namespace Example;

/// <summary>
/// A few structures, folders and files, and enough archived files for the archived page's pager.
/// </summary>
public static class SeedData
{
    private const string Png =
        "iVBORw0KGgoAAAANSUhEUgAAADAAAAAgCAIAAADbtmxLAAAARklEQVR42u3OQREAEBAAQA300EAASgkhgTay+GugxI3XzmyATaf2EG2sEElISEhISEhI6HPo7hyirBlCSEhISEhISOhz6AEnIcp5asRfNwAAAABJRU5ErkJggg==";

    public static void Add(InMemoryFileManagerStore store)
    {
        // Each structure's top folder sits at "/{key}", so the paths below start with "/docs",
        // "/media" or "/archive".
        var docs = store.AddStructure("docs", "Documents");
        store.AddStructure("media", "Media", isPublicAccess: true);
        store.AddStructure("archive", "Archive");
        foreach (var name in new[] { "Reports", "Contracts", "Drafts" })
        {
            store.CreateAsync(new() { ParentId = docs, Name = name }).Wait();
        }
        store.CreateAsync(new() { ParentPath = "/media", Name = "Photos" }).Wait();

        Upload(store, "/docs", "readme.txt", "text/plain", Encoding.UTF8.GetBytes("Welcome to the file manager."));
        Upload(store, "/docs", "logo.png", "image/png", Convert.FromBase64String(Png));
        Upload(store, "/docs/Reports", "q1.csv", "text/csv", Encoding.UTF8.GetBytes("month,total\njan,10\nfeb,12\n"));
        Upload(store, "/docs/Reports", "summary.json", "application/json", Encoding.UTF8.GetBytes("{\"total\":22}"));
        Upload(store, "/docs/Contracts", "terms.pdf", "application/pdf", Encoding.UTF8.GetBytes("%PDF-1.4\n%%EOF\n"));
        Upload(store, "/media", "banner.png", "image/png", Convert.FromBase64String(Png));
        Upload(store, "/media/Photos", "tiles.png", "image/png", Convert.FromBase64String(Png));
        Upload(store, "/media", "intro.mp3", "audio/mpeg", new byte[64]);

        // Even numbers go to /archive and odd ones to /docs/Drafts, 12 each. The two-digit suffix
        // makes name order match number order.
        for (var i = 1; i <= 24; i++)
        {
            var folder = i % 2 == 0 ? "/archive" : "/docs/Drafts";
            var file = Upload(store, folder, $"old-note-{i:00}.txt", "text/plain", Encoding.UTF8.GetBytes($"Old note {i}"));
            store.ArchiveAsync(file.Id).Wait();
        }
    }

    /// <summary>
    /// AutoConfirm keeps the upload from being marked temporary. Blocking on the task is fine
    /// because seeding runs before the app starts.
    /// </summary>
    private static FileItemDto Upload(InMemoryFileManagerStore store, string folderPath, string name, string mimeType, byte[] content)
        => store.UploadAsync(new UploadFileInput
        {
            FolderPath = folderPath, FileName = name, MimeType = mimeType, Content = content, AutoConfirm = true
        }).Result;
}
