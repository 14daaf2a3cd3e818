/*
 * Abstracts fetching an upload access token, in a nullable and a non-nullable form.
 */
using System.Threading.Tasks;

namespace ValdeRa.ZalnoLor.FileManager.Blazor.Services;

public interface IFileUploadAccessTokenProvider
{
    Task<string?> GetAccessTokenAsync();

    Task<string> GetRequiredAccessTokenAsync();
}
