/*
 * Defines the four kinds of toast message, from Info to Error.
 */
namespace ValdeRa.ZalnoLor.FileManager.Blazor.Services;

public enum ToastType
{
    Info,
    Success,
    Warning,
    Error
}
