/*
 * Code-behind half of a partial Blazor page at "/adminroles", reachable only by signed-in users
 * who satisfy the "AppAdmin" authorization policy; it holds only an injected localizer.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Admin;
using System.Dynamic;
using Telerik.Blazor.Components;

using Telerik.DataSource.Extensions;
using Telerik.Blazor;
using Telerik.DataSource;

using System.Text.Json;
using System.Net.Http;
using CECommon;
using System.Text.Json.Serialization;
using System.Security.Claims;



namespace CyteNix.Pages
{
    [Authorize]
    [Authorize(Policy = "AppAdmin")]
    [Route("/adminroles")]
    public partial class AdminRoles
    {
        /// <summary>
        /// Blazor sets this after construction, so it is null in a constructor and usable from
        /// lifecycle methods and rendering onward.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; }  // Is used in the associated Razor file

    }
}
