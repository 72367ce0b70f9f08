/*
 * Unit tests of ClaimsGroup's permission checks: an empty group, the -1 wildcard, listed ids,
 * general claims tied to a module, and the display-name fallback.
 */
using CECommon;
using CyteNix;
using Xunit;

namespace CyteNix.Tests
{
    public class ClaimsGroupTests
    {
        [Fact]
        public void EmptyGroupDeniesEverything()
        {
            var cg = new ClaimsGroup();
            Assert.False(cg.HasProject(1));
            Assert.False(cg.HasAccount(1));
            Assert.False(cg.HasWorkflow(1));
            Assert.False(cg.HasModule(Modules.Admin));
            Assert.False(cg.HasGeneralClaim(ClaimTypesGeneral.ScriptManageTables, Modules.Admin));
        }

        [Fact]
        public void WildcardGrantsEveryIdButNotANullId()
        {
            // -1 in a list grants any id, such as 42, but a null id is still denied.
            var cg = new ClaimsGroup
            {
                AllowedProjects = { -1 },
                AllowedAccounts = { -1 },
                AllowedWorkflows = { -1 },
                AllowedModules = { -1 },
                AllowedGeneral = { -1 },
            };
            Assert.True(cg.HasProject(42));
            Assert.True(cg.HasAccount(42));
            Assert.True(cg.HasWorkflow(42));
            Assert.True(cg.HasModule(Modules.Script));
            Assert.True(cg.HasGeneralClaim(ClaimTypesGeneral.AllowManageLibraries, Modules.Admin));
            Assert.False(cg.HasProject(null));
            Assert.False(cg.HasAccount(null));
            Assert.False(cg.HasWorkflow(null));
        }

        [Fact]
        public void ListedIdIsGrantedAndUnlistedDenied()
        {
            // Only an exact listed id is granted: project 3 passes, and 4 (an account id here)
            // fails.
            var cg = new ClaimsGroup
            {
                AllowedProjects = { 3 },
                AllowedAccounts = { 4 },
                AllowedWorkflows = { 5 },
                AllowedModules = { (int)Modules.Activity },
            };
            Assert.True(cg.HasProject(3));
            Assert.False(cg.HasProject(4));
            Assert.True(cg.HasAccount(4));
            Assert.False(cg.HasAccount(3));
            Assert.True(cg.HasWorkflow(5));
            Assert.False(cg.HasWorkflow(3));
            Assert.True(cg.HasModule(Modules.Activity));
            Assert.False(cg.HasModule(Modules.Admin));
        }

        [Theory]
        [InlineData(Modules.Activity, ClaimTypesGeneral.AllowManageLibraries)]
        [InlineData(Modules.Admin, ClaimTypesGeneral.AdminViewConfigurations)]
        [InlineData(Modules.Script, ClaimTypesGeneral.ScriptManageTables)]
        public void ModuleGeneralClaimGrantsAnyClaimOnlyForItsModule(Modules module, ClaimTypesGeneral moduleClaim)
        {
            // The group holds only the module's own general claim. Per the asserts, that grants
            // any other general claim for that module, and the claim itself for any module, but
            // nothing else elsewhere.
            var cg = new ClaimsGroup { AllowedGeneral = { (int)moduleClaim } };
            // The first enum value that differs is used, so each case tests one other claim and
            // one other module.
            var other = Enum.GetValues<ClaimTypesGeneral>().First(c => c != moduleClaim);
            var otherModule = Enum.GetValues<Modules>().First(m => m != module);
            Assert.True(cg.HasGeneralClaim(other, module));
            Assert.False(cg.HasGeneralClaim(other, otherModule));
            Assert.True(cg.HasGeneralClaim(moduleClaim, otherModule));
        }

        [Fact]
        public void DisplayNameFallsBackToUserNameWhenEmailIsBlank()
        {
            // An email of only whitespace counts as blank, so the user name is shown until a real
            // address is set.
            var cg = new ClaimsGroup { User = new CECommon.Structures.SecurityUser { UserName = "jan", Email = " " } };
            Assert.Equal("jan", cg.UserDisplayName);
            cg.User.Email = "jan@example.org";
            Assert.Equal("jan@example.org", cg.UserDisplayName);
        }
    }
}
