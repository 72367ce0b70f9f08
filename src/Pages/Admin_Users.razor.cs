/*
 * Drives an admin page for application users. After the first render it checks that the user's
 * claims allow the admin module, keeps the user's tenant id, and loads users through
 * RefreshCollection, which splits each user's roles into admin roles and department roles. A grid
 * edit sends the lock state and both role lists to SecurityService and then mirrors them in the
 * list. Users picked in the import dialog are added under the current tenant, and the list is
 * reloaded afterwards. Toggling ShowInactiveUsers also reloads, showing or hiding locked users.
 */
#region DefaultNamespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Telerik.Blazor.Components;
using Telerik.Blazor;
using Serilog;

using CECommon;
using CECommon.Structures;
using CyteNix;
using CyteNix.Data.Admin;
using CyteNix.Data.Admin.Dialogs;
using CyteNix.Services;
using Microsoft.Identity.Web;

#endregion

namespace CyteNix.Pages
{
    public class AdminUsersModel: CompBase<AdminRoles>
    {
        #region Injects

        [Inject]
        ModalService ModalService { get; set; }

        [Inject]
        SpinnerService SpinnerService { get; set; }

        [Inject]
        IServiceScopeFactory ScopeFactory { get; set; }

        /// <summary>
        /// Directory client; it is passed as is to the import dialog.
        /// </summary>
        [Inject]
        GraphServiceClient GraphServiceClient { get; set; }

        /// <summary>
        /// Handed to the import dialog view model together with GraphServiceClient.
        /// </summary>
        [Inject]
        MicrosoftIdentityConsentAndConditionalAccessHandler ConsentHandler { get; set; }

        /// <summary>
        /// Tenant id of the signed-in user, read from the claims during loading. Every imported
        /// user is created with it.
        /// </summary>
        Guid UserTenantId { get; set; }

        #endregion
        #region Cascading parameters

        [CascadingParameter]
        Task<AuthenticationState>? AuthenticationStateTask { get; set; }

        #endregion
        #region Fields

        protected TelerikGrid<UserDataViewModel>? GridRef;

        private bool showInactiveUsers = false;

        #endregion
        #region Public properties

        public List<string> Departments { get; set; }

        public List<string> Roles { get; set; }

        public bool ShowInactiveUsers
        {
            get => showInactiveUsers;
            // Each assignment starts a reload without awaiting it. RefreshCollection catches its
            // own errors and always re-renders.
            set
            {
                showInactiveUsers = value;
                _ = RefreshCollection();
            }
        }

        public List<UserDataViewModel>? Users { get; set; }

        /// <summary>
        /// Created on demand by ShowImportUsersDialog and set back to null when HandleImportUsers
        /// starts.
        /// </summary>
        public ImportUsersDialogViewModel? ImportUsersDialogVm { get; set; }

        #endregion
        #region Constructor

        public AdminUsersModel() : base()
        {
            // Sets the base class's ColumnFilters to four names, among them the two role-string
            // columns and TenantId.
            ColumnFilters = new List<string>() { "UserName", "UserRolesString", "DepartmentRolesString", "TenantId" };
        }

        #endregion
        #region Initialization

        /// <summary>
        /// In this method we load the app security
        /// </summary>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The outer try also covers the base call and the final StateHasChanged, which the
            // inner handler does not.
            try
            {
                await base.OnAfterRenderAsync(firstRender);

                if (!firstRender) { return; }
                LogDebug($"AdminUsers OnAfterRenderAsync");

                // Prepare app
                try
                {
                    SpinnerService.Show(GetTranslation("Message_Spinner_Users_Loading"), 500);

                    AuthenticationState? state = null;
                    ClaimsGroup claims = null;

                    // Load roles
                    using (var scope = ScopeFactory.CreateScope())
                    {
                        var svcServices = scope.ServiceProvider.GetService<ProjectManager>();

                        state = await AuthenticationStateTask;
                        claims = await svcServices.LoadClaims(state.User);
                        // A -1 grants every module. Otherwise the Admin module id must be present.
                        // A failed check goes to the inner catch with no users loaded.
                        if (!claims.AllowedModules.Contains(-1) && !claims.AllowedModules.Contains((int)Modules.Admin)) { throw new UnauthorizedAccessException(); }

                        // Kept for HandleImportUsers, which assigns it to each new user.
                        UserTenantId = claims.User.TenantId;
                    }
                    await RefreshCollection();

                    LogDebug($"End Users OnAfterRenderAsync");
                }
                catch (Exception Ex)
                {
                    LogError(Ex, $"AdminUsers initialization failed");
                    SendError("Message_Error_InitializingLocalUsers");
                }
                finally
                {
                    SpinnerService?.Hide();
                }

                // Update state
                StateHasChanged();
            }
            catch (Exception Ex)
            {
                LogError(Ex, $"AdminUsers initialization failed");
            }
        }

