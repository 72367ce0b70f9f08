/*
 * Code-behind for an admin page that lists security roles in a Telerik grid and lets the user
 * create, edit and delete them. On first render it checks that the user's claims allow either all
 * modules or the auth-admin module. It then builds the option lists from the Modules and
 * ClaimTypesGeneral enums and from project profiles and workflows. Each security-type role's
 * semicolon-separated claim values are turned into name lists on RoleViewModel. The grid handlers
 * go the other way, mapping names back to ids through the Profiles and Workflows lists cached at
 * load, so loading must finish before any edit. Each operation resolves its services from its own
 * scope and hides the spinner in a finally block.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data.Admin;
using CyteNix.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using GridState = Telerik.Blazor.Components.GridState<CyteNix.Data.Admin.RoleViewModel>;

namespace CyteNix.Pages;

public class AdminRolesModel : CompBase<AdminRoles>
{
    /// <summary>
    /// Grid reference that AddNewRole reads and replaces the state of; it must be set before
    /// AddNewRole runs, and Dispose releases it.
    /// </summary>
    protected TelerikGrid<RoleViewModel>? GridRef;
    /// <summary>
    /// Full workflow components cached at load; the create and update handlers look up each
    /// selected name here with First, so a name with no match throws inside the handler's try.
    /// </summary>
    private List<ProjectComponent>? Workflows;
    /// <summary>
    /// Full profile components cached at load, used the same way as Workflows to turn selected
    /// names back into ids.
    /// </summary>
    private List<ProjectComponent>? Profiles;

    [Inject]
    private IServiceScopeFactory ScopeFactory { get; set; } = null!;

    [Inject]
    private ModalService ModalService { get; set; } = null!;

    [Inject]
    private SpinnerService SpinnerService { get; set; } = null!;

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = null!;

    protected List<string>? AllModules { get; set; }

    protected List<string>? AllProfiles { get; set; }

    protected List<string>? AllWorkflows { get; set; }

    protected List<string>? AllOther { get; set; }

    public List<RoleViewModel>? Roles { get; set; }

    public AdminRolesModel()
    {
        ColumnFilters = ["Name", "WorkflowsString", "ProfilesString", "OtherActionsString", "ModulesString"];
    }

    /// <summary>
    /// Loads all page data once; later renders only run the base logic and return early.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Only execute the first time to load the data
        if (!firstRender)
        {
            return;
        }

        LogDebug("Start Roles OnAfterRenderAsync");
        try
        {
            SpinnerService.Show(GetTranslation("Message_Spinner_Roles_Loading"), 500);

            //---------------------
            //  SECURITY
            //---------------------
            var user = (await AuthenticationStateTask).User;
            // The scope stays open for all the loading below and is disposed before
            // StateHasChanged.
            using (var scope = ScopeFactory.CreateScope())
            {
                var svcProjects = scope.ServiceProvider.GetService<ProjectManager>()!;

                var claimsGroup = await svcProjects.LoadClaims(user);
                // Access needs AllModules or AuthAdmin in the allowed modules; otherwise the
                // exception goes to the outer catch, and Roles keeps whatever value it had before,
                // null on first load.
                if (!claimsGroup.AllowedModules.Contains((int)Modules.AllModules) && !claimsGroup.AllowedModules.Contains((int)Modules.AuthAdmin))
                {
                    throw new UnauthorizedAccessException();
                }

                // prepare the data to be displayed in the grid
                var temp = new List<RoleViewModel>();

                // load all modules
                var eVals = Enum.GetValues(typeof(Modules));
                var modules = new List<string>();
                // Every Modules value becomes an option; AllModules is shown as the "[ALL
                // MODULES]" label, which ConvertModule later turns back into -1.
                foreach (var enumVal in eVals)
                {
                    if ((int)(Modules)enumVal == (int)Modules.AllModules)
                    {
                        modules.Add("[ALL MODULES]");
                        continue;
                    }
                    modules.Add(enumVal.ToString()!);
                }

                // load all other types
                var oVals = Enum.GetValues(typeof(ClaimTypesGeneral));
                var otherActions = new List<string>();
                foreach (var enumVal in oVals)
                {
                    var value = (ClaimTypesGeneral)enumVal;
                    if ((int)value == (int)ClaimTypesGeneral.AllActions)
                    {
                        otherActions.Add("[ALL ACTIONS]");
                        continue;
                    }
                    // Names starting with "Dr" are left out of the option list only; existing
                    // roles that hold such values still display them through the OtherActions case
                    // below.
                    if (enumVal.ToString()!.StartsWith("Dr"))
                    {
                        continue;
                    }
                    otherActions.Add(enumVal.ToString()!);
                }

                //---------------------
                //  PROJECTS
                //---------------------

                await svcProjects.GetAllProjectsAsync(true);
                Profiles = svcProjects.Profiles;
                Workflows = svcProjects.Workflows;
                AllModules = modules;
                AllOther = otherActions;
                AllProfiles = [.. svcProjects.Profiles.Select(p => p.Name)];
                AllWorkflows = [.. svcProjects.Workflows.Select(p => p.Name)];

                // convert to view models

                Roles = [];
                var svcSecurity = scope.ServiceProvider.GetService<SecurityService>()!;
                await svcSecurity.GetAllRolesAsync(true);

                // we only want Role Type security roles as these are the ones that
                // are used to assign permissions
                var roles = svcSecurity.Roles.Where(p => p.RoleType == RoleTypes.Security).ToList();
                var allRoles = new List<RoleViewModel>();
                foreach (var item in roles)
                {
                    var vm = new RoleViewModel()
                    {
                        Name = item.Name,
                        Id = item.Id
                    };

                    foreach (var claim in item.Claims)
                    {
                        try
                        {
                            // Select is lazy, so int.Parse runs while the switch iterates. A value
                            // such as "3;x;7" adds the entry for 3 before failing on "x", and the
                            // catch then skips the rest of that claim only. An unknown ClaimType
                            // name throws at Enum.Parse, so that whole claim is skipped.
                            var values = claim.ClaimValue.Split(";", StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p));
                            var claimValue = (ClaimGroups)Enum.Parse(typeof(ClaimGroups), claim.ClaimType);
                            switch (claimValue)
                            {
                                case ClaimGroups.Modules:
                                    foreach (var val in values)
                                    {
                                        if ((int)val == (int)Modules.AllModules)
                                        {
                                            vm.Modules.Add("[ALL MODULES]");
                                            continue;
                                        }
                                        // Casting an int that matches no Modules name still works,
                                        // and ToString then yields the number as text.
                                        vm.Modules.Add(((Modules)val).ToString());
                                    }
                                    break;
                                case ClaimGroups.Profiles:
                                    foreach (var val in values)
                                    {
                                        // Ids that match no loaded profile are dropped without
                                        // notice, and the same holds for workflows below.
                                        var code = svcProjects.Profiles.FirstOrDefault(p => p.Id == val);
                                        if (code != null)
                                        {
                                            vm.Profiles.Add(code.Name);
                                        }
                                    }
                                    break;
                                case ClaimGroups.Workflows:
                                    foreach (var val in values)
                                    {
                                        var code = svcProjects.Workflows.FirstOrDefault(p => p.Id == val);
                                        if (code != null)
                                        {
                                            vm.Workflows.Add(code.Name);
                                        }
                                    }
                                    break;
                                case ClaimGroups.OtherActions:
                                    foreach (var val in values)
                                    {
                                        var role = (ClaimTypesGeneral)val;
                                        if ((int)role == (int)ClaimTypesGeneral.AllActions)
                                        {
                                            vm.OtherActions.Add("[ALL ACTIONS]");
                                            continue;
                                        }
                                        // Values with no ClaimTypesGeneral name show as their
                                        // number, just as in the Modules case.
                                        vm.OtherActions.Add(((ClaimTypesGeneral)val).ToString());
                                    }
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // ignored, bad claim value
                        }
                    }
                    temp.Add(vm);
                }

                // assign the roles
                Roles = temp;
            }
            StateHasChanged();
            LogDebug("End Roles OnAfterRenderAsync");
        }
        catch (Exception e)
        {
            LogError(e, "UserManagementFunctRoles initialization failed");
            SendError("Message_Error_Role_Initializing");
        }
        finally
        {
            // The null-conditional guards against Dispose having already set the service to null.
            SpinnerService?.Hide();
        }
    }

    /// <summary>
    /// Sends the edited role to the security service. Profile and workflow names are joined as
    /// ";"-separated ids; for example, names A and B with ids 4 and 9 give "4;9". Modules and other
    /// actions are passed as name lists.
    /// </summary>
    protected async Task UpdateHandler(GridCommandEventArgs args)
    {
        LogDebug("Start Roles UpdateHandler");
        try
        {
            // update the grid
            var data = args.Item as RoleViewModel;

            SpinnerService.Show(GetTranslation("Message_Spinner_Role_Updating"), 500);

            using var scope = ScopeFactory.CreateScope();
            var svcSecurity = scope.ServiceProvider.GetService<SecurityService>()!;
            var id = string.Join(";", data!.Profiles.Select((p) => Profiles!.First(q => q.Name == p).Id));
            var wid = string.Join(";", data!.Workflows.Select((p) => Workflows!.First(q => q.Name == p).Id));

            var result = await svcSecurity.UpdateRoleAsync(data.Id, data.Name, id, wid, data.Modules, data.OtherActions);
            LogInformation($"Update role {data.Name}", "update", data.Name);

            if (result.Succeeded)
            {
                // update the current record in the grid as the variables
                // don't auto update
                var item = Roles!.FirstOrDefault(c => c.Id == data.Id);
                if (item != null)
                {
                    item.Modules = data.Modules;
                    item.Name = data.Name;
                    item.Profiles = data.Profiles;
                    item.OtherActions = data.OtherActions;
                    item.Workflows = data.Workflows;
                }
                SendMessage("Message_Role_Updated", [data.Name]);
            }
            else
            {
                LogError(null, "Error processing Update Role {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
                SendError($"Error Updating Role {data.Name}");
            }

            LogDebug("End Roles UpdateHandler");
        }
        catch (Exception e)
        {
            LogError(e, "Error processing Update Role");
            SendError("Message_Error_General");
        }
        finally
        {
            SpinnerService?.Hide();
        }
        // Runs after the finally on every path, including failure.
        StateHasChanged();
    }

    /// <summary>
    /// Nothing is deleted until the user confirms; the deletion, list change and re-render all run
    /// inside the confirm callback.
    /// </summary>
    protected void DeleteHandler(GridCommandEventArgs args)
    {
        LogDebug("Start Roles DeleteHandler");
        var data = args.Item as RoleViewModel;
        ModalService.ShowPopupConfirm(GetTranslation("Message_Role_Delete_Title"), string.Format(GetTranslation("Message_Role_Delete_Confirm"), data!.Name), action: async () =>
        {
            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Role_Deleting"), 500);
                using var scope = ScopeFactory.CreateScope();
                var svcSecurity = scope.ServiceProvider.GetService<SecurityService>()!;
                var result = await svcSecurity.DeleteRoleAsync(data.Id);
                LogInformation($"Delete role {data.Name}", "update", data.Name);

                if (result.Succeeded)
                {
                    Roles!.Remove(data);
                    SendMessage("Message_Role_Deleted", [data.Name]);
                }
                else
                {
                    LogError(null, "Error processing Delete Role {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
                    // note - foreign key constraint violation will not allow this to be done
                    SendError("Message_Error_General_Parameter", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
                }

                // refresh the grid
                Roles = [.. Roles!];
                LogDebug("End Roles DeleteHandler");
            }
            catch (Exception e)
            {
                LogError(e, "Error processing Delete Role");
                SendError("Message_Error_General");
            }
            finally
            {
                SpinnerService?.Hide();
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// Builds a SecurityRole with one claim per ClaimGroups group, each value a ";"-joined list of
    /// ints, creates it, and then adds the view model to the top of Roles.
    /// </summary>
    protected async void CreateHandler(GridCommandEventArgs args)
    {
        LogDebug("Start Roles CreateHandler");
        try
        {
            var data = args.Item as RoleViewModel;

            SpinnerService.Show(GetTranslation("Message_Spinner_Role_Creating"), 500);

            // "[ALL ACTIONS]" becomes -1 and any other name becomes its ClaimTypesGeneral value,
            // with ";" written only between entries. For example, "[ALL ACTIONS]" followed by a
            // name of value 5 gives "-1;5", and an empty selection gives "". An unknown name
            // throws to the catch below.
            string otherActions = "";
            foreach (var other in data!.OtherActions)
            {
                if (other == "[ALL ACTIONS]")
                {
                    otherActions += (string.IsNullOrEmpty(otherActions) ? "" : ";") + -1;
                }
                else
                {
                    otherActions += (string.IsNullOrEmpty(otherActions) ? "" : ";") + (int)Enum.Parse(typeof(ClaimTypesGeneral), other);
                }
            }

            // we need to create the role
            LogInformation($"Create role {data.Name}", "update", data.Name);
            var role = new SecurityRole()
            {
                Name = data.Name!,
                NormalizedName = data.Name!.ToUpper().Trim(),
                RoleType = RoleTypes.Security,
                Claims =
                [
                    // modules
                    new SecurityRoleClaim(ClaimGroups.Modules.ToString(), string.Join(";", data!.Modules.Select(p => ConvertModule(p)))),
                    // profiles
                    new SecurityRoleClaim(ClaimGroups.Profiles.ToString(), string.Join(";", data!.Profiles.Select((p) => Profiles!.First(q => q.Name == p).Id))),
                    // workflows
                    new SecurityRoleClaim(ClaimGroups.Workflows.ToString(), string.Join(";", data!.Workflows.Select((p) => Workflows!.First(q => q.Name == p).Id))),
                    // other actions
                    new SecurityRoleClaim(ClaimGroups.OtherActions.ToString(), otherActions),
                ]
            };

            using var scope = ScopeFactory.CreateScope();
            var svcSecurity = scope.ServiceProvider.GetService<SecurityService>()!;

            var result = await svcSecurity.CreateRoleAsync(role);
            bool error = false;
            if (result.Succeeded)
            {
                // update the ID so it can be used if edited
                data.Id = role.Id;
            }
            else
            {
                LogError(null, "Error processing Create Role {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);
                SendError("Message_Error_Role_Create");
                error = true;
            }

            if (!error)
            {
                // Index 0 puts the new role at the top; a failed create never reaches the list.
                Roles!.Insert(0, data);
                SendMessage("Message_Role_Added", [data.Name]);
            }

            // hook the record back to the grid
            Roles = [.. Roles!];
            LogDebug("End Roles CreateHandler");
        }
        catch (Exception e)
        {
            LogError(e, "Error processing Create Role");
            SendError("Message_Error_Role_Create");
        }
        finally
        {
            SpinnerService?.Hide();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Reverses the module labels built at load: "[ALL MODULES]" gives -1 and any other text is
    /// parsed as a Modules name. An unknown name throws while CreateHandler's string.Join
    /// enumerates, and CreateHandler's catch handles it.
    /// </summary>
    private int ConvertModule(string module)
    {
        if (module.Equals("[ALL MODULES]"))
        {
            return -1;
        }
        return (int)Enum.Parse(typeof(Modules), module);
    }

    /// <summary>
    /// Puts the grid into insert mode with an empty RoleViewModel, clearing any edit in progress so
    /// only one row is being edited.
    /// </summary>
    protected async Task AddNewRole()
    {
        // create new object and set inside the state
        var state = GridRef!.GetState();

        // Ensure only one edited item is present.
        state.EditItem = null;
        state.OriginalEditItem = null;
        state.InsertedItem = new RoleViewModel();

        await GridRef.SetStateAsync(state);
    }

    /// <summary>
    /// Uses List&lt;string&gt;.Contains, so the match is exact and case-sensitive.
    /// </summary>
    protected bool GetChecked(List<string> items, string text)
    {
        return items.Contains(text);
    }

    // Overload for new logger - with "[{AdminType} {Action} {Name}] "
    internal void LogInformation(string messageTemplate, string Action, string Name)
    {
        string adminType = "Roles";
        Log.Information("[{AdminType} {Action} {Name}] " + messageTemplate, adminType, Action, Name);
    }

    /// <summary>
    /// Repeated calls return at once after the first disposing call, because isDisposed is set only
    /// on that path. Calls with disposing false run only the base dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (isDisposed)
        {
            return;
        }

        LogInfo("Dispose Roles");

        // standard base dispose for component
        base.Dispose(disposing);

        if (disposing)
        {
            // ensure event handlers cleared
            GridRef?.Dispose();
            // GridRef is nulled so AddNewRole's GridRef! would fail rather than touch a disposed
            // grid.
            GridRef = null;

            // clear lists
            AllWorkflows?.Clear();
            AllWorkflows = null;
            AllModules?.Clear();
            AllModules = null;
            AllProfiles?.Clear();
            AllProfiles = null;
            AllOther?.Clear();
            AllOther = null;

            // Services don't need their events set to null, as they have the same or greater
            // lifecycle as the component, but there might be cases in the future
            ModalService?.Close();
            // The spinner and modal services are closed before being nulled; the handlers' finally
            // blocks use ?. for this reason.
            ModalService = null!;

            SpinnerService?.Hide();
            SpinnerService = null!;

            Roles?.Clear();
            // Roles is cleared and nulled last, after the services that might still show it are
            // shut down.
            Roles = null;

            isDisposed = true;
        }
    }



}
