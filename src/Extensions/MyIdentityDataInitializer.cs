
/*
 * Exposes a static seeding hook that takes a SecurityService and makes no changes.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

using CyteNix.Services;

namespace CyteNix.Extensions
{
    public static class MyIdentityDataInitializer
    {
        public static void SeedData(
            SecurityService securityService)
        {
        }
    }
}
