namespace CyteNix.Services;

using CECommon.Structures;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using Serilog;

/// <summary>
/// Keeps one cache entry per user and setting name, holding null for settings known to be absent,
/// so a missing setting is not queried again.
/// </summary>
public class UserSettingsService : IUserSettingsService
{
    /// <summary>
    /// A new context is created per call, so this service holds no open context between calls.
    /// </summary>
    private readonly IDbContextFactory<SqlDbContext> factory;

    /// <summary>
    /// Cache of "userId|settingName" -> value.
    /// </summary>
    private readonly Dictionary<string, string?> cache = new();

    /// <summary>
    /// Constructor
    /// </summary>
    public UserSettingsService(IDbContextFactory<SqlDbContext> factory)
    {
        this.factory = factory;
    }

    /// <summary>
    /// Builds the cache key for a user and setting name.
    /// </summary>
    private static string CacheKey(int userId, string settingName)
    {
        // Example: user 7 and setting "Theme" give "7|Theme". A setting name containing '|' can
        // produce the same key as a different user id and name pair.
        return $"{userId}|{settingName}";
    }

    /// <summary>
    /// Returns the requested setting value, or null if it does not exist or if the
    /// backing store is unavailable.
    /// </summary>
    public async Task<string?> GetAsync(int userId, string settingName)
    {
        // Non-positive ids and blank names return null without touching the database or the cache.
        if (userId <= 0 || string.IsNullOrWhiteSpace(settingName))
        {
            return null;
        }

        var key = CacheKey(userId, settingName);
        if (this.cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        try
        {
            using CEStructures.SqlDbContext context = await this.factory.CreateDbContextAsync();
            // AsNoTracking because the row is only read here, never changed.
            var row = await context.UserSettings.AsNoTracking().FirstOrDefaultAsync(p => p.UserId == userId && p.SettingName == settingName);
            // A miss is cached as null too, so the next call returns null from the cache without a
            // query.
            this.cache[key] = row?.SettingValue;
            return row?.SettingValue;
        }
        catch (Exception ex)
        {
            // Failures are logged and reported as null, the same as an absent setting, and nothing
            // is cached, so a later call retries the query.
            Log.Error(ex, "Failed to read user setting {SettingName} for user {UserId}", settingName, userId);
            return null;
        }
    }

    /// <summary>
    /// Inserts or updates the setting value for the given user. Silently no-ops on failure.
    /// </summary>
    public async Task SetAsync(int userId, string settingName, string? value)
    {
        // Names over 255 characters are dropped without an error or a log entry.
        if (userId <= 0 || string.IsNullOrWhiteSpace(settingName) || settingName.Length > 255)
        {
            return;
        }

        try
        {
            using CEStructures.SqlDbContext context = await this.factory.CreateDbContextAsync();
            // Tracked query, unlike GetAsync, because the found row is updated in place.
            var row = await context.UserSettings.FirstOrDefaultAsync(p => p.UserId == userId && p.SettingName == settingName);
            if (row == null)
            {
                context.UserSettings.Add(new UserSetting { UserId = userId, SettingName = settingName, SettingValue = value });
            }
            else
            {
                row.SettingValue = value;
            }

            await context.SaveChangesAsync();
            // The cache is written only after SaveChangesAsync succeeds, so a failed save leaves
            // the previous cached value.
            this.cache[CacheKey(userId, settingName)] = value;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to store user setting {SettingName} for user {UserId}", settingName, userId);
        }
    }

    /// <summary>
    /// Removes the requested setting row, if it exists. Silently no-ops on failure.
    /// </summary>
    public async Task RemoveAsync(int userId, string settingName)
    {
        if (userId <= 0 || string.IsNullOrWhiteSpace(settingName))
        {
            return;
        }

        try
        {
            using CEStructures.SqlDbContext context = await this.factory.CreateDbContextAsync();
            var row = await context.UserSettings.FirstOrDefaultAsync(p => p.UserId == userId && p.SettingName == settingName);
            if (row != null)
            {
                context.UserSettings.Remove(row);
                await context.SaveChangesAsync();
            }

            // Null is cached even when no row existed, so a later GetAsync returns null without a
            // query.
            this.cache[CacheKey(userId, settingName)] = null;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to remove user setting {SettingName} for user {UserId}", settingName, userId);
        }
    }
}
