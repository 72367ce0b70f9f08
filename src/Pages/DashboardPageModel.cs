/*
 * Dashboard page logic that, after the first render, builds a DashboardViewModel from the current
 * user's claims, loaded through a ProjectManager resolved in a short-lived DI scope. The view
 * model is given callbacks into this component for re-rendering, user messages and logging.
 * Tile-layout resizes are copied back onto the selected dashboard's tiles. Edit and delete
 * failures are reported as error messages, and disposal closes the modal and hides the spinner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Services;
using System;
using System.Threading.Tasks;
using CyteNix.Data;
using CyteNix.Data.Dashboard;
using CyteNix.Data.Dashboard.Dialogs;
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Chart;
using Telerik.DataSource.Extensions;

namespace CyteNix.Pages
{
    public class DashboardPageModel: CompBase<DashboardPage>
    {
        [Inject]
        private IServiceScopeFactory ScopeFactory { get; set; }

        [Inject]
        private ModalService ModalService { get; set; }

        [Inject]
        private SpinnerService SpinnerService { get; set; }

        [CascadingParameter]
        Task<AuthenticationState> AuthenticationStateTask { get; set; }

        protected internal DashboardViewModel ViewModel { get; set; }

        protected TelerikTileLayout LayoutRef { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Registration with MainLayout happens before any await, so it runs even if
                // loading the claims later fails.
                MainLayout.AddPage(this);

                var authState = await AuthenticationStateTask;
                var user = authState.User;

                // The scope and its ProjectManager are disposed at the end of this block; the view
                // model keeps only the loaded claims.
                using (IServiceScope scope = this.ScopeFactory.CreateScope())
                {
                    var projectManager = scope.ServiceProvider.GetService<ProjectManager>();

                    var claimsgroup = await projectManager.LoadClaims(user);

                    ViewModel = new DashboardViewModel(claimsgroup, this.ModalService);
                    ViewModel.SpinnerService = this.SpinnerService;

                    ViewModel.StateHasChanged = () =>
                    {
                        StateHasChanged();
                    };

                    // The lambda takes title first but forwards it last, matching SendMessage's
                    // parameter order.
                    ViewModel.SendMessageAction = (string title, string message, string[] parameters) =>
                    {
                        this.SendMessage(message, parameters, title);
                    };

                    ViewModel.SendErrorAction = (string title, string message, string[] parameters) =>
                    {
                        SendError(message, parameters, title);
                    };

                    ViewModel.LogInfo = (string message, string[] parameters) =>
                    {
                        LogInfo(message, parameters);
                    };

                    ViewModel.LogError = (string message, string[] parameters, Exception exception) =>
                    {
                        LogError(exception, message, parameters);
                    };

                    ViewModel.LogDebug = (string message, string[] parameters) =>
                    {
                        LogDebug(message, parameters);
                    };

                    ViewModel.Localize = Localize;
                }

                // ViewModel stays null until this point, so anything reading it during earlier
                // renders sees null.
                ViewModel.RefreshCollection();

                // Assigning state inside OnAfterRenderAsync does not re-render on its own, so
                // StateHasChanged is called explicitly.
                StateHasChanged();
            }
        }


        internal TileLayoutState LayoutState { get; set; }

        public EditTileDialogViewModel EditTileDialogVm { get; set; }

        /// <summary>
        /// Matches item state i to tile i by position, so the layout's items must be in Tiles order
        /// and Tiles must have at least as many entries.
        /// </summary>
        internal void OnResizeHandler()
        {
            LayoutState = LayoutRef.GetState();

            for (int i = 0; i < LayoutState.ItemStates.Count; i++)
            {
                ViewModel.SelectedDashboard.Tiles[i].ColSpan = LayoutState.ItemStates[i].ColSpan;
                ViewModel.SelectedDashboard.Tiles[i].RowSpan = LayoutState.ItemStates[i].RowSpan;
            }

            ViewModel.SelectedDashboard.RefreshTiles();
        }

        public void EditTile(DashboardTile tile)
        {
            try
            {
                // If the dialog view model constructor throws, EditTileDialogVm keeps its previous
                // value and the message is shown as an error.
                EditTileDialogVm = new EditTileDialogViewModel(tile);
            }
            catch (Exception ex)
            {
                SendError(ex.Message);
            }
        }

        public void DeleteTile(DashboardTile tile)
        {
            try
            {
                ViewModel.SelectedDashboard.RemoveTile(tile);
            }
            catch (Exception ex)
            {
                SendError(ex.Message);
            }
        }


        internal void RefreshPage()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Base disposal runs first, then the modal is closed and both services are cleared; only
        /// SpinnerService is null-checked before use.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            ModalService.Close();
            ModalService = null;

            SpinnerService?.Hide();
            SpinnerService = null;

            isDisposed = true;
        }
    }
}
