using CEStructures.Country;

using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

using CyteNix.Models;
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
