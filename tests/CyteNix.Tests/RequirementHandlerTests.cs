/*
 * Checks that the module, general-claim and global-admin authorization handlers decide from the
 * claims a ClaimsGroup produces. A listed right passes and an unlisted one fails, unless the list
 * holds -1. The global-admin requirement ignores -1 and passes only with an IsGlobalAdmin claim of
 * "1". Granted wraps one requirement and a claims identity in a fresh context, runs the handler
 * and reads HasSucceeded.
 */
using System.Security.Claims;
using CECommon;
using CyteNix.Data.Requirements;
using Microsoft.AspNetCore.Authorization;
using Xunit;

namespace CyteNix.Tests
{
    public class RequirementHandlerTests
    {
        private static async Task<bool> Granted(IAuthorizationHandler handler, IAuthorizationRequirement requirement, IEnumerable<Claim> claims)
        {
            // Giving the identity an authentication type makes it count as authenticated; no
            // resource is passed.
            var context = new AuthorizationHandlerContext([requirement], new ClaimsPrincipal(new ClaimsIdentity(claims, "oidc")), null);
            await handler.HandleAsync(context);
            return context.HasSucceeded;
        }

        [Fact]
        public async Task SignInClaimsGrantListedOrAllRightsAndRefuseTheRest()
        {
            // The claims as the sign-in adds them to the user.
            var some = new ClaimsGroup { AllowedModules = { (int)Modules.Monitor }, AllowedGeneral = { (int)ClaimTypesGeneral.Delete } }.Claims;
            // -1 in both lists stands for every module and every general right, as the Admin and
            // Reject checks below expect.
            var all = new ClaimsGroup { AllowedModules = { -1 }, AllowedGeneral = { -1 } }.Claims;
            var module = new ModuleRequirementHandler();
            var general = new GeneralClaimRequirementHandler();
            var admin = new GlobalAdminRequirementHandler();

            Assert.True(await Granted(module, new ModuleRequirement(Modules.Monitor), some));
            Assert.False(await Granted(module, new ModuleRequirement(Modules.Admin), some));
            Assert.True(await Granted(module, new ModuleRequirement(Modules.Admin), all));
            Assert.True(await Granted(general, new GeneralClaimRequirement(ClaimTypesGeneral.Delete), some));
            Assert.False(await Granted(general, new GeneralClaimRequirement(ClaimTypesGeneral.Reject), some));
            Assert.True(await Granted(general, new GeneralClaimRequirement(ClaimTypesGeneral.Reject), all));
            // Holding all modules and general rights still does not make the caller a global
            // admin; only the explicit claim does.
            Assert.False(await Granted(admin, new GlobalAdminRequirement(), all));
            Assert.True(await Granted(admin, new GlobalAdminRequirement(), [new Claim("IsGlobalAdmin", "1")]));
        }
    }
}
