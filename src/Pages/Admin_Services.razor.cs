/*
 * Drives an admin page that lists background services and lets an administrator edit their
 * settings and queue start, stop, restart or abort requests. After the first render it checks that
 * the user's claims allow the admin module, loads all services and project names into view models,
 * and starts a ten-second timer. Each tick runs RefreshServiceStatusAsync on the component's
 * dispatcher, and that method copies only state and pending flags from storage into the existing
 * view models. An action request goes through a confirmation popup and then
 * QueueServiceActionAsync, which marks the matching pending flag locally. Dispose stops the timer
 * before it clears the list.
 */
#region DefaultNamespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using Telerik.Blazor.Components;
using Telerik.Blazor;
using Serilog;

using CECommon.Structures;
using CyteNix;
using CyteNix.Data.Admin;
using CyteNix.Services;

#endregion

namespace CyteNix.Pages
{
    /// <summary>
    /// Each use of ProjectManager runs in its own DI scope created from ScopeFactory, so the scoped
    /// dependencies last only for that one sequence of calls.
    /// </summary>
    public class AdminServicesModel: CompBase<AdminRoles>
    {
        #region Injects

        [Inject]
        ModalService ModalService { get; set; }

        [Inject]
        SpinnerService SpinnerService { get; set; }

        [Inject]
        IServiceScopeFactory ScopeFactory { get; set; }

        #endregion
        #region Cascading parameters

        [CascadingParameter]
        Task<AuthenticationState>? AuthenticationStateTask { get; set; }

        #endregion
        #region Fields

        /// <summary>
        /// Created once, after the first render, and disposed in Dispose. Its callback runs on a
        /// thread-pool thread, which is why it goes through InvokeAsync.
        /// </summary>
        private Timer? refreshTimer;
        /// <summary>
        /// Guard for RefreshServiceStatusAsync: 1 while a refresh runs and 0 otherwise. It is
        /// switched with Interlocked, so two timer ticks cannot refresh at the same time.
        /// </summary>
        private int refreshInProgress;

        #endregion
        #region Public properties

        /// <summary>
        /// Null until the first load finishes. The refresh does nothing while it is null.
        /// </summary>
        public List<ServiceViewModel>? Services { get; set; }

        /// <summary>
        /// Names of the projects returned by GetAllProjectsAsync(false), preceded by an empty
        /// string at index 0.
        /// </summary>
        public List<string> ProjectsList { get; set; }

        #endregion
        #region Constructor

        #endregion
        #region Initialization

        /// <summary>
        /// In this method we load the app security
        /// </summary>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Loading runs once. Later renders only call the base method.
            if (!firstRender) { return; }
            LogDebug($"Start Services OnAfterRenderAsync");

            // Prepare app
            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Services_Loading"), 500);

                AuthenticationState? state = null;
                ClaimsGroup claims = null;

                // Load roles
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svcServices = scope.ServiceProvider.GetService<ProjectManager>();

                    state = await AuthenticationStateTask;
                    claims = await svcServices.LoadClaims(state.User);
                    // A -1 in AllowedModules grants every module. Without it the Admin module id
                    // must be present. Otherwise the exception reaches the catch below, Services
                    // stays null and no timer is started.
                    if (!claims.AllowedModules.Contains(-1) && !claims.AllowedModules.Contains((int)CECommon.Modules.Admin)) { throw new UnauthorizedAccessException(); }

                    var tempServices = await svcServices.GetAllServicesAsync();
                    var tempProjects = await svcServices.GetAllProjectsAsync(false);
                    ProjectsList = tempProjects.Select(p => p.Name).ToList();
                    // The empty entry sits ahead of the real project names, so the first choice is
                    // blank.
                    ProjectsList.Insert(0, "");

                    Services = new List<ServiceViewModel>();
                    foreach (var service in tempServices)
                    {
                        // A missing PollingDays is set on the loaded entity to seven true values,
                        // so every day is enabled before the split below.
                        if (service.PollingDays == null)
                        {
                            service.PollingDays = "true;true;true;true;true;true;true";
                        }
                        // Name joins host name and service index: host "srv01" with index 2 gives
                        // "srv01_2". PollingDays is split on ';' and each part is parsed, so
                        // "true;false;true" becomes [true, false, true].
                        var record = new ServiceViewModel
                        {
                            Id = service.Id,
                            Index = service.ServiceIndex,
                            IsProcessNewObjects = service.IsProcessNewObjects,
                            IsProcessPendingBatches = service.IsProcessPendingBatches,
                            IsProcessPendingRuleMatching = service.IsProcessPendingRuleMatching,
                            ActivatedProject = service.ActivatedProject?.Name,
                            DisplayName = service.DisplayName,
                            Name = $"{service.HostName}_{service.ServiceIndex}",
                            PollingDays = service.PollingDays.Split(";").Select(p => bool.Parse(p)).ToArray(),
                            PollingStartTime = service.PollingStartTime,
                            PollingEndTime = service.PollingEndTime,
                            PollingInterval = service.PollingInterval,
                            ServiceType = service.ServiceType,
                            State = service.State,
                            LastMonitorUpdated = service.LastMonitorUpdated,
                            LastLogUpdated = service.LastLogUpdated,
                            IsStartPending = service.IsStartPending,
                            IsStopPending = service.IsStopPending,
                            IsRestartPending = service.IsRestartPending,
                            IsAbortPending = service.IsAbortPending
                        };

                        this.Services.Add(record);
                    }
                }

