/*
 * Builds the overview list of processes for one user's claims by combining two sources: unfinished
 * rows from the Processes table and, if the user holds the right general claim, finished runs from
 * StatsProcesses whose result file can still be downloaded. Each source is narrowed first in the
 * database query by project, account and workflow permissions and by the supported filter
 * conditions. The loaded rows are then checked again in memory against the same permissions and
 * the queued-step visibility claim. Live processes come first, then downloadable results; a final
 * in-memory filter runs over the combined list. Any exception is rethrown as an UpdateDbException
 * carrying the chained inner messages.
 */
using CECommon;
using CECommon.Exceptions;
using CECommon.Structures;
using CEStructures;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Update.Internal;
using Microsoft.JSInterop;
using Microsoft.Win32;
using CyteNix.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;
using static Telerik.SvgIcons.CommonFilling;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        /// <summary>
        /// A value of -1 in any Allowed list of the claims group means every id is allowed.
        /// resultLimit picks the query shape: 0 loads all matches, values above 1 load the lowest
        /// ids, and 1 or negative values load the newest ids.
        /// </summary>
        public async Task<List<ExternalProcessInfo>> GetExternalProcessInfo(ClaimsGroup cg, List<FilterCondition> filterConditions, int resultLimit, CancellationToken cancellationToken)
        {
            // Both the live and the downloadable sections append to this one list, so its order is
            // live processes first, then results.
            List<ExternalProcessInfo> lst = new List<ExternalProcessInfo>();
            try
            {
                using SqlDbContext context = factory.CreateDbContext();
                List<Process>? searches = null;
                    // Keeps only processes that are still active, dropping finished, errored,
                    // copied, removed and externally acknowledged ones. When running inside
                    // PollService, it also restricts them to the project of the loaded
                    // configuration.
                    IQueryable<Process> e = context.Processes.Where(p => p.ProcessFinished == false && (CECommon.Global.ExecutingAssembly == CECommon.Global.Assemblies.PollService ? p.Project.ProjectGuid == CECommon.Global.LoadedConfigId : true) && p.ActivityState != ActivityStates.Finished && p.ActivityState != ActivityStates.Error && p.ProcessState != ProcessStates.Copied && p.ProcessState != ProcessStates.TransactionFinished && p.ProcessState != ProcessStates.ProcessingRemoved && p.ProcessState != ProcessStates.ExternalAck);

                    // Each permission filter is added only when the list lacks -1. For example,
                    // AllowedProjects [3, 7] adds a "ProjectId in (3, 7)" condition, while [-1]
                    // adds nothing.
                    if (!cg.AllowedProjects.Contains(-1))
                        e = e.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));

                    if (!cg.AllowedAccounts.Contains(-1))
                        e = e.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));

                    if (!cg.AllowedWorkflows.Contains(-1))
                        e = e.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));

                    e = ProcessQueryBuilder.ApplySupportedFiltersToProcessQuery(e, filterConditions, true);

                // Zero means no limit. Every row matching the filters is loaded with its account,
                // workflow, imported object and steps, newest id first.
                if (resultLimit == 0)
                {
                    e = e.Include(p => p.Account).Include(p => p.Workflow).Include(p => p.ImportedObject).Include(p => p.ProcessSteps).OrderByDescending(p => p.Id);
                    searches = await e.ToListAsync().ConfigureAwait(false);
                }
                else if (resultLimit > 1)
                {
                    // A positive limit above 1 takes the oldest ids first. For example, 50 returns
                    // the 50 smallest matching ids in ascending order.
                    e = e.Include(p => p.Account).Include(p => p.Workflow).Include(p => p.ImportedObject).Include(p => p.ProcessSteps).OrderBy(p => p.Id).Take(resultLimit);
                    searches = await e.ToListAsync().ConfigureAwait(false);
                }
                else
                {
                    // Both 1 and negative limits land here and take the newest ids. For example,
                    // -5 becomes Take(5) of the highest ids, and 1 takes only the single newest.
                    e = e.Include(p => p.Account).Include(p => p.Workflow).Include(p => p.ImportedObject).Include(p => p.ProcessSteps).OrderByDescending(p => p.Id).Take(Math.Abs(resultLimit));
                    searches = await e.ToListAsync().ConfigureAwait(false);
                }

                Assembly asm = Assembly.GetExecutingAssembly();
                System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(asm.Location);

                foreach (Process search in searches)
                {
                    // The same permission checks run again on the loaded entities before any
                    // output is built.
                    if (!cg.AllowedProjects.Contains(-1) && !cg.AllowedProjects.Contains((int)search.ProjectId))
                        continue;

                    if (!cg.AllowedAccounts.Contains(-1) && !cg.AllowedAccounts.Contains((int)search.AccountId))
                        continue;

                    if (!cg.AllowedWorkflows.Contains(-1) && !cg.AllowedWorkflows.Contains((int)search.WorkflowId))
                        continue;

                    // Only supervisor can see queued step by other user
                    if (!cg.HasGeneralClaim(ClaimTypesGeneral.ShowQueuedProcessFromOtherUser, Modules.OverView))
                    {
                        // This branch runs only for users without the claim. A process with no
                        // steps is hidden from them entirely.
                        ProcessStep? ps = search.ProcessSteps.FirstOrDefault();
                        if (ps == null)
                            continue;

                        // The step's User value is split on '|' and only the last part is
                        // compared, ignoring case. For example, "DOMAIN|jdoe" matches the display
                        // name "JDoe". A first step with the fixed activity GUID is hidden unless
                        // it belongs to the current user.
                        if (!cg.UserDisplayName.Equals(ps.User?.Split('|').LastOrDefault(), StringComparison.OrdinalIgnoreCase) && ps.ActivityId == Guid.Parse("22222222-2222-2222-2222-222222222222"))
                            continue;
                    }
                    // Takes the newest step that is not a script, so document counts and the
                    // activity name come from the last user-facing activity.
                    ProcessStep? step = search.ProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault(p => p.ActivityType != ActivityTypes.Script);
                    // Prefers LastActiveUser. Otherwise it uses the newest non-script step whose
                    // user does not contain "Service_" anywhere, so service accounts are never
                    // shown as the user.
                    string? user = search.LastActiveUser ?? search.ProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_") && p.ActivityType != ActivityTypes.Script)?.User;
                    // Takes the note from the newest non-service step that ended in Error, Failed
                    // or Cancelled. Notes from other step types are ignored.
                    string? note = search.ProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_") &&
                    (p.ActivityType == ActivityTypes.Error || p.ActivityType == ActivityTypes.Failed || p.ActivityType == ActivityTypes.Cancelled))?.Note;

                    // A process with only script steps, or none, gets a placeholder step so the
                    // counts below read that step's default values.
                    step ??= new ProcessStep() { User = "" };
                    string activityName = step.ActivityName;

                    // Processes without an imported object are left out of the result.
                    if (search.ImportedObject != null)
                    {
                        // StartProcessTime.Value and LastUpdateTime.Value throw if either is null.
                        // The outer catch turns that into an UpdateDbException for the whole call.
                        // For CanUserProcess, && binds before ||: a -1 profile wildcard gives true
                        // in any state, but a listed profile also needs the Running or Queued
                        // state. A process without a ProfileId always gets false.
                        lst.Add(
                            new CECommon.Structures.ExternalProcessInfo()
                            {
                                ImportObjectType = search.ImportedObject.ObjectType,
                                Account = search.Account?.Name ?? "",
                                Workflow = search.Workflow?.Name ?? "",
                                ActivityType = search.ActivityType,
                                ActivityName = activityName ?? "",
                                AccountGroup = search.AccountGroup,
                                ExternalProcessObjectPath = search.ExternalProcessObjectPath,
                                ProcessId = search.Id,
                                ActivityState = search.ActivityState,
                                ProcessState = search.ProcessState,
                                ProcessTag1 = search.ProcessTag1 ?? "",
                                ProcessTag2 = search.ProcessTag2 ?? "",
                                ProcessTag3 = search.ProcessTag3 ?? "",
                                ProcessTag4 = search.ProcessTag4 ?? "",
                                ProcessTag5 = search.ProcessTag5 ?? "",
                                ProcessTagDescription = search.ProcessTagDescription ?? "",
                                ParentProcessId = search.ParentProcessId,
                                ProcessingMailFolder = search.ProcMailFolder,
                                SourceMailFolder = search.SrcMailFolder,
                                DateCreated = search.StartProcessTime.Value,
                                IsExternalProcess = search.ProcessState == ProcessStates.ExternalProcessing,
                                IsExternalActivityFinished = search.IsExternalActivityFinished,
                                User = user ?? "",
                                ExternalProcessNote = note ?? "",
                                DocumentCount = step.DocCountEnd,
                                DocumentCountError = step.DocCountErrEnd,
                                NextActivityId = search.NextActivityId,
                                LastUpdateTime = search.LastUpdateTime.Value,
                                Version = search.Version,
                                Priority = search.Priority,
                                CanUserProcess = search.ProfileId.HasValue && (cg.AllowedProfiles.Contains(-1) || cg.AllowedProfiles.Contains(search.ProfileId.Value) && (search.ActivityState == ActivityStates.Running || search.ActivityState == ActivityStates.Queued))
                            });
                    }
                }

                // Downloadable results are added only for users holding the wildcard or the
                // ReturnAbleFilesInOverview general claim.
                if (cg.AllowedGeneral.Contains(-1) || cg.AllowedGeneral.Contains((int)ClaimTypesGeneral.ReturnAbleFilesInOverview))
                {
                    List<StatsProcess>? statsProcesses = null;
                    // Selects finished runs that have a result path, have not had it removed, and
                    // are marked downloadable.
                    var data = (context.StatsProcesses.Where(p => string.IsNullOrEmpty(p.ProcessResultPath) == false && p.ProcessResultRemovedTime == null && p.ProcessResultCanDownload == true));
                    var filter = filterConditions?.Where(p => p.FieldName.Equals("activitystate", StringComparison.OrdinalIgnoreCase)).ToList();

                    if (filter != null && filter.Any())
                    {
                        // When the caller filters on activity state, and none of those state
                        // conditions can match a downloadable result, the query becomes empty.
                        // Otherwise the state filters in the request could not exclude these rows.
                        if (!filter.Any(ProcessQueryBuilder.CanOverviewStateMatchDownloadable))
                            data = data.Where(p => false);
                    }

                    if (!cg.AllowedProjects.Contains(-1))
                        data = data.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));

                    if (!cg.AllowedAccounts.Contains(-1))
                        data = data.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));

                    if (!cg.AllowedWorkflows.Contains(-1))
                        data = data.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));

                    data = ProcessQueryBuilder.ApplySupportedFiltersToStatsQuery(data, filterConditions);

                    // Results are sorted by start time, newest first, and appended after the live
                    // processes.
                    statsProcesses = await data.Include(p => p.Account).Include(p => p.Workflow).Include(p => p.StatsProcessSteps).Include(p => p.ImportedObject).OrderByDescending(p => p.StartProcessTime).ToListAsync().ConfigureAwait(false);

                    foreach (StatsProcess search in statsProcesses)
                    {
                        try
                        {
                            if (!cg.AllowedProjects.Contains(-1) && !cg.AllowedProjects.Contains((int)search.ProjectId))
                                continue;

                            if (!cg.AllowedAccounts.Contains(-1) && !cg.AllowedAccounts.Contains((int)search.AccountId))
                                continue;

                            if (!cg.AllowedWorkflows.Contains(-1) && !cg.AllowedWorkflows.Contains((int)search.WorkflowId))
                                continue;

                            // Only supervisor can see queued step by other user
                            if (!cg.HasGeneralClaim(ClaimTypesGeneral.ShowQueuedProcessFromOtherUser, Modules.OverView))
                            {
                                // Same visibility rule as for live processes, but the stats steps
                                // match on an exact user comparison and on the "Upload" activity
                                // name.
                                StatsProcessStep? ps = search.StatsProcessSteps.FirstOrDefault();

                                if (ps == null)
                                    continue;

                                if (!cg.UserDisplayName.Equals(ps.User) && ps.ActivityName.Equals("Upload"))
                                    continue;
                            }

                            // Unlike the live section, this takes the newest step of any type.
                            StatsProcessStep? step = search.StatsProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault();
                            string? user = search.LastActiveUser ?? search.StatsProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_"))?.User;
                            string? note = search.StatsProcessSteps.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_") &&
                            (p.ActivityType == ActivityTypes.Error || p.ActivityType == ActivityTypes.Failed || p.ActivityType == ActivityTypes.Cancelled))?.Note;

                            // Document counts come from the stats row itself, not from a step.
                            // Every item here is marked downloadable.
                            ExternalProcessInfo item = new ExternalProcessInfo()
                            {
                                ImportObjectType = search.ImportedObject.ObjectType,
                                Account = search.Account?.Name ?? "",
                                Workflow = search.Workflow?.Name ?? "",
                                AccountGroup = search.AccountGroup,
                                ProcessResultPath = search.ProcessResultPath,
                                ProcessId = search.Id,
                                ProcessState = search.ProcessState,
                                ProcessTag1 = search.ProcessTag1 ?? "",
                                ProcessTag2 = search.ProcessTag2 ?? "",
                                ProcessTag3 = search.ProcessTag3 ?? "",
                                ProcessTag4 = search.ProcessTag4 ?? "",
                                ProcessTag5 = search.ProcessTag5 ?? "",
                                ProcessTagDescription = search.ProcessTagDescription ?? "",
                                ExternalProcessNote = note ?? "",
                                User = user ?? "",
                                DateCreated = search.StartProcessTime.Value,
                                IsDownloadable = true,
                                DocumentCount = search.DocCount,
                                DocumentCountError = search.DocCountError

                            };

                            // The query already drops null and empty paths. This check also drops
                            // paths made only of whitespace.
                            if (!string.IsNullOrWhiteSpace(item.ProcessResultPath))
                            {
                                lst.Add(item);
                            }
                        }
                        catch (Exception)
                        {
                            // Rethrows unchanged, so the outer handler performs the wrapping.
                            throw;
                        }
                    }
                }

                // A null or empty filter list skips this pass. Otherwise each item in the combined
                // list, from both sources, must satisfy MatchExternalProcessFilter.
                if (filterConditions?.Any() == true)
                {
                    lst = lst.Where(p => MatchExternalProcessFilter(p, filterConditions)).ToList();
                }

                return lst;
            }
            catch (Exception ex)
            {
                // The message starts with the outer exception's text.
                var message = ex.Message;

                while (ex.InnerException != null)
                {
                    // The appended text is each inner exception's full string form, not only its
                    // message. For example, outer "A" with one inner exception gives
                    // "A\n\rInnerException: " followed by that inner exception's full string form.
                    message += "\n\rInnerException: " + ex.InnerException;
                    ex = ex.InnerException;
                }
                // Callers receive only this exception type. The original exception object is not
                // attached as its inner exception.
                throw new CEImport.Exceptions.UpdateDbException(message);

            }
        }
    }
}
