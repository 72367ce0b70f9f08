/*
 * Marker authorization requirement with no data, used only as a type.
 */
using Microsoft.AspNetCore.Authorization;

namespace CyteNix.Data.Requirements
{
    public class GlobalAdminRequirement : IAuthorizationRequirement
    {
    }
}
