using CECommon;
using Microsoft.AspNetCore.Authorization;

namespace CyteNix.Data.Requirements
{
    /// <summary>
    /// Reads the module claims (semicolon-separated numbers, as ClaimsGroup.Claims and the role
    /// claims hold them) that the sign-in added to the user.
    /// </summary>
    public class ModuleRequirementHandler : AuthorizationHandler<ModuleRequirement>
    {
        private const string ModuleClaimsTypeName = nameof(ClaimGroups.Modules);

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ModuleRequirement requirement)
        {
            string wanted = ((int)requirement.Module).ToString();
            if (context.User.FindAll(ModuleClaimsTypeName)
                .SelectMany(c => c.Value.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Any(v => v == "-1" || v == wanted))
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
