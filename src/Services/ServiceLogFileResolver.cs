using System.IO;

namespace CyteNix.Services
{
    /// <summary>
    /// Finds a service's log file for a day in the layout LogTracer reads:
    /// {LogFolder}/{host}/{yyyyMM}/svc_{index}_{host}_{yyyyMMdd}.txt, LogFolder being the activated project's.
    /// </summary>
    public static class ServiceLogFileResolver
    {
        /// <summary>
        /// Null without a service, "" when the service has no log folder.
        /// </summary>
        public static string Resolve(CECommon.Structures.Services service, DateTime day)
        {
            if (service == null)
            {
                return null;
            }
            string logFolder = service.ActivatedProject?.LogFolder;
            if (string.IsNullOrWhiteSpace(logFolder))
            {
                return string.Empty;
            }
            return Path.Combine(logFolder, service.HostName, day.ToString("yyyyMM"), $"svc_{service.ServiceIndex}_{service.HostName}_{day:yyyyMMdd}.txt");
        }
    }
}
