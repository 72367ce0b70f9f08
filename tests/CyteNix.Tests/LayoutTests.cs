using Bunit;
using CECommon;
using CyteNix.Shared;
using Xunit;

namespace CyteNix.Tests
{
    [Collection("Global authentication type")]
    public class LayoutTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public LayoutTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void NavbarShowsTheMenusOfTheUsersModules()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("nina", (ClaimGroups.Modules, ((int)Modules.Monitor).ToString()));
            var nav = ctx.Render<Navbar>();
            nav.WaitForAssertion(() => Assert.Contains("monitorList", nav.Markup, StringComparison.OrdinalIgnoreCase));
            Assert.DoesNotContain("adminusers", nav.Markup, StringComparison.OrdinalIgnoreCase);
        }
    }
}
