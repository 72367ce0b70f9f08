/*
 * Runs an upload batch through UploadBatchService against the fixture database: it is started,
 * given two files and committed, and the stored process and its single step are checked. A
 * committed batch cannot be cancelled. A second batch is started and cancelled, leaving only the
 * committed process and one imported object. Starting a batch for an account the caller is not
 * allowed ends in UnauthorizedAccessException.
 */
using CECommon;
using CECommon.Structures;
using CEImport;
using CEImport.Exceptions;
using CyteNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyteNix.Tests
{
    public class UploadBatchServiceTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public UploadBatchServiceTests(DatabaseFixture db)
        {
            this.db = db;
        }

        private static BaseDocumentProcess NewBatch()
        {
            // The description "Upload" reappears later as the activity name of the committed
            // process's step.
            return new BaseDocumentProcess { Info = new ImportInfo(ImportObjectTypes.Mail) { DateCreated = DateTime.Now }, ProcessTagDescription = "Upload" };
        }

        [Fact]
        public async Task BatchIsStartedCommittedAndAnotherCancelled()
        {
            var user = new SecurityUser { UserName = "jan", Email = "jan@example.org", UserExtId = "jan" };
            var account = new Accounts { Name = "Mail", AccountGuid = Guid.NewGuid(), IsActive = true };
            var project = new Projects { Name = "P", WorkingFolder = Directory.CreateTempSubdirectory().FullName, IsActive = true, Accounts = [account] };
            using (var context = db.Factory.CreateDbContext())
            {
                context.AddRange(user, project);
                await context.SaveChangesAsync();
            }
            // The caller may use only this one account and the Process module; account.Id + 1 is
            // refused at the end.
            var cg = new ClaimsGroup { User = user, AllowedAccounts = [account.Id], AllowedModules = [(int)Modules.Process] };
            var svc = new UploadBatchService(db.Factory, NullLogger<SecurityService>.Instance);

            var batch = NewBatch();
            Assert.True(await svc.LogStartImportBatch(batch, Guid.NewGuid(), account.Id, null, cg));
            foreach (var name in new[] { "a.pdf", "b.pdf" })
            {
                // The files are written into the batch's attachment folder only after
                // LogStartImportBatch has succeeded, and the test relies on that order.
                var file = Path.Combine(batch.AttachmentWorkingFolder, name);
                File.WriteAllText(file, name);
                batch.Info.Children.Add(new WorkflowDocument(name, new Medium(file)));
            }
            var processId = await svc.CommitProcess(batch, cg);

            using (var context = db.Factory.CreateDbContext())
            {
                var process = context.Processes.Include(p => p.ProcessSteps).Single(p => p.Id == processId);
                // The committed process waits for rule matching, holds no server id and points to
                // batch.json in the batch's API import folder.
                Assert.Equal(ProcessStates.RuleMatching, process.ProcessState);
                Assert.Equal(ActivityStates.Waiting, process.ActivityState);
                Assert.Null(process.ServerId);
                Assert.Equal(Path.Combine(batch.ApiImportFolder, "batch.json"), process.ExternalProcessObjectPath);
                var step = Assert.Single(process.ProcessSteps);
                // DocCountEnd counts the two added children, and the step records the user's email
                // rather than the user name.
                Assert.Equal(("Upload", 2, "jan@example.org"), (step.ActivityName, step.DocCountEnd, step.User));
            }
            // Committing leaves both uploaded files in the attachment folder.
            Assert.Equal(2, Directory.GetFiles(batch.AttachmentWorkingFolder).Length);
            // A committed batch is no longer in the upload state and cannot be cancelled.
            await Assert.ThrowsAsync<UpdateDbException>(() => svc.CancelBatch(batch, cg));

            var other = NewBatch();
            Assert.True(await svc.LogStartImportBatch(other, Guid.NewGuid(), account.Id, null, cg));
            Assert.True(await svc.CancelBatch(other, cg));
            // The test removes the message folder itself after cancelling; after that the account
            // temp folder no longer exists.
            other.DeleteMsgFolder();
            using (var context = db.Factory.CreateDbContext())
            {
                // The cancelled batch leaves no process behind, so only the committed id remains.
                Assert.Equal([processId], context.Processes.Select(p => p.Id));
                Assert.Equal(1, context.ImportedObjects.Count());
            }
            Assert.False(Directory.Exists(other.AccountTempFolder));
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => svc.LogStartImportBatch(NewBatch(), Guid.NewGuid(), account.Id + 1, null, cg));
        }
    }
}
