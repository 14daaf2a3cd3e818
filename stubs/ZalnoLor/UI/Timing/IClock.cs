// Stand-in for the ZalnoLor framework's clock.
namespace ValdeRa.ZalnoLor.UI.Timing;

public interface IClock
{
    DateTime Now { get; }
}

public class Clock : IClock
{
    public DateTime Now => DateTime.Now;
}
