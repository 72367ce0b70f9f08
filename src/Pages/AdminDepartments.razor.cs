/*
 * Backs a Blazor admin page that lists department roles in a Telerik grid and lets the user
 * create, edit and delete them. On first render it checks the user's module claims, loads
 * projects, accounts and roles through scoped services, and turns each department role's
 * semicolon-separated project_id and account_id claim values into lists of names. The grid
 * handlers go the other way: they map the chosen names back to ids through the cached Projects and
 * Accounts lists, call SecurityService, and then patch the in-memory Roles list so the grid shows
 * the change without a reload. Each operation shows a spinner and hides it again in a finally
 * block.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data;
using CyteNix.Data.Admin;
using CyteNix.Services;
using System.Security.Claims;
using Telerik.Blazor.Components;
using ProjectComponent = CyteNix.Services.ProjectComponent;

namespace CyteNix.Pages
{
    /// <summary>
    /// Code-behind for the departments page; ColumnFilters, the logging helpers, SendMessage,
    /// SendError, GetTranslation and isDisposed are not declared here and come from CompBase.
    /// </summary>
    public class AdminDepartmentsModel : CompBase<AdminRoles>
    {
        #region Properties / Fields        

        /// <summary>
        /// Each load or handler creates its own scope from this factory, so the ProjectManager and
        /// SecurityService it resolves live only for that one operation and are disposed by the
        /// using declaration when the method ends.
        /// </summary>
        [Inject]
        IServiceScopeFactory ScopeFactory { get; set; }

        [Inject]
        ModalService ModalService { get; set; }

        [Inject]
        SpinnerService SpinnerService { get; set; }

        [CascadingParameter]
        Task<AuthenticationState> AuthenticationStateTask { get; set; }

        /// <summary>
        /// Grid component reference used by AddNewRole to switch the grid into insert mode; Dispose
        /// disposes it and sets it to null.
        /// </summary>
        protected TelerikGrid<RoleViewModel> GridRef;


        /// <summary>
        /// Full project and account lists cached on first render; the handlers resolve selected
        /// names to ids against them with First, which throws when no entry has that name, and that
        /// throw lands in the handler's catch.
        /// </summary>
        private List<ProjectComponent> Projects;
        private List<ProjectComponent> Accounts;

        /// <summary>
        /// Name-only copies of the same data; the page works with names throughout and turns them
        /// into ids only when saving.
        /// </summary>
        protected List<string> AllProjects { get; set; }
        protected List<string> AllAccounts { get; set; }

        /// <summary>
        /// Null until the first render loads it, and it stays null if that load fails before
        /// reaching the assignment below.
        /// </summary>
        public List<RoleViewModel> Roles { get; set; }

        #endregion


        #region Constructors
        public AdminDepartmentsModel() : base()
        {
            ColumnFilters = new List<string> { "ProjectsString", "AccountsString" };
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Loading runs once; later renders, including the ones StateHasChanged triggers below,
            // stop here after the base call.
            if (firstRender is false) return;

            LogDebug("Start Department OnAfterRenderAsync");

            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Departments_Loading"), 500);

                ClaimsPrincipal User = (await AuthenticationStateTask).User;

                using var serviceScope = ScopeFactory.CreateScope();
                ProjectManager svcProjects = serviceScope.ServiceProvider.GetService<ProjectManager>();
                SecurityService svcSecurity = serviceScope.ServiceProvider.GetService<SecurityService>();

                ClaimsGroup claims = await svcProjects.LoadClaims(User);

                // All modules, the administration module or the user-editing module grants access.
                // Without both, the throw falls into the catch below, which logs it, shows the
                // initialization error and leaves Roles null.
                if (!claims.AllowedModules.Contains(-1) && !claims.AllowedModules.Contains((int)AllowedModules.administration) &&
                    !claims.AllowedModules.Contains((int)AllowedModules.admin_users_editing))
                {
                    throw new UnauthorizedAccessException();
                }


                List<RoleViewModel> temp = new List<RoleViewModel>();

                // Load all system projects
                await svcProjects.GetAllProjectsAsync(true);

                // Read only after GetAllProjectsAsync has filled the service; these references are
                // kept after the scope is disposed because the handlers need them.
                Projects = svcProjects.Projects;
                Accounts = svcProjects.Accounts;

                // Create the lists to store the Projects and Accounts names
                AllProjects = svcProjects.Projects.Select(p => p.Name).ToList();
                AllAccounts = svcProjects.Accounts.Select(p => p.Name).ToList();

                // Set to an empty list first, so if loading roles throws, the grid gets an empty
                // list instead of null.
                Roles = new List<RoleViewModel>();

                await svcSecurity.GetAllRolesAsync(true);
                // Only roles of the department type are shown; other role types from the same
                // service are ignored.
                var roles = svcSecurity.Roles.Where(p => p.RoleType == RoleTypes.department).ToList();

                foreach (var role in roles)
                {
                    RoleViewModel r1 = new RoleViewModel
                    {
                        Name = role.Name,
                        Id = role.Id,
                    };

                    // Claim types other than account_id and project_id parse but match no case, so
                    // they add nothing.
                    foreach (var claim in role.Claims)
                    {
                        IEnumerable<int> value = null;
                        try
                        {
                            // A value like "3;7;" yields 3 and 7, with the trailing empty entry
                            // dropped. Select is lazy, so int.Parse runs inside the foreach in the
                            // switch; a bad entry throws there, after earlier ids of that claim
                            // were already added, and the empty catch then skips only the rest of
                            // that claim.
                            value = claim.ClaimValue.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p));
                            ClaimGroups claimGroup = (ClaimGroups)Enum.Parse(typeof(ClaimGroups), claim.ClaimType);

                            switch (claimGroup)
                            {
                                case ClaimGroups.account_id:
                                    foreach (var i in value)
                                    {
                                        // Ids with no matching account are dropped silently, so a
                                        // deleted account just disappears from the role's list.
                                        var account = svcProjects.Accounts.FirstOrDefault(p => p.Id == i);
                                        if (account != null)
                                        {
                                            r1.Accounts.Add(account.Name);
                                        }
                                    }
                                    break;
                                case ClaimGroups.project_id:
                                    foreach (var i in value)
                                    {
                                        var project = svcProjects.Projects.FirstOrDefault(p => p.Id == i);
                                        if (project != null)
                                        {
                                            r1.Projects.Add(project.Name);
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception) { }
                    }
                    // Every department role is added, even one with no claims or with every claim
                    // skipped.
                    temp.Add(r1);
                }

                Roles = temp;
                // Needed because state set in OnAfterRenderAsync does not trigger a re-render by
                // itself.
                StateHasChanged();

                LogDebug("End Department OnAfterRenderAsync");
            }
            catch (Exception ex)
            {
                LogError(ex, $"UserManagementDepartments initialization failed");
                SendError($"Message_Error_Role_Initializing");
            }
            finally
            {
                // Null-conditional because Dispose sets SpinnerService to null, and the page can
                // be disposed while this is still awaiting.
                SpinnerService?.Hide();
            }
        }
        #endregion

        #region Grid Event Handlers
        // Updates an existing department record in the database
        protected async Task UpdateHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Department UpdateHandler");

            try
            {
                RoleViewModel item = args.Item as RoleViewModel;

                SpinnerService.Show(GetTranslation("Message_Spinner_Department_Updating"), 500);

                using var serviceScope = ScopeFactory.CreateScope();
                SecurityService svcSecurity = serviceScope.ServiceProvider.GetService<SecurityService>();
                // For example, Projects "Alpha" (id 4) and "Beta" (id 9) become "4;9"; an empty
                // selection becomes an empty string, which splits back to no ids on the next load.
                string projects = string.Join<int>(';', item.Projects.Select(p => Projects.First(q => q.Name == p).Id));
                string accounts = string.Join<int>(';', item.Accounts.Select(p => Accounts.First(q => q.Name == p).Id));

                UpdateResult result1 = await svcSecurity.UpdateDepartmentAsync(item.Id, item.Name, projects, accounts);
                LogInformation($"Update department {item.Name}", "update", item.Name);

                if (result1.Succeeded)
                {
                    // The matching row in Roles is found by Id rather than by reference, then its
                    // values are replaced; the Projects and Accounts lists are assigned, not
                    // copied, so the row shares them with item.
                    var role = Roles.FirstOrDefault(c => c.Id == item.Id);
                    if (role != null)
                    {
                        role.Name = item.Name;
                        role.Projects = item.Projects;
                        role.Accounts = item.Accounts;
                    }
                    SendMessage("Message_Department_Updated", item.Name);
                }
                else
                {
                    // On failure Roles is left untouched, so the grid keeps showing the values
                    // saved before.
                    LogError(null, "Error processing Update Department {0}", string.Join(Environment.NewLine, result1.Errors.Select(p => p.Description)));
                    SendError("Message_Error_Department_Updating", item.Name);
                }

                LogDebug("End Department UpdateHandler");
            }
            catch (Exception ex)
            {
                LogError(ex, $"Error processing Update Department");
                SendError($"Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }
            // Runs after the finally, so the page re-renders whether the update succeeded, failed
            // or threw.
            StateHasChanged();
        }

        /// <summary>
        /// Returns as soon as the confirmation popup is shown; the deletion itself runs in the
        /// async callback handed to ShowPopupConfirm.
        /// </summary>
        protected void DeleteHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Department DeleteHandler");

            var item = args.Item as RoleViewModel;

            ModalService.ShowPopupConfirm(GetTranslation("Message_Department_Delete_Title"),
                                                   string.Format(GetTranslation("Message_Department_Delete_Confirm"), item.Name),
                                                   async () =>
                                                   {
                                                       try
                                                       {
                                                           SpinnerService.Show(GetTranslation("Message_Spinner_Department_Deleting"), 500);

                                                           using var serviceScope = ScopeFactory.CreateScope();
                                                           SecurityService svcSecurity = serviceScope.ServiceProvider.GetService<SecurityService>();

                                                           UpdateResult result1 = await svcSecurity.DeleteRoleAsync(item.Id);
                                                           LogInformation($"Delete department {item.Name}", "delete", item.Name);
                                                           if (result1.Succeeded)
                                                           {
                                                               Roles.Remove(item);
                                                               SendMessage("Message_Department_Deleted", item.Name);
                                                           }
                                                           else
                                                           {
                                                               LogError(null, "Error processing Delete Department {0}", string.Join(Environment.NewLine, result1.Errors.Select(p => p.Description)));
                                                               SendError($"Message_Error_General_Parameter", string.Join(Environment.NewLine, result1.Errors.Select(p => p.Description)));
                                                           }
                                                           // A new list instance is assigned after both success
                                                           // and failure, so the grid sees a changed reference
                                                           // and rebinds.
                                                           Roles = new List<RoleViewModel>(Roles);
                                                           LogDebug("End Department DeleteHandler");
                                                       }
                                                       catch (Exception ex)
                                                       {
                                                           LogError(ex, $"Error processing Delete Department");
                                                           SendError($"Message_Error_General");
                                                       }
                                                       finally
                                                       {
                                                           SpinnerService?.Hide();
                                                       }
                                                       // The callback is invoked by ModalService, not by a
                                                       // grid event, so the page re-renders only because of
                                                       // this call.
                                                       StateHasChanged();
                                                   }, true, false, false);


        }

        // Creates a department from the row completed in the grid and inserts it into the database
        protected async void CreateHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Department CreateHandler");

            try
            {
                RoleViewModel item = args.Item as RoleViewModel;
                SpinnerService.Show(GetTranslation("Message_Spinner_Department_Creating"), 500);

                using var serviceScope = ScopeFactory.CreateScope();
                SecurityService svcSecurity = serviceScope.ServiceProvider.GetService<SecurityService>();

                // NormalizedName is upper-cased and then trimmed while Name is kept as typed, so "
                // Sales " is stored with Name " Sales " and NormalizedName "SALES". Both claims
                // are always written, with an empty value when nothing is selected.
                SecurityRole role = new SecurityRole
                {
                    Name = item.Name,
                    NormalizedName = item.Name.ToUpper().Trim(),
                    RoleType = RoleTypes.department,
                    Claims = new List<SecurityRoleClaim>
                        {
                            new SecurityRoleClaim(ClaimGroups.project_id.ToString(), string.Join<int>(';', item.Projects.Select(p => Projects.First(q => q.Name == p).Id))),
                            new SecurityRoleClaim(ClaimGroups.account_id.ToString(), string.Join<int>(';', item.Accounts.Select(p => Accounts.First(q => q.Name == p).Id)))
                        }
                };



                // Logged before the create call, so the entry appears even when creation fails or
                // throws.
                LogInformation($"Create department {item.Name}", "create", item.Name);
                UpdateResult result1 = await svcSecurity.CreateRoleAsync(role);
                if (result1.Succeeded)
                {
                    // The new id is read from the role object passed to CreateRoleAsync, so item
                    // has an id only after a successful create.
                    item.Id = role.Id;
                }
                else
                {
                    LogError(null, "Error processing Create Deparment {0}", string.Join(Environment.NewLine, result1.Errors.Select(p => p.Description)));
                    SendError($"Message_Error_General_Parameter", string.Join(Environment.NewLine, result1.Errors.Select(p => p.Description)));
                }

                if (result1.Succeeded)
                {
                    // Inserted at index 0 so the new department shows at the top of the grid.
                    Roles.Insert(0, item);
                    SendMessage("Message_Department_Added", item.Name);
                }

                // New list instance so the grid rebinds, as in the delete callback.
                Roles = new List<RoleViewModel>(Roles);

                LogDebug("End Department CreateHandler");

            }
            catch (Exception ex)
            {
                LogError(ex, $"Error processing Create Department");
                SendError($"Message_Error_Role_Create");
            }
            finally
            {
                SpinnerService?.Hide();
            }
            // Runs after the finally on every path, including a caught exception.
            StateHasChanged();
        }

        #endregion

        #region NEW ROW
        /// <summary>
        /// Clears any edit in progress before inserting an empty RoleViewModel, so the grid never
        /// holds an edited row and an inserted row at the same time.
        /// </summary>
        protected async Task AddNewRole()
        {
            GridState<RoleViewModel> gridState = GridRef.GetState();

            gridState.EditItem = null;
            gridState.OriginalEditItem = null;
            gridState.InsertedItem = new RoleViewModel();

            await GridRef.SetStateAsync(gridState);
        }
        #endregion

        #region COMMON
        /// <summary>
        /// Exact, case-sensitive name match against the given list.
        /// </summary>
        protected bool GetChecked(List<string> items, string text)
        {
            return items.Contains(text);
        }
        /// <summary>
        /// Structured Serilog entry with a fixed AdminType; the caller's message is appended after
        /// the bracketed prefix, so an update of Sales logs "[Departments update Sales] Update
        /// department Sales".
        /// </summary>
        internal void LogInformation(string messageTemplate, string Action, string Name)
        {
            string type = "Departments";
            Serilog.Log.Information("[{AdminType} {Action} {Name}] " + messageTemplate, type, Action, Name);
        }
        #endregion

        #region DISPOSE
        protected override void Dispose(bool disposing)
        {
            // isDisposed is set only in the disposing branch, so only a disposing call makes later
            // calls return here.
            if (isDisposed) return;

            LogInfo("Dispose Departments");

            base.Dispose(disposing);

            if (disposing)
            {
                GridRef?.Dispose();
                GridRef = null;
                AllProjects?.Clear();
                AllProjects = null;
                AllAccounts?.Clear();
                AllAccounts = null;

                // Services are closed and then set to null, which is why every handler calls
                // SpinnerService with a null-conditional in its finally.
                ModalService?.Close();
                ModalService = null;

                SpinnerService?.Hide();
                SpinnerService = null;

                Roles?.Clear();
                Roles = null;

                isDisposed = true;
            }
        }
        #endregion
    }
}
