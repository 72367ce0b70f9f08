/*
 * Renders a column chart whose bars come from the inherited Data and whose category names come
 * from the inherited Categories, on a fixed 0–100000 value scale. Like the line chart, it nests
 * each chart option as a child component through ChildContent fragments. It turns off the legend
 * and the category grid lines, and rotates category labels by the inherited LabelsRotation. The
 * created chart is exposed through ChartRef.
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
public class ChartBarByServices : ChartBarByServicesModel
{
    [Inject] private IStringLocalizer<DashboardPage> L { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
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
                items.AddComponentParameter(9, "Type", ChartSeriesType.Column);
                // No Field or CategoryField is given, so the series reads Data as plain values and
                // pairs them with the axis Categories by position: the first value sits under the
                // first category, the second under the second, and so on.
                items.AddComponentParameter(10, "Data", Data);
                items.CloseComponent();
            }));
            chart.CloseComponent();

            chart.OpenComponent<ChartCategoryAxes>(12);
            chart.AddAttribute(13, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartCategoryAxis>(14);
                axes.AddComponentParameter(15, "Categories", Categories);
                axes.AddAttribute(16, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<ChartCategoryAxisMajorGridLines>(17);
                    axis.AddComponentParameter(18, "Visible", false);
                    axis.CloseComponent();

                    axis.OpenComponent<ChartCategoryAxisLabels>(20);
                    axis.AddAttribute(21, "ChildContent", (RenderFragment)(labels =>
                    {
                        labels.OpenComponent<ChartCategoryAxisLabelsRotation>(22);
                        labels.AddComponentParameter(23, "Angle", LabelsRotation);
                        labels.CloseComponent();
                    }));
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();

            chart.OpenComponent<ChartValueAxes>(25);
            chart.AddAttribute(26, "ChildContent", (RenderFragment)(axes =>
            {
                axes.OpenComponent<ChartValueAxis>(27);
                // A MajorUnit of 10000 over the 0–100000 range gives eleven ticks: 0, 10000, 20000
                // and so on up to 100000.
                axes.AddComponentParameter(28, "MajorUnit", 10000d);
                axes.AddComponentParameter(29, "Min", 0d);
                axes.AddComponentParameter(30, "Max", 100000d);
                axes.AddAttribute(31, "ChildContent", (RenderFragment)(axis =>
                {
                    axis.OpenComponent<ChartValueAxisLabels>(32);
                    // Step 5 labels every fifth tick, so with the units above only 0, 50000 and
                    // 100000 get labels.
                    axis.AddComponentParameter(33, "Step", 5d);
                    axis.CloseComponent();
                }));
                axes.CloseComponent();
            }));
            chart.CloseComponent();
        }));
        // The capture must follow every parameter and the ChildContent attribute of the chart; the
        // reference is assigned only after the chart component has been created.
        builder.AddComponentReferenceCapture(34, value => ChartRef = (TelerikChart)value);
        builder.CloseComponent();
    }
}
