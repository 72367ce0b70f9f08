/*
 * Records a manually uploaded batch in the database as a process and later either commits or
 * cancels it. LogStartImportBatch must run first: it checks the caller's claims, prepares the
 * working folder and adds an ImportedObject, a Process and one "Upload" ProcessStep. CommitProcess
 * and CancelBatch then find that process through docProcess.ProcessId. CommitProcess hands it on
 * to rule matching or to a workflow start, and CancelBatch deletes it while it is still in its
 * initial state. Each method opens its own context, returns false or 0 on a concurrency conflict
 * and wraps other errors in UpdateDbException.
 */
using CECommon;
using CECommon.Structures;
using CEImport.Exceptions;
using CEScriptObjects;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics;
using System.Reflection;
using System.Security.Claims;
using Process = CECommon.Structures.Process;

namespace CyteNix.Services;

public class UploadBatchService
{
    /// <summary>
    /// Each method creates and disposes its own context from this factory, so no change tracking is
    /// shared between calls.
    /// </summary>
    private readonly IDbContextFactory<SqlDbContext> factory;
    private readonly ILogger logger;

    public UploadBatchService(IDbContextFactory<SqlDbContext> factory, ILogger<SecurityService> logger)
    {
        this.factory = factory;
        this.logger = logger;
    }

