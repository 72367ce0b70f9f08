/*
 * Keeps a per-user column selection, filters and sorts for grids of ExternalProcessInfo in a
 * user-settings store, under setting names built from the subclass's StateStorageKey. The column
 * ids in Columns decide which members the filter and sort maps expose. That visible set narrows
 * both the grid requests handed to TelerikFilterTranslator and the stored state restored when the
 * grid initializes. Filter and sort changes are serialized back to settings as they happen, and
 * the setting is removed when the serializer returns null. Defaults come from the required
 * configuration section DefaultColumns:{GridKey}, which also drives the default grid state pushed
 * by ResetState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CECommon.Structures;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using CyteNix.Services;
using CyteNix.Shared;

namespace CyteNix.Pages
{

    /// <summary>
    /// Generic base for grid pages; TLocalize is only passed through to CompBase and constrained to
    /// a Telerik component type.
    /// </summary>
    public abstract class CompBaseWithGrid<TLocalize>: CompBase<TLocalize> where TLocalize : Telerik.Blazor.Components.Common.BaseComponent
    {
        /// <summary>
        /// Each subclass supplies its key, and every setting name and the configuration section are
        /// derived from it through GridKey.
        /// </summary>
        protected abstract String StateStorageKey { get; }

        [Inject]
        private LocalStorage LocalStorage { get; set; }

        [Inject]
        protected IUserSettingsService UserSettingsService { get; set; }

        /// <summary>
        /// Holds ExternalProcessInfoColumn values as ints, in display order. It is empty until a
        /// page assigns it, and while empty both visible-member sets come back empty.
        /// </summary>
        protected List<int> Columns { get; set; } = new List<int>();

        /// <summary>
        /// ResetState calls SetStateAsync on this reference, so it must be bound to the rendered
        /// grid before that call.
        /// </summary>
        protected TelerikGrid<ExternalProcessInfo> theGridReference;

        private GridState<ExternalProcessInfo> OrgState { get; set; }

        protected internal Int32 UserId { get; set; }

        /// <summary>
        /// Every "StorageKey" occurrence is removed, e.g. "ProcessesStorageKey" becomes
        /// "Processes".
        /// </summary>
        protected string GridKey => StateStorageKey.Replace("StorageKey", "");

        /// <summary>
        /// With GridKey "Processes" this gives "Grid.Processes.Columns", and the two names below
        /// follow the same pattern for filters and sorts.
        /// </summary>
        protected string ColumnsSettingName => "Grid." + GridKey + ".Columns";

        protected string FiltersSettingName => "Grid." + GridKey + ".Filters";

        protected string SortsSettingName => "Grid." + GridKey + ".Sorts";

        /// <summary>
        /// Maps grid column index → DB property name for columns that are filterable.
        /// Column 1 (ActivityName) is not filterable. Page classes override <c>FilterableColumnMembers</c>
        /// to restrict (or extend) this list per grid.
        /// </summary>
        protected virtual Dictionary<int, string> FilterableColumnMembers => new()
        {
            [(int)ExternalProcessInfoColumn.ProcessId]              = "ProcessId",
            [(int)ExternalProcessInfoColumn.ProcessTag1]            = "ProcessTag1",
            [(int)ExternalProcessInfoColumn.ProcessTag2]            = "ProcessTag2",
            [(int)ExternalProcessInfoColumn.ProcessTag3]            = "ProcessTag3",
            [(int)ExternalProcessInfoColumn.ProcessTag4]            = "ProcessTag4",
            [(int)ExternalProcessInfoColumn.ProcessTag5]            = "ProcessTag5",
            [(int)ExternalProcessInfoColumn.ExternalProcessNote]    = "ExternalProcessNote",
            [(int)ExternalProcessInfoColumn.Account]                = "Account",
            [(int)ExternalProcessInfoColumn.Workflow]               = "Workflow",
            [(int)ExternalProcessInfoColumn.UserCreation]           = "UserCreation",
            [(int)ExternalProcessInfoColumn.ProcessTagDescription]  = "ProcessTagDescription",
            [(int)ExternalProcessInfoColumn.DateCreated]            = "DateCreated",
            [(int)ExternalProcessInfoColumn.ActivityStateString]    = "ActivityStateString",
        };

        /// <summary>
        /// Same index-to-member mapping used for sorting, which also lists Priority,
        /// ImportObjectType and TypeString. Subclasses override it per grid.
        /// </summary>
        protected virtual Dictionary<int, string> SortableColumnMembers => new()
        {
            [(int)ExternalProcessInfoColumn.ProcessId]              = "ProcessId",
            [(int)ExternalProcessInfoColumn.ProcessTag1]            = "ProcessTag1",
            [(int)ExternalProcessInfoColumn.ProcessTag2]            = "ProcessTag2",
            [(int)ExternalProcessInfoColumn.ProcessTag3]            = "ProcessTag3",
            [(int)ExternalProcessInfoColumn.ProcessTag4]            = "ProcessTag4",
            [(int)ExternalProcessInfoColumn.ProcessTag5]            = "ProcessTag5",
            [(int)ExternalProcessInfoColumn.ExternalProcessNote]    = "ExternalProcessNote",
            [(int)ExternalProcessInfoColumn.Account]                = "Account",
            [(int)ExternalProcessInfoColumn.Workflow]               = "Workflow",
            [(int)ExternalProcessInfoColumn.UserCreation]           = "UserCreation",
            [(int)ExternalProcessInfoColumn.Priority]               = "Priority",
            [(int)ExternalProcessInfoColumn.ProcessTagDescription]  = "ProcessTagDescription",
            [(int)ExternalProcessInfoColumn.ImportObjectType]       = "ImportObjectType",
            [(int)ExternalProcessInfoColumn.DateCreated]            = "DateCreated",
            [(int)ExternalProcessInfoColumn.ActivityStateString]    = "ActivityStateString",
            [(int)ExternalProcessInfoColumn.TypeString]             = "TypeString",
        };

        /// <summary>
        /// Keeps only the members whose column is in Columns, so a hidden column can't be filtered
        /// even if a stored or incoming filter names it. Matching is case-insensitive, and the set
        /// is rebuilt on each call because the map property creates a new dictionary on each
        /// access.
        /// </summary>
        protected HashSet<string> VisibleFilterableMembers() =>
            FilterableColumnMembers
                .Where(kv => Columns.Contains(kv.Key))
                .Select(kv => kv.Value)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

        protected HashSet<string> VisibleSortableMembers() =>
            SortableColumnMembers
                .Where(kv => Columns.Contains(kv.Key))
                .Select(kv => kv.Value)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// When args or its Request is null the chain passes null, and handling that case is left
        /// to TelerikFilterTranslator.
        /// </summary>
        protected List<FilterCondition> TranslateGridFilters(GridReadEventArgs args) =>
            TelerikFilterTranslator.ToFilterConditions(args?.Request?.Filters, VisibleFilterableMembers());

        protected List<SortCondition> TranslateGridSorts(GridReadEventArgs args) =>
            TelerikFilterTranslator.ToSortConditions(args?.Request?.Sorts, VisibleSortableMembers());

        /// <summary>
        /// Parses the configured comma list, e.g. "0, 2,5" gives [0, 2, 5]. A non-numeric piece
        /// makes int.Parse throw FormatException.
        /// </summary>
        protected List<int> GetDefaultColumns()
        {
            var value = Configuration.GetSection($"DefaultColumns:{GridKey}").Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                // IsRequiredDefaultColumnsConfigurationError matches this message prefix, so the
                // two texts must change together.
                throw new InvalidOperationException(
                    $"Required configuration 'DefaultColumns:{GridKey}' is missing or empty.");
            }
            // RemoveEmptyEntries drops pieces from ",," or a trailing comma, but a piece holding
            // only spaces stays in and reaches int.Parse.
            return value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p.Trim())).ToList();
        }

        /// <summary>
        /// Loads the per-user column selection from settings. Returns the parsed column ids
        /// filtered to those still present in <paramref name="availableColumns"/>.
        /// If no value is stored, no valid id remains or loading fails, the configured defaults are returned.
        /// </summary>
        protected async Task<List<int>> LoadColumnsAsync(IEnumerable<GridColumnOption> availableColumns)
        {
            // Defaults are read outside the try block, so a missing configuration section reaches
            // the caller instead of being swallowed by the catch below.
            var defaults = GetDefaultColumns();
            try
            {
                var value = await UserSettingsService.GetAsync(UserId, ColumnsSettingName);
                if (string.IsNullOrWhiteSpace(value)) return defaults;

                var allowed = availableColumns.Select(c => c.Id).ToHashSet();
                var result = new List<int>();
                foreach (var token in value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    // For stored "3, 7, 3, x, 99" with available ids {3, 7}, the result is [3, 7]:
                    // unparsable, unknown and repeated ids are dropped, and stored order is kept.
                    if (int.TryParse(token.Trim(), out var id) && allowed.Contains(id) && !result.Contains(id))
                        result.Add(id);
                }
                // If every stored token was rejected, the defaults are returned rather than an
                // empty grid.
                return result.Count > 0 ? result : defaults;
            }
            catch (Exception)
            {
                // Settings infrastructure unavailable — fall back to defaults so the page still renders.
                return defaults;
            }
        }

        /// <summary>
        /// Persists the selection as a comma-separated string of column ids in <see cref="ColumnsSettingName"/>
        /// and triggers a re-render so the grid displays the new columns.
        /// </summary>
        protected async Task ApplyUserColumnsAsync(List<int> columns)
        {
            // Columns changes before the save, so if SetAsync throws the in-memory selection has
            // already switched. The ", " separator is accepted on reload because LoadColumnsAsync
            // trims each token.
            Columns = columns;
            await UserSettingsService.SetAsync(UserId, ColumnsSettingName, String.Join(", ", columns));
            // InvokeAsync runs StateHasChanged on the component's renderer context, since this may
            // resume on another thread after the await.
            await this.InvokeAsync(this.StateHasChanged);
        }

        /// <summary>
        /// Restores the built-in default column set. The next page load falls through to
        /// configuration defaults because no stored value is present.
        /// </summary>
        protected async Task ResetUserColumnsAsync()
        {
            // The setting is removed before defaults are read, so a missing configuration section
            // throws after the stored value is already gone.
            await UserSettingsService.RemoveAsync(UserId, ColumnsSettingName);
            Columns = GetDefaultColumns();
            await this.InvokeAsync(this.StateHasChanged);
        }

        /// <summary>
        /// Returns <c>true</c> when the supplied exception is the app's own missing-configuration
        /// error for <c>DefaultColumns:{gridKey}</c>. Other grid exceptions should still propagate.
        /// </summary>
        protected bool IsRequiredDefaultColumnsConfigurationError(Exception ex)
        {
            // Recognition depends only on the exception type and the message prefix produced by
            // GetDefaultColumns.
            return ex is InvalidOperationException
                && ex.Message.StartsWith("Required configuration 'DefaultColumns:", StringComparison.Ordinal);
        }

        /// <summary>
        /// Restores stored filters and sorts when the grid initializes, passing the visible member
        /// sets to the deserializers so entries for hidden or unknown members can be left out.
        /// Columns should be loaded before this runs, because the visible sets depend on it.
        /// Descriptors are replaced only when something was restored. Any exception leaves the
        /// grid's initial state as it was.
        /// </summary>
        protected async Task OnStateInit(GridStateEventArgs<ExternalProcessInfo> args)
        {
            try
            {
                var filtersJson = await UserSettingsService.GetAsync(UserId, FiltersSettingName);
                var filters = GridFilterStateSerializer.Deserialize(filtersJson, VisibleFilterableMembers());
                if (filters.Count > 0)
                    args.GridState.FilterDescriptors = filters;

                var sortsJson = await UserSettingsService.GetAsync(UserId, SortsSettingName);
                var sorts = GridSortStateSerializer.Deserialize(sortsJson, VisibleSortableMembers());
                if (sorts.Count > 0)
                    args.GridState.SortDescriptors = sorts;
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Persists only changes whose PropertyName is FilterDescriptors or SortDescriptors; other
        /// state changes such as paging or column resizing are not stored. Failures are swallowed
        /// so a settings error doesn't break the grid.
        /// </summary>
        protected async Task OnGridStateChanged(GridStateEventArgs<ExternalProcessInfo> args)
        {
            try
            {
                // nameof yields just "FilterDescriptors", the name the grid reports in
                // PropertyName.
                if (string.Equals(args.PropertyName, nameof(args.GridState.FilterDescriptors), StringComparison.Ordinal))
                {
                    var json = GridFilterStateSerializer.Serialize(args.GridState.FilterDescriptors);
                    // A null serialization clears the stored setting instead of saving an empty
                    // value.
                    if (json is null)
                        await UserSettingsService.RemoveAsync(UserId, FiltersSettingName);
                    else
                        await UserSettingsService.SetAsync(UserId, FiltersSettingName, json);
                }
                else if (string.Equals(args.PropertyName, nameof(args.GridState.SortDescriptors), StringComparison.Ordinal))
                {
                    var json = GridSortStateSerializer.Serialize(args.GridState.SortDescriptors);
                    if (json is null)
                        await UserSettingsService.RemoveAsync(UserId, SortsSettingName);
                    else
                        await UserSettingsService.SetAsync(UserId, SortsSettingName, json);
                }
            }
            catch (Exception)
            {}
        }

        protected async Task SaveState()
        {
        }

        protected async Task LoadState()
        {
        }

        /// <summary>
        /// Builds the configuration-based default state and applies it to the live grid.
        /// </summary>
        protected async void ResetState()
        {
            GridState<ExternalProcessInfo> startState = GetDefaultGridState();

            await theGridReference.SetStateAsync(startState);
        }

        /// <summary>
        /// Builds one GridColumnState per column index. Columns listed in the configured defaults
        /// become visible, with Index set to their position in that list, and all others are
        /// hidden. For config [0, 3, 1], column 0 gets Index 0, column 3 Index 1 and column 1 Index
        /// 2, while column 2 is hidden.
        /// </summary>
        protected GridState<ExternalProcessInfo> GetDefaultGridState()
        {
            GridState<ExternalProcessInfo> startState = new GridState<ExternalProcessInfo>();
            startState.ColumnStates = new List<GridColumnState>();

            List<int> config = GetDefaultColumns();

            startState.FilterDescriptors = new List<IFilterDescriptor>();
            startState.SortDescriptors = new List<SortDescriptor>();

            // Indexed by column number through members[idx], so its order must follow the
            // ExternalProcessInfoColumn numbering.
            List<String> members = new List<String> { "ProcessId", "ActivityName", "ProcessTag1", "ProcessTag2", "ProcessTag3",
                "ProcessTag4", "ProcessTag5", "ExternalProcessNote", "Account", "Workflow", "User", "Priority", "DocumentCount",
                "ProcessTagDescription", "TypeString", "DateString", "ActivityStateString", "TypeString"};
 
            // The loop covers every index from 0 up to and including the value of TypeString.
            int count = (int)ExternalProcessInfoColumn.TypeString;
            for(int idx = 0; idx <= count; idx++)
            {
                int colIdx = config.IndexOf(idx);
                GridColumnState cs = new GridColumnState(idx, null, false);

                if (colIdx > -1)
                {
                    cs.Visible = true;
                    cs.Index = colIdx;

                    FilterDescriptor f = null;
                    FilterDescriptor f2 = null;

                    // ProcessId, Priority and DocumentCount get int equality filters, and every
                    // other visible column gets a string Contains filter.
                    if (idx == (int)ExternalProcessInfoColumn.ProcessId || idx == (int)ExternalProcessInfoColumn.Priority || idx == (int)ExternalProcessInfoColumn.DocumentCount)
                    {
                        f = new FilterDescriptor { Member = members[idx], Operator = FilterOperator.IsEqualTo, Value = null, MemberType = typeof(int) };
                        f2 = new FilterDescriptor { Member = members[idx], Operator = FilterOperator.IsEqualTo, Value = null, MemberType= typeof(int) };
                    }
                    else
                    {
                        f = new FilterDescriptor { Member = members[idx], Operator = FilterOperator.Contains, Value = null, MemberType = typeof(string) };
                        f2 = new FilterDescriptor { Member = members[idx], Operator = FilterOperator.Contains, Value = null, MemberType = typeof(string) };
                    }

                    // Each visible column receives an And composite of two value-less descriptors
                    // on the same member, so the grid starts with empty filter entries in place.
                    startState.FilterDescriptors.Add(new CompositeFilterDescriptor
                    {
                        FilterDescriptors = new FilterDescriptorCollection
                        {
                            f,
                            f2
                        },
                        LogicalOperator = FilterCompositionLogicalOperator.And
                    });
                }

                // Only these columns get a fixed width; the rest keep whatever width the
                // GridColumnState constructor leaves.
                switch((ExternalProcessInfoColumn)idx)
                {
                    case ExternalProcessInfoColumn.ProcessId:
                        cs.Width = "100px";
                        break;

                    case ExternalProcessInfoColumn.Priority:
                    case ExternalProcessInfoColumn.DocumentCount:
                        cs.Width = "120px";
                        break;

                    case ExternalProcessInfoColumn.ActivityStateString:
                        cs.Width = "144px";
                        break;
                }
                
                startState.ColumnStates.Add(cs);
            }

            return startState;
        }

        /// <summary>
        /// Returns at once if already disposed. On a disposing call it attempts SaveState, ignoring
        /// its errors, before handing disposal to the base class.
        /// </summary>
        protected override async void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }
            if (disposing)
            {
                try
                {
                    await this.SaveState();
                }
                catch (Exception)
                {
                }
                base.Dispose(disposing);
            }
        }
    }
}
