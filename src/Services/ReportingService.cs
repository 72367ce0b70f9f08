/*
 * Serves reporting queries over stats processes and their steps, and each call opens its own
 * database context from the injected factory and disposes it on return. Search builds a filtered
 * query from the criteria, narrows it by the caller's allowed projects, accounts and workflows,
 * and loads every match newest first. It then rechecks access per row and maps each into an
 * ExternalProcessInfo before paging in memory. The single-process calls load a process by Id and
 * run the shared access check, then either return its steps or record a download step and save it.
 */
using CECommon;
using CECommon.Exceptions;
using CECommon.Structures;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using CyteNix.Data;
using CyteNix.Data.Reporting;

namespace CyteNix.Services;

public class ReportingService
{
    /// <summary>
    /// Each method creates a short-lived context from this factory inside a using, so no context or
    /// tracked entity is shared between calls.
    /// </summary>
    private readonly IDbContextFactory<SqlDbContext> factory;
    private readonly ILogger logger;

    public ReportingService(IDbContextFactory<SqlDbContext> factory, ILogger<SecurityService> logger)
    {
        this.factory = factory;
        this.logger = logger;
    }
    
    /// <summary>
    /// Checks account first, then workflow, then project, and throws AccessDeniedException on the
    /// first claim the user lacks. A process with no workflow skips the workflow check, while null
    /// account or project Ids are still passed to the claims group, which decides the outcome.
    /// </summary>
    private static void EnsureStatsProcessAccess(ClaimsGroup cg, StatsProcess proc, int processId)
    {
        if (!cg.HasAccount(proc.AccountId))
        {
            throw new AccessDeniedException($"User is not allowed to access process {processId} with account Id {proc.AccountId?.ToString() ?? "<null>"}");
        }

        if (proc.WorkflowId != null && !cg.HasWorkflow(proc.WorkflowId))
        {
            throw new AccessDeniedException($"User is not allowed to access process {processId} with workflow Id {proc.WorkflowId}");
        }

        if (!cg.HasProject(proc.ProjectId))
        {
            throw new AccessDeniedException($"User is not allowed to access process {processId} with project Id {proc.ProjectId?.ToString() ?? "<null>"}");
        }
    }

