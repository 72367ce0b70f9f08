/*
 * Supplies fixed sample data for a bar chart: seven value-and-date points and a label rotation
 * setting, with chart refresh inherited from DashboardChartBase.
 */
using System;
using System.Collections.Generic;

namespace CyteNix.Pages.Dashboard.Components;

public class ChartBarByRuleModel : DashboardChartBase
{
    public class ModelData
    {
        public int Value { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A public field rather than a property, so setting it raises no change notification; it
    /// starts as the literal auto.
    /// </summary>
    public string LabelsRotation = "auto";

    /// <summary>
    /// Built once per instance, so each component gets its own list; values climb from 2000 to a
    /// peak of 190000, then settle at 160000.
    /// </summary>
    public List<ModelData> Data = new List<ModelData>()
    {
        new ModelData
        {
            Value = 2000,
            Date = new DateTime(2020, 2, 29)
        },
        new ModelData
        {
            Value = 80000,
            Date = new DateTime(2020, 3, 5)
        },
        new ModelData
        {
            Value = 130000,
            Date = new DateTime(2020, 3, 10)
        },
        new ModelData
        {
            Value = 170000,
            Date = new DateTime(2020, 3, 15)
        },
        new ModelData
        {
            Value = 190000,
            Date = new DateTime(2020, 3, 20)
        },
        new ModelData
        {
            Value = 150000,
            Date = new DateTime(2020, 3, 25)
        },
        new ModelData
        {
            Value = 160000,
            Date = new DateTime(2020, 3, 30)
        }
    };
}
