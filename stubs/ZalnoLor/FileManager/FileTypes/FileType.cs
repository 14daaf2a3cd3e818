// Stand-in for the file manager backend's file type enum.
namespace ValdeRa.ZalnoLor.FileManager.FileTypes;

public enum FileType
{
    Other,
    Image,
    Video,
    Audio,
    Document
}
