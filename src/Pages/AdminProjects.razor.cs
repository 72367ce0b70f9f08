/*
 * Backs an admin page that lists projects in a Telerik grid, with each project's active flag, load
 * state, last-modified time and the display names of services whose activated project is that
 * project. On first render it checks the user's claims for the admin module and builds Projects by
 * joining the project and service lists with the shared LoadedProjectsCollection. ReloadProjects
 * rebuilds the same list after asking the injected ProjectManager to reload its collections.
 * UpdateHandler saves an edited row's active flag and mirrors the edit into Projects. Dispose
 * releases the grid, modal, spinner and list references once.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data;
using CyteNix.Data.Admin;
using CyteNix.Services;
using Serilog;
using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    public class AdminProjectsModel : CompBase<AdminRoles>
    {
        protected TelerikGrid<ProjectViewModel> GridRef;

        [Inject]
        private ModalService ModalService { get; set; } = default!;
        [Inject]
        private SpinnerService SpinnerService { get; set; } = default!;
        [Inject]
        private IServiceScopeFactory ScopeFactory { get; set; } = default!;
        [Inject]
        private ProjectManager ProjectManager { get; set; } = default!;

        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

        public List<ProjectViewModel> Projects { get; set; }

        public AdminProjectsModel()
        {
            // Sets ColumnFilters to the Name and Path properties of the row view model.
            ColumnFilters = [ "Name", "Path" ];
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            // Loading runs only after the first render; later renders return here, so Projects
            // keeps whatever the first load, an update or a reload last set.
            if (!firstRender) 
                return;

            LogDebug("Start Projects OnAfterRenderAsync");

            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Projects_Loading"), 500);

                // The using declaration disposes this scope at the end of the try block; the
                // braces below form only a plain nested block, not the scope's lifetime.
                using var scope = ScopeFactory.CreateScope();
                {
                    var svcProjects = scope.ServiceProvider.GetService<ProjectManager>();

                    ClaimsGroup claims = await svcProjects.LoadClaims((await AuthenticationStateTask).User);

                    // A -1 entry in AllowedModules admits the user as well as the Admin module
                    // itself; throwing sends control to the catch, so an unauthorized user gets
                    // the initialization error and Projects stays unset.
                    if (!claims.AllowedModules.Contains(-1) && !claims.AllowedModules.Contains((int)CECommon.Modules.Admin))
                        throw new UnauthorizedAccessException();

                    IEnumerable<CECommon.Structures.Projects> temp = await svcProjects.GetAllProjectsAsync(false);
                    IEnumerable<CECommon.Structures.Services> services = await svcProjects.GetAllServicesAsync();

                    Projects = [];
                    foreach (CECommon.Structures.Projects p in temp)
                    {
                        // isLoaded is true only for an active project whose loaded entry, matched
                        // by guid, reports IsLoaded; the null-conditional treats a missing entry
                        // as not loaded. For example, an active project whose entry failed gets
                        // that entry's LoadedNote as its state, or null when no entry exists,
                        // while an inactive one gets an empty state.
                        bool isLoaded = p.IsActive && LoadedProjectsCollection.LoadedProjects.FirstOrDefault(q => q.ProjectGuid == p.ProjectGuid)?.IsLoaded == true;
                        string stateNote = isLoaded ? "OK" : p.IsActive ? LoadedProjectsCollection.LoadedProjects.FirstOrDefault(q => q.ProjectGuid == p.ProjectGuid)?.LoadedNote : "";

                        // LastModified falls back to default(DateTime) for inactive projects and
                        // for active ones with no loaded entry.
                        Projects.Add(new ProjectViewModel() { Id = p.Id, 
                                                 Name          = p.Name,
                                                 IsActive      = p.IsActive,
                                                 Path          = p.Path,
                                                 LastModified  = p.IsActive ? LoadedProjectsCollection.LoadedProjects.FirstOrDefault(q => q.ProjectGuid == p.ProjectGuid)?.LastModified ?? default(DateTime) : default(DateTime),
                                                 ExecutingServices = string.Join(", ", services.Where(s => s.ActivatedProject != null && s.ActivatedProject.Id == p.Id).Select(s => s.DisplayName)),
                                                 State         = stateNote
                        });
                    }
                }

                LogDebug("End Projects OnAfterRenderAsync");
            }
            catch (Exception ex)
            {
                LogError(ex, "UserManagementProjects initialization failed");

                SendError("Message_Error_InitializingProjects", null, "");
            }
            finally
            {
                SpinnerService?.Hide();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Only Id and IsActive are sent to the project manager; the other edited fields are copied
        /// onto the local row after the save succeeds.
        /// </summary>
        protected async void UpdateHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Projects UpdateHandler");

            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Project_Updating"), 500);

                ProjectViewModel vm = args.Item as ProjectViewModel;

                using var scope = ScopeFactory.CreateScope();
                {
                    ProjectManager svcProjects = scope.ServiceProvider.GetService<ProjectManager>();

                    UpdateResult result = await svcProjects.UpdateProjectAsync(vm.Id, vm.IsActive);

                    LogInformation("Update project " + vm.Name, "update", vm.Name); 

                    if (result.Succeeded)
                    {
                        // The row is looked up by Id in Projects and updated field by field, so
                        // the grid's bound list reflects the edit; State is not copied.
                        ProjectViewModel item = Projects.FirstOrDefault(c => c.Id == vm.Id);

                        if (item != null)
                        {
                            item.IsActive = vm.IsActive;
                            item.Name = vm.Name;
                            item.Path = vm.Path;
                            item.LastModified = vm.LastModified;
                            item.ExecutingServices = vm.ExecutingServices;
                        }

                        SendMessage("Message_Project_Updated", [vm.Name], "");
                    }
                    else
                    {
                        // All error descriptions are joined with newlines into one parameter for
                        // both the log entry and the user message.
                        LogError(null, "Error processing Update Project {0}", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))]);

                        SendError("Message_Error_General_Parameter", [string.Join(Environment.NewLine, result.Errors.Select(p => p.Description))], "");
                    }
                }

                // Re-renders so the grid shows the updated row.
                StateHasChanged();

                LogDebug("End Projects UpdateHandler");
            }
            catch (Exception ex)
            {
                LogError(ex, "Error processing Update User");

                SendError("Message_Error_General", null, "");
            }
            finally
            {
                SpinnerService?.Hide();
            }
        }

        /// <summary>
        /// Uses the injected ProjectManager rather than a new scope, and calls
        /// LoadProjectCollections first so LoadedProjectsCollection is refreshed before the rows
        /// are built. It always returns true; the outcome reaches the user only through the success
        /// or error message.
        /// </summary>
        internal async Task<bool> ReloadProjects()
        {
            try
            {
                SpinnerService.Show(GetTranslation("Message_Spinner_Projects_Loading"), 10);

                // reload projects
                await ProjectManager.LoadProjectCollections();

                IEnumerable<CECommon.Structures.Projects> temp = await ProjectManager.GetAllProjectsAsync(false);
                IEnumerable<CECommon.Structures.Services> services = await ProjectManager.GetAllServicesAsync();

                Projects = [];

                bool success = true;

                // Only active projects that failed to load set success to false, so inactive
                // projects do not cause the error message.
                foreach (CECommon.Structures.Projects p in temp)
                {
                    bool isLoaded = p.IsActive && LoadedProjectsCollection.LoadedProjects.FirstOrDefault(q => q.ProjectGuid == p.ProjectGuid).IsLoaded;
                    string stateNote = isLoaded ? "OK" : p.IsActive ? LoadedProjectsCollection.LoadedProjects.FirstOrDefault(q => q.ProjectGuid == p.ProjectGuid).LoadedNote : "";

                    if (p.IsActive && !isLoaded)
                        success = false;

                    Projects.Add(new ProjectViewModel()
                    {
                        Id = p.Id,
                        Name = p.Name,
                        IsActive = p.IsActive,
                        Path = p.Path,
                        LastModified = p.IsActive ? LoadedProjectsCollection.LoadedProjects.First(q => q.ProjectGuid == p.ProjectGuid).LastModified : default(DateTime),
                        ExecutingServices = string.Join(", ", services.Where(s => s.ActivatedProject != null && s.ActivatedProject.Id == p.Id).Select(s => s.DisplayName)),
                        State = stateNote
                    });
                }

                // One active project that failed to load is enough to show the error message
                // instead of the success message.
                if (success) 
                    SendMessage("Succesfully reloaded all active projects", null, "");
                else
                    SendError("Reloading failed for some projects", null, "");
            }
            catch(Exception ex)
            {
                LogError(ex, "Error reloading projects");

                // The exception's own message is passed to SendError.
                SendError(ex.Message, null, "");
            }
            finally
            {
                SpinnerService?.Hide();
                // Re-rendering in finally refreshes the grid even after a failure, when Projects
                // may hold only the rows built before the exception.
                StateHasChanged();
            }

            return true;
        }

        /// <summary>
        /// Returns true when the list holds an entry equal to text under the default string
        /// comparison, which is case-sensitive.
        /// </summary>
        protected bool GetChecked(List<string> items, string text)
        {
            return items.Contains(text);
        }

        internal void LogInformation(string messageTemplate, string Action, string Name)
        {
            const string SUBJECT = "Projects";

            // The fixed prefix binds AdminType, Action and Name as structured properties, with
            // AdminType always "Projects"; messageTemplate is appended after it, so any
            // placeholders it holds bind after those three.
            Log.Information("[{AdminType} {Action} {Name}] " + messageTemplate, SUBJECT, Action, Name);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return here; isDisposed is set only on the disposing path, so a call
            // with disposing false can be followed by a full dispose.
            if (isDisposed)
                return;

            LogInfo("Dispose Projects");

            // The base class is disposed first, then this page's own references are released.
            base.Dispose(disposing);

            if (disposing)
            {
                GridRef?.Dispose();
                GridRef = null;

                // The modal is closed before the service reference is dropped, so no dialog opened
                // by this page stays open after it is disposed.
                ModalService.Close();
                ModalService = null;

                SpinnerService?.Hide();
                SpinnerService = null;

                Projects?.Clear();
                Projects = null;

                isDisposed = true;
            }
        }
    }
}
