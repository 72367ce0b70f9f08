/*
 * Builds display records for process rows and reads the list of registered services. The two
 * static helpers each take already loaded Process entities and a database context. Each runs one
 * no-tracking query for all non-Start ProcessSteps of those processes, groups the steps by process
 * id, and then maps every process to an ExternalProcessInfo from its own fields plus its newest
 * step (highest Id). The list variant turns process and activity state into a readable label, and
 * logs and leaves out any process whose mapping throws. The dictionary variant skips processes
 * without an imported object and adds a permission flag from a ClaimsGroup.
 */
using CEStructures;
using CECommon;
using CECommon.Structures;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        /// <summary>
        /// Returns one record per input process, in input order, unless its mapping throws.
        /// Navigation properties are read as loaded, and null Account, Workflow or ImportedObject
        /// values become empty strings. StartProcessTime and LastUpdateTime are read with .Value,
        /// so a null one throws InvalidOperationException; the catch below logs it and that process
        /// is left out.
        /// </summary>
        private static async Task<List<ExternalProcessInfo>> GetExternalProcessInfosAsync(List<Process> items, SqlDbContext context)
        {
            List<ExternalProcessInfo> externalProcInfos = new List<ExternalProcessInfo>();

            // EF translates Contains on this list into an id filter in SQL. An empty input list
            // matches no steps, so the method returns an empty list.
            List<int> processIds = items.Select(p => p.Id).ToList();

            // Start steps are excluded here, so the "last step" chosen later is never a Start
            // step. The projection carries the process id next to each step, so grouping needs no
            // navigation access afterwards.
            var stepData = await context.ProcessSteps
                .AsNoTracking()
                .Where(p => processIds.Contains(p.Process.Id) && p.ActivityType != ActivityTypes.Start)
                .Select(p => new { p.Process.Id, Step = p })
                .ToListAsync();

            // Maps each process id to all of its steps. Processes with no matching steps get no
            // key at all.
            var lookup = stepData.GroupBy(p => p.Id).ToDictionary(p => p.Key, p => p.Select(s => s.Step).ToList());

            foreach (var item in items)
            {
                try
                {
                    string humanReadableProcessState = "";
                    ActivityStates activityState = ActivityStates.Waiting;

                    switch (item.ProcessState)
                    {
                        // For external user work, the label comes from the activity type, and each
                        // message type shares a label with its module. For example,
                        // MessageFatalError and Validation both give "Validation Module", and
                        // MessageInfo gives "Document Review Module".
                        case ProcessStates.ExternalUserProcessing:
                            switch (item.ActivityType)
                            {
                                case ActivityTypes.MessageFatalError:
                                case ActivityTypes.Validation:
                                    humanReadableProcessState = "Validation Module";
                                    break;
                                case ActivityTypes.MessageClosed:
                                case ActivityTypes.ZoneSelection:
                                    humanReadableProcessState = "ZoneSelection Module";
                                    break;
                                case ActivityTypes.MessageInfo:
                                case ActivityTypes.DocumentReview:
                                    humanReadableProcessState = "Document Review Module";
                                    break;
                                default:
                                    humanReadableProcessState = "<Unknown module>";
                                    break;
                            }

                            activityState = item.ActivityState;
                            break;
                        case ProcessStates.Start:
                            humanReadableProcessState = "StartProcess";
                            activityState = item.ActivityState;
                            break;
                        case ProcessStates.RuleMatching:
                            humanReadableProcessState = "RuleMatching";
                            activityState = item.ActivityState;
                            break;
                        // These states use the enum name as the label, so Finished becomes
                        // "Finished".
                        case ProcessStates.Pumping:
                        case ProcessStates.CompleteProcess:
                        case ProcessStates.Finished:
                        case ProcessStates.SendCompletionMail:
                            humanReadableProcessState = item.ProcessState.ToString();
                            activityState = item.ActivityState;
                            break;
                        case ProcessStates.ApiUpload:
                            humanReadableProcessState = "ApiUpload";
                            activityState = item.ActivityState;
                            break;
                        case ProcessStates.UserUpload:
                            humanReadableProcessState = "UserUpload";
                            activityState = item.ActivityState;
                            break;
                        case ProcessStates.Activity:
                            humanReadableProcessState = item.NextActivityName;
                            activityState = item.ActivityState;
                            break;
                        default:
                            humanReadableProcessState = item.ProcessState.ToString();
                            activityState = item.ActivityState;
                            break;
                    }

                    // When a process has no steps, TryGetValue leaves steps null, and the
                    // null-conditional on the next line handles it.
                    lookup.TryGetValue(item.Id, out var steps);

                    // Takes the newest step by highest Id. Without steps, a blank step with User
                    // set to "" stands in, so User falls back to an empty string, and Note and the
                    // document counts keep their defaults.
                    var lastStep = steps?.OrderByDescending(p => p.Id).FirstOrDefault() ?? new ProcessStep { User = "" };

                    // NA marks processes that have no imported object, and it also keeps FileName
                    // empty below.
                    var objType = item.ImportedObject?.ObjectType ?? ImportObjectTypes.NA;

                    // With no ImportedObject, the record is labelled "<No ImportedObject>" and
                    // both states are forced to Error. FileName is filled only for Folder, File
                    // and ZipFile objects. User prefers LastActiveUser over the newest step's
                    // user.
                    externalProcInfos.Add(new ExternalProcessInfo()
                    {
                        ImportObjectType = objType,
                        Account = item.Account?.Name ?? "",
                        Workflow = item.Workflow?.Name ?? "",
                        ActivityType = item.ActivityType,
                        ActivityName = item.ImportedObject is null ? "<No ImportedObject>" : humanReadableProcessState,
                        AccountGroup = item.AccountGroup,
                        FileName = (objType == ImportObjectTypes.Folder || objType == ImportObjectTypes.File || objType == ImportObjectTypes.ZipFile) ? item.ImportedObject?.Name ?? "" : "",
                        From = item.ImportedObject?.From ?? "",
                        Subject = item.ImportedObject?.Subject ?? "",
                        MailFolder = item.ImportedObject?.ParentFolder ?? "",
                        ExternalProcessObjectPath = item.ExternalProcessObjectPath,
                        ProcessId = item.Id,
                        ActivityState = item.ImportedObject is null ? ActivityStates.Error : activityState,
                        ProcessState = item.ImportedObject is null ? ProcessStates.Error : item.ProcessState,
                        ProcessTag1 = item.ProcessTag1,
                        ProcessTag2 = item.ProcessTag2,
                        ProcessTag3 = item.ProcessTag3,
                        ProcessTag4 = item.ProcessTag4,
                        ProcessTag5 = item.ProcessTag5,
                        ProcessTagDescription = item.ProcessTagDescription,
                        ParentProcessId = item.ParentProcessId,
                        ProcessingMailFolder = item.ProcMailFolder,
                        SourceMailFolder = item.SrcMailFolder,
                        UniqueUri = item.ImportedObject?.UniqueUri ?? "",
                        ProcessServer = item.Service?.HostName,
                        DateCreated = item.StartProcessTime!.Value,
                        IsExternalProcess = item.ProcessState == ProcessStates.ExternalUserProcessing,
                        User = item.LastActiveUser ?? lastStep.User,
                        ExternalProcessNote = lastStep.Note,
                        DocumentCount = lastStep.DocCountEnd,
                        DocumentCountError = lastStep.DocCountErrEnd,
                        NextActivityId = item.NextActivityId,
                        LastUpdateTime = item.LastUpdateTime!.Value,
                        Version = item.Version,
                        Priority = item.Priority
                    });
                }
                catch (Exception ex)
                {
                    // Only this process is dropped, and the loop continues with the next one.
                    Log.Error(ex, "GetAllExternalProcessesPaged failed for process {processId}", item.Id);
                }
            }

            return externalProcInfos;
        }


        /// <summary>
        /// Keyed by process id, and a repeated id overwrites the earlier entry. Processes without
        /// an ImportedObject are skipped entirely. There is no try/catch here, so a null
        /// StartProcessTime or LastUpdateTime throws out of the whole method.
        /// </summary>
        private static async Task<Dictionary<int, ExternalProcessInfo>> GetExternalProcessInfosRuleEngineAsync(List<Process> items, SqlDbContext context, ClaimsGroup cg)
        {
            List<int> processIds = items.Select(p => p.Id).ToList();

            var stepData = await context.ProcessSteps
                .AsNoTracking()
                .Where(p => processIds.Contains(p.Process.Id) && p.ActivityType != ActivityTypes.Start)
                .Select(p => new { p.Process.Id, Step = p })
                .ToListAsync();

            var lookup = stepData.GroupBy(p => p.Id).ToDictionary(p => p.Key, p => p.Select(s => s.Step).ToList());

            Dictionary<int, ExternalProcessInfo> externalProcInfos = new Dictionary<int, ExternalProcessInfo>();

            foreach (var item in items)
            {
                if (item.ImportedObject is not null)
                {
                    lookup.TryGetValue(item.Id, out var steps);

                    // The newest step supplies ActivityName and the document counts. The blank
                    // fallback gives empty or default values.
                    var lastStep = steps?.OrderByDescending(p => p.Id).FirstOrDefault() ?? new ProcessStep() { User = "" };

                    // Uses LastActiveUser when it is set. Otherwise it takes the user of the
                    // newest step whose user is non-null and does not contain "Service_", which
                    // skips service accounts.
                    string? user = item.LastActiveUser ?? steps?.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_") && p.ActivityType != ActivityTypes.Start)?.User;

                    // The note comes from the newest non-service step of a message type. For
                    // example, take step 7 (MessageClosed, user "Service_A") and step 4
                    // (MessageInfo, user "userB"): step 7 is skipped, so step 4's note is used.
                    string? objClosedErrorStr = steps?.OrderByDescending(p => p.Id).FirstOrDefault(p => p.User != null && !p.User.Contains("Service_") && (p.ActivityType == ActivityTypes.MessageClosed || p.ActivityType == ActivityTypes.MessageFatalError || p.ActivityType == ActivityTypes.MessageInfo))?.Note;

                    // CanUserProcess requires a ProfileId. A -1 entry in AllowedProfiles grants
                    // access in any activity state. Otherwise the profile must be listed and the
                    // state must be Waiting or Hibernate. For example, AllowedProfiles {4},
                    // ProfileId 4 and state Error give false.
                    externalProcInfos[item.Id] = new ExternalProcessInfo()
                    {
                        ImportObjectType = item.ImportedObject.ObjectType,
                        Account = item.Account?.Name ?? "",
                        Workflow = item.Workflow?.Name ?? "",
                        ActivityType = item.ActivityType,
                        ActivityName = lastStep.ActivityName ?? "",
                        AccountGroup = item.AccountGroup,
                        ExternalProcessObjectPath = item.ExternalProcessObjectPath,
                        ProcessId = item.Id,
                        ActivityState = item.ActivityState,
                        ProcessState = item.ProcessState,
                        ProcessTag1 = item.ProcessTag1 ?? "",
                        ProcessTag2 = item.ProcessTag2 ?? "",
                        ProcessTag3 = item.ProcessTag3 ?? "",
                        ProcessTag4 = item.ProcessTag4 ?? "",
                        ProcessTag5 = item.ProcessTag5 ?? "",
                        ProcessTagDescription = item.ProcessTagDescription ?? "",
                        ParentProcessId = item.ParentProcessId,
                        ProcessingMailFolder = item.ProcMailFolder,
                        SourceMailFolder = item.SrcMailFolder,
                        DateCreated = item.StartProcessTime!.Value,
                        IsExternalProcess = item.ProcessState == ProcessStates.ExternalUserProcessing,
                        IsExternalActivityFinished = item.IsExternalActivityFinished,
                        User = user ?? "",
                        ExternalProcessNote = objClosedErrorStr ?? "",
                        DocumentCount = lastStep.DocCountEnd,
                        DocumentCountError = lastStep.DocCountErrEnd,
                        NextActivityId = item.NextActivityId,
                        LastUpdateTime = item.LastUpdateTime!.Value,
                        Version = item.Version,
                        Priority = item.Priority,
                        CanUserProcess = item.ProfileId is not null &&
                            (cg.AllowedProfiles.Contains(-1) || (cg.AllowedProfiles.Contains((int)item.ProfileId!) &&
                            (item.ActivityState == ActivityStates.Waiting || item.ActivityState == ActivityStates.Hibernate)))
                    };
                }
            }


            return externalProcInfos;
        }

        /// <summary>
        /// Each call creates its own context, which the using declaration disposes once the list is
        /// returned. Rows with an empty ServerGuid are filtered out in the query. Exceptions reach
        /// the caller unchanged, because the bare throw keeps the original stack trace.
        /// </summary>
        public async Task<List<CECommon.Structures.Services>> GetServicesAsync()
        {
            try
            {
                using var context = factory.CreateDbContext();
                return await context.Services.Where(p => p.ServerGuid != Guid.Empty).ToListAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