        private async Task<bool> RefreshCollection()
        {
            // Clears the current list before loading. If loading fails, Users stays empty (or
            // null), because the new list is never assigned.
            Users?.Clear();
            try
            {
                LogDebug($"Start Users RefreshCollection");

                using (var scope = ScopeFactory.CreateScope())
                {
                    var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();
                    var tempList = new List<UserDataViewModel>();

                    var tempUsers = await svcSecurity.GetAllUsersAsync(true);
                    var tempRoles = await svcSecurity.GetAllRolesAsync(false);

                    // Roles of type User become department names and roles of type Admin become
                    // admin role names, each sorted by name. Both lists are also used below to
                    // sort each user's roles.
                    Departments = svcSecurity.Roles.Where(p => p.RoleType == RoleTypes.User).Select(p => p.Name).OrderBy(p => p).ToList();
                    Roles = svcSecurity.Roles.Where(p => p.RoleType == RoleTypes.Admin).Select(p => p.Name).OrderBy(p => p).ToList();

                    foreach (var user in tempUsers)
                    {
                        // Locked users are left out unless ShowInactiveUsers is on.
                        if (user.IsLocked && !ShowInactiveUsers) { continue; }
                        var tempModel = new UserDataViewModel
                        {
                            UserName = user.UserName,
                            Email = user.Email,
                            IsLocked = user.IsLocked,
                            Id = user.Id,
                            TenantId = user.TenantId.ToString()
                        };
                        tempModel.UserRoles = new List<string>();
                        // A user's roles are split by name: those in Roles go to UserRoles and
                        // those in Departments go to DepartmentRoles, each list sorted. A role of
                        // any other type appears in neither list.
                        foreach (var role in user.UserRoles.Where(p => Roles.Contains(p.Role.Name)))
                        {
                            tempModel.UserRoles.Add(role.Role.Name);
                        }
                        tempModel.UserRoles.Sort();
                        tempModel.DepartmentRoles = new List<string>();
                        foreach (var role in user.UserRoles.Where(p => Departments.Contains(p.Role.Name)))
                        {
                            tempModel.DepartmentRoles.Add(role.Role.Name);
                        }
                        tempModel.DepartmentRoles.Sort();

                        tempList.Add(tempModel);
                    }

                    Users = tempList;
                }
                LogDebug($"End Users RefreshCollection");
            }
            catch (Exception Ex)
            {
                LogError(Ex, $"Error refresh collection users");
            }

            // Update state
            StateHasChanged();

            // Always returns true, even after an error that was only logged.
            return true;
        }

        #endregion
        #region List Handlers