    public async Task<bool> LogStartImportBatch(CEImport.BaseDocumentProcess docProcess, Guid token, int accountId, int? flowId, ClaimsGroup cg)
    {
        try
        {
            var info = docProcess.Info;
            // && binds tighter than ||, so access is refused if any one of three checks fails: the
            // workflow (checked only when flowId is given), the account, or the Process module. -1
            // in a list acts as a wildcard, so AllowedAccounts {-1} passes any accountId.
            if (flowId != null && !cg.AllowedWorkflows.Contains(flowId.Value) && !cg.AllowedWorkflows.Contains(-1) ||
                !cg.AllowedAccounts.Contains(accountId) && !cg.AllowedAccounts.Contains(-1) ||
                !cg.AllowedModules.Contains((int)Modules.Process) && !cg.AllowedModules.Contains(-1))
            {
                throw (new UnauthorizedAccessException());
            }

            using var context = factory.CreateDbContext();

            // Manual uploads are attached to one placeholder service row, matched by an empty
            // server Guid and index -1.
            var service = await context.Services
                .Where(p => p.ServerGuid == Guid.Empty && p.ServiceIndex == -1).FirstOrDefaultAsync();

            if (service == null)
            {
                // new() for a Guid yields Guid.Empty, so the row created here is the one the query
                // above finds on later calls.
                service = new CECommon.Structures.Services()
                {
                    ActivatedProject = null,
                    HostName = "ManualImport",
                    DisplayName = "ManualImport",
                    ServiceIndex = -1,
                    ServerGuid = new(),
                };
                context.Services.Add(service);
                await context.SaveChangesAsync();
            }

            Accounts? account = null;
            Projects? project = null;
            // SingleAsync throws when no account has this id, and the general catch turns that
            // into UpdateDbException.
            account = await context.Accounts.Include(p => p.Project)
                .Where(p => p.Id == accountId)
                .SingleAsync();

            project = account.Project;

            docProcess.AccountSettingsId = account.AccountGuid;

            var workingFolder = Path.Combine(project.WorkingFolder!, "API"); // dosyaların orijinal ezilmemesi için API klosürünün altında

            // The token becomes a folder name, which keeps concurrent uploads apart. This call is
            // expected to set up ApiImportFolder and AccountTempFolder, which are read below.
            docProcess.GenerateWorkingFolder(workingFolder, token.ToString(), "0");

            string path = Path.Combine(docProcess.ApiImportFolder, "batch.json");

            var importedObject = new ImportedObject
            {
                Name = docProcess.AccountTempFolder,
                DateLastModified = info.DateCreated,
                DateReceived = info.DateCreated,
                LastAccessed = DateTime.Now,
                ActiveServiceId = service.Id,
                ObjectType = ImportObjectTypes.Batch,
            };
            context.ImportedObjects.Add(importedObject);
            // Saved at once, before the workflow check, which can still throw.
            context.SaveChanges();

            if (flowId != null)
            {
                // Single throws for an unknown workflow id. The mismatch exception below is also
                // wrapped as UpdateDbException.
                var workflow = context.Workflows.Where(p => p.Id == flowId).Include(p => p.Project).Single();
                if (project.Id != workflow.Project.Id)
                    throw new Exception("Specified account and workflow must belong to the same project");

                docProcess.WorkflowId = workflow?.ObjectGuid ?? new Guid();
            }

            var exeAssembly = Assembly.GetExecutingAssembly();
            // The process is stamped with the file version of the running assembly.
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(exeAssembly.Location);

            // The process begins as FinishedOk and Archived. That is the exact state CancelBatch
            // requires, so a batch stays cancellable until CommitProcess changes it.
            var ep = new Process()
            {
                ProjectId = project.Id,
                AccountId = account.Id,
                WorkflowId = flowId,
                InitProcessAction = docProcess.InitProcessAction,
                ImportedObject = importedObject,
                StartDownloadTime = docProcess.StartDownloadTime,
                StartProcessTime = docProcess.StartProcessTime,
                LastUpdateTime = DateTime.Now,
                ServerId = service.Id,
                LicenseCount = 0,
                AdvLicenseCount = 0,
                Version = fileVersionInfo.FileVersion,
                CreationUserId = cg.User.Id,
                Priority = docProcess.Priority,
                ExternalProcessObjectPath = path,
                ActivityState = ActivityStates.FinishedOk,
                ProcessState = ProcessStates.Archived,
                ProcessTag1 = docProcess.ProcessTag1,
                ProcessTag2 = docProcess.ProcessTag2,
                ProcessTag3 = docProcess.ProcessTag3,
                ProcessTag4 = docProcess.ProcessTag4,
                ProcessTag5 = docProcess.ProcessTag5,
                ProcessTagDescription = docProcess.ProcessTagDescription,
                LastActiveUser = cg.UserDisplayName!,
            };

            context.Processes.Add(ep);
            await context.SaveChangesAsync();

            // These tracked changes are only written by the SaveChangesAsync at the end of the
            // method. Until then the imported object still points at the placeholder service.
            importedObject.ActiveServiceId = null;
            importedObject.LastAccessed = null;

            docProcess.EntityProcess = ep;
            docProcess.ImportedObjectId = importedObject.Id;

            var epObj = await context.Processes.Where(p => p.Id == docProcess.ProcessId).SingleAsync();

            // Start and end counts match because nothing has been processed yet. CommitProcess
            // later replaces them with the number of Info children.
            var epStep = new ProcessStep
            {
                DocCountStart = docProcess.AllExportDocumentsAll.Count(),
                DocCountEnd = docProcess.AllExportDocumentsAll.Count(),
                DocCountErrStart = docProcess.AllExportDocumentsError.Count(),
                DocCountErrEnd = docProcess.AllExportDocumentsError.Count(),
                ActivityName = "Upload",
                ActivityId = new("22222222-2222-2222-2222-222222222222"),
                StartProcessTime = DateTime.Now,
                State = ActivityStates.FinishedOk,
                User = cg.UserDisplayName!,
                ObjectPath = path,
                Process = ep,
            };

            epObj.LastActiveUser = epStep.User;
            epObj.ProcessSteps.Add(epStep);

            await context.SaveChangesAsync();

            return (true);
        }
        catch (DbUpdateConcurrencyException)
        {
            return (false);
        }
        catch (UnauthorizedAccessException)
        {
            // Rethrown as is so that the general handler below does not wrap an authorization
            // failure as a database error.
            throw;
        }
        catch (Exception ex)
        {
            // The message is built from the outer message plus each inner exception's ToString.
            // For example, one inner exception gives "outer\n\rInnerException: <inner text>".
            string msg = ex.Message;
            while (ex.InnerException != null)
            {
                msg += "\n\rInnerException: " + ex.InnerException?.ToString();
                ex = ex.InnerException;
            }
            throw new UpdateDbException(msg);
        }
    }

