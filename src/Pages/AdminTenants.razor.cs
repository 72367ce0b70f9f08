/*
 * Code-behind for a Blazor admin page that loads all tenants into a Telerik grid and lets a user
 * create, edit and delete them through SecurityService. Data is loaded once, after the first
 * render, and only if the user's claims pass a module-view and global-admin check. Each handler
 * opens its own DI scope, shows the spinner, calls the service, copies a successful result into
 * the in-memory Tenants list and reports the outcome through SendMessage or SendError. Tenants
 * stays null until that first load succeeds, and the handlers depend on it being filled.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data.Admin;
using CyteNix.Services;
using Serilog;
using Telerik.Blazor.Components;

namespace CyteNix.Pages
{
    /// <summary>
    /// Page model; the logging, translation, messaging and isDisposed helpers used below come from
    /// CompBase&lt;AdminRoles&gt;.
    /// </summary>
    public class AdminTenantsModel : CompBase<AdminRoles>
    {
        #region TelerikComponents
        /// <summary>
        /// Grid whose state AddNewTenant rewrites to open an insert row; disposed and cleared in
        /// Dispose.
        /// </summary>
        protected TelerikGrid<TenantViewModel> GridRef;
        #endregion

        #region Providers
        [Inject]
        private ModalService ModalService { get; set; }
        [Inject]
        private SpinnerService SpinnerService { get; set; }   
        [Inject]
        private IServiceScopeFactory ScopeFactory { get; set; }
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        #endregion

        #region Model
        public List<TenantViewModel> Tenants { get; set; }
        #endregion

        public AdminTenantsModel() : base()
        {
            // nameof yields the plain strings "Name" and "TenantId", the two tenant properties
            // named as column filters.
            ColumnFilters = new List<string>
            {
                    nameof(CECommon.Structures.Tenants.Name),
                    nameof(CECommon.Structures.Tenants.TenantId)
            };
        }

        #region Async Base Overrides

        /// <summary>
        /// Loading happens after the first render, so the first paint has no rows until the
        /// StateHasChanged at the end.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            // Later renders return here, so the tenant list is fetched only once per page
            // instance.
            if (!firstRender)
            {
                return;
            }

            LogDebug("Start Tenants OnAfterRenderAsync");

            try
            {
                SpinnerService.Show( GetTranslation("Message_Spinner_Loading"));

                // The scope is disposed when the try block ends, so the services resolved from it
                // live only for this load.
                using var scope = ScopeFactory.CreateScope();
                var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();
                var svcProjectManager = scope.ServiceProvider.GetService<ProjectManager>();
                // Check user has rights to be here
                var claims = await svcSecurity.LoadClaims(
                    (await AuthenticationStateTask).User);
                // Both rights are required; a failure throws, the catch below reports an
                // initialization error and Tenants remains null.
                if (!claims.HasModuleView(Modules.UserManagement) || !claims.HasGlobalAdmin())
                {
                    throw new UnauthorizedAccessException();
                }

                var tenants = await svcSecurity.GetAllTenantsAsync();

                // Four fields are copied from each tenant into a fresh list of view models.
                Tenants = new List<TenantViewModel>();

                foreach (var type in tenants)
                {
                    var itemViewModel = new TenantViewModel
                    {
                        Id = type.Id,
                        Name = type.Name,
                        TenantId = type.TenantId,
                        IsActive = type.IsActive
                    };

                    Tenants.Add(itemViewModel);
                }

                LogDebug("End Tenants OnAfterRenderAsync");
            }
            catch (Exception ex)
            {
                // Handle errors
                LogError(ex, "UserManagementTenants initialization failed");
                SendError("Message_Error_InitializingTenants");
            }
            finally
            {
                // IMPORTANT to hide Spinner!
                SpinnerService?.Hide();
            }
            // Runs after success or failure, so the page always re-renders once loading ends.
            StateHasChanged();
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Clears any current edit and puts a blank TenantViewModel into InsertedItem, so the grid
        /// opens an empty insert row rather than editing an existing one.
        /// </summary>
        protected async Task AddNewTenant()
        {
            // Set in gridState the EditItem (existing from datasource or new item) 
            var state = GridRef.GetState();

            state.EditItem = null;
            state.OriginalEditItem = null;
            state.InsertedItem = new TenantViewModel();
            await GridRef.SetStateAsync(state);
        }
        /// <summary>
        /// async void, so the caller cannot await it; every exception has to be caught inside, and
        /// the outer finally hides the spinner on every path.
        /// </summary>
        protected async void UpdateHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Tenants UpdateHandler");
            try
            {

                // Item could have been edited inline or in a popup
                try
                {

                    SpinnerService.Show(GetTranslation("Message_Spinner_Updating"));

                    // If args.Item is not a TenantViewModel, item is null and reading item.Id
                    // throws, which lands in the inner catch as a general error.
                    var item = args.Item as TenantViewModel;

                    using var scope = ScopeFactory.CreateScope();

                    var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                    var result = await svcSecurity.UpdateTenantAsync(
                        item.Id,
                        item.Name,
                        item.TenantId,
                        item.IsActive);

                    // Logged before the result is checked, so every attempt is recorded whether or
                    // not it succeeded.
                    LogInformation("Update Tenant " + item.Name, "update", item.Name);

                    if (result.Succeeded)
                    {

                        // The matching row is updated in place by Id; if no row matches, the list
                        // is unchanged but the success message is still sent.
                        var currentTenant = Tenants.FirstOrDefault(c => c.Id == item.Id);
                        if (currentTenant != null)
                        {
                            currentTenant.IsActive = item.IsActive;
                            currentTenant.Name = item.Name;
                            currentTenant.TenantId = item.TenantId;
                        }

                        SendMessage("Message_Tenant_Updated", item.Name);
                    }
                    else
                    {
                        // Error descriptions are joined with newlines, e.g. errors "A" and "B"
                        // give "A" + NewLine + "B" for both the log and the user message.
                        LogError(null, "Error processing Update Tenant {0}",
                            string.Join(System.Environment.NewLine, result.Errors.Select(p => p.Description)));
                        SendError(
                            "Message_Error_General_Parameter",
                            string.Join(System.Environment.NewLine, result.Errors.Select(p => p.Description)));
                    }

                    StateHasChanged();
                    LogDebug("End Tenants UpdateHandler");
                }
                catch (Exception ex)
                {
                    // Handle errors
                    LogError(ex, "Error processing Update User");
                    SendError("Message_Error_General");
                }
            }
            finally
            {
                // IMPORTANT to hide Spinner!
                SpinnerService?.Hide();
            }
        }
        /// <summary>
        /// Nothing is deleted here; all the work sits in the callback handed to ShowPopupConfirm,
        /// which captures item.
        /// </summary>
        protected void DeleteHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Tenants DeleteHandler");
            var item = (args.Item as TenantViewModel);

                ModalService.ShowPopupConfirm(
                    GetTranslation("Message_Tenant_Delete_Title"), // Title
                    string.Format(
                        GetTranslation("Message_Tenant_Delete_Confirm"),
                        item.Name), // Message
                    async () =>
                    {
                        try
                        {
                            SpinnerService.Show(GetTranslation("Message_Spinner_Deleting"));

                            using var scope = ScopeFactory.CreateScope();

                            var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();

                            var result = await svcSecurity.DeleteTenantAsync(item.Id);

                            LogInformation("Delete Tenant " + item.Name, "update", item.Name);

                            if (result.Succeeded)
                            {
                                // List.Remove uses the element's Equals, which is reference
                                // equality unless TenantViewModel overrides it, so args.Item must
                                // be the instance held in Tenants for a row to disappear.
                                Tenants.Remove(item);
                                SendMessage("Message_Tenant_Deleted", item.Name);
                            }
                            else
                            {
                                LogError(null, "Error processing Delete Tenant {0}",
                                    string.Join(System.Environment.NewLine, result.Errors.Select(p => p.Description)));
                                SendError(
                                    "Message_Error_General_Parameter",
                                    string.Join(System.Environment.NewLine, result.Errors.Select(p => p.Description)));
                            }

                            // A new list instance is assigned after every attempt, success or not,
                            // so the page holds a fresh collection reference.
                            Tenants = new List<TenantViewModel>(Tenants);

                            LogDebug("End Tenants DeleteHandler");
                        }
                        catch (Exception ex)
                        {
                            // Handle errors
                            LogError(ex, "Error processing Delete Tenant");
                            SendError("Message_Error_General");
                        }
                        finally
                        {
                            // IMPORTANT to hide Spinner!
                            SpinnerService?.Hide();
                        }
                        // Outside the try, so it runs even after an exception in the callback.
                        StateHasChanged();
                    }
                        );
        }
        /// <summary>
        /// Same async void pattern as UpdateHandler; one try covers the whole operation and the
        /// finally hides the spinner.
        /// </summary>
        protected async void CreateHandler(GridCommandEventArgs args)
        {
            LogDebug("Start Tenants CreateHandler");

            try
            {
                var item = args.Item as TenantViewModel;

                SpinnerService.Show(GetTranslation("Message_Spinner_Creating"));

                LogInformation("Create Tenant " + item.Name, "update", item.Name);

                // Create structure
                var Tenant = new CECommon.Structures.Tenants
                {
                    Name = item.Name,
                    TenantId = item.TenantId,
                    IsActive = item.IsActive,
                };

                using var scope = ScopeFactory.CreateScope();

                var svcAdmin = scope.ServiceProvider.GetService<SecurityService>();

                // item.Id is read from Tenant.Id afterwards, so the id assigned during creation
                // must be written back onto the passed object.
                var result = await svcAdmin.CreateTenantAsync(Tenant);

                // success only mirrors result.Succeeded and decides whether the row is added.
                bool success = true;
                if (result.Succeeded)
                {
                    item.Id = Tenant.Id;
                }
                else
                {
                    LogError(null, "Error processing Create Tenant {0}",
                        string.Join(System.Environment.NewLine, result.Errors.Select(p => p.Description)));

                    SendError("Message_Error_Tenant_Create");
                    success = false;
                }

                if (success)
                {
                    // Index 0 puts the newest tenant first in the list.
                    Tenants.Insert(0, item);
                    SendMessage("Message_Tenant_Added", item.Name);
                }
                // Replaced with a new list instance even when creation failed.
                Tenants = new List<TenantViewModel>(Tenants);

                LogDebug("End Tenants CreateHandler");
            }
            catch (Exception ex)
            {
                // Handle errors
                LogError(ex, "Error processing Create Tenant");
                SendError("Message_Error_Tenant_Create");
            }
            finally
            {
                // IMPORTANT to hide Spinner!
                SpinnerService?.Hide();
            }
            StateHasChanged();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// True when text is one of items; ordinal string equality, and a null items throws.
        /// </summary>
        protected bool GetChecked(List<string> items, string text)
        {
            return items.Contains(text);
        }

        /// <summary>
        /// Wraps a Serilog message with a fixed context prefix.
        /// </summary>
        internal void LogInformation(string messageTemplate, string Action, string Name)
        {
            var adminType = "Tenants";

            // The doubled braces in the interpolated string become single braces, so the prefix
            // stays Serilog placeholders; e.g. "Update Tenant North" logs as "[{AdminType}
            // {Action} {Name}] Update Tenant North" with values Tenants, update, North.
            Log.Information($"[{{AdminType}} {{Action}} {{Name}}] " + messageTemplate, adminType, Action, Name);
        }

        #endregion

        #region Disposable

        /// <summary>
        /// base.Dispose runs before this page's own cleanup; isDisposed is set only when disposing
        /// is true, so a call with false still allows a later full cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            LogInfo("Dispose Tenants");
            base.Dispose(disposing);
            if (disposing)
            {
                GridRef?.Dispose();
                GridRef = null;

                ScopeFactory = null;

                // Any open popup is closed before the service reference is dropped.
                ModalService.Close();
                ModalService = null;

                SpinnerService?.Hide();
                SpinnerService = null;

                Tenants?.Clear();
                Tenants = null;

                // set the flag
                isDisposed = true;
            }
        }

        #endregion
    }
}
