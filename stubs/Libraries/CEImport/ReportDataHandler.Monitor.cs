// Stand-in for the maker's CEImport library (not served here): ReportDataHandler, which writes process steps and statistics, written from its callers in src/.
using CECommon;
using CECommon.Structures;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace CEImport
{
    public class ReportDataHandler
    {
        /// <summary>
        /// Opens a step for the activity on the document process's process and marks the process as running it.
        /// </summary>
        public void LogStartProcessStep(SqlDbContext context, ILogger logger, BaseDocumentProcess docProcess, ActivityContainer act, string user, bool isManual, string stateObjectPath)
        {
            var process = context.Processes.Single(p => p.Id == docProcess.ProcessId);
            var now = DateTime.Now;
            process.ProcessSteps.Add(new ProcessStep
            {
                ActivityName = act.Name,
                ActivityType = act.ActivityType,
                StartProcessTime = now,
                State = isManual ? ActivityStates.InUse : ActivityStates.Processing,
                User = user,
                ObjectPath = stateObjectPath,
                DocCountStart = docProcess.AllExportDocumentsAll?.Count() ?? 0,
                DocCountErrStart = docProcess.AllExportDocumentsError?.Count() ?? 0
            });
            process.ActivityType = act.ActivityType;
            process.LastActiveUser = user;
            process.LastUpdateTime = now;
            context.SaveChanges();
        }

        /// <summary>
        /// Closes the newest open step (a Monitor step only when allowMonitorLastStep) with the state, note and document counts.
        /// </summary>
        public void LogEndProcessStep(SqlDbContext context, ILogger logger, BaseDocumentProcess docProcess, ActivityStates stepState, ActivityStates processActivityState, string note, bool isManual, bool allowMonitorLastStep)
        {
            var process = context.Processes.Single(p => p.Id == docProcess.ProcessId);
            var step = context.ProcessSteps
                .Where(p => p.Process.Id == process.Id && p.EndProcessTime == null && (allowMonitorLastStep || p.ActivityType != ActivityTypes.Monitor))
                .OrderByDescending(p => p.Id).First();
            var now = DateTime.Now;
            step.EndProcessTime = now;
            step.State = stepState;
            step.Note = note;
            step.DocCountEnd = docProcess.AllExportDocumentsAll?.Count() ?? 0;
            step.DocCountErrEnd = docProcess.AllExportDocumentsError?.Count() ?? 0;
            process.ActivityState = processActivityState;
            process.ProcessNote = note;
            process.LastUpdateTime = now;
            context.SaveChanges();
        }

        /// <summary>
        /// Ends the process in the given state and copies it with its steps into the statistics.
        /// A reprocessed process stays open.
        /// </summary>
        public void LogProcessStats(SqlDbContext context, BaseDocumentProcess docProcess, int processId, string resultPath, string processNote, ProcessStates state, bool isReprocess)
        {
            var p = context.Processes.Include(x => x.ProcessSteps).Single(x => x.Id == processId);
            p.ProcessState = state;
            p.ProcessFinished = !isReprocess;
            p.ProcessNote = processNote ?? p.ProcessNote;
            context.StatsProcesses.Add(new StatsProcess
            {
                ProjectId = p.ProjectId,
                AccountId = p.AccountId,
                WorkflowId = p.WorkflowId,
                ImportedObjectId = p.ImportedObjectId,
                ProcessState = state,
                AccountGroup = p.AccountGroup,
                ProcessTag1 = p.ProcessTag1,
                ProcessTag2 = p.ProcessTag2,
                ProcessTag3 = p.ProcessTag3,
                ProcessTag4 = p.ProcessTag4,
                ProcessTag5 = p.ProcessTag5,
                ProcessTagDescription = p.ProcessTagDescription,
                ProcessNote = p.ProcessNote,
                LastActiveUser = p.LastActiveUser,
                DocCount = docProcess.AllExportDocumentsAll?.Count() ?? p.DocCount,
                DocCountError = docProcess.AllExportDocumentsError?.Count() ?? p.DocCountError,
                StartProcessTime = p.StartProcessTime,
                ProcessResultPath = resultPath,
                ProcessResultCanDownload = resultPath != null,
                StatsProcessSteps = p.ProcessSteps.OrderBy(s => s.Id).Select(s => new StatsProcessStep
                {
                    ActivityType = s.ActivityType,
                    ActivityName = s.ActivityName,
                    State = s.State,
                    User = s.User,
                    Note = s.Note,
                    DocCountStart = s.DocCountStart,
                    DocCountEnd = s.DocCountEnd,
                    DocCountErrStart = s.DocCountErrStart,
                    DocCountErrEnd = s.DocCountErrEnd,
                    StartProcessTime = s.StartProcessTime,
                    EndProcessTime = s.EndProcessTime
                }).ToList()
            });
            context.SaveChanges();
        }
    }
}
