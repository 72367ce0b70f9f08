using CECommon;
using CECommon.Structures;
using CyteNix.Data;
using CyteNix.Pages;

namespace CyteNix.Services;

public partial class MonitorService
{
    /// <summary>
    /// Opens a batch for a module as the batch screens call it; GetCurrentProcess does the work.
    /// </summary>
    public Task<Process> LoadBatchExternal(ClaimsGroup cg, int processId, DateTime timestamp, ActivityTypes activityType)
    {
        return GetCurrentProcess(processId, cg, activityType, timestamp);
    }

    public Task<List<CECommon.Structures.Services>> GetAllServices()
    {
        return GetServicesAsync();
    }

    /// <summary>
    /// Every unfinished process the claims group may see, with no state, type or count limit.
    /// </summary>
    public Task<List<ExternalProcessInfo>> GetAllExternalProcesses(ClaimsGroup cg)
    {
        return GetAllExternalProcesses(cg, null, null, null, 0);
    }

    /// <summary>
    /// One overview page for a search text: a text that names a state (overviewState set) filters
    /// by that state, any other text is searched in every field.
    /// </summary>
    public Task<PagedResult<ExternalProcessInfo>> GetUserProcessOverview(ClaimsGroup cg, string searchText, OverviewStates overviewState, int page, int pageSize)
    {
        var filterConditions = new List<FilterCondition>();
        if (overviewState != OverviewStates.Undefined)
        {
            filterConditions.Add(new FilterCondition("activitystate", searchText, FilterCondition.Conditions.Equal) { OverviewState = overviewState });
        }
        else if (!string.IsNullOrWhiteSpace(searchText))
        {
            filterConditions.Add(new FilterCondition("all", searchText.Trim(), FilterCondition.Conditions.Contains));
        }
        return GetUserProcessOverviewPaged(cg, filterConditions, null, page, pageSize);
    }

    private static bool MatchExternalProcessFilter(ExternalProcessInfo item, List<FilterCondition> filterConditions)
    {
        return ProcessQueryBuilder.MatchesExternalProcessInfo(item, filterConditions, true);
    }

    private static List<ExternalProcessInfo> ConvertToMonitorStats(List<StatsProcess> items)
    {
        return CreateOverviewStatsInfoMap(items).Values.ToList();
    }

    /// <summary>
    /// The keys of the overview's process rows (Source 0) and statistics rows (Source 1) in one
    /// query, ordered by the first supported sort or else by Id in the direction of the legacy
    /// "order" filter; ties go by Id, then source.
    /// </summary>
    private static IQueryable<OverviewProcessKey> BuildOverviewKeyQuery(IQueryable<Process> query, IQueryable<StatsProcess> queryStats, List<FilterCondition> filterConditions, List<SortCondition> sortConditions)
    {
        SortCondition primarySort = GetPrimarySort(sortConditions);
        string field = NormalizeSortField(primarySort?.FieldName);
        bool descending = primarySort?.Descending ?? GetLegacyOrderDescending(filterConditions);
        bool byNumber = IsNumericOverviewSortField(field);
        bool byDate = field == "datecreated";
        bool byId = field == "" || field == "processid";
        bool byType = field == "importobjecttype" || field == "typestring";

        var keys = query.Select(p => new OverviewProcessKey
        {
            ProcessId = p.Id,
            Source = 0,
            SortString = field == "processtag1" ? p.ProcessTag1 : field == "processtag2" ? p.ProcessTag2 : field == "processtag3" ? p.ProcessTag3
                : field == "processtag4" ? p.ProcessTag4 : field == "processtag5" ? p.ProcessTag5 : field == "processtagdesc" ? p.ProcessTagDescription
                : field == "note" ? p.ProcessNote : field == "account" ? p.Account.Name : field == "workflow" ? p.Workflow.Name : field == "user" ? p.LastActiveUser : null,
            SortNumber = field == "priority" ? p.Priority : field == "activitystate" ? (int?)p.ActivityState : byType ? (int?)p.ImportedObject.ObjectType : null,
            SortDate = p.StartProcessTime
        }).Concat(queryStats.Select(p => new OverviewProcessKey
        {
            ProcessId = p.Id,
            Source = 1,
            SortString = field == "processtag1" ? p.ProcessTag1 : field == "processtag2" ? p.ProcessTag2 : field == "processtag3" ? p.ProcessTag3
                : field == "processtag4" ? p.ProcessTag4 : field == "processtag5" ? p.ProcessTag5 : field == "processtagdesc" ? p.ProcessTagDescription
                : field == "note" ? p.ProcessNote : field == "account" ? p.Account.Name : field == "workflow" ? p.Workflow.Name : field == "user" ? p.LastActiveUser : null,
            SortNumber = byType ? (int?)p.ImportedObject.ObjectType : null,
            SortDate = p.StartProcessTime
        }));

        IOrderedQueryable<OverviewProcessKey> ordered = byId
            ? (descending ? keys.OrderByDescending(k => k.ProcessId) : keys.OrderBy(k => k.ProcessId))
            : byNumber ? (descending ? keys.OrderByDescending(k => k.SortNumber) : keys.OrderBy(k => k.SortNumber))
            : byDate ? (descending ? keys.OrderByDescending(k => k.SortDate) : keys.OrderBy(k => k.SortDate))
            : (descending ? keys.OrderByDescending(k => k.SortString) : keys.OrderBy(k => k.SortString));
        return descending ? ordered.ThenByDescending(k => k.ProcessId).ThenBy(k => k.Source) : ordered.ThenBy(k => k.ProcessId).ThenBy(k => k.Source);
    }
}
