using Bunit;
using Microsoft.Extensions.DependencyInjection;
using ValdeRa.ZalnoLor.FileManager.Blazor;
using ValdeRa.ZalnoLor.UI.Messages;
using ValdeRa.ZalnoLor.UI.Notifications;
using ValdeRa.ZalnoLor.UI.Timing;

namespace FileManager.Tests;

/// <summary>
/// A bUnit context with the services registered the way a host registers them.
/// </summary>
public abstract class FileManagerTestContext : BunitContext
{
    protected readonly UiFeedbackLog Feedback = new();

    protected FileManagerTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddLocalization();
        Services.AddFileManagerBlazor();
        Services.AddSingleton(Feedback);
        Services.AddSingleton<IUiNotificationService>(Feedback);
        Services.AddSingleton<IUiMessageService>(Feedback);
        Services.AddSingleton<IClock, Clock>();
    }
}
