namespace CyteNix.Services
{
    /// <summary>
    /// The browser storage of a circuit. Registered and injected by CompBaseWithGrid; no caller
    /// reads or writes through it (grid settings are kept per user by UserSettingsService).
    /// </summary>
    public class LocalStorage
    {
    }
}
