/*
 * Puts the inherited AdminWorkflowsModel page behind sign-in plus the AppAdmin policy and adds a
 * localizer.
 */
using CECommon;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Admin;
using CyteNix.Services;

namespace CyteNix.Pages
{
    [Authorize, Authorize(Policy = "AppAdmin")]
	public partial class AdminWorkflows : AdminWorkflowsModel
	{
		/// <summary>
		/// Blazor sets this by injection; it reads text from the AdminRoles resources.
		/// </summary>
		[Inject]
		private IStringLocalizer<AdminRoles> L { get; set; } = null!;
    }
}
