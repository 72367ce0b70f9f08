/*
 * Checks that UserSettingsService keeps one value per user and key. The same key is stored
 * separately for two users, a later set replaces the earlier value, and remove deletes it. Reading
 * through a second instance shows the values came from the database and not from the first
 * instance's cache.
 */
using CyteNix.Services;
using Xunit;

namespace CyteNix.Tests
{
    public class UserSettingsServiceTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public UserSettingsServiceTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public async Task SettingIsStoredReplacedAndRemovedPerUser()
        {
            var svc = new UserSettingsService(db.Factory);
            await svc.SetAsync(1, "Theme", "dark");
            await svc.SetAsync(2, "Theme", "light");
            await svc.SetAsync(1, "Theme", "blue");
            await svc.SetAsync(2, "Columns", "Id;Name");
            // Columns was only ever set for user 2 and is removed here, so both users must read
            // null.
            await svc.RemoveAsync(2, "Columns");

            // A new service has an empty cache, so it reads what was stored.
            var fresh = new UserSettingsService(db.Factory);
            Assert.Equal("blue", await fresh.GetAsync(1, "Theme"));
            Assert.Equal("light", await fresh.GetAsync(2, "Theme"));
            Assert.Null(await fresh.GetAsync(1, "Columns"));
            Assert.Null(await fresh.GetAsync(2, "Columns"));
        }
    }
}
