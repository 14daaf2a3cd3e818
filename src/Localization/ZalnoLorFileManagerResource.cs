namespace ValdeRa.ZalnoLor.FileManager.Localization;

/// <summary>
/// The module's localization resource type.
/// </summary>
public class ZalnoLorFileManagerResource
{
}
