/*
 * Renders a donut chart of the inherited Data, sizing each slice by the item's Value and naming it
 * by its Category. It shows a legend at the bottom, percentage tooltips and labels outside each
 * slice. The chart is built by hand as nested Telerik child components and is exposed through
 * ChartRef once created.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using CyteNix.Shared;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Common.Charts.Series;

namespace CyteNix.Pages.Dashboard.Components;

[Authorize]
public class ChartDonutByAccount : ChartDonutByAccountModel
{
    [Inject] private IStringLocalizer<DashboardPage> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikChart>(0);
        builder.AddComponentParameter(1, "Height", "100%");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartTitle>(3);
            chart.AddComponentParameter(4, "Text", "What is you favourite sport?");
            chart.CloseComponent();

            chart.OpenComponent<ChartLegend>(6);
            chart.AddComponentParameter(7, "Visible", true);
            chart.AddComponentParameter(8, "Position", ChartLegendPosition.Bottom);
            chart.CloseComponent();

            chart.OpenComponent<ChartSeriesItems>(10);
            chart.AddAttribute(11, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<ChartSeries>(12);
                items.AddComponentParameter(13, "Type", ChartSeriesType.Donut);
                items.AddComponentParameter(14, "Data", Data);
                items.AddComponentParameter(15, "Field", "Value");
                items.AddComponentParameter(16, "CategoryField", "Category");
                items.AddAttribute(17, "ChildContent", (RenderFragment)(series =>
                {
                    series.OpenComponent<ChartSeriesTooltip>(18);
                    series.AddComponentParameter(19, "Visible", true);
                    // The tooltip template receives the hovered point; casting it to
                    // ChartSeriesPoint gives Percentage as a fraction, which the "P" format
                    // multiplies by 100, so 0.25 shows as 25.00% under an en-US culture.
                    series.AddAttribute(20, "Template", (RenderFragment<ChartSeriesTooltipTemplateContext>)(context => tooltip =>
                        tooltip.AddContent(21, ((ChartSeriesPoint)context).Percentage.ToString("P"))));
                    series.CloseComponent();

                    series.OpenComponent<ChartSeriesLabels>(23);
                    // OutsideEnd places each label outside the ring next to its slice, and the
                    // transparent background leaves the label without a filled box.
                    series.AddComponentParameter(24, "Position", ChartSeriesLabelsPosition.OutsideEnd);
                    series.AddComponentParameter(25, "Visible", true);
                    series.AddComponentParameter(26, "Background", "transparent");
                    // Unlike the tooltip, this template is a string that the chart evaluates in
                    // the browser, with dataItem as the bound item and percentage as a fraction:
                    // Category "A" at 0.25 yields "A - 25%".
                    series.AddComponentParameter(27, "Template", "#= dataItem.Category # - #= percentage*100 #%");
                    series.CloseComponent();
                }));
                items.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(28, value => ChartRef = (TelerikChart)value);
        builder.CloseComponent();
    }
}
