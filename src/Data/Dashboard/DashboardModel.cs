using CyteNix.Pages.Dashboard.Components;

namespace CyteNix.Data.Dashboard
{
    /// <summary>
    /// A dashboard: its column count and its tiles in layout order.
    /// </summary>
    public class DashboardModel
    {
        public int Columns { get; set; } = 1;

        public List<DashboardTile> Tiles { get; } = new List<DashboardTile>();

        /// <summary>
        /// Tells the view model that the tiles changed, so the page redraws them.
        /// </summary>
        internal Action Changed { get; set; }

        public DashboardTile AddTile(ChartTypes chartType = ChartTypes.PlaceHolder)
        {
            var tile = new DashboardTile { Dashboard = this, ChartType = chartType };
            Tiles.Add(tile);
            return tile;
        }

        public void RemoveTile(DashboardTile tile)
        {
            Tiles.Remove(tile);
        }

        /// <summary>
        /// Redraws the tiles and their charts after their spans or chart types changed.
        /// </summary>
        public void RefreshTiles()
        {
            foreach (var tile in Tiles)
            {
                tile.Chart.ChartRef?.Refresh();
            }
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// A tile of a dashboard: its spans and the chart it draws.
    /// </summary>
    public class DashboardTile
    {
        internal DashboardModel Dashboard { get; set; }

        public int ColSpan { get; set; } = 1;

        public int RowSpan { get; set; } = 1;

        public ChartTypes ChartType { get; set; }

        public string Header => ChartType.ToString();

        /// <summary>
        /// The chart component the tile draws, set by the page's @ref.
        /// </summary>
        public DashboardTileChart Chart { get; } = new DashboardTileChart();
    }

    public class DashboardTileChart
    {
        public DashboardChartBase ChartRef { get; set; }
    }
}
