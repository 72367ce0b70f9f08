/*
 * Puts the dashboard page, built on DashboardPageModel, behind sign-in plus the AppMonitor policy,
 * and injects a ProjectManager service.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using CyteNix.Data;
using CyteNix.Data.Dashboard;
using CyteNix.Services;
using Microsoft.Graph.Models.ExternalConnectors;
using CyteNix.Pages.Dashboard.Components;

namespace CyteNix.Pages
{
    ///
    /// DashboardPage
    /// 
    [Authorize, Authorize(Policy = "AppMonitor")]
	public partial class DashboardPage : DashboardPageModel
	{
        /// <summary>
        /// Blazor assigns this by injection after construction; null! only silences nullable
        /// warnings until then.
        /// </summary>
        [Inject]
        private ProjectManager ProjectManager { get; set; } = null!;
    }
}
