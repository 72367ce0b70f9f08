namespace CyteNix.Data.Dashboard.Dialogs
{
    /// <summary>
    /// View model of the edit tile dialog: the chart type of one tile, by name.
    /// </summary>
    public class EditTileDialogViewModel
    {
        private DashboardTile Tile { get; }

        public EditTileDialogViewModel(DashboardTile tile)
        {
            Tile = tile;
        }

        public List<string> ChartTypesList { get; } = Enum.GetNames<ChartTypes>().ToList();

        /// <summary>
        /// Setting a chart type changes the tile at once and redraws the dashboard.
        /// </summary>
        public string ChartType
        {
            get => Tile.ChartType.ToString();
            set
            {
                Tile.ChartType = Enum.Parse<ChartTypes>(value);
                Tile.Dashboard?.RefreshTiles();
            }
        }
    }
}
