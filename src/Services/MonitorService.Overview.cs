/*
 * Reads and writes process monitoring records through SqlDbContext instances made by the factory,
 * each disposed before its method returns. The overview methods combine two sources, open
 * Processes and downloadable StatsProcesses. Both are narrowed by the caller's project, account
 * and workflow claims and by grid filter conditions, then turned into ExternalProcessInfo rows.
 * GetUserProcessOverviewPaged counts, orders and pages both sources in SQL through merged keys;
 * when a filter cannot be translated, it falls back to GetUserProcessOverview and filters, sorts
 * and slices in memory. The logging methods update process and step state, handing step logging to
 * ReportDataHandler.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;
using CEImport.Exceptions;
using CEImport.Settings;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Pages;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
namespace CyteNix.Services
{
    public partial class MonitorService
    {
        #region Process Monitor

        /// <summary>
        /// Builds one overview row per process. Each item needs its Account, Workflow and
        /// ImportedObject loaded, and StartProcessTime must have a value, because all of these are
        /// read without null checks.
        /// </summary>
        private async Task<List<ExternalProcessInfo>> CreateMonitorProcessInfos(SqlDbContext context, List<Process> items)
        {
            List<ExternalProcessInfo> infos = new List<ExternalProcessInfo>();

            foreach (var item in items)
            {
                
                    // Any exception while building a row, such as from a navigation that was not
                    // loaded or a null StartProcessTime, drops that item, and the loop goes on
                    // with the next one.
                    try
                    {



                        string lastUser = null;



                        ExternalProcessInfo info = new ExternalProcessInfo()
                        {
                            ImportObjectType = item.ImportedObject.ObjectType,
                            Account = item.Account.Name,
                            Workflow = item.Workflow.Name,
                            AccountGroup = item.AccountGroup,
                            ProcessResultPath = item.ProcessResultPath,

                            ProcessId = item.Id,
                            ProcessState = item.ProcessState,
                            ProcessTag1 = item.ProcessTag1 ?? "",
                            ProcessTag2 = item.ProcessTag2 ?? "",
                            ProcessTag3 = item.ProcessTag3 ?? "",
                            ProcessTag4 = item.ProcessTag4 ?? "",
                            ProcessTag5 = item.ProcessTag5 ?? "",
                            ProcessTagDescription = item.ProcessTagDescription ?? "",
                            ExternalProcessNote = lastUser ?? "",
                            User = lastUser ?? "",
                            DateCreated = item.StartProcessTime.Value,

                            IsDownloadable = true,
                            DocumentCount = item.DocCount,
                            DocumentCountError = item.DocCountError
                        };

                        // Only processes that already have a non-blank result path become rows;
                        // the others are left out of the returned list.
                        if (!string.IsNullOrWhiteSpace(info.ProcessResultPath))
                        {
                            infos.Add(info);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                
            }

            return infos;
        }

        /// <summary>
        /// Returns the Id of the waiting process that GetProcessWithMinimumPriority picks for the
        /// claims group and processFilter, leaving out processedIds. It returns 0 when none
        /// qualifies.
        /// </summary>
        public async Task<int> GetNextProcess(  ClaimsGroup cg,
            ActivityTypes activityType,
            List<FilterCondition> processFilter, List<int> processedIds)
        {
            // The process state and activity state are fixed inside GetProcessWithMinimumPriority.
            return await GetProcessWithMinimumPriority(activityType, cg, ProcessStates.Waiting, ActivityStates.No_state, processFilter ?? new List<FilterCondition>(), processedIds);
        }

        /// <summary>
        /// Marks a process that already ended in error as started again with the given note, and
        /// flags its latest step as a validation error. The query must match exactly one process
        /// with ActivityState ENDED and ProcessState ERROR, or SingleAsync throws. That error, like
        /// the one from a process without steps, is returned in res.Errors instead of being thrown.
        /// </summary>
        internal async Task<UpdateResult> LogEndValidationErrorProcess(int processId, string note, string error)
        {
            UpdateResult res = new();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {

                    var orgProc = await context.Processes.Where(p => p.Id == processId && p.ActivityState == ActivityStates.ENDED && p.ProcessState == ProcessStates.ERROR).SingleAsync();
                    orgProc.ProcessState = ProcessStates.ERROR;
                    orgProc.ActivityState = ActivityStates.STARTED;
                    orgProc.ProcessNote = note;
                    orgProc.LastUpdateTime = DateTime.Now;

                    // The latest step is the one with the highest Id. Both entity changes are
                    // written together by the single SaveChangesAsync below, so neither is saved
                    // alone.
                    var lastStep = context.ProcessSteps.Where(p => p.Process.Id == orgProc.Id).OrderByDescending(p => p.Id).FirstOrDefault();
                    lastStep.State = ActivityStates.VALIDATIONERROR;
                    lastStep.Note = note;

                    await context.SaveChangesAsync();
                }

                res.Succeeded = true;
            }
            catch (Exception ex)
            {
                res.Errors.Add(new (ex.Message));
            }

            return res;
        }

        /// <summary>
        /// Builds the unpaged overview: open processes and downloadable stats records the claims
        /// group may see, each turned into ExternalProcessInfo rows. Process rows come first, then
        /// stats rows, with no sorting applied.
        /// </summary>
        public async Task<List<ExternalProcessInfo>> GetUserProcessOverview(ClaimsGroup cg, int resultLimit, List<FilterCondition>? filterConditions = null)
        {
            try
            {
                List<ExternalProcessInfo> infos = new List<ExternalProcessInfo>();
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    // Open processes only: unfinished, linked to an imported object, and not in
                    // the waiting or done activity states or the stopped, wait-for-data,
                    // wait-for-result or paused process states. When running as the web portal,
                    // only the project whose guid matches Global.LoadedConfigId is included.
                    var query = context.Processes.AsNoTracking().Where(p => p.ProcessFinished == false
                                                                            && (Global.ExecutingAssembly == Assemblies.WebPortal ? p.Project.ProjectGuid == Global.LoadedConfigId : true)
                                                                            && p.ActivityState != ActivityStates.WAITING
                                                                            && p.ActivityState != ActivityStates.DONE
                                                                            && p.ProcessState != ProcessStates.STOPPED
                                                                            && p.ProcessState != ProcessStates.WAITFORDATA
                                                                            && p.ProcessState != ProcessStates.WAITFORRESULT
                                                                            && p.ProcessState != ProcessStates.PAUSED
                                                                            && p.ImportedObjectId != null);

                    // A claim list that holds its All value means no restriction. Otherwise the
                    // row's id must be in the list; for example, AllowedAccounts {3, 7} keeps only
                    // processes of account 3 or 7.
                    if (!cg.AllowedProjects.Contains((int)ProjectClaims.All))
                    {
                        query = query.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));
                    }

                    if (!cg.AllowedAccounts.Contains((int)AccountClaims.All))
                    {
                        query = query.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));
                    }

                    if (!cg.AllowedWorkflows.Contains((int)WorkflowClaims.All))
                    {
                        query = query.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                    }

                    // Grid filter conditions are applied after the claim filters, on the same
                    // query.
                    query = query.ApplyFilters(filterConditions);

                    // Stats
                    var queryStats = context.StatsProcesses.AsNoTracking().Where(p => p.ProcessResultPath != null && p.ProcessResultRemovedTime == null && p.ProcessResultCanDownload == true && p.ImportedObjectId != null);

                    // The stats source above holds only records whose result path is set, not
                    // removed and still downloadable. Activity state filters are picked out by
                    // field name, ignoring case, and are checked only when at least one is
                    // present.
                    var activityStateFilters = filterConditions?.Where(p => p.FieldName.Equals("activitystate", StringComparison.OrdinalIgnoreCase)).ToList();
                    if (activityStateFilters != null && activityStateFilters.Any())
                    {
                        if (!activityStateFilters.Any(ProcessQueryBuilder.CanOverviewStateMatchDownloadable))
                        {
                            // If no state in the filter would result in a row with a download link in the grid, there's no point in searching stats.
                            queryStats = queryStats.Where(p => false);
                        }
                    }

                    if (!cg.AllowedGeneral.Contains((int)GeneralClaims.All) &&
                        !cg.AllowedGeneral.Contains((int)GeneralClaims.UserMonitorExportDownload))
                    {
                        // User has no permission to see any stats records
                        queryStats = queryStats.Where(p => false);
                    }

                    // The same claim rules as for processes apply to stats records, using each
                    // record's own project, account and workflow ids.
                    if (!cg.AllowedProjects.Contains((int)ProjectClaims.All))
                    {
                        queryStats = queryStats.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));
                    }

                    if (!cg.AllowedAccounts.Contains((int)AccountClaims.All))
                    {
                        queryStats = queryStats.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));
                    }

                    if (!cg.AllowedWorkflows.Contains((int)WorkflowClaims.All))
                    {
                        queryStats = queryStats.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                    }

                    // The same grid filter conditions are applied to the stats query as to the
                    // process query.
                    queryStats = queryStats.ApplyFilters(filterConditions);

                    // Each source is limited to resultLimit on its own, so the combined list can
                    // hold up to twice that many rows. No order is applied before Take, so which
                    // rows are kept is not defined.
                    // A resultLimit of 0 or less takes every row.
                    var items = query.Include(p => p.Account).Include(p => p.Workflow).Include(p => p.ImportedObject)
                        .Take(resultLimit > 0 ? resultLimit : int.MaxValue).AsEnumerable().ToArray().ToList();

                    // Process rows are built by GetExternalProcessInfosRuleEngineAsync, and only
                    // the values of the returned map are kept.
                    var infosProcesses = (await GetExternalProcessInfosRuleEngineAsync(items, context, cg)).Values.ToList();

                    var itemsStats = queryStats.Include(p => p.Account).Include(p => p.Workflow)
                        .Include(p => p.StatsProcessSteps)
                        .Include(p => p.ImportedObject)
                        .Take(resultLimit > 0 ? resultLimit : int.MaxValue).AsEnumerable().ToArray().ToList();

                    // Stats rows come from ConvertToMonitorStats; the paged path uses
                    // CreateOverviewStatsInfoMap for the same purpose.
                    var infosStats = ConvertToMonitorStats(itemsStats);

                    infos.AddRange(infosProcesses);
                    infos.AddRange(infosStats);

                    return infos.ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns one page of the overview together with total record and page counts. When every
        /// filter can be translated for both sources, counting, ordering and paging run in SQL, and
        /// only the rows of the requested page are loaded. Otherwise the in-memory path below is
        /// used.
        /// </summary>
        public async Task<PagedResult<ExternalProcessInfo>> GetUserProcessOverviewPaged(ClaimsGroup cg, List<FilterCondition> filterConditions, List<SortCondition> sortConditions, int page, int pageSize)
        {
            // Grid filters that cannot be pushed to SQL yet are still applied in memory. To keep
            // the page/total counts honest in that case, load the full filtered result set from
            // the existing overview query and slice the visible page in memory.
            if (!ProcessQueryBuilder.CanApplyFiltersToProcessQuery(filterConditions) ||
                !ProcessQueryBuilder.CanApplyFiltersToStatsQuery(filterConditions))
            {
                // A limit of 0 loads every row from both sources before filtering, so the total
                // and the page slice cover the full filtered result set.
                var inMemoryItems = (await GetUserProcessOverview(cg, 0, filterConditions)).Where(p => MatchExternalProcessFilter(p, filterConditions)).ToList();
                inMemoryItems = ApplyExternalProcessInfoSort(inMemoryItems, sortConditions, GetLegacyOrderDescending(filterConditions));

                return ToPagedResult(inMemoryItems, page, pageSize);
            }

            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    // Same base conditions for open processes as in GetUserProcessOverview, so
                    // both paths start from the same rows.
                    var query = context.Processes.AsNoTracking().Where(p => p.ProcessFinished == false
                                                                            && (Global.ExecutingAssembly == Assemblies.WebPortal ? p.Project.ProjectGuid == Global.LoadedConfigId : true)
                                                                            && p.ActivityState != ActivityStates.WAITING
                                                                            && p.ActivityState != ActivityStates.DONE
                                                                            && p.ProcessState != ProcessStates.STOPPED
                                                                            && p.ProcessState != ProcessStates.WAITFORDATA
                                                                            && p.ProcessState != ProcessStates.WAITFORRESULT
                                                                            && p.ProcessState != ProcessStates.PAUSED
                                                                            && p.ImportedObjectId != null);

                    if (!cg.AllowedProjects.Contains((int)ProjectClaims.All))
                    {
                        query = query.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));
                    }

                    if (!cg.AllowedAccounts.Contains((int)AccountClaims.All))
                    {
                        query = query.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));
                    }

                    if (!cg.AllowedWorkflows.Contains((int)WorkflowClaims.All))
                    {
                        query = query.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                    }

                    // On top of the claim filters, this limits non-administrators to processes
                    // they created; see ApplyOverviewCreationUserFilter.
                    query = ApplyOverviewCreationUserFilter(query, cg);

                    query = ProcessQueryBuilder.ApplySupportedFiltersToProcessQuery(query, filterConditions);

                    // Unlike the unpaged path, this requires the result path to be non-empty, not
                    // just non-null.
                    var queryStats = context.StatsProcesses.AsNoTracking().Where(p => !string.IsNullOrEmpty(p.ProcessResultPath) && p.ProcessResultRemovedTime == null && p.ProcessResultCanDownload == true && p.ImportedObjectId != null);

                    var activityStateFilters = filterConditions?.Where(p => p.FieldName.Equals("activitystate", StringComparison.OrdinalIgnoreCase)).ToList();
                    if (activityStateFilters != null && activityStateFilters.Any())
                    {
                        if (!activityStateFilters.Any(ProcessQueryBuilder.CanOverviewStateMatchDownloadable))
                        {
                            queryStats = queryStats.Where(p => false);
                        }
                    }

                    if (!cg.AllowedGeneral.Contains((int)GeneralClaims.All) &&
                        !cg.AllowedGeneral.Contains((int)GeneralClaims.UserMonitorExportDownload))
                    {
                        queryStats = queryStats.Where(p => false);
                    }

                    if (!cg.AllowedProjects.Contains((int)ProjectClaims.All))
                    {
                        queryStats = queryStats.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));
                    }

                    if (!cg.AllowedAccounts.Contains((int)AccountClaims.All))
                    {
                        queryStats = queryStats.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));
                    }

                    if (!cg.AllowedWorkflows.Contains((int)WorkflowClaims.All))
                    {
                        queryStats = queryStats.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                    }

                    queryStats = ApplyOverviewStatsCreationUserFilter(queryStats, cg);

                    queryStats = ProcessQueryBuilder.ApplySupportedFiltersToStatsQuery(queryStats, filterConditions);

                    // Totals come from the two filtered queries before paging, so TotalRecords
                    // counts every matching row of both sources.
                    int processCount = await query.CountAsync();
                    int statsCount = await queryStats.CountAsync();
                    int totalRecords = processCount + statsCount;

                    // A page size of 0 or less puts all rows on one page, and a page below 1 is
                    // treated as page 1. With no matching rows the size becomes 0, and the early
                    // return below keeps the page count from dividing by zero.
                    int safePageSize = pageSize <= 0 ? totalRecords : pageSize;
                    int safePage = page <= 0 ? 1 : page;

                    if (safePageSize <= 0)
                    {
                        return new PagedResult<ExternalProcessInfo>
                        {
                            Items = new List<ExternalProcessInfo>(),
                            TotalRecords = totalRecords,
                            TotalPages = 0
                        };
                    }

                    // BuildOverviewKeyQuery merges both sources into one ordered key sequence, so
                    // Skip and Take page across processes and stats together. For example, with 45
                    // records and a page size of 20, page 3 skips 40 keys and takes the last 5.
                    var orderedKeys = BuildOverviewKeyQuery(query, queryStats, filterConditions, sortConditions);
                    var pageKeys = await orderedKeys.Skip((safePage - 1) * safePageSize).Take(safePageSize).ToListAsync();

                    // Source 0 marks a process key and Source 1 a stats key. The ids are split so
                    // each source is loaded with one query for just this page's ids.
                    var processIds = pageKeys.Where(p => p.Source == 0).Select(p => p.ProcessId).ToList();
                    var statsIds = pageKeys.Where(p => p.Source == 1).Select(p => p.ProcessId).ToList();

                    // Loading through the already filtered query keeps the claim and filter
                    // conditions in force for the fetched rows.
                    var processItems = processIds.Any()
                        ? await query.Where(p => processIds.Contains(p.Id))
                            .Include(p => p.Account)
                            .Include(p => p.Workflow)
                            .Include(p => p.ImportedObject)
                            .ToListAsync()
                        : new List<Process>();

                    var statsItems = statsIds.Any()
                        ? await queryStats.Where(p => statsIds.Contains(p.Id))
                            .Include(p => p.Account)
                            .Include(p => p.Workflow)
                            .Include(p => p.StatsProcessSteps)
                            .Include(p => p.ImportedObject)
                            .ToListAsync()
                        : new List<StatsProcess>();

                    var infoMap = await GetExternalProcessInfosRuleEngineAsync(processItems, context, cg);
                    var statsInfoMap = CreateOverviewStatsInfoMap(statsItems);

                    var items = new List<ExternalProcessInfo>();
                    // Rows are added in the order of pageKeys, so the SQL sort is kept. A key with
                    // no built row, such as a stats record whose result path is only whitespace,
                    // is dropped, so a page can hold fewer items than keys.
                    foreach (var key in pageKeys)
                    {
                        if (key.Source == 0)
                        {
                            if (infoMap.TryGetValue(key.ProcessId, out var info))
                            {
                                items.Add(info);
                            }
                        }
                        else if (statsInfoMap.TryGetValue(key.ProcessId, out var statsInfo))
                        {
                            items.Add(statsInfo);
                        }
                    }

                    // TotalPages rounds up; for example, 45 records at 20 per page give 3.
                    return new PagedResult<ExternalProcessInfo>
                    {
                        Items = items,
                        TotalRecords = totalRecords,
                        TotalPages = (int)Math.Ceiling(totalRecords / (double)safePageSize)
                    };
                }
            }
            catch (Exception ex)
            {
                // The message collects the outer message and then the full text of each inner
                // exception in turn. Only this combined text is passed to the UpdateDbException
                // that is thrown.
                var fullMessage = ex.Message;
                while (ex.InnerException != null)
                {
                    fullMessage += $"\n\rInnerException: {ex.InnerException?.ToString()}";
                    ex = ex.InnerException!;
                }

                throw new UpdateDbException(fullMessage);
            }
        }

        /// <summary>
        /// Non-administrators see a process only if its first step (lowest Id) is not an upload, or
        /// if that step's user is the caller's display name or ends with '|' plus it. For display
        /// name Ann, users Ann and Team|Ann pass. A process with no steps gives Any nothing to
        /// match, so it is excluded; a null display name is treated as empty.
        /// </summary>
        private static IQueryable<Process> ApplyOverviewCreationUserFilter(IQueryable<Process> query, ClaimsGroup cg)
        {
            if (cg.HasGeneralClaim(GeneralClaims.AdministratorAccess, Modules.ManageClaims))
            {
                return query;
            }

            // Activity id that marks the upload step in the first-step check below.
            var uploadActivityId = new Guid("22222222-2222-2222-2222-222222222222");
            var userDisplayName = cg.UserDisplayName ?? "";
            var userSuffix = $"|{userDisplayName}";

            return query.Where(p => p.ProcessSteps
                .OrderBy(s => s.Id)
                .Take(1)
                .Any(s => s.ActivityId != uploadActivityId ||
                          (s.User != null && (s.User == userDisplayName || s.User.EndsWith(userSuffix)))));
        }

        /// <summary>
        /// Applies the same first-step rule to stats records, but the upload step is recognised by
        /// its ActivityName being the text of ActivityTypes.Upload rather than by an activity id.
        /// </summary>
        private static IQueryable<StatsProcess> ApplyOverviewStatsCreationUserFilter(IQueryable<StatsProcess> query, ClaimsGroup cg)
        {
            if (cg.HasGeneralClaim(GeneralClaims.AdministratorAccess, Modules.ManageClaims))
            {
                return query;
            }

            var userDisplayName = cg.UserDisplayName ?? "";
            var userSuffix = $"|{userDisplayName}";

            return query.Where(p => p.StatsProcessSteps
                .OrderBy(s => s.Id)
                .Take(1)
                .Any(s => s.ActivityName != nameof(ActivityTypes.Upload) ||
                          (s.User != null && (s.User == userDisplayName || s.User.EndsWith(userSuffix)))));
        }

        /// <summary>
        /// Builds a map from process id to overview row. It needs ProcessSteps loaded on each item,
        /// and StartProcessTime must have a value or .Value throws. A process without a result path
        /// gets no entry, and a repeated id keeps the last row.
        /// </summary>
        private async Task<Dictionary<int, ExternalProcessInfo>> CreateOverviewProcessInfoMap(SqlDbContext context, List<Process> items, ClaimsGroup cg)
        {
            var infoMap = new Dictionary<int, ExternalProcessInfo>();

            foreach (var item in items)
            {
                // User is taken from the latest step of any kind. The note comes from the latest
                // DispatchResult, SaveResult or Export step whose user is set and does not contain
                // Service_.
                var lastUser = item.ProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault()?.User;
                var externalNote = item.ProcessSteps.OrderByDescending(p => p.Id)
                    .FirstOrDefault(p => p.User != null && !p.User.Contains("Service_")
                        && (p.ActivityType == ActivityTypes.DispatchResult || p.ActivityType == ActivityTypes.SaveResult || p.ActivityType == ActivityTypes.Export))?.Note;

                var info = new ExternalProcessInfo()
                {
                    ImportObjectType = item.ImportedObject?.ObjectType ?? ImportObjectTypes.None,
                    Account = item.Account?.Name ?? "",
                    Workflow = item.Workflow?.Name ?? "",
                    AccountGroup = item.AccountGroup,
                    ProcessResultPath = item.ProcessResultPath,

                    ProcessId = item.Id,
                    ProcessState = item.ProcessState,
                    ProcessTag1 = item.ProcessTag1 ?? "",
                    ProcessTag2 = item.ProcessTag2 ?? "",
                    ProcessTag3 = item.ProcessTag3 ?? "",
                    ProcessTag4 = item.ProcessTag4 ?? "",
                    ProcessTag5 = item.ProcessTag5 ?? "",
                    ProcessTagDescription = item.ProcessTagDescription ?? "",
                    ExternalProcessNote = externalNote ?? "",
                    User = lastUser ?? "",
                    DateCreated = item.StartProcessTime.Value,

                    IsDownloadable = true,
                    DocumentCount = item.DocCount,
                    DocumentCountError = item.DocCountError
                };

                if (!string.IsNullOrWhiteSpace(info.ProcessResultPath))
                {
                    infoMap[item.Id] = info;
                }
            }

            return infoMap;
        }

        /// <summary>
        /// Builds a map from stats record id to overview row, with the same result-path rule and
        /// repeated-id behaviour as the process map. It needs StatsProcessSteps loaded whenever
        /// LastActiveUser is null.
        /// </summary>
        private static Dictionary<int, ExternalProcessInfo> CreateOverviewStatsInfoMap(List<StatsProcess> statsItems)
        {
            var infoMap = new Dictionary<int, ExternalProcessInfo>();

            foreach (var item in statsItems)
            {
                // LastActiveUser wins when set. Otherwise the user comes from the latest step
                // whose user does not contain Service_, whereas the process map takes the latest
                // step regardless of its user.
                var lastUser = item.LastActiveUser ?? item.StatsProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_"))?.User;
                var externalNote = item.StatsProcessSteps.OrderByDescending(p => p.Id)
                    .FirstOrDefault(p => p.User != null && !p.User.Contains("Service_")
                        && (p.ActivityType == ActivityTypes.DispatchResult || p.ActivityType == ActivityTypes.SaveResult || p.ActivityType == ActivityTypes.Export))?.Note;
                var info = new ExternalProcessInfo()
                {
                    ImportObjectType = item.ImportedObject?.ObjectType ?? ImportObjectTypes.None,
                    Account = item.Account?.Name ?? "",
                    Workflow = item.Workflow?.Name ?? "",
                    AccountGroup = item.AccountGroup,
                    ProcessResultPath = item.ProcessResultPath,

                    ProcessId = item.Id,
                    ProcessState = item.ProcessState,
                    ProcessTag1 = item.ProcessTag1 ?? "",
                    ProcessTag2 = item.ProcessTag2 ?? "",
                    ProcessTag3 = item.ProcessTag3 ?? "",
                    ProcessTag4 = item.ProcessTag4 ?? "",
                    ProcessTag5 = item.ProcessTag5 ?? "",
                    ProcessTagDescription = item.ProcessTagDescription ?? "",
                    ExternalProcessNote = externalNote ?? "",
                    User = lastUser ?? "",
                    DateCreated = item.StartProcessTime.Value,

                    IsDownloadable = true,
                    DocumentCount = item.DocCount,
                    DocumentCountError = item.DocCountError
                };

                if (!string.IsNullOrWhiteSpace(info.ProcessResultPath))
                {
                    infoMap[item.Id] = info;
                }
            }

            return infoMap;
        }
        /// <summary>
        /// Logs the start of a step through ReportDataHandler on a fresh context. Any exception is
        /// rethrown to the caller, so a result that is returned always has Succeeded set.
        /// </summary>
        internal async Task<UpdateResult> LogStartProcessStep(BaseDocumentProcess docProcess, ActivityContainer act, string user, bool isManual, string? stateObjectPath = null)
        {
            UpdateResult res = new();


            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    ReportDataHandler reportHandler = new ReportDataHandler();

                    reportHandler.LogStartProcessStep(context, null, docProcess, act, user, isManual, stateObjectPath);
                }

                res.Succeeded = true;
            }
            catch (Exception)
            {
                throw;
            }

            return res;
        }

        /// <summary>
        /// Logs the end of a step through ReportDataHandler on a fresh context. Unlike
        /// LogStartProcessStep, failures are returned in res.Errors rather than thrown.
        /// </summary>
        internal async Task<UpdateResult> LogEndProcessStep(BaseDocumentProcess docProcess, ActivityStates state, string note, bool allowMonitorLastStep = false)
        {
            UpdateResult res = new();


            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    ReportDataHandler reportHandler = new ReportDataHandler();
                    // The same state value is passed for both state arguments of the handler.
                    reportHandler.LogEndProcessStep(context, null, docProcess, state, state, note, false, allowMonitorLastStep);
                }

                res.Succeeded = true;
            }
            catch (Exception ex)
            {
                res.Errors.Add(new (ex.Message));
            }

            return res;
        }

        /// <summary>
        /// Returns the log folder of the process's project, or null when no process has that id;
        /// query errors are rethrown.
        /// </summary>
        internal async Task<string> GetProcessLogFolder(int processId)
        {
            UpdateResult res = new UpdateResult();

            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    var logFolder = await context.Processes.Where(p => p.Id == processId).Select(p => p.Project.LogFolder).FirstOrDefaultAsync();

                    return logFolder;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion
    }
}
