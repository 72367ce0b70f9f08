/*
 * Code-behind for an admin accounts page. It loads data once, on the first render: it shows a
 * spinner, resolves a ProjectManager in a new scope and loads the current user's claims, then
 * stops with an error unless the user has module -1 or the Admin module. After that it loads all
 * projects and turns the manager's Accounts into a sorted list of view models. Any failure is
 * logged and reported through SendError, and the spinner is always hidden afterwards. Dispose
 * releases the grid, the spinner and the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data.Admin;
using CyteNix.Services;
using System.Security.Claims;
using System.Text.Json;
using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    public class AdminAccountsModel : CompBase<AdminRoles> {
        protected TelerikGrid<ProjectComponentViewModel>? GridRef;

        [Inject] private SpinnerService SpinnerService { get; set; } = null!;
        [Inject] private IServiceScopeFactory ScopeFactory { get; set; } = null!;
        [CascadingParameter] private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

        public List<ProjectComponentViewModel> Accounts { get; set; }
        public AdminAccountsModel() {
            // Both entries match property names on ProjectComponentViewModel.
            ColumnFilters = new List<string>() {
                { "Name" },
                { "ProjectName" },
            };
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // This logic allows to run the code on first load only
            if (!firstRender) return;

            LogDebug("Start Accounts OnAfterRenderAsync");

            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Projects_Loading"));
                // The scope ends with the try block, so the ProjectManager lives only for this one
                // load.
                using var scope = ScopeFactory.CreateScope();
                var svcProjects = scope.ServiceProvider.GetService<ProjectManager>()!;
                var claims = await svcProjects.LoadClaims((await AuthenticationStateTask!).User);
                // If the check fails, the throw is caught below, so the user sees the error
                // message and Accounts stays null.
                if (!claims.AllowedModules.Contains(-1) && !claims.AllowedModules.Contains((int)CECommon.Modules.Admin)) {
                    throw new UnauthorizedAccessException();
                }
                // includeComponents makes the Accounts read below reflect current data rather than an
                // earlier load.
                await svcProjects.GetAllProjectsAsync(includeComponents: true);
                // Skips Id -1, then sorts by ProjectName and then by Name. For example, (B,x),
                // (A,z), (A,y) becomes (A,y), (A,z), (B,x).
                Accounts = svcProjects.Accounts
                    .Where(p => p.Id != -1)
                    .OrderBy(p => p.ProjectName)
                    .ThenBy(p => p.Name)
                    .Select(p => new ProjectComponentViewModel { Id = p.Id, Name = p.Name, ProjectName = p.ProjectName })
                    .ToList();

                LogDebug("End Accounts OnAfterRenderAsync");
            }
            catch (Exception ex)
            {
                LogError(ex, "AdminAccounts initialization failed");
                SendError("Message_Error_InitializingProjects");
            }
            finally
            {
                SpinnerService?.Hide();
            }
            // This runs after success or failure. A render has already happened, so without this
            // call the loaded data would not show.
            StateHasChanged();
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed) return;
            LogInfo("Dispose Accounts");
            base.Dispose(disposing);
            // isDisposed is set only inside this branch, so a call with disposing false can still
            // be followed by a full dispose later.
            if (disposing) {
                if (GridRef != null) { GridRef.Dispose(); GridRef = null; }
                SpinnerService?.Hide();
                SpinnerService = null!;
                Accounts?.Clear(); Accounts = null!;
                isDisposed = true;
            }
        }
    }
}
