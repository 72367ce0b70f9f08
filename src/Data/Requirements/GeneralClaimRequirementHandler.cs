/*
 * Decides a GeneralClaimRequirement from the user's OtherActions claims. It succeeds when any
 * claim value holds the token -1 or the requirement's numeric value. It never calls Fail, so a
 * miss leaves the decision to other handlers. Each claim value may list several numbers, separated
 * by any non-digit characters.
 */
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;
using System.Linq;
using System.Security.Claims;

namespace CyteNix.Data.Requirements
{
    public class GeneralClaimRequirementHandler : AuthorizationHandler<GeneralClaimRequirement>
    {
        private const string GenClaimsTypeName = nameof(CECommon.ClaimGroups.OtherActions);

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, GeneralClaimRequirement requirement)
        {
            // Users without any OtherActions claim are left unresolved, so other handlers decide.
            if (!context.User.HasClaim(c => c.Type == GenClaimsTypeName))
            {
                return Task.CompletedTask;
            }

            // The value -1 (all actions) satisfies every general requirement.
            if (context.User.FindAll(c => c.Type == GenClaimsTypeName).Any(p => HasClaimValue(p.Value, "-1")))
            {
                context.Succeed(requirement);
                }
                else
                { 
                // Compares against the enum's integer as a decimal string, so a requirement whose
                // value is 12 matches a claim holding "3;12".
                if (context.User.FindAll(c => c.Type == GenClaimsTypeName).Any(p => HasClaimValue(p.Value, ((int)requirement.Claim).ToString())))
                {
                    context.Succeed(requirement);
                }
            }

            return Task.CompletedTask;
        }

        private static bool HasClaimValue(string value, string expected)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // Every character other than a digit or '-' counts as a separator, so "3, 12;-1"
            // splits into "3", "12" and "-1". Matching is whole-token and ordinal, so "12" never
            // matches "1" or "012".
            var separators = value.Where(ch => !char.IsDigit(ch) && ch != '-').Distinct().ToArray();
            return value.Split(separators, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                .Any(token => string.Equals(token, expected, System.StringComparison.Ordinal));
        }
    }
}
