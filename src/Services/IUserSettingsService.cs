/*
 * An async interface to get, set and remove a string setting by user id and setting name. GetAsync
 * may return null.
 */
namespace CyteNix.Services
{
    public interface IUserSettingsService
    {
        Task<string?> GetAsync(int userId, string settingName);

        Task SetAsync(int userId, string settingName, string value);

        Task RemoveAsync(int userId, string settingName);
    }
}
