/*
 * Code-behind for a reporting page that, after its first render, loads the signed-in user's claims
 * through a scoped ProjectManager and throws UnauthorizedAccessException unless they include the
 * Reports module. It also passes report errors on to SendError and logs its own disposal.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using CECommon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Services;

namespace CyteNix.Pages
{
    public class ReportingCustomModel : CompBase<ReportingGeneral>
    {
        [Inject] private IServiceScopeFactory ScopeFactory { get; set; }

        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The permission check runs once, and later renders return immediately.
            if (!firstRender)
                return;

            var authenticationState = await AuthenticationStateTask;
            var user = authenticationState.User;
            using (var scope = ScopeFactory.CreateScope())
            {
                var projectManager = scope.ServiceProvider.GetService<ProjectManager>();
                var claimsGroup = await projectManager.LoadClaims(user);
                if (claimsGroup.HasModule(Modules.Reports) == false)
                    throw new UnauthorizedAccessException();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Passes a report error message to SendError and returns an already completed task, so it
        /// fits where an async handler is expected.
        /// </summary>
        protected Task HandleReportError(string message)
        {
            SendError(message);
            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            LogInfo("Dispose ReportingCustom");
            base.Dispose(disposing);
            isDisposed = true;
        }
    }
}
