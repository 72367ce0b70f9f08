/*
 * Reprocesses an API batch by cloning a stored process into a new process row with a single
 * finished "Upload" step, and returns the new process id. It works in two saves on one context:
 * the first removes the original process's ExtInfos and inserts the clone, and the second adds the
 * step. A concurrency conflict yields 0; any other failure is rethrown as UpdateDbException with
 * its inner exceptions.
 */
using CEImport;
using CEImport.Exceptions;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using CyteNix;
using CyteNix.Pages;
using CyteNix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CyteNix.Services
{
  public partial class MonitorService
  {
    public async System.Threading.Tasks.Task<int> ReprocessApiBatch(
      int orgProcId,
      BaseDocumentProcess orgDocProcess,
      CECommon.Structures.ProcessStep initProcessStep)
    {
      try
      {
        using (SqlDbContext context = factory.CreateDbContext())
        {
          // SingleAsync throws unless exactly one process has this id; the general catch turns
          // that into UpdateDbException.
          CECommon.Structures.Process orgProcess = await context.Processes.Include(p => p.ProcessSteps).Include(p => p.Account).Include(p => p.Workflow).Include(p => p.Service).Include(p => p.ImportedObject).Include(p => p.Project).Where(p => p.Id == orgProcId).SingleAsync();
          // Fields are copied from the stored process, but the WorkflowId choice tests the
          // caller's orgDocProcess. ProcessSteps.First() throws when the original has no steps.
          CECommon.Structures.Process newProcess = new CECommon.Structures.Process()
          {
            ProjectId = orgProcess.ProjectId,
            AccountId = orgProcess.AccountId,
            WorkflowId = orgDocProcess.WorkflowId == Guid.Empty ? null : orgProcess.WorkflowId,
            InitProcessAction = orgProcess.InitProcessAction,
            ImportedObjectId = orgProcess.ImportedObjectId,
            StartDownloadTime = orgProcess.StartDownloadTime,
            StartProcessTime = orgProcess.StartProcessTime,
            Version = orgProcess.Version,
            CreationUserId = orgProcess.CreationUserId,
            Priority = orgProcess.Priority,
            ExternalProcessObjectPath = orgProcess.ProcessSteps.First().ObjectPath,
            ActivityState = CECommon.ActivityStates.ProcessInitialized,
            ProcessTag1 = orgProcess.ProcessTag1,
            ProcessTag2 = orgProcess.ProcessTag2,
            ProcessTag3 = orgProcess.ProcessTag3,
            ProcessTag4 = orgProcess.ProcessTag4,
            ProcessTag5 = orgProcess.ProcessTag5,
            ProcessTagDescription = orgProcess.ProcessTagDescription,
            LastActiveUser = initProcessStep.User
          };
          // The original process's ExtInfos are only marked for deletion here; the first
          // SaveChangesAsync below removes them.
          System.Collections.Generic.List<CECommon.Structures.ExtInfo> orgExtInfos = await context.ExtInfos.Where(p => p.ProcessId == orgProcId).ToListAsync();
          context.RemoveRange(orgExtInfos);
          // ProcessState follows the same test as WorkflowId: an empty Guid in orgDocProcess gives
          // AccountProcessInit, anything else gives WorkflowProcessInit.
          if (orgDocProcess.WorkflowId == Guid.Empty)
            newProcess.ProcessState = CECommon.ProcessStates.AccountProcessInit;
          else
            newProcess.ProcessState = CECommon.ProcessStates.WorkflowProcessInit;
          context.Processes.Add(newProcess);
          // This first save inserts the new process and applies the ExtInfo removal before any
          // step is attached.
          await context.SaveChangesAsync();
          // The caller's document process is pointed at the new process entity, not the original
          // one.
          orgDocProcess.EntityProcess = newProcess;
          // The step records no document progress: both start and end counts take
          // initProcessStep's end counts, e.g. a DocCountEnd of 40 gives 40 and 40.
          CECommon.Structures.ProcessStep initialStep = new CECommon.Structures.ProcessStep()
          {
            DocCountStart = initProcessStep.DocCountEnd,
            DocCountEnd = initProcessStep.DocCountEnd,
            DocCountErrStart = initProcessStep.DocCountErrEnd,
            DocCountErrEnd = initProcessStep.DocCountErrEnd,
            ActivityName = "Upload",
            ActivityId = new Guid("22222222-2222-2222-2222-222222222222"),
            StartProcessTime = initProcessStep.StartProcessTime,
            State = CECommon.ActivityStates.ProcessedFinishedSuccessfully,
            User = initProcessStep.User,
            ObjectPath = newProcess.ExternalProcessObjectPath,
            Process = newProcess,
            EndProcessTime = DateTime.Now
          };
          newProcess.LastActiveUser = initialStep.User;
          newProcess.ProcessSteps.Add(initialStep);
          await context.SaveChangesAsync();
          return newProcess.Id;
        }
      }
      catch (DbUpdateConcurrencyException)
      {
        // A concurrency conflict on either save returns 0 instead of a process id.
        return 0;
      }
      catch (Exception ex)
      {
        string message = ex.Message;
        // Appends the full text of each nested inner exception, so a chain of two inner exceptions
        // adds two "InnerException:" sections.
        for (Exception current = ex; current.InnerException != null; current = current.InnerException)
          message = message + "\n\rInnerException: " + current.InnerException?.ToString();
        throw new UpdateDbException(message);
      }
    }

    /// <summary>
    /// Pairs a process id and source with optional text, number and date sort values.
    /// </summary>
    private class OverviewProcessKey
    {
      public int ProcessId { get; set; }

      public int Source { get; set; }

      public string SortString { get; set; }

      public int? SortNumber { get; set; }

      public DateTime? SortDate { get; set; }
    }
  }
}
