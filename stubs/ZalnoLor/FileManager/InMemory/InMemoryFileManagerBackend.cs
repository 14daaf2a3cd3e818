// Stand-in for the file manager backend's registration and its HTTP routes that serve file content.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ValdeRa.ZalnoLor.FileManager.FileFolders;
using ValdeRa.ZalnoLor.FileManager.FileItems;
using ValdeRa.ZalnoLor.FileManager.FileStructures;
using ValdeRa.ZalnoLor.FileManager.FileTypes;
using ValdeRa.ZalnoLor.UI.Timing;

namespace ValdeRa.ZalnoLor.FileManager.InMemory;

public static class InMemoryFileManagerBackend
{
    /// <summary>
    /// Registers one in-memory store behind the four backend services.
    /// </summary>
    public static IServiceCollection AddInMemoryFileManagerBackend(this IServiceCollection services)
    {
        services.TryAddSingleton<IClock, Clock>();
        services.AddSingleton<InMemoryFileManagerStore>();
        services.AddSingleton<IFolderAppService>(sp => sp.GetRequiredService<InMemoryFileManagerStore>());
        services.AddSingleton<IFileItemAppService>(sp => sp.GetRequiredService<InMemoryFileManagerStore>());
        services.AddSingleton<IFileManagerAppService>(sp => sp.GetRequiredService<InMemoryFileManagerStore>());
        services.AddSingleton<IFileStructureAppService>(sp => sp.GetRequiredService<InMemoryFileManagerStore>());
        return services;
    }

    /// <summary>
    /// Maps the routes behind the module's file URLs: download (as an attachment), stream and
    /// thumbnail (inline), quick-share links and a public structure's blobs.
    /// </summary>
    public static IEndpointRouteBuilder MapInMemoryFileManagerFiles(this IEndpointRouteBuilder endpoints)
    {
        const string files = InMemoryFileManagerStore.FilesRoute;
        endpoints.MapGet(files + "/{id:guid}/download", (Guid id, InMemoryFileManagerStore store) =>
            store.TryGetContent(id, out var file, out var content)
                ? Results.File(content, file.MimeType, file.OriginalName)
                : Results.NotFound());
        endpoints.MapGet(files + "/{id:guid}/stream", (Guid id, InMemoryFileManagerStore store) =>
            store.TryGetContent(id, out var file, out var content)
                ? Results.File(content, file.MimeType, enableRangeProcessing: true)
                : Results.NotFound());
        endpoints.MapGet(files + "/{id:guid}/thumbnail", (Guid id, InMemoryFileManagerStore store) =>
            store.TryGetContent(id, out var file, out var content) && file.FileType == FileType.Image
                ? Results.File(content, file.MimeType)
                : Results.NotFound());
        endpoints.MapGet(InMemoryFileManagerStore.ShareRoute + "/{token}", (string token, InMemoryFileManagerStore store) =>
            store.TryGetShared(token, out var file, out var content)
                ? Results.File(content, file.MimeType)
                : Results.NotFound());
        endpoints.MapGet(InMemoryFileManagerStore.BlobRoute + "/{**blobName}", (string blobName, InMemoryFileManagerStore store) =>
            store.TryGetPublicBlob(blobName, out var file, out var content)
                ? Results.File(content, file.MimeType)
                : Results.NotFound());
        return endpoints;
    }
}
