using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Admin;
using CyteNix.Data.Shared;
using Telerik.Blazor.Components;
using Telerik.Blazor;

namespace CyteNix.Pages
{
    [Authorize]
    [Authorize(Policy = "AppAdmin")]
    [Authorize(Policy = "ClaimGlobalAdmin")]
    [Microsoft.AspNetCore.Components.Route("/admintenants")]
    public partial class AdminTenants : AdminTenantsModel
    {
    }
}
