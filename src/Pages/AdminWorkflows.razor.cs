/*
 * Loads the list of workflows across projects into a Telerik grid for users whose claims allow the
 * admin module. It also supplies a shared component base with localized toasts, Serilog logging,
 * grid column filtering, a batch filter string parser and layered disposal. On first render the
 * page opens a new DI scope and resolves ProjectManager from it. It then checks the claims, loads
 * projects and maps the workflows into view models; any failure becomes a logged error and a red
 * toast. Grid filtering flows from FilterOnEnter through SetupFilterRule into theFilterContext,
 * and disposal runs from the page into CompBase<TLocalize>, with both levels sharing the
 * isDisposed flag.
 */
using CyteNix.Data;
using CyteNix.Data.Admin;
using CyteNix.Services;
using CyteNix.Shared;
using MatBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Telerik.Blazor.Components;
using Telerik.Blazor.Components.Common;
using Telerik.Blazor.Components.Grid.Models;
using Telerik.Blazor.Components.Grid;
using Serilog;
using NetEscapades.AspNetCore.SecurityHeaders;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace CyteNix.Pages;

/// <summary>
/// Code behind for the Workflows page
/// </summary>
public class AdminWorkflowsModel : CompBase<AdminRoles>
{
    /// <summary>
    /// Spinner Service from injection
    /// </summary>
    [Inject]
    SpinnerService? SpinnerService { get; set; }

    /// <summary>
    /// Scope Factory from injection
    /// </summary>
    [Inject]
    IServiceScopeFactory? ScopeFactory { get; set; }

    /// <summary>
    /// Awaited on first render to get the user whose claims decide whether the page may load its
    /// data.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

    /// <summary>
    /// Grid reference that Dispose disposes and releases.
    /// </summary>
    protected TelerikGrid<ProjectComponentViewModel>? GridRef;

    /// <summary>
    /// Rows shown in the grid; null until the first render loads them, and still null if loading
    /// failed.
    /// </summary>
    public List<ProjectComponentViewModel>? Workflows { get; set; }
    public AdminWorkflowsModel()
    {
        // FilterValStringN in SetupFilterRule filters the member at ColumnFilters[N-1], so on this
        // page the first input filters Name and the second filters ProjectName.
        ColumnFilters = ["Name", "ProjectName"];
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Data loads only once, so the re-render requested by StateHasChanged below does not start
        // a second load.
        if (!firstRender)
        {
            return;
        }

        LogDebug("Start Workflows OnAfterRenderAsync", null);
        try
        {
            SpinnerService!.Show(GetTranslation("Message_Spinner_Projects_Loading"), 500);

            // Start new scope to allow database functions to run in parallel
            using var scope = ScopeFactory!.CreateScope();
            // The manager comes from the scope created above, so it lives only until that scope is
            // disposed at the end of the try block.
            var svcProjects = scope.ServiceProvider.GetService<ProjectManager>();
            ClaimsGroup claims = await svcProjects!.LoadClaims((await AuthenticationStateTask!).User);
            // A -1 in AllowedModules grants every module; otherwise the Admin module id must be
            // listed. The exception is caught below, so an unauthorized user gets the
            // initialization error toast and an empty grid instead of an unhandled failure.
            if ((!claims.AllowedModules.Contains(-1)) && (!claims.AllowedModules.Contains((int)CECommon.Modules.Admin)))
            {
                throw new UnauthorizedAccessException();
            }

            // Projects must be loaded into the manager before its Workflows collection is read on
            // the next line.
            await svcProjects.GetAllProjectsAsync(true);

            // Drops the entry with Id -1 and sorts by project name, then workflow name, so each
            // project's workflows sit together; e.g. (B,x), (A,z), (A,y) become (A,y), (A,z),
            // (B,x).
            Workflows = (from p in svcProjects.Workflows where p.Id != -1 orderby p.ProjectName, p.Name select new ProjectComponentViewModel { Id = p.Id, Name = p.Name, ProjectName = p.ProjectName }).ToList();

            LogDebug("End Workflows OnAfterRenderAsync", null);
        }
        catch (Exception ex)
        {
            LogError(ex, "AdminWorkflows initialization failed", null);
            // Shows the user a localized error toast, while the full exception goes only to the
            // log.
            SendError("Message_Error_InitializingProjects");
        }
        finally
        {
            // Hiding in finally keeps the spinner from staying up after an exception.
            SpinnerService?.Hide();
        }
        // OnAfterRenderAsync does not re-render by itself, so without this call the loaded rows or
        // the empty state would not appear.
        StateHasChanged();
    }

