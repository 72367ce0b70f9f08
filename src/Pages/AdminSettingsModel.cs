/*
 * Admin settings page that checks the user's admin rights on first render and lets a global admin
 * pick a Serilog level. The pick is forwarded to ApplicationSettings. It shares the first-render,
 * scoped-service and spinner pattern of the other admin pages.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Graph;
using CyteNix.Data.Admin;
using CyteNix.Extensions;
using CyteNix.Services;
using Serilog;
using Serilog.Events;
using System.Data;
using System.Data.SqlTypes;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages;

public class AdminSettingsModel : CompBase<AdminRoles>
{
    [Inject]
    protected ApplicationSettings AppSettings { get; set; } = default!;

    [Inject]
    private ModalService ModalService { get; set; } = default!;

    [Inject]
    private SpinnerService SpinnerService { get; set; } = default!;

    [Inject]
    private IServiceScopeFactory ScopeFactory { get; set; } = default!;

    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; } = default!;

    /// <summary>
    /// Enum.GetValues returns values in ascending order, so the list runs Verbose, Debug,
    /// Information, Warning, Error, Fatal, each shown by its enum name.
    /// </summary>
    protected List<LogLevelItem> logLevels = Enum.GetValues(typeof(LogEventLevel))
                                           .Cast<LogEventLevel>()
                                           .Select(level => new LogLevelItem
                                           {
                                               Text = level.ToString(),
                                               Value = level
                                           })
                                           .ToList();

    public AdminSettingsModel()
    {
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // The rights check and load run only on the first render.
        if (!firstRender)
        {
            return;
        }

        LogDebug("Start AdminSettings OnAfterRenderAsync");

        try
        {
            // The spinner text is a translation key resolved through GetTranslation. The finally
            // block always hides the spinner.
            SpinnerService.Show(GetTranslation("Message_Spinner_Loading"), 500);

            using (var scope = ScopeFactory.CreateScope())
            {
                var svcSecurity = scope.ServiceProvider.GetService<SecurityService>();
                var svcProjectManager = scope.ServiceProvider.GetService<ProjectManager>();

                var user = await svcSecurity.LoadClaims((await AuthenticationStateTask).User);
                // Requires both the admin module view and global admin. Otherwise the exception is
                // caught below and the error key is sent.
                if (!user.HasModuleView(Modules.ADMIN) || !user.HasGlobalAdmin())
                {
                    throw new UnauthorizedAccessException();
                }

                var results = await svcSecurity.GetAllTenantsAsync();
            }
            LogDebug("End AdminSettings OnAfterRenderAsync");
        }
        catch (Exception e)
        {
            LogError(e, "AdminSettings initialization failed");

            SendError("Message_Error_InitializingTenants");
        }
        finally
        {
            SpinnerService?.Hide();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Passes the selected level straight to ApplicationSettings. No rights check is repeated here.
    /// </summary>
    protected void OnLogLevelChanged(LogEventLevel level)
    {
        AppSettings.SetLogLevel(level);
    }

    #region LogInformation

    /// <summary>
    /// Prefixes the template with structured AdminType, Action and Name properties for filtering.
    /// </summary>
    internal void LogInformation(string messageTemplate, string Action, string Name)
    {
        var AdminType = "Tenants";
        Log.Information("[{AdminType} {Action} {Name}] " + messageTemplate, AdminType, Action, Name);
    }

    #endregion LogInformation

    #region Dispose

    /// <summary>
    /// Skipped once already disposed. Services are released only when disposing is true, which is
    /// also the only case that sets isDisposed.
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
            ScopeFactory = null;


            ModalService.Close();
            ModalService = null;

            SpinnerService?.Hide();
            SpinnerService = null;

            isDisposed = true;
        }
    }

    #endregion Dispose

    /// <summary>
    /// Pairs a display name with its LogEventLevel so a list control can bind both.
    /// </summary>
    protected class LogLevelItem
    {
        public string Text { get; set; }

        public LogEventLevel Value { get; set; }
    }
}
