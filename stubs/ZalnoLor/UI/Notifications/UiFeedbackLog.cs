// Stand-in for the ZalnoLor framework's notification and message services: keeps what it was told,
// so a host can show it and a test can read it.
using ValdeRa.ZalnoLor.UI.Messages;

namespace ValdeRa.ZalnoLor.UI.Notifications;

public record UiFeedbackEntry(string Kind, string Text);

public class UiFeedbackLog : IUiNotificationService, IUiMessageService
{
    private readonly List<UiFeedbackEntry> _entries = new();

    public IReadOnlyList<UiFeedbackEntry> Entries => _entries;

    public event Action? Changed;

    public Task SuccessAsync(string message) => AddAsync("success", message);

    public Task WarnAsync(string message) => AddAsync("warning", message);

    public Task ErrorAsync(string message) => AddAsync("error", message);

    private Task AddAsync(string kind, string text)
    {
        _entries.Add(new UiFeedbackEntry(kind, text));
        Changed?.Invoke();
        return Task.CompletedTask;
    }
}