    /// <summary>
    /// Resource cleanup
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        // Guards against a second dispose, since the flag is set at the end of a first successful
        // run.
        if (isDisposed)
        {
            return;
        }
        LogInfo("Dispose Workflows");
        // The base cleanup runs before isDisposed is set below, because
        // CompBase<TLocalize>.Dispose checks the same flag and would otherwise skip clearing
        // toasts, the localizer and the layout.
        base.Dispose(disposing);
        if (disposing)
        {
            // Cleanup disposable objects
            GridRef?.Dispose();
            GridRef = null;

            // Clear references
            SpinnerService?.Hide();
            SpinnerService = null;

            // Cleanup grid
            Workflows?.Clear();
            Workflows = null;

            // Indicate that the component has been disposed
            isDisposed = true;
        }
    }
}
/// <summary>
/// Resource cleanup and utility functions
/// </summary>
/// <typeparam name="TLocalize"></typeparam>
public class CompBase<TLocalize> : CompBase where TLocalize : BaseComponent
{
    /// <summary>
    /// Localize
    /// </summary>
    [Inject]
    internal IStringLocalizer<TLocalize>? Localize { get; set; }

    /// <summary>
    /// Configuration
    /// </summary>
    [Inject]
    protected IConfiguration? Configuration { get; set; }

    /// <summary>
    /// Toaster notification to the user confirming the successfull change
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    protected internal virtual void SendMessage(string message, string[]? parameters = null, string title = "")
    {
        // Without a localizer the toast is skipped silently.
        if (Localize == null)
        {
            return;
        }
        // The message is a resource key; IStringLocalizer returns the key itself when no resource
        // matches.
        string txt = Localize![message];
        if (parameters != null)
        {
            // Fills placeholders by position, e.g. text "Saved {0} of {1}" with ["3","5"] gives
            // "Saved 3 of 5"; a placeholder index beyond the array makes string.Format throw.
            txt = string.Format(txt, parameters);
        }
        string ttl = "";
        if (!string.IsNullOrWhiteSpace(title))
        {
            ttl = Localize![title];
        }
        // Success toasts close on their own, and clicking removes one early.
        Toaster!.Add(txt, MatToastType.Success, ttl, configure: config =>
        {
            config.RequireInteraction = false;
            config.Onclick = (toast) => { Toaster.Remove(toast); return Task.CompletedTask; };
        });
    }

    /// <summary>
    /// Toaster notification to the user confirming an error
    /// </summary>
    /// <param name="message"></param>
    /// <param name="title"></param>
    protected internal virtual void SendError(string message, string[]? parameters = null, string title = "")
    {
        if (Localize == null)
        {
            return;
        }
        string txt = Localize![message];
        if (parameters != null)
        {
            txt = string.Format(txt, parameters);
        }
        string ttl = "";
        if (!string.IsNullOrWhiteSpace(title))
        {
            ttl = Localize![title];
        }
        Toaster!.Add(txt, MatToastType.Danger, ttl, configure: config =>
        {
            // Error toasts stay until the user clicks them, and the click removes them.
            config.RequireInteraction = true;
            config.Onclick = (toast) => { Toaster.Remove(toast); return Task.CompletedTask; };
        });
    }

    /// <summary>
    /// Toasts with one value for the message's {0}.
    /// </summary>
    protected internal void SendMessage(string message, string parameter) => SendMessage(message, parameter == null ? null : new[] { parameter });

    /// <summary>
    /// Like the one-value SendMessage, a null parameter passes no array, so the localized text is
    /// shown without formatting.
    /// </summary>
    protected internal void SendError(string message, string parameter) => SendError(message, parameter == null ? null : new[] { parameter });

