/*
 * An interface exposing a cancellable DoWork, Logs as string pairs and a nullable OnLogUpdated
 * callback.
 */
namespace CyteNix.Services
{
    public interface IMonitorLogWorker
    {
        System.Action? OnLogUpdated { get; set; }

        Task DoWork(CancellationToken stoppingToken);

        List<KeyValuePair<string, string>> Logs { get; }
    }
}