                LogDebug($"End Services OnAfterRenderAsync");

                // The first tick comes after 10 s and then one every 10 s. InvokeAsync moves the
                // refresh onto the renderer's context. The returned task is discarded because the
                // refresh handles its own errors.
                refreshTimer = new Timer(_ =>
                {
                    _ = InvokeAsync(RefreshServiceStatusAsync);
                }, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
            }
            catch (Exception Ex)
            {
                LogError(Ex, $"AdminServices initialization failed");
                SendError("Message_Error_InitializingServices", null);
            }
            finally
            {
                SpinnerService?.Hide();
            }

            // Update state
            StateHasChanged();
        }

        #endregion
        #region Service actions

        /// <summary>
        /// Builds the confirmation text from the translated button label for the action and the
        /// service's display name. For example, ServiceAction.Stop uses the key
        /// Button_Service_Stop. The action is queued only when the popup is confirmed.
        /// </summary>
        protected void ConfirmServiceAction(ServiceViewModel service, ServiceAction action)
        {
            var title = GetTranslation("Message_Service_Action_Title");
            var body = string.Format(GetTranslation("Message_Service_Action_Confirm"), GetTranslation($"Button_Service_{action}"), service.DisplayName);
            // False only for Abort. It is passed to ShowPopupConfirm ahead of the two fixed false
            // values.
            var okText = action != ServiceAction.Abort;

            ModalService.ShowPopupConfirm(title, body, () =>
            {
                // Not awaited: QueueServiceActionAsync catches its own exceptions and hides the
                // spinner itself.
                _ = QueueServiceActionAsync(service, action);
            }, okText, false, false);
        }

        private async Task QueueServiceActionAsync(ServiceViewModel service, ServiceAction action)
        {
            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Service_Action"), 500);

                using var scope = ScopeFactory.CreateScope();
                var svcService = scope.ServiceProvider.GetRequiredService<ProjectManager>();

                // Each action maps to one ProjectManager call. Any other enum value throws, which
                // reaches the catch and shows the general error.
                var result = action switch
                {
                    ServiceAction.Start => await svcService.StartServiceAsync(service.Id),
                    ServiceAction.Stop => await svcService.StopServiceAsync(service.Id),
                    ServiceAction.Restart => await svcService.RestartServiceAsync(service.Id),
                    ServiceAction.Abort => await svcService.AbortServiceAsync(service.Id),
                    _ => throw new ArgumentOutOfRangeException(nameof(action))
                };

                // On failure, all error descriptions are joined with newlines into one message,
                // and no pending flag is set.
                if (!result.Succeeded)
                {
                    SendError("Message_Error_General_Parameter", new string[] { string.Join(Environment.NewLine, result.Errors.Select(error => error.Description)) });
                    return;
                }

                // Sets the pending flag locally so the view shows it at once. The next timer
                // refresh overwrites it with the stored value.
                SetPendingState(service, action);

                SendMessage("Message_Service_Action_Queued", new[] { service.DisplayName });
                StateHasChanged();
            }
            catch (Exception Ex)
            {
                LogError(Ex, "Queue service action failed");
                SendError("Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }
        }

        private async Task RefreshServiceStatusAsync()
        {
            // Interlocked.Exchange writes 1 and returns the previous value. A non-zero result
            // means another refresh is still running, so this tick is dropped. While Services is
            // null the exchange is skipped entirely.
            if (Services == null || Interlocked.Exchange(ref refreshInProgress, 1) != 0)
            {
                return;
            }

            try
            {
                using var scope = ScopeFactory.CreateScope();
                var svcService = scope.ServiceProvider.GetRequiredService<ProjectManager>();
                var services = await svcService.GetAllServicesAsync();

                foreach (var service in services)
                {
                    // Entries are matched by Id. Services not in the loaded list are skipped, so a
                    // newly added service appears only after the page loads again.
                    var item = Services.FirstOrDefault(s => s.Id == service.Id);
                    if (item == null)
                    {
                        continue;
                    }

                    // Only the status and pending flags are copied. Settings such as DisplayName
                    // or PollingDays keep their local values, so an edit in progress is not
                    // replaced by a tick.
                    item.State = service.State;
                    item.LastMonitorUpdated = service.LastMonitorUpdated;
                    item.LastLogUpdated = service.LastLogUpdated;
                    item.IsStartPending = service.IsStartPending;
                    item.IsStopPending = service.IsStopPending;
                    item.IsRestartPending = service.IsRestartPending;
                    item.IsAbortPending = service.IsAbortPending;
                }

                StateHasChanged();
            }
            catch (Exception Ex)
            {
                // Errors are only logged. The timer keeps firing, and the next tick tries again.
                LogError(Ex, "Refresh service status failed");
            }
            finally
            {
                // The reset is in finally so that an exception cannot leave the guard at 1 and
                // block every later refresh.
                Interlocked.Exchange(ref refreshInProgress, 0);
            }
        }

        /// <summary>
        /// Sets exactly one pending flag per action. Values outside the four cases change nothing.
        /// </summary>
        private static void SetPendingState(ServiceViewModel service, ServiceAction action)
        {
            switch (action)
            {
                case ServiceAction.Start:
                    service.IsStartPending = true;
                    break;
                case ServiceAction.Stop:
                    service.IsStopPending = true;
                    break;
                case ServiceAction.Restart:
                    service.IsRestartPending = true;
                    break;
                case ServiceAction.Abort:
                    service.IsAbortPending = true;
                    break;
            }
        }

        protected enum ServiceAction
        {
            Start,
            Stop,
            Restart,
            Abort
        }

        #endregion
        #region List Handlers

        /// <summary>
        /// Sends the edited view model to UpdateServiceAsync. On success it copies the setting
        /// fields into the matching list entry and leaves edit mode. Status fields are not copied
        /// here.
        /// </summary>
        protected async void UpdateHandler(ListViewCommandEventArgs args)
        {
            LogDebug($"Start Services UpdateHandler");

            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Service_Updating"), 500);

                var Data = args.Item as ServiceViewModel;
                using var scope = ScopeFactory.CreateScope();
                var svcService = scope.ServiceProvider.GetService<ProjectManager>();
                var result = await svcService.UpdateServiceAsync(Data.Id, Data);
                LogInformation("Update service " + Data.Name, "update", Data.Name);

                if (result.Succeeded)
                {
                    // Uptaded viewmodel in collection
                    var temp = Services.FirstOrDefault(c => (c.Id == Data.Id));
                    // The entry is found again by Id and updated field by field. Setting IsEditing
                    // to false closes its edit state.
                    if (temp != null)
                    {
                        temp.Id = Data.Id;
                        temp.Index = Data.Index;
                        temp.IsProcessNewObjects = Data.IsProcessNewObjects;
                        temp.IsProcessPendingBatches = Data.IsProcessPendingBatches;
                        temp.IsProcessPendingRuleMatching = Data.IsProcessPendingRuleMatching;
                        temp.ActivatedProject = Data.ActivatedProject;
                        temp.DisplayName = Data.DisplayName;
                        temp.Name = Data.Name;
                        temp.PollingDays = Data.PollingDays;
                        temp.PollingStartTime = Data.PollingStartTime;
                        temp.PollingEndTime = Data.PollingEndTime;
                        temp.PollingInterval = Data.PollingInterval;
                        temp.ServiceType = Data.ServiceType;
                        temp.IsEditing = false;
                    }

                    SendMessage("Message_Service_Updated", new string[] { Data.DisplayName });
                }
                else
                {
                    // The same joined error descriptions go both to the log and to the user.
                    LogError(null, "Error processing Update service {0}", new string[] { string.Join(Environment.NewLine, result.Errors.Select(p => p.Description)) });
                    SendError("Message_Error_General_Parameter", new string[] { string.Join(Environment.NewLine, result.Errors.Select(p => p.Description)) });
                }

                // Update state
                StateHasChanged();
                LogDebug($"End Services UpdateHandler");
            }
            catch (Exception Ex)
            {
                LogError(Ex, "Error processing Update service");
                SendError("Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }
        }

        #endregion
        #region Internal methods

        /// <summary>
        /// The doubled braces in the interpolated prefix produce the literal Serilog placeholders
        /// {AdminType}, {Action} and {Name}. These are bound in order to "Services", Action and
        /// Name, and messageTemplate follows them.
        /// </summary>
        internal void LogInformation(string messageTemplate, string Action, string Name)
        {
            string Type = "Services";
            Serilog.Log.Information($"[{{AdminType}} {{Action}} {{Name}}] " + messageTemplate, Type, Action, Name);
        }

        #endregion
        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            // The isDisposed guard makes repeat calls do nothing. The flag is set only on the
            // disposing path.
            if (isDisposed) { return; }
            LogInfo("Dispose Services");

            // Call parent
            base.Dispose(disposing);

            if (disposing)
            {
                // The timer is disposed before the list is cleared, so no new ticks are scheduled.
                // A tick that is already queued returns early once Services is null.
                refreshTimer?.Dispose();
                refreshTimer = null;

                // Stop service
                ModalService.Close();
                ModalService = null;

                // Dispose values
                SpinnerService?.Hide();
                SpinnerService = null;

                Services?.Clear();
                Services = null;

                isDisposed = true;
            }
        }

        #endregion
    }
}