        /// <summary>
        /// Only Id, IsLocked and the two role lists go to UpdateUserAsync. Email, TenantId and
        /// UserName are only copied into the list entry.
        /// </summary>
        protected async void UpdateHandler(GridCommandEventArgs args)
        {
            LogDebug($"Start Users UpdateHandler");

            try
            {
                LogDebug($"Users UpdateHandler");
                var Data = args.Item as UserDataViewModel;
                SpinnerService.Show(GetTranslation("Message_Spinner_User_Updating"), 500);

                using (var scope = ScopeFactory.CreateScope())
                {

                    var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();
                    var result = await svcSecurity.UpdateUserAsync(Data.Id, Data.IsLocked, Data.UserRoles, Data.DepartmentRoles);
                    LogInformation("Update user " + Data.UserName, "update", Data.UserName);

                    if (result.Succeeded)
                    {
                        // Uptaded viewmodel in collection
                        var temp = Users.FirstOrDefault(c => (c.Id == Data.Id));
                        if (temp != null)
                        {
                            temp.Email = Data.Email;
                            temp.TenantId = Data.TenantId;
                            temp.UserName = Data.UserName;
                            temp.IsLocked = Data.IsLocked;
                            // The edited role lists are assigned by reference, so the list entry
                            // and args.Item share the same list instances.
                            temp.UserRoles = Data.UserRoles;
                            temp.DepartmentRoles = Data.DepartmentRoles;
                        }

                        SendMessage("Message_User_Updated", new string[] { Data.UserName });
                    }
                    else
                    {
                        // The same joined error descriptions go both to the log and to the user.
                        LogError(null, "Error processing Update User {0}", new string[] { string.Join(Environment.NewLine, result.Errors.Select(p => p.Description)) });
                        SendError("Message_Error_General_Parameter", new string[] { string.Join(Environment.NewLine, result.Errors.Select(p => p.Description)) });
                    }

                    // Update state
                    StateHasChanged();
                    LogDebug($"End Users UpdateHandler");
                }
            }
            catch (Exception Ex)
            {
                LogError(Ex, "Error processing Update User");
                SendError("Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }
        }

        #endregion
        #region Create Object methods

        protected internal void ShowImportUsersDialog()
        {
            try
            {
                // The view model is created only when none exists, so a second call keeps the
                // current one.
                if (ImportUsersDialogVm == null)
                {
                    ImportUsersDialogVm = new ImportUsersDialogViewModel(GraphServiceClient, ConsentHandler);
                }
            }
            catch (Exception Ex)
            {
                LogError(Ex, "Error showing ImportUsersDialog");
                // The exception message itself is passed to SendError.
                SendError(Ex.Message);
            }
        }

        protected internal async Task<bool> HandleImportUsers(IEnumerable<ImportUser> selectedUsers)
        {
            LogDebug($"Start Users HandleImportUsers");
            try
            {
                LogDebug($"Users HandleImportUsers - {selectedUsers.Count()} selected users");
                // Cleared before any user is added, so the dialog's view model is dropped even if
                // adding fails.
                ImportUsersDialogVm = null;
                SpinnerService.Show("Adding users", 500);
                using var scope = ScopeFactory.CreateScope();
                var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                foreach (var user in selectedUsers)
                {
                    LogDebug($"Users - Load {user.UserName}");
                    // Each selected user is added with the signed-in user's tenant. A failed add
                    // is reported, and the loop continues with the next user.
                    var result = await svcSecurity.AddUserAsync(new SecurityUser()
                    {
                        UserExtId = user.ExtId,
                        Email = user.Email,
                        UserName = user.UserName,
                        TenantId = this.UserTenantId
                    });
                    if (!result.Succeeded)
                    {
                        LogError(null, "Error processing Add User {0}", new string[] { string.Join(Environment.NewLine, result.Errors.Select(p => p.Description)) });
                        SendError("Message_Error_General_Parameter", new string[] { string.Join(Environment.NewLine, result.Errors.Select(p => p.Description)) });
                    }
                }

                // Reloads once after all adds, so the successful imports appear even when some
                // adds failed.
                await RefreshCollection();

                LogDebug($"End Users HandleImportUsers");
            }
            catch (Exception Ex)
            {
                LogError(Ex, "Error processing Update User");
                SendError("Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }

            // Always returns true, whether or not the adds succeeded.
            return true;
        }

        #endregion
        #region Internal methods

        /// <summary>
        /// True when text is in items. List.Contains uses default string equality, so the match is
        /// exact and case-sensitive.
        /// </summary>
        protected bool GetChecked(List<string>? items, string text)
        {
            return items.Contains(text);
        }

        /// <summary>
        /// Same template scheme as on the services page: the literal placeholders {AdminType},
        /// {Action} and {Name} are bound to "Users", Action and Name.
        /// </summary>
        internal void LogInformation(string messageTemplate, string Action, string Name)
        {
            string Type = "Users";
            Serilog.Log.Information($"[{{AdminType}} {{Action}} {{Name}}] " + messageTemplate, Type, Action, Name);
        }

        #endregion
        #region IDisposable Support

        protected override void Dispose(bool disposing)
        {
            // The isDisposed guard makes repeat calls do nothing. The flag is set only when
            // disposing is true.
            if (isDisposed) { return; }
            LogInfo("Dispose Users");

            // Call parent
            base.Dispose(disposing);

            if (disposing)
            {
                // Free grid resources
                GridRef?.Dispose();
                GridRef = null;

                // Free memory
                Departments?.Clear();
                Departments = null;

                // Free memory
                Roles?.Clear();
                Roles = null;

                // Stop service
                ModalService.Close();
                ModalService = null;

                // Dispose values
                SpinnerService?.Hide();
                SpinnerService = null;

                GraphServiceClient = null;
                ConsentHandler = null;

                Users?.Clear();
                Users = null;

                isDisposed = true;
            }
        }

        #endregion
    }
}
