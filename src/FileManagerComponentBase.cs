using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ValdeRa.ZalnoLor.FileManager.Localization;
using ValdeRa.ZalnoLor.UI.Messages;
using ValdeRa.ZalnoLor.UI.Notifications;

namespace ValdeRa.ZalnoLor.FileManager.Blazor;

/// <summary>
/// Base of the module's components: localized texts, notices and error reporting.
/// </summary>
public abstract class FileManagerComponentBase : ComponentBase
{
    [Inject] protected IStringLocalizer<ZalnoLorFileManagerResource> L { get; set; } = null!;
    [Inject] protected IUiNotificationService Notify { get; set; } = null!;
    [Inject] protected IUiMessageService Message { get; set; } = null!;

    /// <summary>
    /// Tells the user what went wrong.
    /// </summary>
    protected Task HandleErrorAsync(Exception exception) => Notify.ErrorAsync(exception.Message);
}
