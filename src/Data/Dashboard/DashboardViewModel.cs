using Microsoft.Extensions.Localization;
using CyteNix.Pages;
using CyteNix.Services;

namespace CyteNix.Data.Dashboard
{
    /// <summary>
    /// View model behind the dashboard page. It holds the dashboard shown (its tiles, spans and
    /// chart types) for as long as the page lives; nothing is stored.
    /// </summary>
    public class DashboardViewModel
    {
        private bool isDashboardEditMode;
        private ClaimsGroup ClaimsGroup { get; set; }
        private ModalService ModalService { get; set; }
        internal SpinnerService SpinnerService { get; set; }
        internal Action StateHasChanged { get; set; }
        internal Action<string, string, string[]> SendMessageAction { get; set; }
        internal Action<string, string, string[]> SendErrorAction { get; set; }
        internal Action<string, string[]> LogInfo { get; set; }
        internal Action<string, string[]> LogDebug { get; set; }
        internal Action<string, string[], Exception> LogError { get; set; }
        internal IStringLocalizer<DashboardPage> Localize { get; set; }

        public DashboardViewModel(ClaimsGroup cg, ModalService modalService)
        {
            ClaimsGroup = cg;
            ModalService = modalService;
        }

        public DashboardModel SelectedDashboard { get; private set; }

        /// <summary>
        /// Editing (resizing, reordering, removing and editing tiles) needs the Dashboard module.
        /// </summary>
        public bool CanDashboardEditMode => ClaimsGroup.HasModule(CECommon.Modules.Dashboard);

        /// <summary>
        /// The page draws the editable or the fixed layout from this, so a change redraws it.
        /// </summary>
        public bool IsDashboardEditMode
        {
            get => isDashboardEditMode;
            set
            {
                isDashboardEditMode = value;
                StateHasChanged?.Invoke();
            }
        }

        /// <summary>
        /// Sets up the dashboard with a tile for each chart.
        /// </summary>
        public void RefreshCollection()
        {
            SelectedDashboard = new DashboardModel { Columns = 3, Changed = () => StateHasChanged?.Invoke() };
            SelectedDashboard.AddTile(ChartTypes.BarByServices);
            SelectedDashboard.AddTile(ChartTypes.BarByRule);
            SelectedDashboard.AddTile(ChartTypes.DonutByAccount);
            LogDebug?.Invoke("Dashboard set up with {Tiles} tiles", new[] { SelectedDashboard.Tiles.Count.ToString() });
        }
    }
}
