/*
 * Walks the import page through a full upload against a test database and a temporary project
 * folder. The test stores a project with one account and one workflow and writes the active
 * configuration, which requires a Reference import field. It loads the project collections into
 * ProjectManager and renders the page. Three submits follow: with the field empty, then with no
 * files, then with two files, checking toasts, the upload modal, the stored process and the
 * written files. Last, an import whose file never delivers data is cancelled; WaitingFile supplies
 * that file.
 */
using System.IO.Pipelines;
using Bunit;
using CECommon;
using CECommon.Structures;
using CyteNix.Pages;
using CyteNix.Services;
using MatBlazor;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyteNix.Tests
{
    public class ImportBatchTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public ImportBatchTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public async Task EmptyRequiredFieldIsRefusedThenTwoFilesImportAndACancelledBatchIsRemoved()
        {
            // A project with one account and one workflow, whose account asks for a required "Reference".
            var folder = Directory.CreateTempSubdirectory().FullName;
            Guid accountGuid = Guid.NewGuid(), workflowGuid = Guid.NewGuid(), ruleGuid = Guid.NewGuid();
            // Path and WorkingFolder both point at the temporary folder, so uploaded batches land
            // under it; the final check counts them in its API subfolder.
            var project = new Projects { Name = "Import", Path = folder, WorkingFolder = folder, ProjectGuid = Guid.NewGuid(), IsActive = true };
            project.Accounts.Add(new Accounts { Name = "Upload", AccountGuid = accountGuid, IsActive = true, IsApiVisible = true });
            project.Workflows.Add(new Workflows { Name = "Flow", ObjectGuid = workflowGuid, IsActive = true, IsApiVisible = true, AccountGuids = accountGuid.ToString() });
            using (var context = db.Factory.CreateDbContext())
            {
                context.Projects.Add(project);
                await context.SaveChangesAsync();
            }
            // The Version attribute comes from the assembly that holds ProjectManager. The
            // ValidationRule Id ties the account's Reference field to the Required rule.
            File.WriteAllText(Path.Combine(folder, "Import.ocf_active"), $"""
                <Configuration Version="{typeof(ProjectManager).Assembly.GetName().Version}">
                  <ValidationRules><ValidationRule Id="{ruleGuid}" Name="Required" Type="Simple" /></ValidationRules>
                  <Profiles><Workflow Id="{workflowGuid}" Name="Flow" /></Profiles>
                  <AccountSettings>
                    <AccountSetting Id="{accountGuid}" Name="Upload"><ApiImportField Name="Reference" ValidationRule="{ruleGuid}" /></AccountSetting>
                  </AccountSettings>
                </Configuration>
                """);
            using var ctx = new PageTestContext(db);
            ctx.SignIn("imp", (ClaimGroups.Modules, "-1"), (ClaimGroups.project_id, "-1"), (ClaimGroups.account_id, "-1"), (ClaimGroups.Workflows, "-1"));
            // Runs after the project is saved and its configuration is written, and before the
            // page renders.
            await ctx.Services.GetRequiredService<ProjectManager>().LoadProjectCollections();
            var toasts = ctx.Services.GetRequiredService<IMatToaster>();
            var page = ctx.Render<ImportBatch>();
            // The only project, account and workflow are chosen at once, and the workflow's field shows.
            var reference = page.WaitForElement("input.k-input-inner");
            page.Find("input.fieldtextbox").Input("Batch one");

            page.Find("button.btnprimary").Click();
            page.WaitForAssertion(() => Assert.Equal("The batch contains invalid fields.", toasts.Toasts.First().Message));
            Assert.Contains("A value is required", page.Markup);

            // Once Reference is filled, the next refusal is about missing files, so the field
            // check runs before the file check.
            reference.Change("R-17");
            page.Find("button.btnprimary").Click();
            page.WaitForAssertion(() => Assert.Equal("Add at least one file.", toasts.Toasts.First().Message));
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("first", "a.pdf"), InputFileContent.CreateFromText("second", "b.pdf"));
            page.Find("button.btnprimary").Click();
            var modal = ctx.Services.GetRequiredService<ModalService>();
            page.WaitForAssertion(() => Assert.Equal("Upload complete", modal.Title));
            using (var context = db.Factory.CreateDbContext())
            {
                var process = context.Processes.Include(p => p.Workflow).Single();
                Assert.Equal($"Batch number {process.Id} has been uploaded.", modal.Message);
                // The new process waits at StartProcess in workflow Flow, and its tag description
                // is the typed batch name.
                Assert.Equal((ActivityStates.Waiting, ProcessStates.StartProcess, "Flow", "Batch one"), (process.ActivityState, process.ProcessState, process.Workflow.Name, process.ProcessTagDescription));
                // The uploaded files are in folder "0" under the grandparent directory of
                // ExternalProcessObjectPath. The object file itself records the Reference value.
                var files = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(process.ExternalProcessObjectPath)), "0"));
                Assert.Equal(["first", "second"], files.Order().Select(File.ReadAllText));
                Assert.Contains("R-17", File.ReadAllText(process.ExternalProcessObjectPath));
            }

            // A file that never finishes arriving: cancelling it removes its batch and folder.
            page.Find("input.fieldtextbox").Input("Batch two");
            // WaitingFile is added directly through HandleSelection, so the upload stalls on its
            // read and the cancel button appears.
            await page.InvokeAsync(() => page.Instance.HandleSelection([new WaitingFile()], false, true));
            page.Find("button.btnprimary").Click();
            page.WaitForElement(".spinnerbtncancel").Click();
            page.WaitForAssertion(() => Assert.Equal("The import was cancelled.", toasts.Toasts.First().Message));
            using (var context = db.Factory.CreateDbContext())
            {
                // One process, one imported object and one API folder remain, all from the first
                // batch, so the cancelled batch left none behind.
                Assert.Equal(1, context.Processes.Count());
                Assert.Equal(1, context.ImportedObjects.Count());
            }
            Assert.Single(Directory.GetDirectories(Path.Combine(folder, "API")));
        }

        private sealed class WaitingFile : IBrowserFile
        {
            public string Name => "slow.pdf";
            public DateTimeOffset LastModified => DateTimeOffset.Now;
            public long Size => 1;
            public string ContentType => "application/pdf";
            /// <summary>
            /// Nothing ever writes to the pipe, so reading from this stream waits until it is
            /// cancelled.
            /// </summary>
            public Stream OpenReadStream(long maxAllowedSize, CancellationToken cancellationToken) => new Pipe().Reader.AsStream();
        }
    }
}
