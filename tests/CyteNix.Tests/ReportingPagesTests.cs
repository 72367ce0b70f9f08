/*
 * Renders the general search and custom report pages with bunit over StatsProcess rows seeded
 * through AddProcess. The search test filters by description, shows that an empty search lists
 * nothing, and opens the History dialog of the selected process. The report test copies the
 * shipped report into a temp folder set as ReportSrcFolder, fills both dates and decodes the
 * downloaded PDF's first stream. It then deletes the report and expects a not-found toast.
 */
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Bunit;
using CECommon;
using CECommon.Structures;
using CyteNix.Pages;
using MatBlazor;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace CyteNix.Tests
{
    public class ReportingPagesTests : IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// Unlike the overview tests, no Profiles or OtherActions groups.
        /// </summary>
        private static readonly (ClaimGroups, string)[] AllRights =
            [(ClaimGroups.Modules, "-1"), (ClaimGroups.Workflows, "-1"), (ClaimGroups.project_id, "-1"), (ClaimGroups.account_id, "-1")];

        /// <summary>
        /// Used for every wait, since the pages load data asynchronously.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private readonly DatabaseFixture db;

        public ReportingPagesTests(DatabaseFixture db)
        {
            this.db = db;
        }

        private void AddProcess(string workflow, string description, DateTime start, params string[] steps)
        {
            // Each call makes its own project, named "P" plus the workflow name, and the account
            // and workflow belong to it.
            var project = new Projects { Name = "P" + workflow };
            var process = new StatsProcess
            {
                Project = project, Account = new Accounts { Name = "Invoices", Project = project }, Workflow = new Workflows { Name = workflow, Project = project },
                ProcessTagDescription = description, StartProcessTime = start,
            };
            foreach (var step in steps)
            {
                // All steps share the process's start time.
                process.StatsProcessSteps.Add(new StatsProcessStep { ActivityName = step, User = "nina", StartProcessTime = start });
            }
            using var context = db.Factory.CreateDbContext();
            context.Add(process);
            context.SaveChanges();
        }

        [Fact]
        public void GeneralSearchListsTheMatchingProcessesAndShowsTheHistoryOfTheSelectedOne()
        {
            // Only the March process has steps, so History has two rows to show.
            AddProcess("Scan", "Invoice March", DateTime.Now, "Import", "Validation");
            AddProcess("Scan", "Invoice April", DateTime.Now);
            using var ctx = new PageTestContext(db);
            ctx.SignIn("nina", AllRights);
            var page = ctx.Render<ReportingGeneral>();
            // The second field is the description; waits because the form appears only after
            // loading.
            var description = page.WaitForElement(".reporting-general-field:nth-of-type(2) input", Wait);
            IEnumerable<string> Rows() => page.FindAll(".reporting-description-results tbody tr").Select(r => r.TextContent);
            void Click(string label) => page.FindAll("button").First(b => b.TextContent == label).Click();

            // Lower-case "march" still finds "Invoice March", so the match ignores case.
            description.Input("march");
            Click("Search");
            page.WaitForAssertion(() => Assert.Contains("Invoice March", Assert.Single(Rows())), Wait);
            page.Find(".reporting-general-field:nth-of-type(2) input").Input("");
            Click("Search");
            // An empty description lists no rows rather than every process.
            page.WaitForAssertion(() => Assert.Empty(Rows()), Wait);

            page.Find(".reporting-general-field:nth-of-type(2) input").Input("march");
            Click("Search");
            page.WaitForAssertion(() => Assert.Single(Rows()), Wait);
            // A row has to be selected before History is pressed.
            page.Find(".reporting-description-results tbody tr").Click();
            Click("History");
            // Steps appear in reverse of the order they were added.
            page.WaitForAssertion(() => Assert.Equal(["Validation", "Import"],
                page.FindAll(".k-dialog-wrapper tbody tr td:first-child").Select(c => c.TextContent)), Wait);
        }

        [Fact]
        public void ShippedCustomReportRendersItsQueryOverTheChosenDatesAndReportsAMissingReport()
        {
            AddProcess("Scan", "a", DateTime.Now);
            // One process today and one a year ago, so the chosen dates decide which is counted.
            AddProcess("Archive", "b", DateTime.Now.AddYears(-1));
            // The report shipped in src/wwwroot/Reports, in a folder of its own so that it can be removed.
            var folder = Directory.CreateTempSubdirectory().FullName;
            // Five levels up from the test output folder is the repository root.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../../src/wwwroot/Reports/finished_processes.trdp"), Path.Combine(folder, "finished_processes.trdp"));
            // The in-memory setting overrides ReportSrcFolder from appsettings.json.
            using var ctx = new PageTestContext(db, new() { ["ReportSrcFolder"] = folder });
            ctx.SignIn("nina", AllRights);
            var page = ctx.Render<ReportingCustom>();
            IElement Download() => page.FindAll("button").First(b => b.TextContent == "Download PDF");

            Assert.Equal("Finished processes per account and workflow", page.Find("select option[selected]").TextContent);
            // Both dates are required: without them the report can't be run.
            Assert.True(Download().HasAttribute("disabled"));
            // Download stays disabled, with one validation message per empty date.
            Assert.Equal(2, page.FindAll(".dynamic-report-validation").Count);
            // Both dates a year ago select only the Archive process: "Scan" is absent and the
            // count is 1.
            var day = DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd");
            page.FindAll(".dynamic-report-field input")[0].Change(day);
            page.FindAll(".dynamic-report-field input")[1].Change(day);
            Download().Click();
            page.WaitForAssertion(() => Assert.Single(ctx.JSInterop.Invocations["downloadFileFromStream"]), Wait);
            var download = ctx.JSInterop.Invocations["downloadFileFromStream"][0];
            Assert.StartsWith("finished_processes_", (string)download.Arguments[0]);
            // The page's text is in its first (deflated) stream, as "(Archive) Tj".
            var pdf = Encoding.Latin1.GetString(((MemoryStream)((DotNetStreamReference)download.Arguments[1]).Stream).ToArray());
            // The non-greedy match takes the first stream's bytes only.
            var stream = Regex.Match(pdf, "stream\n(.*?)endstream", RegexOptions.Singleline).Groups[1].Value;
            // PDF Flate streams are in zlib format, which ZLibStream decompresses.
            var text = new StreamReader(new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(stream)), CompressionMode.Decompress), Encoding.Latin1).ReadToEnd();
            Assert.Contains("(Invoices) Tj", text);
            Assert.Contains("(Archive) Tj", text);
            Assert.Contains("(1) Tj", text);
            Assert.DoesNotContain("Scan", text);

            // With the file gone, the next download ends in a not-found toast naming the report.
            File.Delete(Path.Combine(folder, "finished_processes.trdp"));
            Download().Click();
            page.WaitForAssertion(() => Assert.Contains("Report 'finished_processes' was not found.", ctx.Services.GetRequiredService<IMatToaster>().Toasts.Select(t => t.Message)), Wait);
        }
    }
}
