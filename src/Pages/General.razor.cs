/*
 * Code-behind for the general reporting page. On first render it checks that the user's claims
 * include the Reports module, then builds a ReportingGeneralViewModel wired to this component's
 * messaging, logging, localization and re-render callbacks. The search grid reads its rows through
 * ReadSearchItems, which pages through ViewModel.SearchProcesses. A search or an Enter key press
 * resets the grid to page one, clears the selection and rebinds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using CECommon;
using CECommon.Structures;
using CEStructures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Reporting;
using CyteNix.Services;
using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    public class ReportingGeneralModel : CompBase<ReportingGeneral>
    {
        [Inject] private IDbContextFactory<SqlDbContext> DbContextFactory { get; set; }
        [Inject] private IServiceScopeFactory ScopeFactory { get; set; }
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private SpinnerService SpinnerService { get; set; }
        [Inject] private IStringLocalizer<ReportingGeneral> L { get; set; }

        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        private ClaimsGroup ClaimsGroup { get; set; }
        protected internal ReportingGeneralViewModel ViewModel { get; set; }

        protected TelerikGrid<ExternalProcessInfo> SearchGridRef { get; set; }
        /// <summary>
        /// Page size choices offered by the grid pager; SearchPageSize starts at the first of them.
        /// </summary>
        protected List<int?> PageSizes { get; set; } = new List<int?> { 15, 30, 50 };
        protected int SearchPageSize { get; set; } = 15;
        protected int SearchCurrentPage { get; set; } = 1;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Every exception here is logged and reported, including the missing-module case. ViewModel then
            // stays null, so ReadSearchItems and SearchProcesses return without doing anything.
            try
            {
                if (firstRender)
                {
                    var authenticationState = await AuthenticationStateTask;
                    var user = authenticationState.User;

                    // This scope only serves the permission check. The view model is given
                    // ScopeFactory so it can create scopes of its own later.
                    using (var scope = ScopeFactory.CreateScope())
                    {
                        var projectManager = scope.ServiceProvider.GetService<ProjectManager>();
                        var claimsGroup = await projectManager.LoadClaims(user);
                        if (claimsGroup.HasModule(Modules.Reports) == false)
                            throw new UnauthorizedAccessException();

                        Action stateHasChangedAction = () => { StateHasChanged(); };
                        // The view model's actions take the title first, while this component's
                        // helpers take it last, and the component's LogError takes the exception
                        // first, so each lambda reorders its arguments.
                        ViewModel = new ReportingGeneralViewModel(claimsGroup, ModalService, ScopeFactory)
                        {
                            StateHasChanged = stateHasChangedAction,
                            SendMessageAction = (title, message, parameters) => SendMessage(message, parameters, title),
                            SendErrorAction = (title, message, parameters) => SendError(message, parameters, title),
                            LogInfo = (message, parameters) => LogInfo(message, parameters),
                            LogError = (message, parameters, exception) => LogError(exception, message, parameters),
                            LogDebug = (message, parameters) => LogDebug(message, parameters),
                            Localize = Localize
                        };
                    }

                    // ViewModel is assigned after the first render, so a further render is
                    // requested for the markup to see it.
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                LogError(ex, ex.Message, null);
                SendError(ex.Message, null, L["Error"].Value);
            }
        }

        protected async Task ReadSearchItems(GridReadEventArgs args)
        {
            if (ViewModel == null)
                return;

            // Page and page size come from the grid request, and Total tells the pager how many
            // records exist in all, not just on the current page.
            var result = await ViewModel.SearchProcesses(args.Request.Page, args.Request.PageSize);
            args.Total = result.TotalRecords;
            args.Data = result.Items;
        }

        protected async Task SearchProcesses()
        {
            if (ViewModel == null || SearchGridRef == null)
                return;

            // A new search starts from page one with no selected rows. Rebind makes the grid fetch
            // its data again, and the state change is dispatched through InvokeAsync.
            SearchCurrentPage = 1;
            ViewModel.SelectedSearchResults = Enumerable.Empty<ExternalProcessInfo>();
            SearchGridRef.Rebind();
            await InvokeAsync(StateHasChanged);
        }

        protected async Task SearchKeyDown(KeyboardEventArgs e)
        {
            // Only the Enter key starts a search; other keys are ignored.
            if (e.Key == "Enter")
            {
                await SearchProcesses();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            // References are released and isDisposed is set only when disposing is true, so a call
            // with false leaves the component able to run this method again later.
            base.Dispose(disposing);
            if (disposing)
            {
                JSRuntime = null;
                DbContextFactory = null;
                ScopeFactory = null;
                ModalService = null;
                SearchGridRef = null;
                isDisposed = true;
            }
        }
    }
}
