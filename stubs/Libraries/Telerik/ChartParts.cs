// Stand-in for Telerik UI for Blazor (not served here): chart settings components and tooltip contexts, written from their callers.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components
{
    // Chart parts only declare a chart; TelerikChart reads their parameters (Util.Parts) and draws it.
    public abstract class ChartPart : ComponentBase
    {
        /// <summary>
        /// ComponentBase draws no markup, so a part shows nothing itself, and the parts nested in
        /// ChildContent count only as far as the chart reads them. Telerik's parts pass their
        /// settings to the enclosing chart themselves.
        /// </summary>
        [Parameter] public RenderFragment ChildContent { get; set; }
    }

    public class ChartTitle : ChartPart
    {
        [Parameter] public string Text { get; set; }
    }

    public class ChartLegend : ChartPart
    {
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public ChartLegendPosition Position { get; set; }
    }

    public class ChartSeriesItems : ChartPart
    {
    }

    public class ChartSeries : ChartPart
    {
        [Parameter] public ChartSeriesType Type { get; set; }
        [Parameter] public IEnumerable<object> Data { get; set; }
        [Parameter] public string Field { get; set; }
        [Parameter] public string CategoryField { get; set; }
        [Parameter] public ChartSeriesStyle Style { get; set; }
    }

    public class ChartSeriesTooltip : ChartPart
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public RenderFragment<ChartSeriesTooltipTemplateContext> Template { get; set; }
    }

    public class ChartSeriesLabels : ChartPart
    {
        [Parameter] public bool Visible { get; set; }
        [Parameter] public ChartSeriesLabelsPosition Position { get; set; }
        [Parameter] public string Background { get; set; }
        [Parameter] public string Template { get; set; }
    }

    public class ChartSeriesMarkers : ChartPart
    {
        [Parameter] public bool Visible { get; set; } = true;
    }

    public class ChartCategoryAxes : ChartPart
    {
    }

    public class ChartCategoryAxis : ChartPart
    {
        [Parameter] public ChartCategoryAxisBaseUnit? BaseUnit { get; set; }
        [Parameter] public object[] Categories { get; set; }
    }

    public class ChartCategoryAxisLabels : ChartPart
    {
        [Parameter] public string Format { get; set; }
    }

    public class ChartCategoryAxisLabelsRotation : ChartPart
    {
        [Parameter] public object Angle { get; set; }
    }

    public class ChartCategoryAxisMajorGridLines : ChartPart
    {
        [Parameter] public bool Visible { get; set; } = true;
    }

    public class ChartCategoryAxisMajorTicks : ChartPart
    {
        [Parameter] public bool Visible { get; set; } = true;
    }

    public class ChartValueAxes : ChartPart
    {
    }

    public class ChartValueAxis : ChartPart
    {
        [Parameter] public double? Min { get; set; }
        [Parameter] public double? Max { get; set; }
        [Parameter] public double? MajorUnit { get; set; }
    }

    public class ChartValueAxisLabels : ChartPart
    {
        [Parameter] public double? Step { get; set; }
    }

    public class ChartSeriesTooltipTemplateContext
    {
        public object Category { get; set; }
        public double Value { get; set; }
    }
}

namespace Telerik.Blazor.Components.Common.Charts.Series
{
    /// <summary>A point of a series, with its share of the series total (0.25 for a quarter).</summary>
    public class ChartSeriesPoint : ChartSeriesTooltipTemplateContext
    {
        public double Percentage { get; set; }
    }
}
