/*
 * Code-behind for the admin settings page, open only to users who pass both the AppAdmin and
 * ClaimGlobalAdmin policies, since stacked Authorize attributes must all succeed.
 */
#nullable disable
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using Serilog;
using Serilog.Formatting.Json;
using Serilog.Formatting;

using Serilog.Core;
using Serilog.Events;

using CECommon;
using CEStructures;
using CyteNix.Services;

using System.IO.Compression;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8629 // Nullable value type may be null.

namespace CyteNix.Pages
{
    [Authorize]
    [Authorize(Policy = "AppAdmin")]
    [Authorize(Policy = "ClaimGlobalAdmin")]

    public partial class AdminSettings
    {

        /// <summary>
        /// Blazor sets this before rendering; its strings come from the AdminRoles resources, not
        /// from AdminSettings.
        /// </summary>
        [Inject]
        private IStringLocalizer<AdminRoles> L { get; set; }

    }
}
