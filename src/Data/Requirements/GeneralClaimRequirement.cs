/*
 * Authorization requirement carrying one ClaimTypesGeneral value, fixed at construction, which
 * GeneralClaimRequirementHandler compares against the user's claim values.
 */
using CECommon;
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;

namespace CyteNix.Data.Requirements
{
    public class GeneralClaimRequirement : IAuthorizationRequirement
    {
        public ClaimTypesGeneral Claim { get; private set; }

        public GeneralClaimRequirement(ClaimTypesGeneral claim)
        {
            this.Claim = claim;
        }
    }
}
