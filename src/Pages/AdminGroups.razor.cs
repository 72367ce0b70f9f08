/*
 * Backs an administration page that lists security groups in a Telerik grid, lets the user edit or
 * delete them, and imports external groups through a dialog built on Microsoft Graph. On first
 * render it loads the user's claims, refuses access unless the allowed modules permit it, stores
 * the user's tenant, then fills Groups, Roles and Departments through RefreshCollection. Each
 * handler opens its own DI scope to get a scoped service, shows the spinner while it works and
 * hides it in finally. UserTenantId is set only by the first-render path, and
 * ShowImportGroupsDialog and HandleImportGroups both read it.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Identity.Web;
using CyteNix.Data.Admin;
using CyteNix.Data.Admin.Dialogs;
using CyteNix.Services;
using Serilog;
using System.Collections;
using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    /// <summary>
    /// ColumnFilters and isDisposed are not declared here and come from the base class.
    /// </summary>
    public class AdminGroupsModel : CompBase<AdminRoles>
    {
        [Inject] private ModalService ModalService { get; set; } = default!;
        [Inject] private SpinnerService SpinnerService { get; set; } = default!;
        /// <summary>
        /// Each operation creates a short-lived scope from this factory, so the ProjectManager or
        /// SecurityService it resolves is disposed when that operation's using block ends.
        /// </summary>
        [Inject] private IServiceScopeFactory ScopeFactory { get; set; } = default!;
        [Inject] private GraphServiceClient GraphServiceClient { get; set; }
        [Inject] private MicrosoftIdentityConsentAndConditionalAccessHandler ConsentHandler { get; set; }
        /// <summary>
        /// Awaited on first render to get the ClaimsPrincipal that is passed to LoadClaims.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }

        /// <summary>
        /// Set from the loaded claims on first render; if initialization fails before that, it
        /// keeps its default and that value still reaches the import dialog and the imported
        /// groups.
        /// </summary>
        private Guid UserTenantId { get; set; }

        protected TelerikGrid<UserDataViewModel> GridRef;

        /// <summary>
        /// Sorted names of the Department roles; RefreshCollection matches each group's role names
        /// against this list and against Roles to split them into two view-model lists.
        /// </summary>
        public List<string> Departments { get; set; }
        public List<string> Roles { get; set; }
        public List<UserDataViewModel> Groups { get; set; }

        /// <summary>
        /// Created by ShowImportGroupsDialog only when null and reset to null by HandleImportGroups
        /// before the import runs.
        /// </summary>
        public ImportGroupsDialogViewModel ImportGroupsDialogVm { get; set; }

        public AdminGroupsModel() : base()
        {
            // Set in the constructor so the filter list exists before the first render.
            ColumnFilters = ["GroupName", "UserRolesString", "DepartmentRolesString", "TenantId"];
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            LogDebug("Start Groups OnAfterRenderAsync");

            await base.OnAfterRenderAsync(firstRender);

            // Initialization runs once; later renders only pass through to the base
            // implementation.
            if (!firstRender) return;

            LogDebug("AdminGroups OnAfterRenderAsync");

            // Thrown outside the try, so the catch below does not handle it and no spinner has
            // been shown yet.
            if (Global.AuthenticationType == AuthenticationTypes.None)
                throw new Exception("Groups are not available in this authentication type");

            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Groups_Loading"));

                // resolve scoped service into a local variable
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svcProjMan = scope.ServiceProvider.GetService<ProjectManager>();

                    var claimGroup = await svcProjMan.LoadClaims((await AuthenticationStateTask).User);

                    // The page opens only when the claims allow all modules, the Dashboard or the
                    // Administration module; otherwise the catch below logs the refusal and shows
                    // the initialization error.
                    if (!claimGroup.AllowedModules.Contains(-1) && !(claimGroup.AllowedModules.Contains((int)Modules.Dashboard))
                        && !(claimGroup.AllowedModules.Contains((int)Modules.Administration)))
                        throw new UnauthorizedAccessException();

                    // Kept after the scope ends so later imports can tag new groups with this
                    // tenant.
                    UserTenantId = claimGroup.User.TenantId;
                }

                // RefreshCollection catches its own exceptions, so a failed load is logged there
                // and does not reach the catch below.
                await RefreshCollection();

                LogDebug("End Groups OnAfterRenderAsync");
            }
            catch (Exception ex)
            {
                LogError(ex, "AdminGroups initialization failed");
                SendError("Message_Error_InitializingGroups");
            }
            finally
            {
                // Null-conditional because Dispose sets SpinnerService to null, and work can still
                // be finishing after that.
                SpinnerService?.Hide();
            }
            // Changes made in OnAfterRenderAsync do not re-render the component on their own, so
            // the grid needs this call to show the loaded data.
            StateHasChanged();
        }

        /// <summary>
        /// Always returns true. On an exception it only logs, so Groups stays as it was after the
        /// Clear at the start, and the grid still re-renders.
        /// </summary>
        private async Task<bool> RefreshCollection()
        {
            // Empties the current list in place. Groups gets a new list only after every group has
            // been converted.
            Groups?.Clear();

            try
            {
                LogDebug("Start Groups RefreshCollection");

                // resolve scoped service into a local variable
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                    var tempUsers = new List<UserDataViewModel>();

                    var groups = await svcSecurity.GetAllGroupsAsync(true);

                    var roles = await svcSecurity.GetAllRolesAsync(false);

                    // Departments and Roles are read from svcSecurity.Roles after the two awaited
                    // loads, not from the local roles result. Example: Finance and Audit as
                    // Department and Editor as UserRole give Departments = [Audit, Finance] and
                    // Roles = [Editor].
                    Departments = svcSecurity.Roles.Where(p => p.RoleType == RoleTypes.Department).Select(p => p.Name).OrderBy(p => p).Select(p => p).ToList();

                    Roles = svcSecurity.Roles.Where(p => p.RoleType == RoleTypes.UserRole).Select(p => p.Name).OrderBy(p => p).Select(p => p).ToList();

                    foreach (var group in groups)
                    {
                        UserDataViewModel uvm = new()
                        {
                            GroupName = group.Name,
                            IsLocked = group.IsLocked,
                            Id = group.Id,
                            TenantId = group.TenantId.ToString()
                        };

                        uvm.UserRoles = [];
                        // Roles are sorted into the two lists by name only. A role whose name is
                        // in neither list is left out of the view model.
                        foreach (var groupRole in group.GroupRoles.Where(p => (Roles.Contains(p.Role.Name))))
                            uvm.UserRoles.Add(groupRole.Role.Name);

                        uvm.UserRoles.Sort();

                        uvm.DepartmentRoles = new List<string>();
                        foreach (var groupRole in group.GroupRoles.Where(p => (Departments.Contains(p.Role.Name))))
                            uvm.DepartmentRoles.Add(groupRole.Role.Name);

                        uvm.DepartmentRoles.Sort();

                        tempUsers.Add(uvm);
                    }

                    // Assigned only after the loop finishes, so an exception part way through
                    // never leaves Groups holding a half-built list.
                    Groups = tempUsers;
                }

                LogDebug("End Groups RefreshCollection");
            }
            catch (Exception ex)
            {
                LogError(ex, "Error refresh collection groups");
            }

            StateHasChanged();

            return true;
        }

        /// <summary>
        /// Sends the edited lock state and role lists to the service. On success it copies the
        /// edited values into the matching entry of Groups, including GroupName and TenantId, which
        /// are not sent to the service.
        /// </summary>
        protected async void UpdateHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Groups UpdateHandler");
            try
            {
                var WorkItem = args.Item as UserDataViewModel; // equals the model type of the grid

                SpinnerService.Show(GetTranslation("Message_Spinner_Group_Updating"));

                using (var scope = ScopeFactory.CreateScope())
                {
                    var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                    var rc = await svcSecurity.UpdateGroupAsync(WorkItem.Id,
                        WorkItem.IsLocked,
                        WorkItem.UserRoles,
                        WorkItem.DepartmentRoles);

                    // Logged before the result is checked, so failed attempts are recorded too.
                    LogInformation($"Update group {WorkItem.GroupName}", "update", WorkItem.GroupName);

                    if (rc.Succeeded)
                    {
                        // The entry is found by Id rather than by reference, so the change lands
                        // on the list item the grid shows even when args.Item is a different
                        // instance.
                        var temp = Groups.FirstOrDefault(c => c.Id == WorkItem.Id);
                        if (temp != null)
                        {
                            temp.GroupName = WorkItem.GroupName;
                            temp.TenantId = WorkItem.TenantId;
                            temp.IsLocked = WorkItem.IsLocked;
                            temp.UserRoles = WorkItem.UserRoles;
                            temp.DepartmentRoles = WorkItem.DepartmentRoles;
                        }

                        SendMessage("Message_Group_Updated", [WorkItem.GroupName]);
                    }
                    else
                    {
                        // All error descriptions are joined with new lines into one message
                        // parameter, so every reason appears in a single error.
                        LogError(null, "Error processing Update Group {0}", new[] { String.Join(Environment.NewLine, from p in rc.Errors select p.Description) });
                        SendError("Message_Error_General_Parameter", new[] { String.Join(Environment.NewLine, from p in rc.Errors select p.Description) });
                    }

                }

                // update the local view-model data with the service data
                StateHasChanged();

                LogDebug("End Groups UpdateHandler");
            }
            catch (Exception ex)
            {
                LogError(ex, "Error processing Update Group");
                SendError(GetTranslation("Message_Error_General"));
            }
            finally
            {
                SpinnerService?.Hide();
            }
        }

        /// <summary>
        /// The service call runs only inside the confirm callback, so nothing is deleted unless the
        /// user confirms the popup.
        /// </summary>
        protected void DeleteHandler(GridCommandEventArgs args)
        {
            LogDebug("Start AdminGroups DeleteHandler");
            var WorkItem = args.Item as UserDataViewModel; // equals the model type of the grid

            ModalService.ShowPopupConfirm(GetTranslation("Message_Group_Delete_Title"),
            String.Format(GetTranslation("Message_Group_Delete_Confirm"), WorkItem.GroupName),
            async () =>
            {
                try
                {
                    SpinnerService.Show(GetTranslation("Message_Spinner_Department_Deleting"));

                    using (var scope = ScopeFactory.CreateScope())
                    {
                        var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                        var rc = await svcSecurity.DeleteGroupAsync(WorkItem.Id);

                        LogInformation($"Delete group {WorkItem.GroupName}", "delete", WorkItem.GroupName);

                        if (rc.Succeeded)
                        {
                            Groups.Remove(WorkItem);
                            SendMessage("Message_Department_Deleted", new[] { WorkItem.GroupName });
                        }
                        else
                        {
                            LogError(null, "Error processing Delete Group {0}", new[] { String.Join(Environment.NewLine, from p in rc.Errors select p.Description) });
                            SendError("Message_Error_General_Parameter", new[] { String.Join(Environment.NewLine, from p in rc.Errors select p.Description) });
                        }

                        // A new list instance is assigned after every attempt, success or failure,
                        // so the grid sees a changed data reference and redraws.
                        Groups = new List<UserDataViewModel>(Groups);
                    }
                    LogDebug("End AdminGroups DeleteHandler");
                }
                catch (Exception ex)
                {
                    LogError(ex, "Error processing Delete Group");
                    SendError(GetTranslation("Message_Error_General"));
                }
                finally
                {
                    SpinnerService?.Hide();
                }
                // Placed after the finally, so the view refreshes whether the delete succeeded,
                // failed or threw.
                StateHasChanged();
            }, true);
        }

        #region Popup
        /// <summary>
        /// Builds the dialog view model only once and keeps an existing one. The exception message
        /// is passed through GetTranslation before it is shown.
        /// </summary>
        protected internal void ShowImportGroupsDialog()
        {
            try
            {
                if (ImportGroupsDialogVm == null)
                    ImportGroupsDialogVm = new ImportGroupsDialogViewModel(GraphServiceClient, ConsentHandler, UserTenantId.ToString());
            }
            catch (Exception ex)
            {
                LogError(ex, "Error showing ImportGroupsDialog");
                SendError(GetTranslation(ex.Message));
            }
        }

        /// <summary>
        /// Adds the selected groups one at a time under the user's tenant. A failure reports that
        /// group's errors and moves on to the next. Example: with three selected and the second
        /// rejected, the user sees one error, the first and third are added, and the grid reloads.
        /// Always returns true.
        /// </summary>
        protected internal async Task<bool> HandleImportGroups(IEnumerable<ImportGroup> selectedGroups)
        {
            LogDebug("Start Groups HandleImportGroups");
            try
            {
                LogDebug($"Groups HandleImportGroups - {selectedGroups.Count()} selected groups");
                // Cleared before any group is added, so the dialog view model is gone even if the
                // import then throws.
                ImportGroupsDialogVm = null;

                SpinnerService.Show("Adding groups");

                // resolve scoped service into a local variable
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                    foreach (var wdData in selectedGroups)
                    {
                        LogDebug("Groups - Load " + wdData.GroupName);

                        var rc = await svcSecurity.AddGroupAsync(new SecurityGroup()
                        {
                            GroupExtId = wdData.ExtId,
                            Name = wdData.GroupName,
                            TenantId = UserTenantId
                        });

                        if (!rc.Succeeded)
                        {
                            LogError(null, "Error processing Add Group {0}", new[] { String.Join(Environment.NewLine, from p in rc.Errors select p.Description) });
                            SendError("Message_Error_General_Parameter", new[] { String.Join(Environment.NewLine, from p in rc.Errors select p.Description) });
                        }
                    }
                }

                // Reloads everything from the service instead of adding rows locally, so new
                // groups appear with the Ids and roles the store holds.
                await RefreshCollection();

                LogDebug("End Groups HandleImportGroups");
            }
            catch (Exception ex)
            {
                LogError(ex, "Error processing Update Group");
                SendError("Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Uses List.Contains, so the match is exact and case-sensitive. For example, "editor" does
        /// not match "Editor".
        /// </summary>
        protected bool GetChecked(List<string> items, string text)
        {
            return items.Contains(text);
        }

        internal void LogInformation(string messageTemplate, string Action, string Name)
        {
            string Type = "Groups";
            // Example: ("Update group Sales", "update", "Sales") writes "[Groups update Sales]
            // Update group Sales", with AdminType, Action and Name kept as structured properties.
            Log.Information("[{AdminType} {Action} {Name}] " + messageTemplate, Type, Action, Name);
        }

        /// <summary>
        /// Runs once: isDisposed is set only on the disposing path, after the base class has
        /// disposed first and the lists and services have been cleared and set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            LogInfo($"Dispose Groups");

            base.Dispose(disposing);
            if (disposing)
            {
                GridRef?.Dispose();
                GridRef = null;

                Departments?.Clear();
                Departments = null;

                Roles?.Clear();
                Roles = null;

                // Closes any open popup, such as a pending delete confirmation, before the service
                // reference is dropped.
                ModalService.Close();
                ModalService = null;

                SpinnerService?.Hide();
                SpinnerService = null;

                Groups?.Clear();
                Groups = null;

                isDisposed = true;
            }
        }
    }
}
