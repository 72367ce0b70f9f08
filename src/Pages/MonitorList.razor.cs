/*
 * Code-behind for a Blazor page that lists monitored processes in a Telerik grid and offers a
 * context menu of actions on them. On first render it loads the user's claims and refuses users
 * without the Monitoring module. It then builds a MonitorListViewModel wired to this page's
 * refresh, message and log callbacks, loads the columns and builds the menu. Grid reads flow
 * through ReadItems, which merges the search text with the grid's filters and asks the view model
 * for a page. A right-click fixes the selection, enables menu entries by position and shows the
 * menu. Clicks dispatch either to an item's Action or to a parsed rollback command.
 */
using CECommon;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Monitor;
using CyteNix.Services;
using CyteNix.Shared;
using Telerik.Blazor.Components;

namespace CyteNix.Pages;

/// <summary>
/// One entry of the row context menu: either a separator, a clickable entry or a parent whose Items
/// form a submenu.
/// </summary>
public class ContextMenuItem
{
    public string? Text { get; set; }
    public string? CommandName { get; set; }
    public string? Icon { get; set; }
    public bool Disabled { get; set; }
    public bool Separator { get; set; }
    /// <summary>
    /// Submenu entries, or null for a plain entry.
    /// </summary>
    public List<ContextMenuItem>? Items { get; set; }
    /// <summary>
    /// Runs on click; when it is null, ContextMenuClickHandler falls back to CommandName instead.
    /// </summary>
    public Action? Action { get; set; }
}

