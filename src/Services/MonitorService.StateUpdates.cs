/*
 * Reads and updates process records for the monitor: a permission-checked lookup of a stats
 * process's result path, logging of its download, queries over process steps, and state changes
 * guarded by a check on LastUpdateTime. Each method creates its own SqlDbContext from the factory
 * and disposes it before returning, so no tracked entities are shared between calls. The
 * state-change methods compare the stored LastUpdateTime with the value the caller expects and
 * save the new timestamp first. They then apply the change in a second save. A
 * DbUpdateConcurrencyException yields an UpdateResult with Succeeded false and no errors, while
 * StateOutOfSynchException is rethrown to the caller.
 */
using CECommon;
using CECommon.Structures;
using CEImport;
using CEImport.Settings;
using CEScriptObjects;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using System.Data;
using Telerik.Blazor.Components;
using Telerik.Reporting;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        /// <summary>
        /// Loads the stats process and checks the claims group against its account, workflow and
        /// project ids and against the general permission list, then returns the stored result
        /// path, which may itself be null. A missing process, a missing id or any failed check ends
        /// in a plain Exception rather than a null return.
        /// </summary>
        internal async Task<string?> GetProcessResultPath(ClaimsGroup cg, int processId)
        {
            using (SqlDbContext context = factory.CreateDbContext())
            {
                var process = await context.StatsProcesses.Where(p => p.Id == processId).FirstOrDefaultAsync();
                if (process == null)
                {
                    throw new Exception($"StatsProcess {processId} cannot be found");
                }
                // All three ids must be present because each one is read through .Value in the
                // permission checks below.
                if (!process.AccountId.HasValue || !process.ProjectId.HasValue || !process.WorkflowId.HasValue)
                {
                    throw new Exception($"Process {processId} does not contain a valid AccountId, ProjectId or WorkflowId");
                }
                // An entry of -1 grants every id for that list. For example, AllowedAccounts {-1}
                // skips the check, while {5, 7} against account 9 throws.
                if (!cg.AllowedAccounts.Contains(-1))
                {
                    if (!cg.AllowedAccounts.Contains(process.AccountId.Value))
                    {
                        throw new Exception($"User is not allowed to access process {processId} with account Id {process.AccountId.Value}");
                    }
                }
                if (!cg.AllowedWorkflows.Contains(-1))
                {
                    if (!cg.AllowedWorkflows.Contains(process.WorkflowId.Value))
                    {
                        throw new Exception($"User is not allowed to access process {processId} with workflow Id {process.WorkflowId.Value}");
                    }
                }
                if (!cg.AllowedProjects.Contains(-1))
                {
                    if (!cg.AllowedProjects.Contains(process.ProjectId.Value))
                    {
                        throw new Exception($"User is not allowed to access process {processId} with project Id {process.ProjectId.Value}");
                    }
                }
                // Matching account, workflow and project ids are not enough on their own; the
                // general list must also hold -1 or the entry 32.
                if (!cg.AllowedGeneral.Contains(-1) && !cg.AllowedGeneral.Contains(32))
                {
                    throw new Exception($"User is not allowed to download result of process {processId}");
                }
                return process.ProcessResultPath;
            }
        }

        /// <summary>
        /// Marks the stats process result as removed and no longer downloadable, and records this
        /// as a completed DownloadResult user-task step. The new step copies the end counts of the
        /// last loaded step into both its start and end counts, so the document and error counts
        /// carry forward unchanged. Its start time comes from the caller and its end time equals
        /// the removal time set here.
        /// </summary>
        internal async Task<bool> LogProcessResultDownload(ClaimsGroup cg, int processId, DateTime startDownloadTime)
        {
            using (SqlDbContext context = factory.CreateDbContext())
            {
                // Include loads the existing steps so that Last() can read the previous counts and
                // Add can append. When the process has no steps, Last() throws
                // InvalidOperationException, which propagates because this method catches nothing.
                var process = await context.StatsProcesses.Where(p => p.Id == processId).Include(p => p.StatsProcessSteps).FirstOrDefaultAsync();
                if (process == null)
                {
                    throw new Exception($"StatsProcess '{processId}' does not exist");
                }

                process.ProcessResultRemovedByUser = cg.UserDisplayName;
                // Local time, reused below as the EndProcessTime of the new step so that both
                // values match exactly.
                process.ProcessResultRemovedTime = DateTime.Now;
                process.ProcessResultCanDownload = false;

                var statsProcessStep = new StatsProcessStep()
                {
                    DocCountStart = process.StatsProcessSteps.Last().DocCountEnd,
                    DocCountEnd = process.StatsProcessSteps.Last().DocCountEnd,
                    DocCountErrStart = process.StatsProcessSteps.Last().DocCountErrEnd,
                    DocCountErrEnd = process.StatsProcessSteps.Last().DocCountErrEnd,
                    ActivityName = "DownloadResult",
                    ActivityType = ActivityTypes.UserTask,
                    StartProcessTime = startDownloadTime,
                    EndProcessTime = process.ProcessResultRemovedTime,
                    State = ActivityStates.Completed,
                    User = cg.UserDisplayName
                };

                process.LastActiveUser = statsProcessStep.User;
                process.StatsProcessSteps.Add(statsProcessStep);

                // The removal flags, the LastActiveUser and the new step are persisted before the
                // method returns true; a failed save surfaces as an exception rather than a false
                // result.
                context.SaveChanges();
                await context.SaveChangesAsync();
            }
            return true;
        }

        /// <summary>
        /// Returns every step of the process, Monitor steps included, newest first by Id. An
        /// unknown processId yields an empty list, and any exception is passed on unchanged.
        /// </summary>
        internal async Task<IEnumerable<ProcessStep>> GetAllProcessStepsDesc(int processId)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    var results = await context.ProcessSteps.Where(p => p.Process.Id == processId).OrderByDescending(p => p.Id).ToListAsync();

                    return results;
                }
            }
            catch (Exception x)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists the steps a process can be rolled back to: non-Monitor steps that still have an
        /// ObjectPath, excluding the same fixed activity id that UpdateStateChangedMonitor leaves
        /// out of its rollback candidates. Without an OrderBy, the database does not guarantee any
        /// order.
        /// </summary>
        internal async Task<IEnumerable<ProcessStep>> GetAllRollbackSteps(int processId)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    var results = await context.ProcessSteps
                        .Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.Monitor && p.ObjectPath != null && p.ActivityId != new Guid("22222222-2222-2222-2222-222222222222"))
                        .ToListAsync();

                    return results;
                }
            }
            catch (Exception x)
            {
                throw;
            }
        }

        /// <summary>
        /// Hands the stats logging to ReportDataHandler.LogProcessStats on a fresh context, passing
        /// null as its fourth argument. Any exception is turned into an UpdateError instead of
        /// propagating. There is no await, so the task is already complete when it is returned.
        /// </summary>
        internal async Task<UpdateResult> LogProcessStats(BaseDocumentProcess docProcess, int processId, string? processNote, ProcessStates state, bool isReprocess = false)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    ReportDataHandler rdh = new ReportDataHandler();
                    rdh.LogProcessStats(context, docProcess, processId, null, processNote, state, isReprocess);
                }
                res.Succeeded = true;
            }
            catch (Exception x)
            {
                res.Errors.Add(new UpdateError(x.Message));
            }
            return res;
        }

        /// <summary>
        /// Sets the new activity state and priority, appends a Monitor step and, when a target step
        /// is given or derived, rolls the process back to that step. A processStepId of 0 means no
        /// target was given, although the object-path check below can still choose one.
        /// </summary>
        internal async Task<UpdateResult> UpdateStateChangedMonitor(int processId, ActivityStates newState, int processStepId, int newPriority, DateTime expectedLastUpdateTime, DateTime newLastUpdateTime, bool allowProcessing, string? note = null, string? user = null)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    // First() throws for an unknown id; the general catch turns this into an
                    // UpdateError.
                    var process = context.Processes.Where(p => p.Id == processId).First();

                    // Optimistic check: if the caller read 10:00:00 but another writer has since
                    // stored 10:00:05, the values differ and the call fails with
                    // StateOutOfSynchException.
                    if (process.LastUpdateTime != expectedLastUpdateTime)
                    {
                        throw new StateOutOfSynchException();
                    }
                    // A locked process is refused unless allowProcessing is set.
                    // StateLockedException is not caught separately, so it reaches the caller as
                    // an UpdateError rather than as an exception.
                    if (process.ActivityState == ActivityStates.Locked && !allowProcessing)
                    {
                        throw new StateLockedException();
                    }

                    process.LastUpdateTime = newLastUpdateTime;
                    // The timestamp is saved on its own before any other change. If this save
                    // raises DbUpdateConcurrencyException, nothing else has been written and the
                    // caller receives an unsuccessful result with no errors.
                    context.SaveChanges();

                    //Reset
                    process.LastUpdateTime = newLastUpdateTime;
                    process.ActivityState = newState;

                    // The newest non-Monitor step supplies the doc counts for the Monitor entry.
                    // First() throws when the process has no such step.
                    var lastStepProcess = context.ProcessSteps.Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.Monitor).OrderByDescending(p => p.Id).First();
                    process.Priority = newPriority;

                    DateTime curDate = DateTime.Now;

                    //Take last step with objectpath
                    if ((lastStepProcess.ActivityType != ActivityTypes.Suspend && lastStepProcess.ActivityType != ActivityTypes.Failed && lastStepProcess.ActivityType != ActivityTypes.ProcessWatchdog) && String.IsNullOrWhiteSpace(lastStepProcess.ObjectPath))
                    {
                        // Runs when the newest step has no object path and is not a Suspend,
                        // Failed or ProcessWatchdog step. It looks up the newest step that does
                        // have a path, because the rollback below copies its target's ObjectPath
                        // into the process.
                        var processStepWithObjectPath = context.ProcessSteps.Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.Monitor && !string.IsNullOrEmpty(p.ObjectPath)).OrderByDescending(p => p.Id).FirstOrDefault();
                        //Check if it is any processstep with objecthpath
                        if (processStepWithObjectPath == null)
                        {
                            throw new Exception("Process has no objectpath stored and state cannot be changed. Please reprocess the batch");
                        }
                        else if (!File.Exists(processStepWithObjectPath.ObjectPath))
                        {
                            throw new Exception("Stored object path " + processStepWithObjectPath.ObjectPath + " does not exist");
                        }
                        else
                        {
                            //Set ObjectPath for RollToStep
                            if (processStepWithObjectPath.Id < processStepId || processStepId == 0)
                            {
                                // The target moves to that step when none was given or the given
                                // one is newer. For example, processStepId 0 or 15 with a path
                                // step of 12 becomes 12, while 9 stays 9. Because the text is
                                // appended with a leading ";", a null note becomes a string that
                                // starts with ";".
                                processStepId = processStepWithObjectPath.Id;
                                note = note + ";Activity changed to " + processStepWithObjectPath.ActivityName;
                            }
                        }
                    }

                    //Add monitor task in managementstudio for overview
                    process.ProcessSteps.Add(new ProcessStep()
                    {
                        DocCountStart = lastStepProcess.DocCountEnd,
                        DocCountEnd = lastStepProcess.DocCountEnd,
                        DocCountErrStart = lastStepProcess.DocCountErrEnd,
                        DocCountErrEnd = lastStepProcess.DocCountErrEnd,
                        ActivityName = "Monitor",
                        ActivityId = new Guid(),
                        ActivityType = ActivityTypes.Monitor,
                        Note = note,
                        StartProcessTime = curDate,
                        EndProcessTime = curDate,
                        State = ActivityStates.Completed,
                        User = user,
                        ObjectPath = null,
                    });

                    //Rollback process
                    if (processStepId > 0)
                    {
                        // The query is deferred and is run both by First() and by the foreach
                        // below. Candidates exclude Monitor steps and the fixed activity id, so a
                        // target outside this set makes First() throw, and the general catch
                        // reports it.
                        var steps = context.ProcessSteps.Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.Monitor && p.ActivityId != new Guid("22222222-2222-2222-2222-222222222222"));
                        var targetStep = steps.First(p => p.Id == processStepId);
                        // A target with this fixed activity id restarts the process at Init with
                        // NextActivityName "StartProcess". Any other target resumes at that step's
                        // own activity under ActiveWatchdogRunning.
                        if (targetStep.ActivityId == new Guid("33333333-3333-3333-3333-333333333333"))
                        {
                            process.NextActivityId = new Guid("33333333-3333-3333-3333-333333333333");
                            process.NextActivityName = "StartProcess";
                            process.ProcessState = ProcessStates.Init;
                        }
                        else
                        {
                            process.NextActivityId = targetStep.ActivityId;
                            process.NextActivityName = targetStep.ActivityName;
                            process.ProcessState = ProcessStates.ActiveWatchdogRunning;
                        }
                        process.ExternalProcessObjectPath = targetStep.ObjectPath;
                        // Ready overrides the newState assigned earlier whenever a rollback takes
                        // place.
                        process.ActivityState = ActivityStates.Ready;

                        //clear object paths of later executed steps
                        foreach (var remSteps in steps.Where(p => p.Id > targetStep.Id))
                        {
                            // Clearing the paths of later steps removes them from
                            // GetAllRollbackSteps and from the object-path lookup above, so they
                            // cannot be chosen as targets again.
                            remSteps.ObjectPath = null;
                        }
                    }

                    // An empty or null note leaves the existing ProcessNote in place.
                    if (!string.IsNullOrEmpty(note))
                    {
                        process.ProcessNote = note;
                    }

                    // The Monitor step, the state fields and the cleared paths are all written in
                    // this single save.
                    context.SaveChanges();
                    res.Succeeded = true;
                }
            }
            catch (StateOutOfSynchException x)
            {
                // Unlike other failures, an out-of-sync state reaches the caller as an exception.
                throw;
            }
            catch (DbUpdateConcurrencyException)
            {
                // Succeeded stays false and Errors stays empty, which tells this outcome apart
                // from the error results below.
                return res; //No update both sides - ask again
            }
            catch (Exception x)
            {
                // The loop walks down to the innermost exception, and that exception's message is
                // the one stored. For example, a DbUpdateException wrapping a SqlException is
                // reported with the SqlException text.
                string errMessage = x.Message;
                while (x.InnerException != null)
                {
                    errMessage += Environment.NewLine + "InnerException: " + x.InnerException?.ToString();
                    x = x.InnerException!;
                }
                res.Errors.Add(new UpdateError(x.Message));
            }
            return res;
        }

        /// <summary>
        /// Applies a state reported by an external process: it sets ActivityState and stores the
        /// final document and error counts on the newest non-Monitor step. It uses the same
        /// timestamp check and two-step save as UpdateStateChangedMonitor, but it has no lock
        /// check, adds no Monitor step and leaves ProcessState and Priority unchanged.
        /// </summary>
        internal async Task<UpdateResult> UpdateStateChangedExtProcess(BaseDocumentProcess docProcess, ActivityStates newState, DateTime expectedLastUpdateTime, DateTime newLastUpdateTime, string note, string user)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    var process = context.Processes.Where(p => p.Id == docProcess.ProcessId).First();
                    if (process.LastUpdateTime != expectedLastUpdateTime)
                    {
                        throw new StateOutOfSynchException();
                    }

                    process.LastUpdateTime = newLastUpdateTime;
                    context.SaveChanges();

                    //Reset
                    process.LastUpdateTime = newLastUpdateTime;
                    process.ActivityState = newState;

                    // First() throws when the process has no non-Monitor step, and the general
                    // catch reports it.
                    var runningStepProcess = context.ProcessSteps.Where(p => p.Process.Id == docProcess.ProcessId && p.ActivityType != ActivityTypes.Monitor).OrderByDescending(p => p.Id).First();

                    DateTime curDate = DateTime.Now;
                    // The counts come from docProcess's export collections. For example, 120
                    // documents of which 3 are in error give DocCountEnd 120 and DocCountErrEnd 3.
                    runningStepProcess.DocCountEnd = docProcess.AllExportDocumentsAll.Count();
                    runningStepProcess.DocCountErrEnd = docProcess.AllExportDocumentsError.Count();

                    if (!string.IsNullOrEmpty(note))
                    {
                        process.ProcessNote = note;
                    }

                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
            }
            catch (StateOutOfSynchException x)
            {
                throw;
            }
            catch (DbUpdateConcurrencyException)
            {
                return res; //No update both sides - ask again
            }
            catch (Exception x)
            {
                string errMessage = x.Message;
                while (x.InnerException != null)
                {
                    errMessage += Environment.NewLine + "InnerException: " + x.InnerException?.ToString();
                    x = x.InnerException!;
                }
                res.Errors.Add(new UpdateError(x.Message));
            }
            return res;
        }

        /// <summary>
        /// Moves the process to the given ProcessState with ActivityState Ready and appends a
        /// Monitor step, using the same timestamp and lock checks as UpdateStateChangedMonitor.
        /// </summary>
        internal async Task<UpdateResult> UpdatePendingFinalize(int processId, ProcessStates newState, DateTime expectedLastUpdateTime, DateTime newLastUpdateTime, bool allowProcessing, string? note, string? user)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    var process = context.Processes.Where(p => p.Id == processId).First();
                    if (process.LastUpdateTime != expectedLastUpdateTime)
                    {
                        throw new StateOutOfSynchException();
                    }

                    if (process.ActivityState == ActivityStates.Locked && !allowProcessing)
                    {
                        throw new StateLockedException();
                    }
                    process.LastUpdateTime = newLastUpdateTime;
                    context.SaveChanges();

                    //Reset
                    process.LastUpdateTime = newLastUpdateTime;

                    // FirstOrDefault allows a process with no non-Monitor step; in that case every
                    // count on the Monitor entry below falls back to 0.
                    var lastStepProcess = context.ProcessSteps.Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.Monitor).OrderByDescending(p => p.Id).FirstOrDefault();

                    DateTime curDate = DateTime.Now;

                    //Add monitor task in managementstudio for overview
                    process.ProcessSteps.Add(new ProcessStep()
                    {
                        DocCountStart = lastStepProcess?.DocCountEnd ?? 0,
                        DocCountEnd = lastStepProcess?.DocCountEnd ?? 0,
                        DocCountErrStart = lastStepProcess?.DocCountErrEnd ?? 0,
                        DocCountErrEnd = lastStepProcess?.DocCountErrEnd ?? 0,
                        ActivityName = "Monitor",
                        ActivityId = new Guid(),
                        ActivityType = ActivityTypes.Monitor,
                        Note = note,
                        StartProcessTime = curDate,
                        EndProcessTime = curDate,
                        State = ActivityStates.Completed,
                        User = user,
                        ObjectPath = null,
                    });

                    process.ProcessState = newState;
                    process.ActivityState = ActivityStates.Ready;

                    if (!string.IsNullOrEmpty(note))
                    {
                        process.ProcessNote = note;
                    }

                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
            }
            catch (StateOutOfSynchException x)
            {
                throw;
            }
            catch (DbUpdateConcurrencyException)
            {
                return res; //No update both sides - ask again
            }
            catch (Exception x)
            {
                string errMessage = x.Message;
                while (x.InnerException != null)
                {
                    errMessage += Environment.NewLine + "InnerException: " + x.InnerException?.ToString();
                    x = x.InnerException!;
                }
                res.Errors.Add(new UpdateError(x.Message));
            }
            return res;
        }

        /// <summary>
        /// Attaches each new user entry to the ExtInfo whose DocumentId matches, taking the first
        /// match found. An unmatched entry throws before SaveChangesAsync runs, so nothing is saved
        /// and the result carries "ExtInfo no longer exists". An empty list saves nothing and
        /// reports success.
        /// </summary>
        internal async Task<UpdateResult> UpdateExtInfoUsers(int processId, List<ExtInfoUser> extInfoUsers)
        {
            UpdateResult res = new UpdateResult();
            try
            {
                using (SqlDbContext context = factory.CreateDbContext())
                {
                    foreach (var newExtInfoUser in extInfoUsers)
                    {
                        var extInfo = await context.ExtInfos.Include(p => p.ExtInfoUsers).Where(p => p.DocumentId == newExtInfoUser.DocumentId).FirstOrDefaultAsync();
                        if (extInfo != null)
                        {
                            extInfo.ExtInfoUsers.Add(newExtInfoUser);
                        }
                        else
                        {
                            throw new Exception("ExtInfo no longer exists");
                        }
                    }

                    await context.SaveChangesAsync();
                    res.Succeeded = true;
                }
            }
            catch (Exception x)
            {
                res.Errors.Add(new UpdateError(x.Message));
            }
            return res;
        }
    }
}
