/*
 * Holds one string constant naming the cropper bundle.
 */
namespace ValdeRa.ZalnoLor.FileManager.Blazor;

public static class FileManagerBundles
{
    public const string Cropper = "FileManager.Cropper";
}
