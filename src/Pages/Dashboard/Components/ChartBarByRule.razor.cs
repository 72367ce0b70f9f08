/*
 * Renders a smoothed line chart of the inherited Data items, plotting each item's Value against
 * its Date on a week-based category axis, with the legend, series markers, grid lines and axis
 * ticks hidden. BuildRenderTree builds the whole tree by hand, nesting each Telerik chart option
 * as a child component through ChildContent fragments. Label rotation comes from the inherited
 * LabelsRotation, and the created chart instance is handed back through ChartRef once it exists.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using CyteNix.Shared;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Dashboard.Components;

[Authorize]
public class ChartBarByRule : ChartBarByRuleModel
{
    [Inject] private IStringLocalizer<DashboardPage> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so the renderer's diff can match each frame to the
        // same frame on the next render; reusing or computing them would defeat that matching.
        builder.OpenComponent<TelerikChart>(0);
        builder.AddComponentParameter(1, "Height", "100%");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(chart =>
        {
            chart.OpenComponent<ChartLegend>(3);
            chart.AddComponentParameter(4, "Visible", false);
            chart.CloseComponent();

            chart.OpenComponent<ChartSeriesItems>(6);
            chart.AddAttribute(7, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<ChartSeries>(8);
                items.AddComponentParameter(9, "Type", ChartSeriesType.Line);
                items.AddComponentParameter(10, "Data", Data);
                items.AddComponentParameter(11, "Field", "Value");
                items.AddComponentParameter(12, "CategoryField", "Date");
                items.AddComponentParameter(13, "Style", ChartSeriesStyle.Smooth);
                // Each nested fragment gets its own builder parameter (chart, items, series, axes
                // and so on), so every Open/Close pair must stay on the builder it started on.
                items.AddAttribute(14, "ChildContent", (RenderFragment)(series =>
                {
                    series.OpenComponent<ChartSeriesMarkers>(15);
                    series.AddComponentParameter(16, "Visible", false);
                    series.CloseComponent();
                }));
                items.CloseComponent();
            }));
            chart.CloseComponent();

            chart.OpenComponent<ChartCategoryAxes>(18);
            chart.AddAttribute(19, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartCategoryAxis>(20);
                // With a date CategoryField, the Weeks base unit groups the points into one
                // category per week rather than one category per item.
                axes.AddComponentParameter(21, "BaseUnit", ChartCategoryAxisBaseUnit.Weeks);
                axes.AddAttribute(22, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<ChartCategoryAxisLabels>(23);
                    // Labels show the day number followed by the full month name, formatted by the
                    // current culture.
                    axis.AddComponentParameter(24, "Format", "{0:d MMMM}");
                    axis.AddAttribute(25, "ChildContent", (RenderFragment)(labels =>
                    {
                        labels.OpenComponent<ChartCategoryAxisLabelsRotation>(26);
                        labels.AddComponentParameter(27, "Angle", LabelsRotation);
                        labels.CloseComponent();
                    }));
                    axis.CloseComponent();

                    axis.OpenComponent<ChartCategoryAxisMajorGridLines>(29);
                    axis.AddComponentParameter(30, "Visible", false);
                    axis.CloseComponent();

                    axis.OpenComponent<ChartCategoryAxisMajorTicks>(32);
                    axis.AddComponentParameter(33, "Visible", false);
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();

            chart.OpenComponent<ChartValueAxes>(35);
            chart.AddAttribute(36, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartValueAxis>(37);
                axes.AddComponentParameter(38, "Min", 0d);
                // The value range is pinned to 0–200000 instead of being scaled to the data.
                axes.AddComponentParameter(39, "Max", 200000d);
                axes.AddAttribute(40, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<ChartValueAxisLabels>(41);
                    // Step 2 draws only every second value-axis label, while the tick spacing
                    // stays automatic because no MajorUnit is set.
                    axis.AddComponentParameter(42, "Step", 2d);
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // The reference capture has to come after every parameter and the ChildContent attribute
        // of the chart; ChartRef is filled in only after the chart component has been created, so
        // it cannot be used from inside this method.
        builder.AddComponentReferenceCapture(43, value => ChartRef = (TelerikChart)value);
        builder.CloseComponent();
    }
}