    internal async Task<PagedResult<ExternalProcessInfo>> SearchStatsProcesses(ClaimsGroup cg, ReportingGeneralSearchCriteria criteria, int page, int pageSize)
    {
        // If there are no filters at all, return empty immediately
        if (criteria == null || !criteria.HasAnyFilter())
        {
            return EmptyStatsProcessSearchResult();
        }

        // Page and page size below 1 are raised to 1, so page 0 returns the first page and a page
        // size of 0 cannot cause a division by zero in the page count below.
        page = Math.Max(page, 1);
        pageSize = Math.Max(pageSize, 1);

        using var context = factory.CreateDbContext();

        // The includes load the navigation data that the mapping below reads; AsNoTracking fits
        // because these rows are only read here.
        var query = context.StatsProcesses
            .AsNoTracking()
            .Include(p => p.Account)
            .Include(p => p.Workflow)
            .Include(p => p.ImportedObject)
            .Include(p => p.StatsProcessSteps)
            .AsQueryable();

        if (criteria.ProcessId != null)
        {
            var processId = criteria.ProcessId.Value;
            query = query.Where(p => p.Id == processId);
        }

        if (!string.IsNullOrWhiteSpace(criteria.Description))
        {
            // Spaces are stripped from both the search value and the stored description, so a
            // search for "Batch 12" also matches "batch12"; other whitespace such as tabs is kept.
            var description = NormalizeDescriptionSearchValue(criteria.Description);
            query = query.Where(p =>
                p.ProcessTagDescription != null &&
                p.ProcessTagDescription.ToLower().Replace(" ", "").Contains(description));
        }

        if (!string.IsNullOrWhiteSpace(criteria.From))
        {
            // Each text filter trims and lowercases the input and compares it with the lowercased
            // column, giving a case-insensitive substring match; rows whose imported object or
            // field is null never match.
            var from = NormalizeContainsSearchValue(criteria.From);
            query = query.Where(p =>
                p.ImportedObject != null &&
                p.ImportedObject.From != null &&
                p.ImportedObject.From.ToLower().Contains(from));
        }

        if (!string.IsNullOrWhiteSpace(criteria.To))
        {
            var to = NormalizeContainsSearchValue(criteria.To);
            query = query.Where(p =>
                p.ImportedObject != null &&
                p.ImportedObject.To != null &&
                p.ImportedObject.To.ToLower().Contains(to));
        }

        if (!string.IsNullOrWhiteSpace(criteria.Subject))
        {
            var subject = NormalizeContainsSearchValue(criteria.Subject);
            query = query.Where(p =>
                p.ImportedObject != null &&
                p.ImportedObject.Subject != null &&
                p.ImportedObject.Subject.ToLower().Contains(subject));
        }

        if (!string.IsNullOrWhiteSpace(criteria.FileName))
        {
            var fileName = NormalizeContainsSearchValue(criteria.FileName);
            // The type list here matches the one in IsFileImportObject, which decides whether
            // FileName is filled in the result; if the two diverged, a search could match rows
            // that then show an empty file name.
            query = query.Where(p =>
                p.ImportedObject != null &&
                p.ImportedObject.Name != null &&
                p.ImportedObject.Name.ToLower().Contains(fileName) &&
                (p.ImportedObject.ObjectType == ImportObjectTypes.File ||
                 p.ImportedObject.ObjectType == ImportObjectTypes.Json ||
                 p.ImportedObject.ObjectType == ImportObjectTypes.Csv ||
                 p.ImportedObject.ObjectType == ImportObjectTypes.Xml ||
                 p.ImportedObject.ObjectType == ImportObjectTypes.Xlsx ||
                 p.ImportedObject.ObjectType == ImportObjectTypes.CompressedFile));
        }

        if (!string.IsNullOrWhiteSpace(criteria.Workflow))
        {
            var workflow = NormalizeContainsSearchValue(criteria.Workflow);
            query = query.Where(p =>
                p.Workflow != null &&
                p.Workflow.Name.ToLower().Contains(workflow));
        }

        if (!string.IsNullOrWhiteSpace(criteria.Account))
        {
            var account = NormalizeContainsSearchValue(criteria.Account);
            query = query.Where(p =>
                p.Account != null &&
                p.Account.Name.ToLower().Contains(account));
        }

        if (criteria.StartProcessTime != null)
        {
            // Only the date part is used, so any time on the start day is included.
            var start = criteria.StartProcessTime.Value.Date;
            query = query.Where(p => p.StartProcessTime >= start);
        }

        if (criteria.EndProcessTime != null)
        {
            // Adding one day and comparing with < makes the end date inclusive: processes started
            // at any time on that day are admitted, but none from the next day.
            var end = criteria.EndProcessTime.Value.Date.AddDays(1);
            query = query.Where(p => p.StartProcessTime < end);
        }

        // Security filters
        if (!cg.HasProject(-1))
        {
            // These filters run in the database and are skipped when the claims group reports
            // access to -1; processes with a null project or account are then excluded, while a
            // null workflow is always let through.
            query = query.Where(p => p.ProjectId != null && cg.AllowedProjects.Contains(p.ProjectId.Value));
        }

        if (!cg.HasAccount(-1))
        {
            query = query.Where(p => p.AccountId != null && cg.AllowedAccounts.Contains(p.AccountId.Value));
        }

        if (!cg.HasWorkflow(-1))
        {
            query = query.Where(p => p.WorkflowId == null || cg.AllowedWorkflows.Contains(p.WorkflowId.Value));
        }

        // All matching rows are loaded into memory, ordered by newest start time first; counting
        // and paging happen afterwards on the list.
        var result = await query.OrderByDescending(p => p.StartProcessTime).ToListAsync();
        var searchResults = new List<ExternalProcessInfo>();
        foreach (var proc in result)
        {
            // Repeats the claims check in memory with the same rules as EnsureStatsProcessAccess,
            // so each returned row passes the check that the single-process calls apply.
            if (cg.HasProject(proc.ProjectId) && cg.HasAccount(proc.AccountId) && (proc.WorkflowId == null || cg.HasWorkflow(proc.WorkflowId)))
            {
                // Steps are ordered by ascending Id, so LastOrDefault below picks the newest
                // qualifying step; a null step collection yields an empty list.
                var steps = proc.StatsProcessSteps?.OrderBy(p => p.Id).ToList() ?? new List<StatsProcessStep>();

                // Server entry
                var firstStep = steps.FirstOrDefault();

                // Use the newest step that contains a valid user
                var user = proc.LastActiveUser ?? steps
                               .LastOrDefault(p => p.User != null && !p.User.Contains("Service_"))
                               ?.User;

                // Extract the ExternalMessage from step (usually second last)
                var externNote = steps
                                     .LastOrDefault(p => p.User != null && !p.User.Contains("Service_") &&
                                                         (p.ActivityType == ActivityTypes.ExternalProcessStart ||
                                                          p.ActivityType == ActivityTypes.ExternalProcessEnd ||
                                                          p.ActivityType == ActivityTypes.ExternalProcessInformation))
                                     ?.Note;

                // User falls back from LastActiveUser to the newest step whose user does not
                // contain "Service_", then to the first step's user, then to an empty string.
                // ExternalProcessNote stays null when no non-service step has one of the three
                // external activity types, and DateCreated becomes DateTime.MinValue when the
                // start time is missing.
                searchResults.Add(new ExternalProcessInfo
                {
                    Account = proc.Account?.Name ?? "",
                    Workflow = proc.Workflow?.Name ?? "",
                    ProcessResultPath = proc.ProcessResultPath,
                    ProcessId = proc.Id,
                    ProcessState = proc.ProcessState, // The activity status (& the process state)
                    ActivityName = proc.ProcessState.ToString(),
                    ActivityState = ActivityStates.Completed, // I.e. MatBlazor green check mark
                    User = user ?? firstStep?.User ?? "",
                    DateCreated = proc.StartProcessTime ?? DateTime.MinValue,
                    ProcessEndTime = proc.EndProcessTime,
                    ImportObjectType = proc.ImportedObject?.ObjectType ?? ImportObjectTypes.Unknown,
                    From = proc.ImportedObject?.From ?? "",
                    To = proc.ImportedObject?.To ?? "",
                    Subject = proc.ImportedObject?.Subject ?? "",
                    FileName = IsFileImportObject(proc.ImportedObject) ? proc.ImportedObject?.Name ?? "" : "",
                    DocumentCount = proc.DocCount,
                    DocumentCountError = proc.DocCountError,
                    ProcessTag1 = proc.ProcessTag1 ?? "",
                    ProcessTag2 = proc.ProcessTag2 ?? "",
                    ProcessTag3 = proc.ProcessTag3 ?? "",
                    ProcessTag4 = proc.ProcessTag4 ?? "",
                    ProcessTag5 = proc.ProcessTag5 ?? "",
                    ProcessTagDescription = proc.ProcessTagDescription ?? "",
                    ExternalProcessNote = externNote,
                    IsDownloadable = proc.ProcessResultCanDownload
                });
            }
        }

        // Totals count only rows that survived the in-memory check. With 23 rows and a page size
        // of 10, TotalPages is 3, and page 3 skips 20 and takes 3; a page past the end returns no
        // items but still reports the totals.
        var totalRecords = searchResults.Count;
        var totalPages = (int)Math.Ceiling(totalRecords / (double)pageSize);
        var pagedResult = searchResults.Skip((page - 1) * pageSize).Take(pageSize).ToList();

        return new PagedResult<ExternalProcessInfo>
        {
            Items = pagedResult,
            TotalRecords = totalRecords,
            TotalPages = totalPages
        };
    }
    
