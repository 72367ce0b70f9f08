/*
 * Integration tests of the reporting service and the report catalog, run against the shared
 * database fixture. The first test stores two statistic processes. It checks that a description
 * search matches one of them and that an empty criteria object returns nothing. It also checks
 * that enabling a download returns the stored result path and records one step, and that a caller
 * lacking the process's account is refused. The second test checks which user is reported for a
 * process stored without a workflow. The third builds a temporary report folder and reads it
 * through the catalog.
 */
using System.IO.Compression;
using CECommon;
using CECommon.Exceptions;
using CECommon.Structures;
using CyteNix.Data.Reporting;
using CyteNix.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// IClassFixture gives every test in this class the same DatabaseFixture instance, so they all
    /// work on one database. Each test therefore narrows its assertions to the ids or descriptions
    /// it created itself.
    /// </summary>
    public class ReportingServiceTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public ReportingServiceTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public async Task StatisticsAreSearchedOnlyWithAFilterAndADownloadIsEnabled()
        {
            var account = new Accounts { Name = "Invoices" };
            var project = new Projects { Name = "P", Accounts = [account] };
            // Only march gets a ProcessResultPath, and EnableDownload is later expected to return
            // exactly this path.
            var march = new StatsProcess { Project = project, Account = account, ProcessTagDescription = "Invoice March", ProcessResultPath = "/out/march.zip", StartProcessTime = DateTime.Now };
            var april = new StatsProcess { Project = project, Account = account, ProcessTagDescription = "Invoice April", StartProcessTime = DateTime.Now };
            using (var context = db.Factory.CreateDbContext())
            {
                context.AddRange(march, april);
                await context.SaveChangesAsync();
            }
            // Each allowed list holds -1, which the assertions below treat as "all": the search
            // finds march although no project, account or workflow id of it is listed.
            var cg = new ClaimsGroup { User = new SecurityUser { UserName = "an" }, AllowedProjects = [-1], AllowedAccounts = [-1], AllowedWorkflows = [-1] };
            var svc = new ReportingService(db.Factory, NullLogger<SecurityService>.Instance);

            // The expected result shows that words are matched separately and without regard to
            // case. The words invoice, mar and ch all occur in "Invoice March", while "Invoice
            // April" lacks mar.
            var found = await svc.SearchStatsProcesses(cg, new ReportingGeneralSearchCriteria { Description = "invoice mar ch" }, 1, 10);
            Assert.Equal([march.Id], found.Items.Select(p => p.ProcessId));
            // A criteria object with no filter set yields an empty page, not every process.
            Assert.Empty((await svc.SearchStatsProcesses(cg, new ReportingGeneralSearchCriteria(), 1, 10)).Items);

            Assert.Equal("/out/march.zip", await svc.EnableDownload(cg, march.Id));
            // Enabling the download adds exactly one step, named "Reporting" and carrying the
            // caller's user name.
            var step = Assert.Single(await svc.GetAllStatsProcessStepsDesc(cg, march.Id));
            Assert.Equal(("Reporting", "an"), (step.ActivityName, step.User));
            // stranger keeps all projects but lists only an account id different from the
            // process's account, which is enough for EnableDownload to refuse with
            // AccessDeniedException.
            var stranger = new ClaimsGroup { User = cg.User, AllowedProjects = [-1], AllowedAccounts = [account.Id + 1] };
            await Assert.ThrowsAsync<AccessDeniedException>(() => svc.EnableDownload(stranger, march.Id));
        }

        [Fact]
        public async Task AProcessWithoutWorkflowIsFoundByARestrictedCallerAndShowsItsNewestRealUser()
        {
            var account = new Accounts { Name = "Orders" };
            var process = new StatsProcess
            {
                Project = new Projects { Name = "Q", Accounts = [account] },
                Account = account,
                StartProcessTime = DateTime.Now,
                StatsProcessSteps = { new StatsProcessStep { ActivityName = "Import", User = @"HOST\Service_Up" }, new StatsProcessStep { ActivityName = "Validation", User = "alice" } }
            };
            using (var context = db.Factory.CreateDbContext())
            {
                context.Add(process);
                await context.SaveChangesAsync();
            }
            // The caller is limited to a single workflow id while the stored process has none, yet
            // the search by process id must still return it.
            var cg = new ClaimsGroup { User = new SecurityUser { UserName = "an" }, AllowedProjects = [-1], AllowedAccounts = [-1], AllowedWorkflows = [4711] };
            var svc = new ReportingService(db.Factory, NullLogger<SecurityService>.Instance);

            var found = Assert.Single((await svc.SearchStatsProcesses(cg, new ReportingGeneralSearchCriteria { ProcessId = process.Id }, 1, 10)).Items);
            Assert.Equal("alice", found.User);
        }

        [Fact]
        public void CatalogListsTheReadableTrdpFilesOfTheReportFolder()
        {
            // Three files go into a fresh folder: a .trdp zip holding report.json, a .trdp that is
            // not a zip, and a .txt. Only the readable .trdp may appear in the catalog.
            var folder = Directory.CreateTempSubdirectory().FullName;
            using (var zip = ZipFile.Open(Path.Combine(folder, "b_batches.trdp"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("report.json").Open()))
            {
                writer.Write("""{"Name": "Batches", "Query": "SELECT 1", "ReportParameters": [{"Name": "Year", "Type": "Integer"}]}""");
            }
            File.WriteAllText(Path.Combine(folder, "a_broken.trdp"), "not a zip");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["ReportSrcFolder"] = folder }).Build();
            var catalog = new ReportCatalogService(configuration, null);

            var report = Assert.Single(catalog.GetReports(DynamicReportContext.PortalReporting));
            // The id is the file name without its extension, and the display name comes from the
            // Name field inside report.json.
            Assert.Equal(("b_batches", "Batches", "b_batches.trdp"), (report.Id, report.DisplayName, report.FileName));
            // Asking for "B_BATCHES" finds "b_batches", so ids are compared ignoring case. The
            // JSON parameter type "Integer" maps to the matching enum value.
            Assert.Equal(DynamicReportParameterType.Integer, catalog.GetReportDefinition(DynamicReportContext.PortalReporting, "B_BATCHES").Parameters.Single().Type);
        }
    }
}
