/*
 * Holds the settings and the selected service for a logging view and hands out one
 * LoggingServerViewModel per stored server name, each built with the configured log folder, "CE"
 * plus the service name, and the server name.
 */
namespace CyteNix.Data.Monitor;

public class LoggingViewModel : BaseViewModel
{
    private List<LoggingServerViewModel> loggingServers;
    private CECommon.Applications selectedService;
    public LoggingViewModel(CEImport.Settings.CEBaseSettings settings)
    {
        Settings = settings;
        // Starts on the Applications member whose underlying value is 1.
        SelectedService = (CECommon.Applications)1;
    }

    public CEImport.Settings.CEBaseSettings Settings { get; set; }

    public List<LoggingServerViewModel> LoggingServers
    {
        get
        {
            // Every read rebuilds the list: existing entries have their log list disabled and
            // events unsubscribed before being cleared, so a list assigned through the setter is
            // replaced on the next read.
            if (loggingServers == null)
            {
                loggingServers = [];
            }
            foreach (var loggingServer in loggingServers)
            {
                loggingServer.EnableLogList = false;
                loggingServer.UnsubscribeEvents();
            }
            loggingServers.Clear();
            foreach (var serverName in CEImport.Settings.LicenseSettings.StoredServerList)
            {
                loggingServers.Add(new LoggingServerViewModel(Settings.LoggingSettings.LogFolder, "CE" + SelectedService.ToString(), serverName));
            }
            return loggingServers;
        }
        set => loggingServers = value;
    }

    public int SelectedServerIndex { get; set; }

    public IEnumerable<KeyValuePair<string, string>> ServicesList => CECommon.EnumHelper.GetAllValuesAndDescriptions<CECommon.Applications>();
    public CECommon.Applications SelectedService
    {
        get => selectedService;
        set
        {
            selectedService = value;
            // Changing the service resets the server selection to the first entry.
            SelectedServerIndex = 0;
        }
    }

}
