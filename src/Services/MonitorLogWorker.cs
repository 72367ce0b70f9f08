using System.IO;

namespace CyteNix.Services
{
    /// <summary>
    /// Every second reads the tail (last 60000 bytes) of each log file named in Logs into its entry,
    /// then raises OnLogUpdated. Files are read with FileShare.ReadWrite, as the services keep them open.
    /// </summary>
    public class MonitorLogWorker : IMonitorLogWorker
    {
        private const int TailBytes = 60000;

        private readonly ILogger<MonitorLogWorker> logger;

        public MonitorLogWorker(ILogger<MonitorLogWorker> logger)
        {
            this.logger = logger;
        }

        public Action OnLogUpdated { get; set; }

        public List<KeyValuePair<string, string>> Logs { get; } = new();

        public async Task DoWork(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // Pages add and remove entries meanwhile, so the names are read from a copy and
                    // each text is written back to the entry that still carries its name.
                    foreach (var name in Logs.ToArray().Select(p => p.Key))
                    {
                        string text = ReadTail(name);
                        int index = Logs.FindIndex(p => p.Key == name);
                        if (text != null && index >= 0)
                        {
                            Logs[index] = new KeyValuePair<string, string>(name, text);
                        }
                    }
                    if (Logs.Count > 0)
                    {
                        OnLogUpdated?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Reading the monitor logs failed");
                }
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Null when the file does not exist (yet).
        /// </summary>
        private static string ReadTail(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return null;
            }
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            fs.Seek(-Math.Min(fs.Length, TailBytes), SeekOrigin.End);
            using var sr = new StreamReader(fs);
            return sr.ReadToEnd();
        }
    }

    /// <summary>
    /// Runs the monitor log worker for the life of the portal.
    /// </summary>
    public class MonitorLogHostedService : BackgroundService
    {
        private readonly IMonitorLogWorker worker;

        public MonitorLogHostedService(IMonitorLogWorker worker)
        {
            this.worker = worker;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            return worker.DoWork(stoppingToken);
        }
    }
}
