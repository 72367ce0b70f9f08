/*
 * Code-behind for the overview page, which lists external processes in a Telerik grid whose rows
 * are fetched one page at a time from a view model. On first render it loads the user's claims and
 * redirects users who have the Import module but not Groupage. Otherwise it builds the view model
 * with callbacks into this component, loads the grid columns and subscribes to the refresh
 * service's tick. Each tick, an Enter in the search box or a download rebinds the grid, which
 * calls ReadItems. ReadItems merges the search-text filters with the grid's own filters, maps
 * localized status text to overview states and asks the view model for one page. A separate
 * in-memory filter applies the search text to a locally held list, and disposal detaches from the
 * tick and releases the view model.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using CyteNix.Data.Overview;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Services;
using Serilog;
using CyteNix.Shared;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using System.Security.Claims;
using System.Text.Json;
using System.Globalization;
using Microsoft.JSInterop;
using Telerik.Blazor.Components;
using CyteNix.Data;

namespace CyteNix.Pages
{
    /// <summary>
    /// Members used below but not declared here, such as theGridReference, isDisposed, Columns,
    /// Localize, Configuration, SendError, CleanBatchFilter, TranslateGridFilters and
    /// GetTranslation, come from the CompBaseWithGrid base type.
    /// </summary>
    public class IndexModel : CompBaseWithGrid<Index>
    {
        /// <summary>
        /// Backing value for SearchText. It starts as an empty string rather than null, so the
        /// first non-empty assignment counts as a change.
        /// </summary>
        private string searchText = "";
        /// <summary>
        /// The UI culture seen on the first render. HandleRefreshCollection applies it while a
        /// refresh tick runs, so the rebind sees the same culture as the page. While it is null,
        /// the current culture is left as it is.
        /// </summary>
        private CultureInfo? _uiCulture;

        [Inject] private IServiceScopeFactory ScopeFactory { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        [Inject] private SpinnerService SpinnerService { get; set; } = default!;
        [Inject] private ModalService ModalService { get; set; } = default!;
        [Inject] private ZipHandlingService ZipHandlingService { get; set; } = default!;
        [Inject] private RefreshDisplayService RefreshDisplayService { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Parameter] public string? Filter { get; set; }

        [Inject] private IStringLocalizer<MonitorList> L { get; set; } = default!;
        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        /// <summary>
        /// Set for the duration of one tick-driven refresh. Ticks that arrive meanwhile are
        /// dropped, not queued.
        /// </summary>
        private bool _isRefreshing = false;
        protected OverviewViewModel? ViewModel { get; set; } = null;

        /// <summary>
        /// Result of FilterCollection: the processes from BatchCollectionInternal that pass every
        /// search filter, sorted by ProcessId.
        /// </summary>
        public List<ExternalProcessInfo>? BatchCollectionFiltered { get; set; } = null;

        /// <summary>
        /// Source list for FilterCollection. While it is null, assigning SearchText stores the text
        /// but runs no local filtering.
        /// </summary>
        public List<ExternalProcessInfo> BatchCollectionInternal { get; set; } = null;

        /// <summary>
        /// Page-size choices for the pager. In the Telerik pager a null entry offers the All option
        /// next to the numeric sizes.
        /// </summary>
        protected List<int?> PageSizes { get; set; } = [15, 30, 50, null];
        protected int PageSize { get; set; } = 15;
        protected int CurrentPage { get; set; } = 1;
        /// <summary>
        /// Assigning a new value can immediately re-run the local filter over
        /// BatchCollectionInternal, so this setter has side effects beyond storing the text.
        /// </summary>
        public string? SearchText
        {
            get { return searchText; }
            set
            {
                // The null test comes first because calling Equals on a null value would throw, so
                // a null always counts as a change. The comparison ignores case, so setting "ABC"
                // after "abc" is treated as no change: neither the new casing is stored nor is a
                // filter run.
                if (value == null || !value.Equals(searchText, StringComparison.InvariantCultureIgnoreCase))
                {
                    searchText = value;

                    if (BatchCollectionInternal != null)
                    {
                        // Local filtering starts at three characters or on a clear. With "ab" the
                        // text is stored but nothing is filtered; with "abc", or with null,
                        // FilterCollection runs.
                        if (value == null || value.Length >= 3)
                        {
                            FilterCollection();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the base class's storage key, which keeps this page's saved grid state apart
        /// from that of other grid pages.
        /// </summary>
        protected override string StateStorageKey => "OverviewStorageKey";

        /// <summary>
        /// All setup happens after the first render, not in OnInitialized. Later renders do nothing
        /// here. Any exception during setup is logged and reported to the user as "Error_Refresh".
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    _uiCulture = CultureInfo.CurrentUICulture;
                    // The authentication state is awaited here, so the cascading task must be
                    // supplied by an enclosing authentication provider.
                    ClaimsPrincipal user = (await AuthenticationStateTask).User;
                    // ProjectManager is resolved from a short-lived scope that is disposed once
                    // the claims are loaded and the view model is built, so the manager is not
                    // kept for the page's lifetime.
                    using (IServiceScope theScope = ScopeFactory.CreateScope())
                    {
                        var theManager = theScope.ServiceProvider.GetService<ProjectManager>();
                        ClaimsGroup claims = await theManager.LoadClaims(user);
                        // Users who have Import but not Groupage are sent to the monitor list. The
                        // early return leaves ViewModel null, skips loading the columns and never
                        // subscribes to the refresh tick.
                        if (!claims.HasModule(Modules.Groupage) && claims.HasModule(Modules.Import))
                        {
                            NavigationManager.NavigateTo("monitorlist");
                            return;
                        }
                        // When the claims carry no user, UserId falls back to 0.
                        UserId = claims.User?.Id ?? 0;
                        // The view model re-renders the page through this callback whenever its
                        // state changes.
                        var action = () =>
                        {
                            StateHasChanged();
                        };
                        // The view model receives the claims and services it needs. It also
                        // receives callbacks that route its messages and errors into this
                        // component's SendMessage and SendError, with the title moved to the last
                        // argument, plus the localizer it should use.
                        ViewModel = new(claims, ModalService, ScopeFactory, ZipHandlingService)
                        {
                            SpinnerService = SpinnerService,
                            StateHasChanged = action,
                            SendMessageAction = (title, message, parameters) => SendMessage(message, parameters, title),
                            SendErrorAction = (title, message, parameters) => SendError(message, parameters, title),
                            Localize = Localize
                        };
                        // A Filter route parameter seeds the view model's search text, so the
                        // grid's first read already applies it. LoadBatch builds such routes for
                        // the doc review and validation pages.
                        if (!string.IsNullOrWhiteSpace(Filter))
                        {
                            ViewModel.SearchText = Filter;
                        }
                    }

                    // Column options are resolved after the view model exists. The numeric ids and
                    // titles from GetAvailableColumns are handed to the base class's
                    // LoadColumnsAsync.
                    Columns = await LoadColumnsAsync(GetAvailableColumns());

                    // Renders again so that the grid appears with the loaded columns and the new
                    // view model.
                    StateHasChanged();

                    // The subscription is made last, so a tick can only reach
                    // HandleRefreshCollection after ViewModel has been set. Dispose removes it
                    // again.
                    if (RefreshDisplayService != null)
                    {
                        RefreshDisplayService.OnRefreshTick += HandleRefreshCollection;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the claims load, view model construction or column load end up
                // here and never propagate out of the render cycle.
                Log.Error(ex, "Error OnAfterRenderAsync Overview");
                SendError("Error_Refresh");
            }
        }

        /// <summary>
        /// Read handler for the grid. It is called on the first bind and on every Rebind, and it
        /// fills args with one page of rows plus the total count the pager needs. It relies on
        /// ViewModel being set.
        /// </summary>
        public async Task ReadItems(GridReadEventArgs args)
        {
            int theGridPage = args.Request.Page;
            int thePageSize = args.Request.PageSize;
            try
            {
                // The filters combine the search-box text with the grid's column filters, and the
                // sorts come from the grid's sort descriptors. Both are passed to the view model
                // together with the page number and page size.
                List<FilterCondition>? theFilters = BuildFilters(args);
                List<SortCondition>? theSorts = TranslateGridSorts(args);

                // For example, page 3 with page size 15 asks the view model for the third block of
                // 15 rows that match the filters.
                var theProcesses = await ViewModel.RefreshCollection(theGridPage, thePageSize, theFilters, theSorts);

                // Total is the count of all matching records, not only this page, so the pager can
                // work out how many pages exist.
                args.Total = theProcesses.TotalRecords;
                args.Data = theProcesses.Items;

                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error ReadItems Overview");
                // Failures whose message contains the SQL Server deadlock-victim text are still
                // logged but show no error to the user. Every other failure reports
                // "Error_Refresh".
                if (!ex.Message.Contains("has been chosen as the deadlock victim"))
                {
                    SendError("Error_Refresh");
                }
            }
        }

        /// <summary>
        /// Column options in display order. Ids 2 to 6 and 13 take their titles from the
        /// ProcessTags configuration section, and a missing key there gives a null title. All other
        /// titles are localized.
        /// </summary>
        protected List<GridColumnOption> GetAvailableColumns()
        {
            return
            [
                new GridColumnOption(0, Localize["List_Id"]),
                new GridColumnOption(1, Localize["List_ActivityName"]),
                new GridColumnOption(2, Configuration.GetSection("ProcessTags:ProcessTag1").Value),
                new GridColumnOption(3, Configuration.GetSection("ProcessTags:ProcessTag2").Value),
                new GridColumnOption(4, Configuration.GetSection("ProcessTags:ProcessTag3").Value),
                new GridColumnOption(5, Configuration.GetSection("ProcessTags:ProcessTag4").Value),
                new GridColumnOption(6, Configuration.GetSection("ProcessTags:ProcessTag5").Value),
                new GridColumnOption(7, Localize["List_Note"]),
                new GridColumnOption(8, Localize["Account"]),
                new GridColumnOption(9, Localize["Workflow"]),
                new GridColumnOption(10, Localize["List_User"]),
                new GridColumnOption(11, Localize["List_Priority"]),
                new GridColumnOption(12, Localize["List_NbrDocs"]),
                new GridColumnOption(13, Configuration.GetSection("ProcessTags:ProcessTagDesc").Value),
                new GridColumnOption(14, Localize["List_ObjectType"]),
                new GridColumnOption(15, Localize["List_CreationDate"]),
                new GridColumnOption(16, Localize["List_ActivityState"]),
                new GridColumnOption(17, Localize["List_TypeString"])
            ];
        }

        /// <summary>
        /// Choices offered by the status filter. Each option's value and label are the same
        /// localized text, and GetOverviewStateFromFilter later maps that text back to an
        /// OverviewStates value.
        /// </summary>
        protected List<SelectFilterOption> StatusFilterOptions
        {
            get
            {
                // The keys here match the keys that GetOverviewStateFromFilter compares against,
                // so every option the user can pick maps to a state.
                string[] theTags =
                [
                    "Activity_Status_Processing1",
                    "Activity_Status_Processing2",
                    "Activity_Status_Processing3",
                    "Activity_Status_Imported",
                    "Activity_Status_Error",
                    "Activity_Status_Completed",
                    "ModuleZoneSelection_Ready",
                    "ModuleZoneSelection_Suspended",
                    "ModuleValidation",
                    "ModuleDocReview"
                ];
                // Distinct removes options whose translations coincide. For example, if two keys
                // both translate to "Ready", only one "Ready" option is shown.
                return theTags
                    .Select(key => Localize[key].Value)
                    .Distinct()
                    .Select(text => new SelectFilterOption(text, text))
                    .ToList();
            }
        }

        /// <summary>
        /// Builds the filter list for one grid read. Search-text filters come first and grid column
        /// filters follow, and every filter on the activitystate field then gets its OverviewState
        /// resolved.
        /// </summary>
        private List<FilterCondition> BuildFilters(GridReadEventArgs args)
        {
            // The search text is lower-cased before it is parsed. A null view model or a null
            // search text passes null on to CleanBatchFilter.
            var theFilters = CleanBatchFilter(ViewModel?.SearchText?.ToLower());
            theFilters.AddRange(TranslateGridFilters(args));

            // The field name is compared without regard to case, so "ActivityState" from the grid
            // and "activitystate" from the search text are both handled.
            foreach (var item in theFilters.Where(p => p.FieldName.Equals("activitystate", StringComparison.OrdinalIgnoreCase)))
            {
                ApplyOverviewState(item);
            }
            return theFilters;
        }

        /// <summary>
        /// Resolves the state for the filter itself and for its OrCondition. Only that one OR level
        /// is handled: an OrCondition nested inside the OrCondition keeps its state untouched.
        /// </summary>
        private void ApplyOverviewState(FilterCondition filter)
        {
            filter.OverviewState = GetOverviewStateFromFilter(filter.Value);

            if (filter.OrCondition != null)
            {
                filter.OrCondition.OverviewState = GetOverviewStateFromFilter(filter.OrCondition.Value);
            }
        }

        /// <summary>
        /// Maps a localized status label back to an OverviewStates value by comparing it with each
        /// key's translation, ignoring case. The checks run in a fixed order and the first match
        /// wins, so if two keys share a translation, the key tested earlier decides the state.
        /// </summary>
        private OverviewStates GetOverviewStateFromFilter(string? searchText)
        {
            // Null, empty or whitespace input returns Undefined before any translation is looked
            // up.
            var lowerSearch = searchText?.ToLower();

            if (string.IsNullOrWhiteSpace(lowerSearch))
            {
                return OverviewStates.Undefined;
            }

            // Processing3 is tested before Processing2 and Processing1. A label shared by these
            // keys therefore maps to InUse.
            if (lowerSearch.Equals(GetTranslation("Activity_Status_Processing3"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.InUse;
            }
            if (lowerSearch.Equals(GetTranslation("Activity_Status_Processing2"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.Completing;
            }
            if (lowerSearch.Equals(GetTranslation("Activity_Status_Processing1"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.Processing;
            }
            if (lowerSearch.Equals(GetTranslation("Activity_Status_Error"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.Error;
            }
            if (lowerSearch.Equals(GetTranslation("Activity_Status_Imported"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.Queue;
            }
            if (lowerSearch.Equals(GetTranslation("ModuleZoneSelection_Suspended"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.Suspended;
            }
            if (lowerSearch.Equals(GetTranslation("Activity_Status_Completed"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.Downloadable;
            }
            if (lowerSearch.Equals(GetTranslation("ModuleZoneSelection_Ready"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.ZoneSelectionModule;
            }
            if (lowerSearch.Equals(GetTranslation("ModuleValidation"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.ValidationModule;
            }
            if (lowerSearch.Equals(GetTranslation("ModuleDocReview"), StringComparison.OrdinalIgnoreCase))
            {
                return OverviewStates.DocReviewModule;
            }

            // Text that matches no known label, such as a partial word like "proc", yields
            // Undefined.
            return OverviewStates.Undefined;
        }

        /// <summary>
        /// Handler for the refresh service's tick. It is async void because it is an event handler.
        /// The empty catch swallows any failure, so no exception escapes to the service that raises
        /// the event.
        /// </summary>
        private async void HandleRefreshCollection()
        {
            // Guards against overlapping refreshes: a tick that arrives while a rebind is still
            // running returns at once.
            if (_isRefreshing) return;

            // The thread's current cultures are saved so that the finally block can restore them
            // after the refresh.
            var curr = System.Globalization.CultureInfo.CurrentCulture;
            var currUI = System.Globalization.CultureInfo.CurrentUICulture;
            try
            {
                _isRefreshing = true;

                // The culture captured on the first render is applied while the rebind runs, so
                // the lookups and formatting it triggers use the page's culture. If no culture was
                // captured, the current one stays.
                System.Globalization.CultureInfo.CurrentCulture = _uiCulture ?? curr;
                System.Globalization.CultureInfo.CurrentUICulture = _uiCulture ?? currUI;

                // Both calls go through InvokeAsync, so the rebind and the re-render run on the
                // component's dispatcher even when the tick arrives from another thread.
                await InvokeAsync(RefreshCollection);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The cultures and the guard flag are reset even when the refresh throws. Without
                // this, one failure would block every later tick.
                System.Globalization.CultureInfo.CurrentCulture = curr;
                System.Globalization.CultureInfo.CurrentUICulture = currUI;
                _isRefreshing = false;
            }
        }

        /// <summary>
        /// Asks the grid to rebind, which makes it call ReadItems again with its current page,
        /// filters and sorts.
        /// </summary>
        protected void RefreshCollection()
        {
            // It does nothing once the page is disposed, before the view model exists, or before
            // the grid reference is set. This covers ticks that race with the first render or with
            // disposal.
            if (isDisposed || ViewModel == null || theGridReference == null)
            {
                return;
            }

            theGridReference.Rebind();
        }

        /// <summary>
        /// Pressing Enter in the search box re-queries from the first page. Other keys only update
        /// the bound text.
        /// </summary>
        protected void SearchKeyDown(KeyboardEventArgs args)
        {
            try
            {
                if (args.Key.Equals("Enter"))
                {
                    // The page is reset to 1 so that a narrower search doesn't leave the user on a
                    // page past the end of the new results.
                    CurrentPage = 1;
                    RefreshCollection();
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error SearchKeyDown");
                SendError("Error_Refresh");
            }
        }

        /// <summary>
        /// Filters BatchCollectionInternal in memory with the filters parsed from searchText. A
        /// process is kept only when every filter passes, and the result is stored in
        /// BatchCollectionFiltered, ordered by ProcessId. An unknown field name throws, and through
        /// the SearchText setter that exception reaches whoever assigned the text.
        /// </summary>
        private void FilterCollection()
        {
            List<ExternalProcessInfo> theProcesses = [];

            // The text is lower-cased before parsing, while each field is lower-cased at
            // comparison time, so the matching ignores case.
            List<FilterCondition>? filters = CleanBatchFilter(searchText?.ToLower());

            // The caller must make sure BatchCollectionInternal is not null. SearchText checks
            // this before it calls this method.
            foreach (ExternalProcessInfo process in BatchCollectionInternal)
            {
                // With no filters, every process is kept unchanged.
                if (filters != null && filters.Any())
                {
                    // found starts true and ANDs the filters together. After the first failing
                    // filter it turns false, and the if (found) below skips the remaining filters
                    // for this process.
                    bool found = true;
                    foreach (FilterCondition filter in filters)
                    {
                        // The continue statements in the cases below move on to the next filter.
                        // Since found is then false, those later filters are skipped.
                        if (found)
                        {
                            // The literal value "null" switches the test from a substring match to
                            // an emptiness check on the field.
                            var useEmpty = filter.Value.Equals("null");
                            // Every condition other than NotEqual counts as "must contain".
                            // NotEqual inverts each test. For example, a user NotEqual "bob"
                            // filter excludes "Bobby", because "bobby" contains "bob" and true !=
                            // false.
                            var shouldContain = filter.Condition != FilterCondition.Conditions.NotEqual;
                            var theValue = filter.Value;
                            // Each named case tests one property of the process. The cases differ
                            // only in which property they read, apart from "activitystate", "all"
                            // and "order".
                            switch (filter.FieldName)
                            {
                                // For example, user = "null" keeps processes with an empty or
                                // whitespace user. Combined with NotEqual it keeps only processes
                                // that have a user.
                                case "user":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.User) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.User.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "processtag1":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessTag1) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessTag1.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "processtag2":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessTag2) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessTag2.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "processtag3":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessTag3) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessTag3.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "processtag4":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessTag4) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessTag4.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "processtag5":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessTag5) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessTag5.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "processtagdesc":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessTagDescription) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessTagDescription.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "activityname":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ActivityName) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ActivityName.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "note":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ExternalProcessNote) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ExternalProcessNote.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "account":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.Account) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.Account.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                case "workflow":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.Workflow) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.Workflow.ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                // This case compares the enum name of ActivityState, as given by
                                // ToString, not the localized status label used by the grid's
                                // status filter.
                                case "activitystate":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ActivityState.ToString()) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ActivityState.ToString().ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                // TypeString is read with ?., so a null value yields a null
                                // comparison result. Null never equals true or false, so such a
                                // process fails this filter under either condition.
                                case "typestring":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.TypeString) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.TypeString?.ToString().ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                // ProcessId is compared as text, so the value "12" matches ids 12,
                                // 112 and 1203.
                                case "processid":
                                    {
                                        if (useEmpty)
                                        {
                                            if (string.IsNullOrWhiteSpace(process.ProcessId.ToString()) != shouldContain)
                                            {
                                                found = false;
                                                continue;
                                            }
                                        }
                                        else
                                        if (process.ProcessId.ToString().ToLower().Contains(theValue) != shouldContain)
                                        {
                                            found = false;
                                            continue;
                                        }
                                    }
                                    break;
                                // "all" searches across every text column. With a must-contain
                                // condition, one matching field is enough to keep the process.
                                // With NotEqual, the process is kept only if none of the fields
                                // contains the value.
                                case "all":
                                    {
                                        // For example, "acme" keeps a process whose Account or
                                        // Workflow contains "acme". The NotEqual form drops that
                                        // same process.
                                        if (shouldContain)
                                        {
                                            // ProcessId is compared without lower-casing, since
                                            // its text has no letters to fold.
                                            if (
                                                process.Workflow.ToLower().Contains(theValue) == shouldContain ||
                                                process.Account.ToLower().Contains(theValue) == shouldContain ||
                                                process.ProcessId.ToString().Contains(theValue) == shouldContain ||
                                                process.ProcessTag1.ToLower().Contains(theValue) == shouldContain ||
                                                process.ProcessTag2.ToLower().Contains(theValue) == shouldContain ||
                                                process.ProcessTag3.ToLower().Contains(theValue) == shouldContain ||
                                                process.ProcessTag4.ToLower().Contains(theValue) == shouldContain ||
                                                process.ProcessTag5.ToLower().Contains(theValue) == shouldContain ||
                                                process.ProcessTagDescription.ToLower().Contains(theValue) == shouldContain ||
                                                process.ExternalProcessNote.ToLower().Contains(theValue) == shouldContain ||
                                                process.User.ToLower().Contains(theValue) == shouldContain ||
                                                process.ActivityName?.ToLower().Contains(theValue) == shouldContain ||
                                                process.ActivityState.ToString().ToLower().Contains(theValue) == shouldContain ||
                                                process.TypeString.ToLower().Contains(theValue) == shouldContain
                                                )
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // In this branch shouldContain is false, so each
                                            // clause demands that the field does not contain the
                                            // value, and all of them must hold.
                                            if (
                                            process.Workflow.ToLower().Contains(theValue) == shouldContain &&
                                            process.Account.ToLower().Contains(theValue) == shouldContain &&
                                            process.ProcessId.ToString().Contains(theValue) == shouldContain &&
                                            process.ProcessTag1.ToLower().Contains(theValue) == shouldContain &&
                                            process.ProcessTag2.ToLower().Contains(theValue) == shouldContain &&
                                            process.ProcessTag3.ToLower().Contains(theValue) == shouldContain &&
                                            process.ProcessTag4.ToLower().Contains(theValue) == shouldContain &&
                                            process.ProcessTag5.ToLower().Contains(theValue) == shouldContain &&
                                            process.ProcessTagDescription.ToLower().Contains(theValue) == shouldContain &&
                                            process.ExternalProcessNote.ToLower().Contains(theValue) == shouldContain &&
                                            process.User.ToLower().Contains(theValue) == shouldContain &&
                                            process.ActivityName?.ToLower().Contains(theValue) == shouldContain &&
                                            process.ActivityState.ToString().ToLower().Contains(theValue) == shouldContain &&
                                            process.TypeString.ToLower().Contains(theValue) == shouldContain
                                            )
                                            {
                                                continue;
                                            }
                                        }
                                        // This point is reached only when the any-field or
                                        // all-fields test above failed, so the process is
                                        // excluded.
                                        found = false;
                                        continue;
                                    }
                                // An order token filters nothing and leaves found as it is, since
                                // it only runs while found is true. The sort direction is read
                                // from the raw text afterwards.
                                case "order":
                                    found = true;
                                    break;
                                // Any field name other than those above throws and aborts the
                                // whole filtering run.
                                default:
                                    throw new Exception("Unhandled filter option: " + filter.FieldName);
                            }
                        }
                    }
                    if (found)
                    {
                        theProcesses.Add(process);
                    }
                }
                else
                {
                    theProcesses.Add(process);
                }
            }
            // Ascending by ProcessId is the default, including when searchText is null. Only text
            // that contains "order=desc" gives descending order.
            if (searchText?.ToLower().Contains("order=desc") != true)
            {
                BatchCollectionFiltered = [.. theProcesses.OrderBy(p => p.ProcessId)];
            }
            else
            {
                BatchCollectionFiltered = [.. theProcesses.OrderByDescending(p => p.ProcessId)];
            }
        }

        /// <summary>
        /// Opens the batch import page. The false argument means Blazor navigates within the app
        /// rather than forcing a full page reload.
        /// </summary>
        protected void NavToBatchImport()
        {
            NavigationManager?.NavigateTo("ImportBatch", false);
        }

        /// <summary>
        /// Opens the editor that matches the activity type of a process. Null items and items not
        /// in the Ready state are ignored without any message.
        /// </summary>
        protected void LoadBatch(ExternalProcessInfo item)
        {
            if (item != null && item.ProcessState == ProcessStates.Ready)
            {
                switch (item.ActivityType)
                {
                    case ActivityTypes.DocReview:
                    case ActivityTypes.GroupageDocReview:
                        // The doc review and validation routes append the current search text as
                        // an extra path segment. For process 42 with the search "acme" this gives
                        // "docreview/42/acme"; without a search it is "docreview/42".
                        NavigationManager.NavigateTo($"docreview/{item.ProcessId}{(!string.IsNullOrWhiteSpace(ViewModel?.SearchText) ? ("/" + ViewModel.SearchText) : "")}", false);
                        break;
                    case ActivityTypes.Validation:
                    case ActivityTypes.GroupageValidation:
                        NavigationManager.NavigateTo($"validation/{item.ProcessId}{(!string.IsNullOrWhiteSpace(ViewModel?.SearchText) ? ("/" + ViewModel.SearchText) : "")}", false);
                        break;
                    case ActivityTypes.GroupageZoneSelection:
                    case ActivityTypes.ZoneSelection:
                        // Zone selection is opened by process id alone, with no search text
                        // appended.
                        NavigationManager.NavigateTo($"zoneselection/{item.ProcessId}", false);
                        break;
                    // Any activity type not listed above throws for a ready item. The exception is
                    // not caught in this method.
                    default:
                        throw new Exception("Unhandled activity type");
                }
            }
        }


        /// <summary>
        /// Hands the item to the view model together with the JS runtime, then rebinds the grid so
        /// that the rows show the new state. The rebind also happens when item is null, and the
        /// method always returns true.
        /// </summary>
        protected async Task<bool> DownloadBatchResult(ExternalProcessInfo item)
        {
            if (item != null)
            {
                ViewModel.DownloadBatchResult(item, JSRuntime);
            }
            RefreshCollection();
            return true;
        }

        /// <summary>
        /// Releases this page's resources once. A second call, or a call after disposal has
        /// completed, returns immediately.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // isDisposed is set only at the end of the disposing branch, so a call with disposing
            // false leaves it unset, and later calls still run.
            if (isDisposed) return;
            LogInfo("Dispose Overview");
            // The base class is disposed first, then this class's own references are released.
            base.Dispose(disposing);

            if (disposing)
            {
                // Unsubscribing stops the refresh service from calling into this disposed page.
                // When the first render redirected before subscribing, removing the handler has no
                // effect.
                RefreshDisplayService.OnRefreshTick -= HandleRefreshCollection;
                RefreshDisplayService = null;

                // Clears any messages still shown by the toaster, so they don't outlive the page.
                Toaster.Clear();

                // Only the view model is disposed here. The lists are cleared and all references
                // are set to null, so nothing keeps the released objects alive through this page.
                ViewModel?.Dispose();
                ViewModel = null;

                BatchCollectionFiltered?.Clear();
                BatchCollectionFiltered = null;

                BatchCollectionInternal?.Clear();
                BatchCollectionInternal = null;

                SpinnerService = null;
                ModalService = null;
                NavigationManager = null;
                // From this point RefreshCollection ignores every call, including one from a tick
                // that was already in flight during disposal.
                isDisposed = true;
            }
        }
    }
}
