/*
 * Opens a batch (a Process row) for one of three work modules after checking that the caller may
 * see it. The query is narrowed by the caller's project, account, workflow and profile lists and
 * by activity type. The batch owner and its openable state are then checked, with one retry after
 * a pause. On success the batch is marked Preview, and a new preview step is added and saved. That
 * step copies its document counts from the latest step. The entity is returned carrying the last
 * completed step's note, and failures other than the lock, sync and concurrency cases are rethrown
 * as UpdateDbException.
 */
using CECommon;
using CECommon.Structures;
using CEImport;
using CEImport.Exceptions;
using CEStructures;
using Microsoft.EntityFrameworkCore;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        /// <summary>
        /// Returns null only when saving hits a DbUpdateConcurrencyException; a locked state
        /// reaches the caller as StateLockedException.
        /// </summary>
        public async Task<Process?> GetCurrentProcess(int processId, ClaimsGroup cg, ActivityTypes activityType, DateTime timestamp)
        {
            try
            {
                using SqlDbContext context = factory.CreateDbContext();

                // Each filter below adds to this one query, and nothing runs against the database
                // until FirstOrDefaultAsync.
                var baseQuery = context.Processes
                    .Where(p => p.Id == processId);

                // A -1 in a claim list lifts that filter; otherwise the batch's id must appear in
                // the list. The same rule holds for the three filters below.
                if (!cg.AllowedProjects.Contains(-1))
                {
                    baseQuery = baseQuery
                        .Where(p => cg.AllowedProjects.Contains((int)p.ProjectId));
                }

                if (!cg.AllowedAccounts.Contains(-1))
                {
                    baseQuery = baseQuery
                        .Where(p => cg.AllowedAccounts.Contains((int)p.AccountId));
                }

                if (!cg.AllowedWorkflows.Contains(-1))
                {
                    baseQuery = baseQuery
                        .Where(p => cg.AllowedWorkflows.Contains((int)p.WorkflowId));
                }

                if (!cg.AllowedProfiles.Contains(-1))
                {
                    baseQuery = baseQuery
                        .Where(p => cg.AllowedProfiles.Contains((int)p.ProfileId));
                }

                Process entry;
                string module = string.Empty;
                // Each module accepts its own activity type, or the matching review type while the
                // batch is still in PreStep; the module name becomes the preview step's
                // ActivityName.
                if (activityType == ActivityTypes.Sort)
                {
                    baseQuery = baseQuery.Where(p => p.ActivityType == ActivityTypes.Sort || (p.ActivityType == ActivityTypes.PostDocSortReview && p.ProcessState == ProcessStates.PreStep));
                    module = "Validation Module";
                }
                else if (activityType == ActivityTypes.ServiceArea)
                {
                    baseQuery = baseQuery.Where(p => p.ActivityType == ActivityTypes.ServiceArea || (p.ActivityType == ActivityTypes.PostOrProfileServiceAreaReview && p.ProcessState == ProcessStates.PreStep));
                    module = "ZoneSelection Module";
                }
                else if (activityType == ActivityTypes.Capture)
                {
                    baseQuery = baseQuery.Where(p => p.ActivityType == ActivityTypes.Capture || (p.ActivityType == ActivityTypes.PostOrProfileDocumentReview && p.ProcessState == ProcessStates.PreStep));
                    module = "Document Review Module";
                }
                else
                {
                    // Plain exceptions thrown here and at the not-found check fall into the
                    // general catch and reach the caller as UpdateDbException.
                    throw new Exception("Unhandled activity type: " + activityType.ToString());
                }
                entry = await baseQuery.Include(p => p.Project).FirstOrDefaultAsync();

                if (entry == null)
                    throw new Exception($"Batch '{processId}' cannot be found or is not valid for this module");

                // Without the override claim, opening is refused when the batch's first step is an
                // "Upload" whose user differs from the caller's display name. The user is taken as
                // the text after the last '|', compared ignoring case, so a step user "a|b"
                // matches a caller named "B".
                if (!cg.HasGeneralClaim(ClaimTypesGeneral.AllowOverrideBatchOpenRequirements, Modules.Common))
                {
                    //Ensure the batch is owned by the current user
                    ProcessStep step = await context.ProcessSteps.FirstAsync(p => p.Process.Id == processId);
                    if (step == null || !cg.UserDisplayName.Equals(step.User?.Split('|').LastOrDefault(), StringComparison.OrdinalIgnoreCase) && step.ActivityName.Equals("Upload"))
                        throw new Exception($"Batch '{processId}' was created by a different user and cannot be opened");
                }

                //Retry once after a pause if the batch is not in an openable state
                try
                {
                    // Openable means PreStep with activity state Editable or Active; anything else
                    // triggers the single retry.
                    if (entry.ProcessState != ProcessStates.PreStep || entry.ActivityState != ActivityStates.Editable && entry.ActivityState != ActivityStates.Active)
                        throw new StateLockedException();
                }

                catch (StateLockedException ex)
                {
                    // Waits four seconds, refreshes the tracked entity and reruns the query so the
                    // second check sees current data; a second failure escapes as
                    // StateLockedException.
                    await Task.Delay(4000);
                    await context.Entry(entry).ReloadAsync();
                    entry = await baseQuery.Include(p => p.Project).FirstOrDefaultAsync();
                    ProcessStep step = await context.ProcessSteps.FirstAsync(p => p.Process.Id == processId);
                    // This second check matches the first: the last '|' part, compared ignoring
                    // case, and skipped for users with the override claim.
                    if (!cg.HasGeneralClaim(ClaimTypesGeneral.AllowOverrideBatchOpenRequirements, Modules.Common) && (step == null || !cg.UserDisplayName.Equals(step.User?.Split('|').LastOrDefault(), StringComparison.OrdinalIgnoreCase) && step.ActivityName.Equals("Upload")))
                        throw new Exception($"Batch '{processId}' was created by a different user and cannot be opened");
                    if (entry.ProcessState != ProcessStates.PreStep || entry.ActivityState != ActivityStates.Editable && entry.ActivityState != ActivityStates.Active)
                        throw new StateLockedException();
                }

                // BatchOpen steps are skipped. FirstAsync throws when no such step exists, and
                // that exception ends up as UpdateDbException.
                ProcessStep latestStep = await context.ProcessSteps.Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.BatchOpen).OrderByDescending(p => p.StartProcessTime).FirstAsync();
                // Also skips steps noted "Connection lost", giving the note of the latest step
                // without that note.
                ProcessStep lastCompletedStep = await context.ProcessSteps.Where(p => p.Process.Id == processId && p.ActivityType != ActivityTypes.BatchOpen && !p.Note.Equals("Connection lost")).OrderByDescending(p => p.StartProcessTime).FirstAsync();
                entry.LastUpdateTime = timestamp;

                // Preview is outside the Editable/Active states required above, so another open of
                // this batch fails that check.
                entry.ActivityState = ActivityStates.Preview;

                // Start and end counts are both copied from the latest step's end counts, so the
                // preview step records no change in documents or errors.
                ProcessStep previewStep = new ProcessStep
                {
                    DocCountStart = latestStep.DocCountEnd,
                    DocCountEnd = latestStep.DocCountEnd,
                    DocCountErrStart = latestStep.DocCountErrEnd,
                    DocCountErrEnd = latestStep.DocCountErrEnd,
                    ActivityName = module,
                    ActivityType = activityType,
                    ActivityId = default,
                    StartProcessTime = timestamp,
                    State = ActivityStates.Preview,
                    User = cg.UserDisplayName,
                    ObjectPath = null
                };

                entry.LastActiveUser = previewStep.User;

                // Adding to the tracked entity's collection links the new step to this batch when
                // saved.
                entry.ProcessSteps.Add(previewStep);

                await context.SaveChangesAsync(); // save changes to db

                // Set after saving, so this note is not written by the save above and only travels
                // back on the returned entity.
                entry.ProcessNote = lastCompletedStep.Note;

                return entry;
            }
            catch (StateOutOfSynchException)
            {
                // Rethrown as is so the general catch below does not wrap them.
                throw;
            }
            catch (StateLockedException)
            {
                throw;
            }
            catch (DbUpdateConcurrencyException)
            {
                return null;
            }
            catch (Exception ex)
            {
                // Joins the message with every inner exception's full text. For an outer "A" over
                // an inner B, the result is "A", a line-break pair, "InnerException: " and B's
                // ToString().
                var msg = ex.Message;
                while (ex.InnerException != null)
                {
                    msg += "\n\rInnerException: " + ex.InnerException?.ToString();
                    ex = ex.InnerException;
                }
                throw new UpdateDbException(msg);
            }
        }
    }
}
