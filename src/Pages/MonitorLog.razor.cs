/*
 * Code-behind for a service log viewer that, after the first render, checks that the user's claims
 * include the Monitor module, loads the services and preselects the one named by the service query
 * parameter. Selecting a service resolves its current log file name, adds that name as an entry in
 * the MonitorLogWorker's shared Logs list and subscribes to OnLogUpdated, whose handler copies the
 * matching entry's text into LogText. The previous file's entry is removed whenever the file
 * changes and on dispose. While AutoScrollToBottom is set, each render scrolls the log window to
 * the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using CyteNix.Services;
using CECommon;

namespace CyteNix.Pages
{
    public class MonitorLogModel : CompBase<MonitorList>
    {
        [Inject] private IServiceScopeFactory ScopeFactory { get; set; }
        [Inject] private IMonitorLogWorker MonitorLogWorker { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }

        [SupplyParameterFromQuery(Name = "service")]
        public string ServiceQueryParameter { get; set; }

        protected ElementReference LogWindow;
        protected string LogText { get; set; }
        protected List<CECommon.Structures.Services> Services { get; set; }
        protected List<string> ServiceColl { get; set; }
        protected string SelectedService { get; set; }
        /// <summary>
        /// Name of the log file being watched. It is the key of this component's entry in the
        /// worker's Logs list and is compared without regard to case.
        /// </summary>
        protected string ActiveLogFileName { get; private set; }
        protected bool AutoScrollToBottom { get; set; } = true;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                LogDebug("Start MonitorLog OnAfterRenderAsync");
                try
                {
                    var authenticationState = await AuthenticationStateTask;
                    var user = authenticationState.User;
                    using (var scope = ScopeFactory.CreateScope())
                    {
                        var projectManager = scope.ServiceProvider.GetService<ProjectManager>();
                        var claimsGroup = await projectManager.LoadClaims(user);
                        if (claimsGroup.HasModule(CECommon.Modules.Monitor) == false)
                            throw new UnauthorizedAccessException();
                    }

                    using (var scope = ScopeFactory.CreateScope())
                    {
                        var monitorservice = scope.ServiceProvider.GetService<MonitorService>();
                        Services = await monitorservice.GetAllServices();
                    }

                    ServiceColl = Services.Select(p => p.DisplayName).ToList();

                    if (!string.IsNullOrWhiteSpace(ServiceQueryParameter))
                    {
                        // The query value matches a service by display name or by host name and
                        // service index joined with an underscore, both ignoring case; with
                        // HostName "host1" and ServiceIndex 2 the value "host1_2" matches. A value
                        // that matches nothing leaves no service selected.
                        var service = Services.FirstOrDefault(service =>
                            service.DisplayName.Equals(ServiceQueryParameter, StringComparison.OrdinalIgnoreCase) ||
                            $"{service.HostName}_{service.ServiceIndex}".Equals(ServiceQueryParameter, StringComparison.OrdinalIgnoreCase));
                        if (service != null)
                            ShowServiceLog(service.DisplayName);
                    }

                    StateHasChanged();

                    LogDebug("End MonitorLog OnAfterRenderAsync");
                }
                catch (Exception ex)
                {
                    LogError(ex, "MonitorLog initialization failed");
                    SendError("Message_Error_MonitorLog_Initializing");
                }
            }

            // This runs on every render, not just the first, and also after a failed
            // initialization.
            if (AutoScrollToBottom)
            {
                await JSRuntime.InvokeVoidAsync("scrollToBottom", LogWindow);
            }
        }

        protected bool ShowServiceLog(string service)
        {
            // The previous file's entry is dropped first; if the name resolves to the same file,
            // the check below adds it back with empty text.
            RemoveLogFileFromWorker(ActiveLogFileName);
            LogDebug("Show ServiceLog");
            SelectedService = service;

            UpdateActiveLogFileName();

            if (!string.IsNullOrWhiteSpace(ActiveLogFileName))
            {
                if (MonitorLogWorker.Logs.Any(p => p.Key.Equals(ActiveLogFileName, StringComparison.OrdinalIgnoreCase)) == false)
                {
                    MonitorLogWorker.Logs.Add(new KeyValuePair<string, string>(ActiveLogFileName, ""));
                }

                // Removing the handler before adding it keeps a single subscription when the user
                // switches services several times.
                MonitorLogWorker.OnLogUpdated -= LogUpdated;
                MonitorLogWorker.OnLogUpdated += LogUpdated;
            }
            else
            {
                // An empty name is reported as a missing log folder, while null or whitespace is
                // reported as no matching or selected service.
                if (ActiveLogFileName == string.Empty)
                {
                    LogText = "LogFolder is not configured for this service.";
                    StateHasChanged();
                }
                else
                {
                    LogText = "Service not found or not selected.";
                    StateHasChanged();
                }
            }

            return true;
        }

        private void LogUpdated()
        {
            LogDebug("LogUpdated");
            UpdateActiveLogFileName();

            // The name is resolved from the current time on every update, so it can change between
            // events. A new name gets an empty entry, and LogText keeps its old value until the
            // next update.
            if (!string.IsNullOrWhiteSpace(ActiveLogFileName))
            {
                if (MonitorLogWorker.Logs.Any(p => p.Key.Equals(ActiveLogFileName, StringComparison.OrdinalIgnoreCase)) == false)
                {
                    MonitorLogWorker.Logs.Add(new KeyValuePair<string, string>(ActiveLogFileName, ""));
                    return;
                }

                LogText = MonitorLogWorker.Logs
                    .First(p => p.Key.Equals(ActiveLogFileName, StringComparison.OrdinalIgnoreCase))
                    .Value;
                // The re-render goes through InvokeAsync so it runs on the component's
                // synchronization context, whichever thread raised the event.
                InvokeAsync(StateHasChanged);
            }
            else
            {
                LogText = "No service selected";
                InvokeAsync(StateHasChanged);
            }
        }

        private void UpdateActiveLogFileName()
        {
            // Services is null until initialization loads it, and then the resolver receives a
            // null service.
            var service = Services?.FirstOrDefault(service => service.DisplayName.Equals(SelectedService, StringComparison.OrdinalIgnoreCase));
            var logFileName = ServiceLogFileResolver.Resolve(service, DateTime.Now);
            // An unchanged name keeps the existing entry; a changed one removes the old entry from
            // the worker before switching.
            if (string.Equals(ActiveLogFileName, logFileName, StringComparison.OrdinalIgnoreCase))
                return;

            RemoveLogFileFromWorker(ActiveLogFileName);
            ActiveLogFileName = logFileName;
        }

        private void RemoveLogFileFromWorker(string logFileName)
        {
            if (!string.IsNullOrWhiteSpace(logFileName))
            {
                // Every entry with that key in any casing is removed, so duplicates disappear
                // together.
                MonitorLogWorker.Logs.RemoveAll(item => item.Key.Equals(logFileName, StringComparison.OrdinalIgnoreCase));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            LogInfo("Dispose MonitorLog");
            base.Dispose(disposing);

            if (disposing)
            {
                // Unsubscribing stops the worker from calling into a disposed component, and the
                // watched file's entry is then taken out of the shared list.
                MonitorLogWorker.OnLogUpdated -= LogUpdated;
                RemoveLogFileFromWorker(ActiveLogFileName);
                isDisposed = true;
            }
        }
    }
}
