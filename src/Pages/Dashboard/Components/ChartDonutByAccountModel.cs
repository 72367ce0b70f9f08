/*
 * Supplies five category-and-value entries for a donut chart, with chart refresh inherited from
 * DashboardChartBase.
 */
using System.Collections.Generic;

namespace CyteNix.Pages.Dashboard.Components;

public class ChartDonutByAccountModel : DashboardChartBase
{
    public class ModelData
    {
        public string Category { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// Values sum to 100 (35+25+20+10+10), so each one reads directly as a percentage share;
    /// changing one without adjusting another breaks that total.
    /// </summary>
    public List<ModelData> Data = new List<ModelData>()
    {
        new ModelData
        {
            Category = "Football",
            Value = 35
        },
        new ModelData
        {
            Category = "Basketball",
            Value = 25
        },
        new ModelData
        {
            Category = "Volleyball",
            Value = 20
        },
        new ModelData
        {
            Category = "Rugby",
            Value = 10
        },
        new ModelData
        {
            Category = "Tennis",
            Value = 10
        }
    };
}