    /// <summary>
    /// Returned when the criteria are null or contain no filter, so an unfiltered search never
    /// loads the table.
    /// </summary>
    private static PagedResult<ExternalProcessInfo> EmptyStatsProcessSearchResult()
    {
        return new PagedResult<ExternalProcessInfo>
        {
            Items = new List<ExternalProcessInfo>(),
            TotalRecords = 0,
            TotalPages = 0
        };
    }

    /// <summary>
    /// Applied only to the search input; the database side lowercases the column itself, and
    /// trimming here keeps leading or trailing spaces in the input from preventing a match.
    /// </summary>
    private static string NormalizeContainsSearchValue(string value)
    {
        return value.Trim().ToLower();
    }

    private static string NormalizeDescriptionSearchValue(string value)
    {
        return NormalizeContainsSearchValue(value).Replace(" ", "");
    }

    /// <summary>
    /// Accepts the same six object types as the FileName filter; a null object or any other type
    /// yields false, and the caller then reports an empty file name.
    /// </summary>
    private static bool IsFileImportObject(ImportedObject? importedObject)
    {
        return importedObject?.ObjectType switch
        {
            ImportObjectTypes.File => true,
            ImportObjectTypes.Json => true,
            ImportObjectTypes.Csv => true,
            ImportObjectTypes.Xml => true,
            ImportObjectTypes.Xlsx => true,
            ImportObjectTypes.CompressedFile => true,
            _ => false
        };
    }
    
