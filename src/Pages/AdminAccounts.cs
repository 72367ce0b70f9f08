/*
 * Exposes the /adminaccounts page only to authenticated users who also satisfy the AppAdmin
 * policy, building on AdminAccountsModel.
 */
using CECommon.Structures;
using ICSharpCode.SharpZipLib.Zip;
using MatBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data;
using CyteNix.Data.Admin;
using System.Diagnostics.CodeAnalysis;

namespace CyteNix.Pages;


[Authorize]
[Authorize(Policy = "AppAdmin")]
[Route("/adminaccounts")]
public partial class AdminAccounts : AdminAccountsModel
{
    /// <summary>
    /// Blazor dependency injection fills this, and text lookups resolve against the AdminRoles
    /// resource type rather than this page's own.
    /// </summary>
    [Inject] private IStringLocalizer<AdminRoles> L { get; set; }
}
