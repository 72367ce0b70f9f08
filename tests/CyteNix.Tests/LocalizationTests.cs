/*
 * Renders the navbar under the English and then the Dutch UI culture. It checks that the menu and
 * settings texts match that language and that no raw resource key is left in the markup.
 */
using System.Globalization;
using Bunit;
using CECommon;
using CyteNix.Shared;
using Xunit;

namespace CyteNix.Tests
{
    public class LocalizationTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public LocalizationTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Theory]
        [InlineData("en", "Reporting", "User settings")]
        [InlineData("nl", "Rapportage", "Gebruikersinstellingen")]
        public void NavbarTextsFollowTheChosenLanguage(string culture, string menu, string settingsTitle)
        {
            var before = CultureInfo.CurrentUICulture;
            // The current UI culture applies to the whole thread, so it is restored in finally for
            // the tests that follow.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);
            try
            {
                using var ctx = new PageTestContext(db);
                // The culture is appended to the user name, so each theory case signs in as a
                // different user.
                ctx.SignIn("lena" + culture, (ClaimGroups.Modules, ((int)Modules.Reporting).ToString()));
                var nav = ctx.Render<Navbar>();
                nav.WaitForAssertion(() => Assert.Contains(menu, nav.Markup));
                Assert.Contains(settingsTitle, nav.Markup);
                Assert.DoesNotContain("UserSettings_Title", nav.Markup);
            }
            finally
            {
                CultureInfo.CurrentUICulture = before;
            }
        }
    }
}
