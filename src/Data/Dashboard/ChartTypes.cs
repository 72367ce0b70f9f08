namespace CyteNix.Data.Dashboard
{
    /// <summary>
    /// Enum of constants for the chart types
    /// </summary>
    public enum ChartTypes
    {
        /// <summary>
        /// A placeholder
        /// </summary>
        PlaceHolder,
        /// <summary>
        /// Members after the placeholder each pair a chart style with the data it is grouped by.
        /// </summary>
        BarByServices,
        BarByRule,
        DonutByAccount
    }
}
