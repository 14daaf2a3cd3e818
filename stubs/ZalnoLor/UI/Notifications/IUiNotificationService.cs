// Stand-in for the ZalnoLor framework's user notification service (toasts).
namespace ValdeRa.ZalnoLor.UI.Notifications;

public interface IUiNotificationService
{
    Task SuccessAsync(string message);

    Task WarnAsync(string message);

    Task ErrorAsync(string message);
}
