/*
 * Reads unfinished process records that the caller's claims group may see and turns each one into
 * an ExternalProcessInfo row for display. GetAllExternalProcesses filters by permissions, states
 * and filter conditions, runs one query, then looks up the latest step for each process and builds
 * the row. GetAllExternalProcessesPaged counts and pages in the database when ProcessQueryBuilder
 * can translate every filter. Otherwise it loads the whole set through GetAllExternalProcesses,
 * sorts it in memory and slices it with ToPagedResult. Each public call creates and disposes its
 * own context from the factory. Query failures are rethrown as UpdateDbException.
 */
using CECommon;
using CECommon.Structures;
using CEStructures;
using CEImport.Exceptions;
using Microsoft.EntityFrameworkCore;
using CyteNix.Data;
using CyteNix.Pages;
using Serilog;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Process = CECommon.Structures.Process;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        /// <summary>
        /// Used to create a short-lived context per call, so concurrent calls never share a context
        /// instance.
        /// </summary>
        private readonly IDbContextFactory<SqlDbContext> factory;
        private readonly Microsoft.Extensions.Logging.ILogger logger;

        public MonitorService(IDbContextFactory<SqlDbContext> factory, Microsoft.Extensions.Logging.ILogger<SecurityService> logger)
        {
            this.factory = factory;
            this.logger = logger;
        }

        /// <summary>
        /// Returns rows for unfinished processes. A null state or type array means no filter on
        /// that column. resultLimit 0 returns everything, unordered. A positive value takes the
        /// lowest Ids first. A negative value takes the highest Ids first, so -50 yields the 50
        /// newest processes by Id.
        /// </summary>
        public async Task<List<ExternalProcessInfo>> GetAllExternalProcesses(ClaimsGroup cg, ProcessStates[] processStates, ActivityStates[] activityStates, ActivityTypes[] activityTypes, int resultLimit, List<int> IdsToRefresh = null, List<FilterCondition> filterConditions = null)
        {
            try
            {
                using var context = factory.CreateDbContext();

                List<ExternalProcessInfo> externalProcessLines = new List<ExternalProcessInfo>();

                List<Process> lProcesses = null;

                // Only unfinished processes are read. When the running assembly is the poll
                // service, rows are further limited to the project whose guid matches the loaded
                // configuration.
                var query = context.Processes.Where(p => (!p.ProcessFinished && (Global.ExecutingAssembly == Global.Assemblies.PollService ? (p.Project.ProjectGuid == Global.LoadedConfigId) : true)));

                // A -1 in an allowed list acts as a wildcard and skips the restriction. Otherwise
                // only the listed ids pass, and an empty list lets nothing through.
                if (!cg.AllowedProjects.Contains(-1))
                    query = query.Where(p => cg.AllowedProjects.Contains(p.ProjectId));
                if (!cg.AllowedAccounts.Contains(-1))
                    query = query.Where(p => cg.AllowedAccounts.Contains(p.AccountId));
                if (!cg.AllowedWorkflows.Contains(-1))
                    query = query.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                if (!cg.AllowedProfiles.Contains(-1))
                    query = query.Where(p => cg.AllowedProfiles.Contains((int)p.ProfileId));

                // An empty, non-null array also matches nothing, because Contains on it is false
                // for every row.
                if (activityStates != null)
                    query = query.Where(p => activityStates.Contains(p.ActivityState));
                if (processStates != null)
                    query = query.Where(p => processStates.Contains(p.ProcessState));
                if (activityTypes != null)
                    query = query.Where(p => activityTypes.Contains(p.ActivityType));

                // Conditions the builder can translate become part of the SQL here. The full
                // condition list is checked again in memory after the rows are built.
                query = ProcessQueryBuilder.ApplySupportedFiltersToProcessQuery(query, filterConditions, false);

                // The related entities are loaded in the same query, so the projection below can
                // read names and imported-object fields from them.
                query = query.Include(p => p.Account)
                    .Include(p => p.Workflow)
                    .Include(p => p.Service)
                    .Include(p => p.ImportedObject);

                // Ordering by Id before Take makes the positive and negative limits pick a
                // deterministic slice. With 0, no ordering is applied.
                if(resultLimit == 0)
                {
                    var resOk = await query.ToListAsync();
                    lProcesses = resOk;
                }
                else if(resultLimit > 0)
                {
                    var resOk = await query.OrderBy(p => p.Id).Take(resultLimit).ToListAsync();
                    lProcesses = resOk;
                }
                else
                {
                    var resOk = await query.OrderByDescending(p => p.Id).Take(Math.Abs(resultLimit)).ToListAsync();
                    lProcesses = resOk;
                }

                var assembly = Assembly.GetExecutingAssembly();
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);

                foreach (var process in lProcesses)
                {
                    // Each row is built inside its own try. A failure is logged with the process
                    // id and that row is dropped, while the remaining processes are still
                    // returned.
                    try
                    {
                        string activityName = "";
                        ActivityStates activityState = ActivityStates.No_state;

                        // Maps the process state to a display name. Paired activity types (plain
                        // and MODULE_ variants) share one module label. Every branch copies the
                        // stored activity state unchanged.
                        switch (process.ProcessState)
                        {
                            case ProcessStates.ExternalProcess:
                                switch (process.ActivityType)
                                {
                                    case ActivityTypes.VALIDATION:
                                    case ActivityTypes.MODULE_VALIDATION:
                                        activityName = "Validation Module";
                                        break;
                                    case ActivityTypes.DISPOSITION:
                                    case ActivityTypes.MODULE_DISPOSITION:
                                        activityName = "ZoneSelection Module";
                                        break;
                                    case ActivityTypes.DOCUMENTREVIEW:
                                    case ActivityTypes.MODULE_DOCUMENTREVIEW:
                                        activityName = "Document Review Module";
                                        break;
                                    default:
                                        activityName = "<Unknown module>";
                                        break;
                                }
                                activityState = process.ActivityState;
                                break;
                            case ProcessStates.StartProcess:
                                activityName = "StartProcess";
                                activityState = process.ActivityState;
                                break;
                            case ProcessStates.RuleMatching:
                                activityName = "RuleMatching";
                                activityState = process.ActivityState;
                                break;
                            case ProcessStates.UserProcessing:
                            case ProcessStates.UrlTransform:
                            case ProcessStates.UploadApi:
                            case ProcessStates.UploadEmail:
                                activityName = process.ProcessState.ToString();
                                activityState = process.ActivityState;
                                break;
                            case ProcessStates.ApiUpload:
                                activityName = "ApiUpload";
                                activityState = process.ActivityState;
                                break;
                            case ProcessStates.UserUpload:
                                activityName = "UserUpload";
                                activityState = process.ActivityState;
                                break;
                            case ProcessStates.UiPluginTrigger:
                                // For plugin triggers the name comes from the process record
                                // itself and may be null.
                                activityName = process.NextActivityName;
                                activityState = process.ActivityState;
                                break;
                            default:
                                activityName = process.ProcessState.ToString();
                                activityState = process.ActivityState;
                                break;
                        }

                        // Picks the newest step by Id, ignoring CREATE steps, to supply the last
                        // user, note and document counts. This costs one extra query per process
                        // row.
                        var processStep = await context.ProcessSteps
                            .Where(p => p.Process.Id == process.Id && p.ActivityType != ActivityTypes.CREATE)
                            .OrderByDescending(p => p.Id)
                            .FirstOrDefaultAsync();

                        // A placeholder step keeps the reads below from failing. User becomes
                        // empty, and the note and counts stay at their defaults.
                        if (processStep == null)
                            processStep = new ProcessStep { User = "" };

                        // A missing imported object is treated as type None, which also leaves
                        // FileName empty below.
                        var importObjectType = process.ImportedObject?.ObjectType ?? ImportObjectTypes.None;

                        // Processes without an imported object are reported as Finished with the
                        // name "<No ImportedObject>", whatever their stored state. User prefers
                        // LastActiveUser and falls back to the step's user. The .Value reads on
                        // StartProcessTime and LastUpdateTime throw when those are null, and the
                        // catch below then drops that row.
                        externalProcessLines.Add(new ExternalProcessInfo
                        {
                            ImportObjectType = importObjectType,
                            Account = process.Account?.Name ?? "",
                            Workflow = process.Workflow?.Name ?? "",
                            ActivityType = process.ActivityType,
                            ActivityName = process.ImportedObject == null ? "<No ImportedObject>" : activityName,
                            AccountGroup = process.AccountGroup,
                            FileName = importObjectType == ImportObjectTypes.File || importObjectType == ImportObjectTypes.Email || importObjectType == ImportObjectTypes.Eml
                                ? process.ImportedObject?.Name ?? ""
                                : "",
                            From = process.ImportedObject?.From ?? "",
                            Subject = process.ImportedObject?.Subject ?? "",
                            MailFolder = process.ImportedObject?.ParentFolder ?? "",
                            ExternalProcessObjectPath = process.ExternalProcessObjectPath,
                            ProcessId = process.Id,
                            ActivityState = process.ImportedObject == null ? ActivityStates.Finished : activityState,
                            ProcessState = process.ImportedObject == null ? ProcessStates.Finished : process.ProcessState,
                            ProcessTag1 = process.ProcessTag1,
                            ProcessTag2 = process.ProcessTag2,
                            ProcessTag3 = process.ProcessTag3,
                            ProcessTag4 = process.ProcessTag4,
                            ProcessTag5 = process.ProcessTag5,
                            ProcessTagDescription = process.ProcessTagDescription,
                            ParentProcessId = process.ParentProcessId,
                            ProcessingMailFolder = process.ProcMailFolder,
                            SourceMailFolder = process.SrcMailFolder,
                            UniqueUri = process.ImportedObject?.UniqueUri ?? "",
                            ProcessServer = process.Service?.HostName,
                            DateCreated = process.StartProcessTime.Value,
                            IsExternalProcess = (process.ProcessState == ProcessStates.ExternalProcess),
                            User = process.LastActiveUser ?? processStep.User,
                            ExternalProcessNote = processStep.Note,
                            DocumentCount = processStep.DocCountEnd,
                            DocumentCountError = processStep.DocCountErrEnd,
                            NextActivityId = process.NextActivityId,
                            LastUpdateTime = process.LastUpdateTime.Value,
                            Version = process.Version,
                            Priority = process.Priority
                        });
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "GetAllExternalProcesses failed for process {processId}", process.Id);
                    }
                }

                // The in-memory pass applies every condition, including those the database query
                // could not express. Rows keep the order the query returned.
                if (filterConditions?.Any() == true)
                {
                    externalProcessLines = externalProcessLines
                        .Where(p => ProcessQueryBuilder.MatchesExternalProcessInfo(p, filterConditions, false))
                        .ToList();

                }

                return externalProcessLines;
            }
            catch (Exception ex)
            {
                // Builds one message from the outer exception's message, plus the full ToString of
                // each inner exception, joined with "\n\rInnerException: ". The original exception
                // object is not attached to the thrown UpdateDbException. Per-row failures never
                // reach here because they are caught inside the loop.
                var message = ex.Message;
                while (ex.InnerException != null)
                {
                    message = message + "\n\rInnerException: " + ex.InnerException?.ToString();
                    ex = ex.InnerException;
                }
                throw new UpdateDbException(message);
            }
        }

        /// <summary>
        /// Returns one page of rows plus totals. A page of 0 or less is treated as 1. A pageSize of
        /// 0 or less puts the whole result on a single page.
        /// </summary>
        public async Task<PagedResult<ExternalProcessInfo>> GetAllExternalProcessesPaged(ClaimsGroup cg, List<FilterCondition> filterConditions, List<SortCondition> sortConditions, int page, int pageSize)
        {
            // If any filter cannot be translated, paging in SQL would give wrong counts. So
            // everything matching is loaded with no limit or state filter, then sorted and sliced
            // in memory.
            if (!ProcessQueryBuilder.CanApplyFiltersToProcessQuery(filterConditions, false))
            {
                var complete = await GetAllExternalProcesses(cg, null, null, null, 0, null, filterConditions);
                complete = ApplyExternalProcessInfoSort(complete, sortConditions, true);
                return ToPagedResult(complete, page, pageSize);
            }

            try
            {
                using var context = factory.CreateDbContext();

                // Tracking is turned off because the entities are only read and projected.
                var query = context.Processes.AsNoTracking().Where(p => (!p.ProcessFinished && (Global.ExecutingAssembly == Global.Assemblies.PollService ? (p.Project.ProjectGuid == Global.LoadedConfigId) : true)));

                if (!cg.AllowedProjects.Contains(-1))
                    query = query.Where(p => cg.AllowedProjects.Contains(p.ProjectId));
                if (!cg.AllowedAccounts.Contains(-1))
                    query = query.Where(p => cg.AllowedAccounts.Contains(p.AccountId));
                if (!cg.AllowedWorkflows.Contains(-1))
                    query = query.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                if (!cg.AllowedProfiles.Contains(-1))
                    query = query.Where(p => cg.AllowedProfiles.Contains((int)p.ProfileId));

                query = ProcessQueryBuilder.ApplySupportedFiltersToProcessQuery(query, filterConditions, false);

                // Counting before Skip/Take makes TotalRecords reflect every filtered row, not
                // just the page.
                var totalRecords = await query.CountAsync();
                var safePageSize = pageSize <= 0 ? totalRecords : pageSize;
                var safePage = page <= 0 ? 1 : page;

                // Only reached when no rows match and pageSize was 0 or less, since safePageSize
                // then falls back to a count of 0.
                if (safePageSize <= 0)
                {
                    return new PagedResult<ExternalProcessInfo>
                    {
                        Items = new List<ExternalProcessInfo>(),
                        TotalRecords = totalRecords,
                        TotalPages = 0
                    };
                }

                // Sorting is applied before Skip/Take so that consecutive pages cut one stable
                // ordering.
                var sortedQuery = ApplyProcessSort(query, sortConditions, true);

                // For example, page 3 with size 20 skips 40 rows and takes 20. The includes load
                // the related entities for just those rows.
                var showProcessIds = await sortedQuery
                    .Skip((safePage - 1) * safePageSize)
                    .Take(safePageSize)
                    .Include(p => p.Account)
                    .Include(p => p.Workflow)
                    .Include(p => p.Service)
                    .Include(p => p.ImportedObject)
                    .ToListAsync();

                // The projection is awaited while the context is still open inside the using
                // scope. For example, 45 records at size 20 give Ceiling(2.25) = 3 pages.
                return new PagedResult<ExternalProcessInfo>
                {
                    Items = await GetExternalProcessInfosAsync(showProcessIds, context),
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / safePageSize)
                };
            }
            catch (Exception ex)
            {
                // Uses the same message chaining as GetAllExternalProcesses, so callers see a
                // single UpdateDbException type from both paths.
                var message = ex.Message;
                while (ex.InnerException != null)
                {
                    message = message + "\n\rInnerException: " + ex.InnerException?.ToString();
                    ex = ex.InnerException;
                }
                throw new UpdateDbException(message);
            }
        }

        /// <summary>
        /// Applies the database path's paging rules to an already loaded list, so both paths report
        /// pages the same way. A null list counts as 0 records.
        /// </summary>
        private static PagedResult<ExternalProcessInfo> ToPagedResult(List<ExternalProcessInfo> list, int page, int pageSize)
        {
            var totalRecords = list?.Count ?? 0;
            var safePageSize = pageSize <= 0 ? totalRecords : pageSize;
            var safePage = page <= 0 ? 1 : page;

            return new PagedResult<ExternalProcessInfo>
            {
                Items = safePageSize <= 0 ? new List<ExternalProcessInfo>() : list.Skip((safePage - 1) * safePageSize).Take(safePageSize).ToList(),
                TotalRecords = totalRecords,
                TotalPages = safePageSize <= 0 ? 0 : (int)Math.Ceiling((double)totalRecords / safePageSize)
            };
        }
    }
}
