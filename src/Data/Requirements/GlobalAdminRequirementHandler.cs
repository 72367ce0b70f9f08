using Microsoft.AspNetCore.Authorization;

namespace CyteNix.Data.Requirements
{
    /// <summary>
    /// Met by the "IsGlobalAdmin" claim that the sign-in adds when ClaimsGroup.HasGlobalAdmin().
    /// </summary>
    public class GlobalAdminRequirementHandler : AuthorizationHandler<GlobalAdminRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, GlobalAdminRequirement requirement)
        {
            if (context.User.HasClaim("IsGlobalAdmin", "1"))
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
