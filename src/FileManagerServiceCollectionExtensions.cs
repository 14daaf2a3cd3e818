using Microsoft.Extensions.DependencyInjection;
using ValdeRa.ZalnoLor.FileManager.Blazor.Public.Services;
using ValdeRa.ZalnoLor.FileManager.Blazor.Services;

namespace ValdeRa.ZalnoLor.FileManager.Blazor;

public static class FileManagerServiceCollectionExtensions
{
    /// <summary>
    /// Registers the module's own services: the JS interops and the file URL provider.
    /// </summary>
    public static IServiceCollection AddFileManagerBlazor(this IServiceCollection services)
    {
        services.AddScoped<FileManagerJsInterop>();
        services.AddScoped<ImageEditorInterop>();
        services.AddSingleton<IFileItemUrlProvider, FileItemUrlProvider>();
        return services;
    }
}