    /// <summary>
    /// Utility
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    protected List<FilterCondition> CleanBatchFilter(string? filter)
    {
        // Turns a query-like string into conditions; e.g. "Account=acme&Urgent&State!Done" gives
        // order-free conditions account Equal "acme", all None "urgent", and a NotEqual on "state"
        // only if a configured or localized label reads "state".
        List<FilterCondition> theFilter = [];
        try
        {
            if (!string.IsNullOrWhiteSpace(filter))
            {
                // The sort flag is read from the raw string; the "order=desc" token itself matches
                // nothing in the valid list below, so this is where the order condition comes
                // from.
                if (filter!.ToLower().Contains("order=desc"))
                {
                    theFilter.Add(new FilterCondition("order", "desc", FilterCondition.Conditions.Equal));
                }
                // Strips every character outside letters, digits, space, = & ! . @ the listed
                // accented letters, _ and -; e.g. "account=a/b" becomes "account=ab".
                Regex rgx = new("[^a-zA-Z0-9 =&!.@àéèùëêç_-]");
                // Lowercasing means all field names and values reach the conditions in lower case;
                // empty segments such as those from "&&" are dropped.
                string[] tokens = rgx.Replace(filter.ToLower(), "").Split("&", StringSplitOptions.RemoveEmptyEntries);
                List<string> valid = ["all", "processid", "activityname", "processtag1", "processtag2", "processtag3",
                    "processtag4", "processtag5", "note", "account", "workflow", "processtagdesc", "importobjecttype",
                    "activitystate", "processstate", "typestring", "user", "priority", "datecreated"];
                foreach (string token in tokens)
                {
                    // A token without a separator is free text searched across all fields.
                    if (!token.Contains('=') && !token.Contains('!') && token.Trim().Any())
                    {
                        theFilter.Add(new FilterCondition("all", token.Trim(), FilterCondition.Conditions.None));
                    }
                    else
                    {
                        // "=" yields Equal and a lone "!" yields NotEqual; "a!=b" splits into
                        // three parts and is skipped by the length check below.
                        FilterCondition.Conditions cond = token.Contains('=') ? FilterCondition.Conditions.Equal : FilterCondition.Conditions.NotEqual;
                        string[] fields = token.Trim().Split(['=', '!']);
                        // Needs exactly one separator and a non-blank value, so "account=" and
                        // "a=b=c" are ignored; a space before the separator stays in fields[0] and
                        // then matches no name.
                        if (fields.Length == 2 && !string.IsNullOrWhiteSpace(fields[1]))
                        {
                            // Internal field names are accepted directly, including "all".
                            if (valid.Contains(fields[0]))
                            {
                                theFilter.Add(new FilterCondition(fields[0].Trim(), fields[1].Trim(), cond));
                            }
                            else
                            {
                                // Other keys are compared, ignoring case, with display labels from
                                // the ProcessTags configuration section and the localizer; each
                                // matching label adds its own condition. A missing ProcessTags
                                // entry has a null Value and throws here, and the empty catch then
                                // returns only the conditions gathered before that token.
                                if (Configuration!.GetSection("ProcessTags:ProcessTag1").Value!.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processtag1", fields[1].Trim(), cond));
                                }
                                if (Configuration!.GetSection("ProcessTags:ProcessTag2").Value!.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processtag2", fields[1].Trim(), cond));
                                }
                                if (Configuration!.GetSection("ProcessTags:ProcessTag3").Value!.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processtag3", fields[1].Trim(), cond));
                                }
                                if (Configuration!.GetSection("ProcessTags:ProcessTag4").Value!.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processtag4", fields[1].Trim(), cond));
                                }
                                if (Configuration!.GetSection("ProcessTags:ProcessTag5").Value!.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processtag5", fields[1].Trim(), cond));
                                }
                                if (Configuration!.GetSection("ProcessTags:ProcessTagDesc").Value!.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processtagdesc", fields[1].Trim(), cond));
                                }
                                // The token was lowercased, so comparing with the localized labels
                                // has to ignore case.
                                if (Localize!["List_ActivityName"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("activityname", fields[1].Trim(), cond));
                                }
                                if (Localize!["List_Id"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("processid", fields[1].Trim(), cond));
                                }
                                if (Localize!["List_Note"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("note", fields[1].Trim(), cond));
                                }
                                if (Localize!["Account"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("account", fields[1].Trim(), cond));
                                }
                                if (Localize!["Workflow"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("workflow", fields[1].Trim(), cond));
                                }
                                if (Localize!["List_ActivityState"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("activitystate", fields[1].Trim(), cond));
                                }
                                if (Localize!["List_TypeString"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("typestring", fields[1].Trim(), cond));
                                }
                                if (Localize!["List_User"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("user", fields[1].Trim(), cond));
                                }
                                if (Localize!["List_Priority"].Value.Equals(fields[0], StringComparison.OrdinalIgnoreCase))
                                {
                                    theFilter.Add(new FilterCondition("priority", fields[1].Trim(), cond));
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        // Null or blank input yields an empty list.
        return theFilter;
    }

    #region Filtering in Telerik Grid

    /// <summary>
    /// SetupFilterRule writes to this context; it starts as null! and so must be assigned before
    /// the first Enter press.
    /// </summary>
    protected internal FilterCellTemplateContext theFilterContext { get; set; } = null!;

    /// <summary>
    /// Grid member names, in the same order as the FilterValString inputs.
    /// </summary>
    protected List<string> ColumnFilters { get; set; } = [];
    /// <summary>
    /// Text of the first column filter input; blank means that column is not filtered.
    /// </summary>
    public string FilterValString1 { get; set; } = "";
    public string FilterValString2 { get; set; } = "";
    public string FilterValString3 { get; set; } = "";
    public string FilterValString4 { get; set; } = "";
    public string FilterValString5 { get; set; } = "";
    public string FilterValString6 { get; set; } = "";

    protected async Task FilterOnEnter(KeyboardEventArgs args)
    {
        // Only Enter or NumpadEnter applies the filter; other keys just edit the text.
        if (args.Code == "Enter" || args.Code == "NumpadEnter")
        {
            await SetupFilterRule();
        }
    }

    private async Task SetupFilterRule()
    {
        // Each non-blank input becomes a Contains descriptor on its column; e.g. FilterValString2
        // "acme" on this page gives ProjectName contains "acme".
        List<FilterDescriptor> filters = [];
        if (!string.IsNullOrWhiteSpace(FilterValString1))
        {
            filters.Add(new FilterDescriptor { MemberType = typeof(string), Member = ColumnFilters[0], Operator = FilterOperator.Contains, Value = FilterValString1 });
        }
        if (!string.IsNullOrWhiteSpace(FilterValString2))
        {
            filters.Add(new FilterDescriptor { MemberType = typeof(string), Member = ColumnFilters[1], Operator = FilterOperator.Contains, Value = FilterValString2 });
        }
        if (!string.IsNullOrWhiteSpace(FilterValString3))
        {
            filters.Add(new FilterDescriptor { MemberType = typeof(string), Member = ColumnFilters[2], Operator = FilterOperator.Contains, Value = FilterValString3 });
        }
        if (!string.IsNullOrWhiteSpace(FilterValString4))
        {
            filters.Add(new FilterDescriptor { Member = ColumnFilters[3], Operator = FilterOperator.Contains, Value = FilterValString4 });
        }
        if (!string.IsNullOrWhiteSpace(FilterValString5))
        {
            filters.Add(new FilterDescriptor { MemberType = typeof(string), Member = ColumnFilters[4], Operator = FilterOperator.Contains, Value = FilterValString5 });
        }
        // The existing descriptors are replaced rather than appended, so old criteria do not pile
        // up; when every input is blank, the filter is cleared instead.
        if (filters.Any())
        {
            theFilterContext!.FilterDescriptor.FilterDescriptors.Clear();
            theFilterContext!.FilterDescriptor.FilterDescriptors.AddRange(filters);
            await theFilterContext!.FilterAsync();
        }
        else
        {
            await theFilterContext!.ClearFilterAsync();
        }
    }
    #endregion

    /// <summary>
    /// Shortcut to localization.
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    protected virtual string GetTranslation(string text)
    {
        // Returns the localized text, or the key itself when no resource matches.
        return Localize![text];
    }

    /// <summary>
    /// Builds a relative help path, e.g. module "admin" under culture "fr-FR" gives
    /// "helpfiles/admin/fr-FR/index.html".
    /// </summary>
    protected string GetHelpfileLocation(string moduleName, string defaultLanguage = "")
    {
        string location = "";
        try
        {
            string language = defaultLanguage;
            if (string.IsNullOrEmpty(defaultLanguage))
            {
                language = GetCulture();
            }
            // The invariant culture has an empty name, so "en" is used then.
            if (string.IsNullOrEmpty(language))
            {
                language = "en";
            }
            location = $"helpfiles/{moduleName}/{language}/index.html";
        }
        catch (Exception)
        {
            SendMessage("Message_Error_HelpFileNotFound", [location]);
        }
        return location;
    }

    /// <summary>
    /// Resource cleanup
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (isDisposed)
        {
            return;
        }
        // This level never sets isDisposed; the derived page sets it after calling here.
        if (disposing)
        {
            // Cleanup disposable objects
            Toaster!.Clear();

            // Clear references
            Localize = null;

            // Remove component
            MainLayout?.RemovePage();
            // RemovePage is called on the cascaded layout before the reference is dropped.
            MainLayout = null;
        }
    }
}
/// <summary>
/// Resource cleanup
/// </summary>
public abstract class CompBase : BaseComponent, IDisposable
{
    /// <summary>
    /// Toaster
    /// </summary>
    [Inject]
    protected IMatToaster? Toaster { get; set; }

    /// <summary>
    /// AuthenticationStateProvider
    /// </summary>
    [Inject]
    AuthenticationStateProvider? AuthenticationStateProvider { get; set; }

    /// <summary>
    /// Layout received under the cascade name "TheMainLayout"; CompBase&lt;TLocalize&gt;.Dispose
    /// calls RemovePage on it.
    /// </summary>
    [CascadingParameter(Name = "TheMainLayout")]
    protected MainLayout? MainLayout { get; set; }

    /// <summary>
    /// Logging
    /// </summary>
    /// <param name="message"></param>
    /// <param name="parameters"></param>
    internal virtual void LogInfo(string message, string[] parameters)
    {
        // The message is a Serilog template whose placeholders take the parameters by position; a
        // null message logs empty text.
        Log.Information(message ?? "", parameters);
    }

    /// <summary>
    /// Logging
    /// </summary>
    /// <param name="message"></param>
    internal virtual void LogInfo(string message)
    {
        Log.Information(message ?? "");
    }

    /// <summary>
    /// Debug logging
    /// </summary>
    /// <param name="message"></param>
    /// <param name="parameters"></param>
    internal virtual void LogDebug(string message, params string[] parameters)
    {
        Log.Debug(message ?? "", parameters);
    }

    /// <summary>
    /// Error logging
    /// </summary>
    /// <param name="ex"></param>
    /// <param name="message"></param>
    /// <param name="parameters"></param>
    internal virtual void LogError(Exception ex, string message, params string[] parameters)
    {
        Log.Error(ex, message ?? "", parameters);
    }

    /// <summary>
    /// Flips the settings dialog between shown and hidden.
    /// </summary>
    protected internal virtual void TogglePageSettingsDialog()
    {
        IsSettingsVisible = !IsSettingsVisible;
    }

    protected internal bool IsSettingsVisible { get; set; }

    public string GetCulture()
    {
        // e.g. "fr-FR"; the invariant culture yields "", which GetHelpfileLocation replaces with
        // "en".
        return System.Globalization.CultureInfo.CurrentUICulture.Name ?? "";
    }

    /// <summary>
    /// Shared by every level's Dispose; in this code only AdminWorkflowsModel.Dispose sets it.
    /// </summary>
    protected bool isDisposed;

    /// <summary>
    /// Resource cleanup
    /// </summary>
    /// <param name="disposing"></param>
    protected abstract void Dispose(bool disposing);

    /// <summary>
    /// Resource cleanup
    /// </summary>
    public void Dispose()
    {
        // Runs the most derived Dispose(bool), which chains down through the base classes.
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// One criterion parsed by CleanBatchFilter: an internal field name, a value and the kind of
/// comparison.
/// </summary>
public class FilterCondition
{
    public FilterCondition(string fieldName, string value, Conditions condition)
    {
        FieldName = fieldName;
        Value = value;
        Condition = condition;
    }
    public string FieldName { get; set; }
    public string Value { get; set; }
    public Conditions Condition { get; set; }
    public OverviewStates OverviewState { get; set; }
    /// <summary>
    /// An OR condition among the fields of the filter
    /// </summary>
    public FilterCondition? OrCondition { get; set; }

    public enum Conditions
    {
        None,
        Equal,
        NotEqual,
        Contains,
        StartsWith,
        EndsWith,
        GreaterOrEqual,
        LessOrEqual,
        /// <summary>
        /// Undefined is an alias with the same value as None, so the two compare equal.
        /// </summary>
        Undefined = None
    }
}

/// <summary>
/// Pairs a field name with a sort direction.
/// </summary>
public class SortCondition
{
    public SortCondition(string fieldName, bool descending)
    {
        FieldName = fieldName;
        Descending = descending;
    }
    public string FieldName { get; set; }
    public bool Descending { get; set; }
}
