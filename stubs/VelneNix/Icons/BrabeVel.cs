// Stand-in for the VelneNix BrabeVel icon set: the names the module's stand-in SbIcon can show.
namespace ValdeRa.VelneNix.Icons;

public static class BrabeVel
{
    private static readonly HashSet<string> Names = new(StringComparer.Ordinal)
    {
        "archive", "building", "calendar", "folder", "folder-open", "home", "image", "layers", "share", "star"
    };

    public static bool Exists(string name) => Names.Contains(name);
}