    /// <summary>
    /// We only return the folder path for a particular audit process ID.
    /// That does not reveal anything sensitive as it is only used for very special log folder open action
    /// </summary>
    internal async Task<string?> GetStatsProcessLogFolder(int processId)
    {
        var result = new UpdateResult();

        try
        {
            using var context = factory.CreateDbContext();
            // Projects straight to the project's log folder, so the result is null both when no
            // process has this Id and when the folder itself is null.
            var proc = await context.StatsProcesses.Where(p => p.Id == processId)
                .Select(p => p.Project.LogFolder)
                .FirstOrDefaultAsync();
            return proc;
        }
        catch (Exception)
        {
            throw;
        }
    }
    
    /// <summary>
    /// Throws ResourceNotFoundException for an unknown Id, and AccessDeniedException through
    /// EnsureStatsProcessAccess, before any step is read.
    /// </summary>
    internal async Task<IEnumerable<StatsProcessStep>> GetAllStatsProcessStepsDesc(ClaimsGroup cg, int processId)
    {
        using var context = factory.CreateDbContext();
        var query = context.StatsProcesses.Where(p => p.Id == processId);
        var proc = await query.OrderBy(p => p.Id).FirstOrDefaultAsync();
        if (proc == null)
        {
            throw new ResourceNotFoundException($"Process with ID '{processId}' cannot be found");
        }

        // Check if the user is allowed to do this
        EnsureStatsProcessAccess(cg, proc, processId);
        
        // Add additional server info to the available steps
        proc.ProcessResultRemovedByUser = null;
        proc.ProcessResultRemovedTime = null;
        proc.ProcessResultCanDownload = !string.IsNullOrWhiteSpace(proc.ProcessResultPath);

        // Steps are queried separately by process Id rather than through the loaded entity, and
        // are returned newest first by descending Id.
        var searchResult = await context.StatsProcessSteps.Where(p => p.StatsProcess.Id == processId)
            .OrderByDescending(p => p.Id)
            .ToListAsync();
        return searchResult;
    }
    
    /// <summary>
    /// Loads the process with tracking, so the added step and the LastActiveUser change are written
    /// by SaveChanges. Returns the stored result path, which may be null or blank.
    /// </summary>
    internal async Task<string?> EnableDownload(ClaimsGroup cg, int processId)
    {
        using var context = factory.CreateDbContext();
        var query = context.StatsProcesses.Where(p => p.Id == processId);
        var proc = await query.OrderBy(p => p.Id).FirstOrDefaultAsync();
        if (proc == null)
        {
            throw new ResourceNotFoundException($"Process with ID '{processId}' cannot be found");
        }

        // Check if the user is allowed to do this
        EnsureStatsProcessAccess(cg, proc, processId);

        // Add additional info to the available steps
        proc.ProcessResultRemovedByUser = null;
        proc.ProcessResultRemovedTime = null;
        // Download is flagged as possible only when a non-blank result path exists.
        proc.ProcessResultCanDownload = !string.IsNullOrWhiteSpace(proc.ProcessResultPath);

        // Log to process
        var now = DateTime.Now;
        // The step is stamped with the same local time for start and end and marked Completed. Its
        // note and user carry the caller's display name, and SaveChanges inserts it together with
        // the process changes.
        var step = new StatsProcessStep
        {
            ActivityName = "Reporting",
            ActivityType = ActivityTypes.ExportToExternalSystem,
            Note = "[Download enabled by " + cg.UserDisplayName + "]",
            StartProcessTime = now,
            EndProcessTime = now,
            State = ActivityStates.Completed,
            User = cg.UserDisplayName
        };

        // The search above prefers LastActiveUser over any step user, so it will report this
        // caller for the process.
        proc.LastActiveUser = step.User;
        proc.StatsProcessSteps.Add(step);
        context.SaveChanges();
        return proc.ProcessResultPath;
    }
}
