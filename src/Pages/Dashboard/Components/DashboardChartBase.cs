/*
 * Shared base for dashboard charts; Refresh forwards to ChartRef, which must be assigned first or
 * the call throws NullReferenceException.
 */
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Dashboard.Components;

public class DashboardChartBase : ComponentBase
{
    public TelerikChart ChartRef { get; set; }

    public void Refresh()
    {
        ChartRef.Refresh();
    }
}
