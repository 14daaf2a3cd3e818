// Stand-in for the ZalnoLor framework's user message service.
namespace ValdeRa.ZalnoLor.UI.Messages;

public interface IUiMessageService
{
    Task SuccessAsync(string message);
}