public class MonitorListModel : CompBaseWithGrid<MonitorList>
{
    [Inject] private IServiceScopeFactory ScopeFactory { get; set; }
    [Inject] private ModalService ModalService { get; set; }
    [Inject] private SpinnerService SpinnerService { get; set; }
    [Inject] private RefreshDisplayService RefreshDisplayService { get; set; }
    [Inject] private IStringLocalizer<MonitorList> L { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [CascadingParameter] private Task<AuthenticationState>? AuthenticationStateTask { get; set; }

    /// <summary>
    /// Null until the first render completes, so handlers reached earlier must tolerate or guard
    /// against a null view model.
    /// </summary>
    protected internal MonitorListViewModel? ViewModel { get; set; }
    protected override string StateStorageKey => "MonitorListStorageKey";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The cascading task is awaited only on the first render; authState and its User are
            // then assumed non-null.
            var authState = await AuthenticationStateTask;

            // The scope only lives long enough to resolve ProjectManager and load claims; the view
            // model receives the scope factory to open its own scopes later.
            using (var scope = ScopeFactory.CreateScope())
            {

                var projectManager = scope.ServiceProvider.GetService<ProjectManager>()!;
                var claims = await projectManager.LoadClaims(authState!.User!);
                // A user lacking the Monitoring module gets an UnauthorizedAccessException from
                // the first render instead of a page.
                if (!claims.HasModule(CECommon.Modules.Monitoring))
                {
                    throw new UnauthorizedAccessException();
                }
                // Falls back to 0 when the claims carry no user.
                UserId = claims.User?.Id ?? 0;
                ViewModel = new MonitorListViewModel(claims, ModalService, ScopeFactory);
                ViewModel.SpinnerService = SpinnerService;
                // These delegates let the view model redraw the page, rebind the grid, show
                // messages and log through the page's base class without holding the component
                // itself.
                ViewModel.StateHasChanged = (() => { StateHasChanged(); });
                ViewModel.RefreshCollectionAction = (() => { RefreshCollection(); });
                ViewModel.SendMessageAction = (title, message, parameters) => SendMessage(message, parameters, title);
                ViewModel.SendErrorAction = (title, message, parameters) => SendError(message, parameters, title);
                ViewModel.LogInfo = (message, parameters) => base.LogInfo(message, parameters);
                ViewModel.LogError = (message, parameters, exception) => base.LogError(exception, message, parameters);
                ViewModel.LogDebug = (message, parameters) => base.LogDebug(message, parameters);
                ViewModel.Localize = base.Localize!;
            }

            // Columns, the context menu and the refresh subscription are set up only after the
            // view model exists, because the refresh path and the menu actions use it.
            Columns = await LoadColumnsAsync(GetAvailableColumns());
            InitializeContextMenu();
            StateHasChanged();
            // Subscribed last and removed again in Dispose; each tick rebinds the grid.
            RefreshDisplayService.OnRefreshTick += HandleRefreshCollection;
        }
    }

    /// <summary>
    /// Runs on the refresh service's thread, so both calls are marshalled onto the renderer with
    /// InvokeAsync. Any exception is dropped so that it cannot escape this async void handler.
    /// </summary>
    private async void HandleRefreshCollection()
    {
        try
        {
            await InvokeAsync(RefreshCollection);
            await InvokeAsync(StateHasChanged);
        } catch (Exception)
        { }
    }




    /// <summary>
    /// Telerik's read callback, reached on each rebind, page change, sort or filter.
    /// </summary>
    public async Task ReadItems(GridReadEventArgs args)
    {
        // skip holds the grid's page number, not a row offset: page 3 with size 15 passes (3, 15)
        // to the view model.
        int skip = args.Request.Page;
        int take = args.Request.PageSize;

        try
        {
            var filterConditions = BuildFilters(args);
            var sortConditions = TranslateGridSorts(args);
            // Sorting and filtering happen in the view model query; the grid only shows the
            // returned page and uses TotalRecords for its pager.
            var dataResult = await ViewModel!.RefreshCollection(skip, take, filterConditions!, sortConditions);

            args.Total = dataResult.TotalRecords;
            args.Data = dataResult.Items;
            StateHasChanged();

        }
        catch (Exception ex)
        {
            // On failure args.Data and args.Total stay unset, and the error is only logged.
            base.LogError(ex, "Failed to read monitor list items", null);
            return;
        }
    }

    /// <summary>
    /// Ids 0 to 17 identify the columns. Headers 2 to 6 and 13 come from the ProcessTags
    /// configuration section rather than the localizer, so a missing key yields a null header.
    /// </summary>
    protected List<GridColumnOption> GetAvailableColumns()
    {
        return new List<GridColumnOption>
        {
            new GridColumnOption(0, Localize!["List_Id"]),
            new GridColumnOption(1, Localize!["List_Activity"]),
            new GridColumnOption(2, Configuration.GetSection("ProcessTags:ProcessTag1").Value!),
            new GridColumnOption(3, Configuration.GetSection("ProcessTags:ProcessTag2").Value!),
            new GridColumnOption(4, Configuration.GetSection("ProcessTags:ProcessTag3").Value!),
            new GridColumnOption(5, Configuration.GetSection("ProcessTags:ProcessTag4").Value!),
            new GridColumnOption(6, Configuration.GetSection("ProcessTags:ProcessTag5").Value!),
            new GridColumnOption(7, Localize!["List_Note"]),
            new GridColumnOption(8, Localize!["List_Account"]),
            new GridColumnOption(9, Localize!["List_Flow"]),
            new GridColumnOption(10, Localize!["List_User"]),
            new GridColumnOption(11, Localize!["List_Priority"]),
            new GridColumnOption(12, Localize!["List_NbrDocs"]),
            new GridColumnOption(13, Configuration.GetSection("ProcessTags:ProcessTagDesc").Value!),
            new GridColumnOption(14, Localize!["List_ImportObjectType"]),
            new GridColumnOption(15, Localize!["List_CreationDate"]),
            new GridColumnOption(16, Localize!["List_ActivityState"]),
            new GridColumnOption(17, Localize!["List_TypeString"]),
        };
    }

    /// <summary>
    /// The search text is lower-cased before cleaning, and is null when there is no view model or
    /// no search text. The grid's own column filters are appended after it.
    /// </summary>
    private List<FilterCondition>? BuildFilters(GridReadEventArgs args)
    {
        var filters = CleanBatchFilter(ViewModel?.SearchText?.ToLower());
        filters!.AddRange(TranslateGridFilters(args));

        return filters;
    }

    /// <summary>
    /// Each context action first copies the grid's current selection into the view model, then runs
    /// on it.
    /// </summary>
    protected void OnContextReprocess()
    {
        InitializeContextEvent().RemoveAndReprocess();
    }

    protected void OnContextRemove()
    {
        InitializeContextEvent().RemoveAndDelete();

    }

    protected void OnContextRemoveAndMoveToFolder()
    {

    }

    protected async Task OnContextChangeState(ActivityStates state)
    {
        await InitializeContextEvent().ChangeState(state);
    }

    protected void OnContextRollbackToActivity(string activityName, int activityId)
    {
        InitializeContextEvent().ChangeActivity(activityName, activityId);
    }

    protected async Task OnContextChangePriority(int priority)
    {
        await InitializeContextEvent().ChangePriority(priority);
    }

    /// <summary>
    /// async void because it is bound to a menu item's Action.
    /// </summary>
    protected async void OnContextShowLog()
    {
        await InitializeContextEvent().DownloadLog(JSRuntime);
    }


    protected async void OnContextShowHistory()
    {
        await InitializeContextEvent().ShowHistory();
    }

    protected void OnContextForceDeletion()
    {
        InitializeContextEvent().ForceDeletion();
    }



    /// <summary>
    /// The order of this list matters: OnContextMenu enables entries by index. Index 0 is
    /// reprocess, 1 remove, 3 change state, 4 change priority, 6 rollback, 8 show log, 9 show
    /// history and 11 force deletion; 2, 5, 7 and 10 are separators.
    /// </summary>
    private void InitializeContextMenu()
    {
        MenuItems = new List<ContextMenuItem>
            {
                new ContextMenuItem
                {
                    // The top-level texts come from the page localizer L, while the state submenu
                    // shows raw enum names.
                    Text = L["Activity_Reprocess"],
                    Icon = "information",
                    Action = OnContextReprocess
                },
                new ContextMenuItem
                {
                    Text = L["Activity_Remove"],
                    Icon = "delete",
                    Action = OnContextRemove
                },
                new ContextMenuItem{ Separator = true },
                new ContextMenuItem
                {
                    Text = L["Activity_ChangeState"],
                    Items = new List<ContextMenuItem>
                    {
                        new ContextMenuItem
                        {
                            // Submenu order is relied on too: Items[1] to Items[3] (WaitForReply,
                            // Ok, Terminated) are disabled by OnContextMenu, while Recieved stays
                            // enabled.
                            Text = ActivityStates.Recieved.ToString(),
                            Action = async ()=> await OnContextChangeState(ActivityStates.Recieved)
                        },
                        new ContextMenuItem
                        {
                            Text = ActivityStates.WaitForReply.ToString(),
                            Action = async()=> await OnContextChangeState(ActivityStates.WaitForReply)

                        },
                        new ContextMenuItem
                        {
                            Text = ActivityStates.Ok.ToString(),
                            Action = async()=> await OnContextChangeState(ActivityStates.Ok)
                        },
                        new ContextMenuItem
                        {
                            Text = ActivityStates.Terminated.ToString(),
                            Action = async()=> await OnContextChangeState(ActivityStates.Terminated)
                        }
                    }
                },
                new ContextMenuItem
                {
                    Text = L["Activity_ChangePriority"],
                    Icon = "delete",
                    Items = new List<ContextMenuItem>
                    {
                        new ContextMenuItem
                        {
                            // Priorities 1 to 9, each passed straight to the view model.
                            Text = "1",
                            Action = async () => await OnContextChangePriority(1)
                        },
                        new ContextMenuItem
                        {
                            Text = "2",
                            Action = async () => await OnContextChangePriority(2)
                        },
                        new ContextMenuItem
                        {
                            Text = "3",
                            Action = async () => await OnContextChangePriority(3)
                        },
                        new ContextMenuItem
                        {
                            Text = "4",
                            Action = async () => await OnContextChangePriority(4)
                        },
                        new ContextMenuItem
                        {
                            Text = "5",
                            Action = async () => await OnContextChangePriority(5)
                        },
                        new ContextMenuItem
                        {
                            Text = "6",
                            Action = async () => await OnContextChangePriority(6)
                        },
                        new ContextMenuItem
                        {
                            Text = "7",
                            Action = async () => await OnContextChangePriority(7)
                        },
                        new ContextMenuItem
                        {
                            Text = "8",
                            Action = async () => await OnContextChangePriority(8)
                        },
                        new ContextMenuItem
                        {
                            Text = "9",
                            Action = async () => await OnContextChangePriority(9)
                        }
                    }
                },
                new ContextMenuItem{ Separator = true },
                new ContextMenuItem
                {
                    Text = L["Activity_Rollback"],
                    Items = new List<ContextMenuItem>()
                },
                new ContextMenuItem{ Separator = true },
                new ContextMenuItem
                {
                    Text = L["Activity_ShowLog"],
                    Icon = "information",
                    Action = OnContextShowLog
                },
                new ContextMenuItem
                {
                    Text = L["Activity_ShowHistory"],
                    Icon = "information",
                    Action = OnContextShowHistory
                },
                new ContextMenuItem{ Separator = true },
                new ContextMenuItem
                {
                    Text = L["Activity_ForceDeletion"],
                    Icon = "information",
                    Action = OnContextForceDeletion
                }
            };
    }

    /// <summary>
    /// Overwrites the view model's selection with the grid's selected rows, so every action works
    /// on what the grid currently shows as selected.
    /// </summary>
    private MonitorListViewModel InitializeContextEvent()
    {
        ViewModel!.SelectedItems = theGridReference.SelectedItems;
        return ViewModel;
    }

    protected void SearchKeyDown(KeyboardEventArgs args)
    {
        // Only Enter runs the search, and it restarts from page 1.
        if (args.Key.Equals("Enter"))
        {
            CurrentPage = 1;
            RefreshCollection();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Skipped after disposal or before the view model and grid reference exist. Otherwise Rebind
    /// makes the grid call ReadItems again.
    /// </summary>
    protected void RefreshCollection()
    {
        if (isDisposed || ViewModel == null || theGridReference == null)
        {
            return;
        }

        theGridReference.Rebind();
    }

    #region content menu handlers

    public List<ContextMenuItem> MenuItems { get; set; }
    protected TelerikContextMenu<ContextMenuItem> TheContextMenu { get; set; }
    /// <summary>
    /// Set only by InitializeMenu.
    /// </summary>
    protected ExternalProcessInfo? LastClickedItem { get; set; }


    /// <summary>
    /// Example: with rows A and B selected, right-clicking C turns the selection into [C], while
    /// right-clicking B keeps [A, B].
    /// </summary>
    protected async Task OnContextMenu(GridRowClickEventArgs args)
    {
        var targetItem = args.Item as ExternalProcessInfo;
        // The view model's selection is copied, so clearing it here does not change the grid's own
        // list.
        var items = ViewModel!.SelectedItems.ToList();

        if (!items.Contains(targetItem!))
        {
            items.Clear();
            items.Add(targetItem!);
        }
        ViewModel.SelectedItems = items;

        // Also true when the list is empty; an empty list is already covered by hasNoItems.
        var isNotSingle = items.Count != 1;
        // Every rule below disables on an empty selection.
        var hasNoItems = !items.Any();
        // True when any selected process is in one of the four SW process states; most actions are
        // then disabled.
        var hasSW = items.Any(p => p.ProcessState == ProcessStates.SW || p.ProcessState == ProcessStates.SW4FD
             || p.ProcessState == ProcessStates.SW4RD || p.ProcessState == ProcessStates.SW4ToF);
        // True when every selected item matches the first one's process state, activity state and
        // activity name, which changing state requires.
        var isAllTheSameType = items.Any() && items.All(p=> p.ProcessState == items[0].ProcessState && 
            p.ActivityState == items[0].ActivityState && p.ActivityName.Equals(items[0].ActivityName));

        // The indices follow the order built in InitializeContextMenu; inserting or moving an
        // entry there shifts these rules.
        MenuItems[0].Disabled = hasNoItems || hasSW;
        MenuItems[1].Disabled = hasNoItems || hasSW;
        MenuItems[2].Disabled = hasNoItems || hasSW;
        MenuItems[3].Disabled = hasNoItems || !isAllTheSameType;
        MenuItems[4].Disabled = hasNoItems || hasSW;
        MenuItems[5].Disabled = hasNoItems || hasSW;
        MenuItems[7].Disabled = hasNoItems || hasSW;
        MenuItems[11].Disabled = hasNoItems;

        // Rollback, show log and show history act on exactly one item.
        MenuItems[6].Disabled = hasNoItems || isNotSingle || hasSW;
        MenuItems[8].Disabled = hasNoItems || isNotSingle;
        MenuItems[9].Disabled = hasNoItems || isNotSingle;

        // WaitForReply, Ok and Terminated are offered only when every selected process is in state
        // D.
        var hasNotDeleted = items.Any(p => p.ProcessState != ProcessStates.D);
        MenuItems[3].Items[1].Disabled = hasNotDeleted;
        MenuItems[3].Items[2].Disabled = hasNotDeleted;
        MenuItems[3].Items[3].Disabled = hasNotDeleted;

        // Rollback things
        // Rollback should happen only for 1 item at a time.
        if (!hasNoItems && !isNotSingle && !hasSW)
        {
            // With exactly one item selected it is always targetItem, because the selection either
            // already held only it or was replaced by it.
            var rollbackActivities = await ViewModel.LoadRollbackSteps(targetItem!.ProcessId);
            // Rollback entries carry no Action; their CommandName encodes name and id, such as
            // ROLLBACK||Review||42, for ContextMenuClickHandler. When this block is skipped the
            // old entries stay, but index 6 is then disabled.
            MenuItems[6].Items.Clear();
            foreach (var activity in rollbackActivities)
            {
                MenuItems[6].Items.Add(new ContextMenuItem
                {
                    CommandName = $"ROLLBACK||{activity.ActivityName}||{activity.Id}",
                    Text = activity.ActivityName
                });
            }
        }

        // The menu opens only for mouse events, at the click's client coordinates.
        if (args.EventArgs is MouseEventArgs mouseEventArgs)
        {
            await TheContextMenu.ShowAsync(mouseEventArgs.ClientX, mouseEventArgs.ClientY);
        }
    }


    /// <summary>
    /// Opens the menu at the given point with only the first entry's enabled state changed: enabled
    /// exactly when isSpecial is true.
    /// </summary>
    protected async Task InitializeMenu(ExternalProcessInfo? clickedItem, bool isSpecial, double x, double y)
    {
        LastClickedItem = clickedItem;
        MenuItems[0].Disabled = !isSpecial;
        await TheContextMenu.ShowAsync(x, y);
    }

    protected async Task ContextMenuClickHandler(ContextMenuItem item)
    {
        // The Action is not awaited, so async actions run as fire-and-forget and their exceptions
        // are not seen here.
        if (item.Action!=null)
        {
            item.Action.Invoke();
        }
        else
        {
            // Example: ROLLBACK||Review||42 becomes Review||42, splits into [Review, 42] and calls
            // the rollback with name Review and id 42. Parent items with neither an Action nor a
            // command do nothing.
            if (item.CommandName != null && item.CommandName.StartsWith("ROLLBACK"))
            {
                var cmdParts = item.CommandName.Replace("ROLLBACK||", "").Split("||");
                OnContextRollbackToActivity(cmdParts[0], int.Parse(cmdParts[1]));
            }
        }

    }
    #endregion


    /// <summary>
    /// Guarded by isDisposed, so a second call does nothing. The flag is set only on the disposing
    /// path.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (isDisposed)
            return;

        base.Dispose(disposing);

        if (disposing)
        {
            // Unsubscribing stops later refresh ticks from calling into this component after it is
            // gone.
            RefreshDisplayService.OnRefreshTick -= HandleRefreshCollection;
            RefreshDisplayService = null;

            MenuItems?.Clear();
            MenuItems = null;
            // The view model is disposed here, so callbacks it holds must not be invoked
            // afterwards.
            ViewModel?.Dispose();
            ViewModel = null;
            JSRuntime = null;
            SpinnerService = null;
            ModalService = null;

            isDisposed = true;
        }
    }

    /// <summary>
    /// Offered to the pager; PageSize starts at the first of these.
    /// </summary>
    protected List<int?> PageSizes { get; set; } = [15, 30, 50, null];
    protected int PageSize { get; set; } = 15;
    protected int CurrentPage { get; set; } = 1;

    /// <summary>
    /// The states the state column's filter offers: the enum name the query parses, shown localized.
    /// </summary>
    protected List<SelectFilterOption> StatusFilterOptions =>
        new[] { ("READY", "Ready"), ("SUSPENDED", "Suspended"), ("COMPLETED", "Completed"), ("ERROR", "Error"), ("PROCESSING", "Processing"), ("RESERVED", "Reserved") }
            .Select(p => new SelectFilterOption(p.Item1, L["Activity_Status_" + p.Item2])).ToList();
}
