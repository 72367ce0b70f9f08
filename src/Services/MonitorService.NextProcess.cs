/*
 * Picks the next waiting process to work on and returns its id. A database query selects
 * unfinished processes in the Waiting state whose activity state is No_state or Initialized, then
 * narrows them by the caller's claims group and activity family. The loaded rows are mapped to
 * ExternalProcessInfo objects and the caller's field filters are applied in memory. The lowest
 * priority wins, or the highest when an "order"/"desc" filter is given, and ids in processedIds
 * are skipped so that callers can move past candidates they have already tried. Any failure is
 * rethrown as UpdateDbException with the exception text flattened into its message.
 */
using BlazorPro.BlazorSize;
using CECommon;
using CECommon.Structures;
using CEImport.Exceptions;
using CEScriptObjects;
using CEStructures;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using CyteNix.Pages;
using Serilog;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Claims;

using static System.Net.Mime.MediaTypeNames;
namespace CyteNix.Services;

public partial class MonitorService
{
    /// <summary>
    /// Returns 0 when no process qualifies. processFilter and processedIds must not be null,
    /// because both are read without null checks before any candidate is examined.
    /// </summary>
    public async Task<int> GetProcessWithMinimumPriority(ActivityTypes activityType, ClaimsGroup cg, ProcessStates processState, ActivityStates activityState, List<FilterCondition> processFilter, List<int> processedIds)
    {
        try
        {
            List<ExternalProcessInfo> processInfos = new();
            // Each call gets its own context from factory, and the using declaration disposes it
            // when the method exits, including when it exits through the catch.
            using var context = factory.CreateDbContext();

            List<CECommon.Structures.Process>? processes = null;
            // When the running service type is Zap, only processes of the project whose guid
            // equals the loaded config id are kept. For any other service type the ternary yields
            // true and adds no project restriction.
            var query = context.Processes.Where(p =>
                p.ProcessFinished == false
                && (CECommon.Global.ExecutingAssembly == ServiceType.Zap ? p.Project.ProjectGuid ==
                                                                                     CECommon.Global.LoadedConfigId : true)
                && (p.ActivityState == ActivityStates.No_state || p.ActivityState == ActivityStates.Initialized) &&
                p.ProcessState == CECommon.ProcessStates.Waiting);


            // A -1 in an allowed list means "all", so no condition is added for it. For example,
            // AllowedProjects = [3, 7] keeps only projects 3 and 7, while [-1] keeps every
            // project.
            if (!cg.AllowedProjects.Contains(-1))
                query = query.Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));
            if (!cg.AllowedAccounts.Contains(-1))
                query = query.Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));
            if (!cg.AllowedWorkflows.Contains(-1))
                query = query.Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));

            // An activity type and its Ended counterpart are treated as one family, so passing
            // either External or ExternalEnded matches rows of both kinds. Any other activity type
            // adds no condition, which lets every activity type through.
            switch (activityType)
            {
                case ActivityTypes.External:
                case ActivityTypes.ExternalEnded:
                    query = query.Where(p => (int)p.ActivityType == (int)ActivityTypes.External || (int)p.ActivityType == (int)ActivityTypes.ExternalEnded);
                    break;
                case ActivityTypes.SendMessage:
                case ActivityTypes.SendMessageEnded:
                    query = query.Where(p => (int)p.ActivityType == (int)ActivityTypes.SendMessage || (int)p.ActivityType == (int)ActivityTypes.SendMessageEnded);
                    break;
                case ActivityTypes.Execute:
                case ActivityTypes.ExecuteEnded:
                    query = query.Where(p => (int)p.ActivityType == (int)ActivityTypes.Execute || (int)p.ActivityType == (int)ActivityTypes.ExecuteEnded);

                    break;
                default:
                    break;
            }

            // Account, ImportedObject and ProcessSteps are only eagerly loaded when a filter field
            // needs them. Workflow is always included because the "workflow" filter and the
            // mapping read its name. When those navigations are not loaded, the mapping below
            // falls back to an empty account and the Import object type.
            if (processFilter.Any(p => p.FieldName.Equals("note", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("user", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("account", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("typestring", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("all", StringComparison.OrdinalIgnoreCase)
                ))
            {
                // Sorting by Id here fixes the list order, which the later ascending priority sort
                // keeps for ties.
                processes = await query.Include(p => p.Account).Include(p => p.Workflow).Include(p => p.ImportedObject)
                .Include(p => p.ProcessSteps).OrderBy(p => p.Id).ToListAsync();
            }
            else
            {
                processes = await query.Include(p => p.Workflow).OrderBy(p => p.Id).ToListAsync();
            }

            var workflow = Assembly.GetExecutingAssembly();
            var versionInfo = FileVersionInfo.GetVersionInfo(workflow.Location);

            foreach (var p in processes)
            {
                // Ids the caller has already handled are skipped, so repeated calls return a
                // different candidate each time.
                if (processedIds.Contains(p.Id))
                    continue;

                // Explicitly ensure all allowed claims are respected.
                if (!cg.AllowedProjects.Contains(-1))
                    if (!cg.AllowedProjects.Contains((int)p.ProjectId))
                        continue;

                if (!cg.AllowedAccounts.Contains(-1))
                    if (!cg.AllowedAccounts.Contains((int)p.AccountId))
                        continue;

                if (!cg.AllowedWorkflows.Contains(-1))
                    if (!cg.AllowedWorkflows.Contains((int)p.WorkflowId))
                        continue;

                // The claim is checked inside the loop, so it only throws once a candidate has
                // survived the id and claim checks. When nothing qualifies, the method returns 0
                // without requiring ViewAllUsers.
                if (!cg.HasGeneralClaim(ClaimTypesGeneral.ViewAllUsers, Modules.Portal))
                    throw new Exception("This function required ViewAllUsers claim");

                string? user = "";
                string? note = "";

                // User and note are only derived for these fields; otherwise both stay empty
                // strings in the mapped object. "account" is not listed here because the account
                // name comes from p.Account rather than from the process steps.
                if (processFilter.Any(p => p.FieldName.Equals("note", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("user", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("typestring", StringComparison.OrdinalIgnoreCase) ||
                                    p.FieldName.Equals("all", StringComparison.OrdinalIgnoreCase)))
                {
                    // LastActiveUser takes precedence. Otherwise it uses the last step, in the
                    // loaded ProcessSteps order, that has a user whose name does not contain
                    // "Service_" and is not a UserActivityEnded step.
                    user = p.LastActiveUser ?? p.ProcessSteps.LastOrDefault(p => p.User != null && !p.User.Contains("Service_") && p.ActivityType != ActivityTypes.UserActivityEnded)?.User;
                    // The note comes from the last non-service step that ended an External,
                    // SendMessage or Execute activity. It is null, and later becomes an empty
                    // string, when no such step exists.
                    note = p.ProcessSteps.LastOrDefault(p => p.User != null && !p.User.Contains("Service_") && (p.ActivityType == ActivityTypes.ExternalEnded || p.ActivityType == ActivityTypes.SendMessageEnded || p.ActivityType == ActivityTypes.ExecuteEnded))?.Note;
                }
                // To keep match with ExternalProcessInfo
                var processInfo = new ExternalProcessInfo()
                {
                    ImportObjectType = p.ImportedObject?.ObjectType ?? ImportObjectTypes.Import,
                    Account = p.Account?.Name ?? "",
                    Workflow = p.Workflow?.Name ?? "",
                    ActivityType = p.ActivityType,
                    ActivityName = "",
                    AccountGroup = p.AccountGroup ?? "",
                    ExternalProcessObjectPath = p.ExternalProcessObjectPath,
                    ProcessId = p.Id,
                    ActivityState = p.ActivityState,
                    ProcessState = p.ProcessState,
                    ProcessTag1 = p.ProcessTag1 ?? "",
                    ProcessTag2 = p.ProcessTag2 ?? "",
                    ProcessTag3 = p.ProcessTag3 ?? "",
                    ProcessTag4 = p.ProcessTag4 ?? "",
                    ProcessTag5 = p.ProcessTag5 ?? "",
                    ProcessTagDescription = p.ProcessTagDescription ?? "",
                    ParentProcessId = p.ParentProcessId,
                    ProcessingMailFolder = p.ProcMailFolder,
                    SourceMailFolder = p.SrcMailFolder,
                    DateCreated = p.StartProcessTime.Value,
                    IsExternalProcess = p.ProcessState == CECommon.ProcessStates.Waiting,
                    IsExternalActivityFinished = p.IsExternalActivityFinished,
                    LastUpdateTime = p.LastUpdateTime.Value,
                    Priority = p.Priority,
                    // To avoid searching in DB
                    User = user ?? "",
                    ExternalProcessNote = note ?? ""
                };

                // Filters are combined with AND: a process is kept only if every filter passes.
                if (processFilter?.Any() == true)
                {
                    bool ok = true;
                    foreach (var filter in processFilter)
                    {
                        // Once one filter fails, the rest are skipped. A later filter with an
                        // unknown field name therefore does not reach the throwing default case.
                        if (!ok) continue;

                        // A value of exactly "null" switches to an emptiness test. With Equal, the
                        // field must be null or whitespace; with NotEqual, it must have content.
                        // Any condition other than NotEqual is treated as equals.
                        var bFilterOnNull = filter.Value.Equals("null");
                        var bCondIsEquals = filter.Condition != FilterCondition.Conditions.NotEqual;
                        // Field names are matched here case-sensitively, so they must be lower
                        // case: "User" would fall to the default case and throw. The field text is
                        // lowered, but the filter value is not, so only lower-case values can
                        // match. For example, "north" matches the account "North Branch", but
                        // "North" does not.
                        switch (filter.FieldName)
                        {
                            case "user": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.User) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.User.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "workflow": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.Workflow) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.Workflow.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "account": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.Account) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.Account.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;

                            // "order" only controls the final sort, so it never rejects a process.
                            case "order":
                                ok = true;
                                break;
                            case "note": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ExternalProcessNote) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ExternalProcessNote.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            // The id is compared as decimal text, so the value "12" matches ids
                            // 12, 112 and 1203. With a "null" value, the id string is never empty,
                            // so equals rejects every process and not-equal accepts every one.
                            case "processid": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessId.ToString()) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessId.ToString().ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "processtag1": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessTag1) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessTag1.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "processtag2": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessTag2) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessTag2.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "processtag3": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessTag3) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessTag3.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "processtag4": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessTag4) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessTag4.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "processtag5": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessTag5) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessTag5.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            case "processtagdesc": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ProcessTagDescription) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ProcessTagDescription.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            // ActivityName is always set to an empty string in the mapping. A
                            // non-empty, non-"null" value therefore fails an equals filter for
                            // every process and passes a not-equal filter for every process.
                            case "activityname": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ActivityName) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ActivityName.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            // The activity state is compared by its enum name, lowered, so the
                            // value must be written in lower case, for example "initialized".
                            case "activitystate": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.ActivityState.ToString()) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.ActivityState.ToString()?.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            // TypeString is read from ExternalProcessInfo itself and is not
                            // assigned in the mapping above.
                            case "typestring": if (bFilterOnNull) { if (string.IsNullOrWhiteSpace(processInfo.TypeString) != bCondIsEquals) { ok = false; } }
                                else { if (processInfo.TypeString.ToLower().Contains(filter.Value) != bCondIsEquals) { ok = false; } }
                                break;
                            // For "all", equals passes when the value appears in any of the listed
                            // fields, and not-equal fails when it appears in any of them. The
                            // process id is compared without lowering, which makes no difference
                            // for digits.
                            case "all":
                                if (bCondIsEquals)
                                {
                                    if (!processInfo.Workflow.ToLower().Contains(filter.Value) &&
                                        processInfo.Account?.ToLower().Contains(filter.Value) != true &&
                                        !processInfo.ProcessId.ToString().Contains(filter.Value) &&
                                        !processInfo.ProcessTag1.ToLower().Contains(filter.Value) &&
                                        !processInfo.ProcessTag2.ToLower().Contains(filter.Value) &&
                                        !processInfo.ProcessTag3.ToLower().Contains(filter.Value) &&
                                        !processInfo.ProcessTag4.ToLower().Contains(filter.Value) &&
                                        !processInfo.ProcessTag5.ToLower().Contains(filter.Value) &&
                                        !processInfo.ProcessTagDescription.ToLower().Contains(filter.Value) &&
                                        !processInfo.ExternalProcessNote.ToLower().Contains(filter.Value) &&
                                        !processInfo.User.ToLower().Contains(filter.Value) &&
                                        !processInfo.ActivityState.ToString().ToLower().Contains(filter.Value) &&
                                        !processInfo.TypeString.ToLower().Contains(filter.Value))
                                    { ok = false; }
                                }
                                else
                                {
                                    // In the not-equal branch, Account is lowered without a null
                                    // check, unlike the equals branch above. It is never null here
                                    // because the mapping defaults it to an empty string.
                                    if (processInfo.Workflow.ToLower().Contains(filter.Value) ||
                                        processInfo.Account.ToLower().Contains(filter.Value) ||
                                        processInfo.ProcessId.ToString().Contains(filter.Value) ||
                                        processInfo.ProcessTag1.ToLower().Contains(filter.Value) ||
                                        processInfo.ProcessTag2.ToLower().Contains(filter.Value) ||
                                        processInfo.ProcessTag3.ToLower().Contains(filter.Value) ||
                                        processInfo.ProcessTag4.ToLower().Contains(filter.Value) ||
                                        processInfo.ProcessTag5.ToLower().Contains(filter.Value) ||
                                        processInfo.ProcessTagDescription.ToLower().Contains(filter.Value) ||
                                        processInfo.ExternalProcessNote.ToLower().Contains(filter.Value) ||
                                        processInfo.User.ToLower().Contains(filter.Value) ||
                                        processInfo.ActivityState.ToString().ToLower().Contains(filter.Value) ||
                                        processInfo.TypeString.ToLower().Contains(filter.Value))
                                    { ok = false; }
                                }

                                break;
                            default:
                                // An unrecognised field name aborts the whole call, and the catch
                                // below rethrows it as UpdateDbException.
                                throw new Exception("Unhandled filter option: " + filter.FieldName);
                        }

                    }


                    // The process is collected only if ok survived every filter.
                    if (ok)
                        processInfos.Add(processInfo);

                }
                else
                {
                    // With no filters at all, every candidate that passed the claim checks is
                    // collected.
                    processInfos.Add(processInfo);
                }

            }

            // An "order" filter whose value is "desc" (any case) selects the highest priority,
            // with ties broken by the highest id. For example, given priority 5 (id 10), priority
            // 5 (id 12) and priority 2 (id 4), it returns 12.
            if (processFilter.Any(p => p.FieldName.Equals("order", StringComparison.OrdinalIgnoreCase) &&
                                    p.Value.Equals("desc", StringComparison.OrdinalIgnoreCase)))
            {
                return (processInfos.OrderByDescending(p => p.Priority)
                    .ThenByDescending(p => p.ProcessId).FirstOrDefault())?.ProcessId ?? 0;
            }

            // The default picks the lowest priority. OrderBy is stable, so ties keep the Id order
            // from the query and the smallest id wins; with the example above it returns 4. An
            // empty list returns 0.
            return (processInfos.OrderBy(p => p.Priority)?.FirstOrDefault())?.ProcessId ?? 0;

        }
        catch (Exception ex)
        {
            // Builds one text from the message and stack trace, then appends each nested inner
            // exception's full ToString, separated by "\n\r".
            string log = ex.Message + " - " + ex.StackTrace;
            while (ex.InnerException != null)
            {
                log += "\n\rInnerException: " + ex.InnerException?.ToString();
                ex = ex.InnerException;
            }
            // The new exception carries the original exceptions only as text in its message; they
            // are not attached as its inner exception.
            throw new UpdateDbException(log);
        }
    }
}
