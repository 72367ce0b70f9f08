/*
 * Supplies sample data for a bar chart of five categories and their values, with chart refresh
 * inherited from DashboardChartBase.
 */
using System.Collections.Generic;

namespace CyteNix.Pages.Dashboard.Components;

public class ChartBarByServicesModel : DashboardChartBase
{
    public class ModelData
    {
        public double Series1 { get; set; }
        public double Series2 { get; set; }
        public double Series3 { get; set; }
        public double Series4 { get; set; }
    }

    public string[] Categories = new[]
    {
            "Home",
            "Price",
            "Sign-up",
            "Product",
            "Blog"
        };

    public string LabelsRotation = "auto";

    /// <summary>
    /// Paired with Categories by position, so Home gets 90000 and Blog 10000; both arrays must keep
    /// the same length and order.
    /// </summary>
    public List<object> Data = new List<object>()
    {
        90000,
        60000,
        40000,
        30000,
        10000
    };
}