    public async Task<int> CommitProcess(CEImport.BaseDocumentProcess docProcess, ClaimsGroup cg)
    {
        try
        {
            using (var context = factory.CreateDbContext())
            {
                // Throws when the id matches no process. This id must be the one saved by
                // LogStartImportBatch.
                var process = await context.Processes
                            .Include(p => p.ProcessSteps)
                            .Include(p => p.Account)
                            .Include(p => p.Workflow)
                            .Include(p => p.Service)
                            .Include(p => p.ImportedObject)
                            .Include(p => p.Project)
                            .Where(p => p.Id == docProcess.ProcessId)
                            .SingleAsync();

                // Waiting, together with the cleared ServerId and LastUpdateTime, frees the
                // process from the manual-import service so the next activity can pick it up.
                process.ActivityState = ActivityStates.Waiting;
                process.EndDownloadTime = DateTime.Now;
                process.EndProcessTime = DateTime.Now;
                process.LastUpdateTime = null;
                process.ServerId = null;

                // Without a workflow the batch goes to rule matching. With one it goes straight to
                // that workflow's start, and each route has its own fixed activity identifier.
                if (process.WorkflowId == null)
                {
                    process.ProcessState = ProcessStates.RuleMatching;
                    process.NextActivityId = new("11111111-1111-1111-1111-111111111111");
                    process.NextActivityName = "RuleMatching";
                }
                else
                {
                    process.ProcessState = ProcessStates.StartProcess;
                    process.NextActivityId = new("33333333-3333-3333-3333-333333333333");
                    process.NextActivityName = "StartProcess";
                }
                docProcess.EntityProcess = process;

                // Expects the single Upload step created by LogStartImportBatch. More than one
                // step makes SingleOrDefault throw.
                var epStep = process.ProcessSteps.SingleOrDefault();
                epStep.DocCountStart = docProcess.Info.Children.Count();
                epStep.DocCountEnd = docProcess.Info.Children.Count();
                // The step moves from FinishedOk to Finished once the batch is committed.
                epStep.State = ActivityStates.Finished;
                epStep.EndProcessTime = DateTime.Now;

                await context.SaveChangesAsync();

                return (process.Id);
            }
        }
        catch (DbUpdateConcurrencyException)
        {
            // 0 stands for a concurrency conflict instead of a process id.
            return (0);
        }
        catch (Exception ex)
        {
            string msg = ex.Message;
            while (ex.InnerException != null)
            {
                msg += "\n\rInnerException: " + ex.InnerException?.ToString();
                ex = ex.InnerException;
            }
            throw new UpdateDbException(msg);
        }
    }

    public async Task<bool> CancelBatch(CEImport.BaseDocumentProcess docProcess, ClaimsGroup cg)
    {
        try
        {
            using (var context = factory.CreateDbContext())
            {
                // The state filter matches only a process still in its initial FinishedOk/Archived
                // state. For a committed process SingleAsync throws, and the caller receives
                // UpdateDbException.
                var process = await context.Processes
                            .Include(p => p.ProcessSteps)
                            .Include(p => p.ImportedObject)
                            .Where(p => p.Id == docProcess.ProcessId &&
                            p.ActivityState == ActivityStates.FinishedOk &&
                            p.ProcessState == ProcessStates.Archived)
                            .SingleAsync();
                context.Processes.Remove(process);
                // The imported object loaded through Include is removed as well. Both deletions
                // are written by the single SaveChangesAsync below.
                context.ImportedObjects.Remove(process.ImportedObject);

                await context.SaveChangesAsync();
            }
            return (true);
        }
        catch (DbUpdateConcurrencyException)
        {
            // A concurrency conflict during the delete returns false, and nothing is thrown.
            return (false);
        }
        catch (Exception ex)
        {
            string msg = ex.Message;
            while (ex.InnerException != null)
            {
                msg += "\n\rInnerException: " + ex.InnerException?.ToString();
                ex = ex.InnerException;
            }
            throw new UpdateDbException(msg);
        }
    }
}
