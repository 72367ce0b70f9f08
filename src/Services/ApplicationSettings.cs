using Serilog.Core;
using Serilog.Events;

namespace CyteNix.Services
{
    /// <summary>
    /// Settings of the running portal that administrators change on /adminsettings. The log level
    /// goes through the LoggingLevelSwitch the start gives Serilog (registered as a singleton).
    /// </summary>
    public class ApplicationSettings
    {
        private readonly LoggingLevelSwitch levelSwitch;

        public ApplicationSettings(LoggingLevelSwitch levelSwitch)
        {
            this.levelSwitch = levelSwitch;
        }

        public LogEventLevel CurrentLogLevel => levelSwitch.MinimumLevel;

        public bool ShowLoginUserClaims { get; set; }

        public void SetLogLevel(LogEventLevel level)
        {
            levelSwitch.MinimumLevel = level;
        }
    }
}
