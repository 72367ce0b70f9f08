/*
 * Drives the overview, monitor list and monitor log Blazor pages through bunit against the shared
 * database fixture, and checks both what they render and what they write back to rows, object
 * files and toasts. Each test seeds processes with Batch, which writes a serialized document
 * process into a temp folder and stores the process with an import and a validation step. A
 * PageTestContext then signs in a user and renders a page. Markup checks go through
 * WaitForAssertion, while side effects that happen outside the render cycle go through Eventually,
 * which polls for up to five seconds. Dispose removes the folder along with every object and log
 * file the tests made there.
 */
using Bunit;
using CECommon;
using CECommon.Structures;
using CEImport;
using CyteNix.Pages;
using CyteNix.Services;
using MatBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// The overview, monitor list and monitor log pages on processes, object files and service logs made here.
    /// </summary>
    public class OverviewMonitorPageTests : IClassFixture<DatabaseFixture>, IDisposable
    {
        /// <summary>
        /// Each claim group the pages check, paired with "-1" and handed to SignIn by every test
        /// that expects access; the refused case in the monitor log test signs in with a single
        /// module right instead.
        /// </summary>
        private static readonly (ClaimGroups, string)[] AllRights =
            [(ClaimGroups.Modules, "-1"), (ClaimGroups.Profiles, "-1"), (ClaimGroups.Workflows, "-1"), (ClaimGroups.OtherActions, "-1"), (ClaimGroups.project_id, "-1"), (ClaimGroups.account_id, "-1")];

        private readonly DatabaseFixture db;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; it serves
        /// as project Path, LogFolder and object file location.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("cytenix-pages").FullName;

        public OverviewMonitorPageTests(DatabaseFixture db)
        {
            this.db = db;
        }

        public void Dispose()
        {
            // Recursive, so the host/yyyyMM log trees the log tests create go too.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The tag is used as project name, ProcessTag1 and imported file name, so tests find a
        /// batch's grid row by its tag; Priority 5 is the baseline the locked-batch check relies
        /// on, and both steps run as h1\Service_1, matching the svc_1_h1 log the trace test writes.
        /// </summary>
        private Process Batch(string tag, ProcessStates processState, ActivityStates activityState)
        {
            string objectPath = Path.Combine(folder, tag + ".json");
            // The object file must exist before the row, because the priority change reads it back
            // from ExternalProcessObjectPath.
            Crypto.SerializeDocProcess(objectPath, new BaseDocumentProcess());
            var process = new Process
            {
                Project = new Projects { Name = tag, Path = folder, LogFolder = folder },
                Account = new Accounts { Name = "Acme" },
                ImportedObject = new ImportedObject { ObjectType = ImportObjectTypes.File, Name = tag + ".pdf" },
                ProcessState = processState,
                ActivityState = activityState,
                ActivityType = ActivityTypes.Validation,
                ProfileId = 1,
                Priority = 5,
                ProcessTag1 = tag,
                LastActiveUser = "anna",
                ExternalProcessObjectPath = objectPath,
                StartProcessTime = DateTime.Now,
                LastUpdateTime = DateTime.Now,
                ProcessSteps =
                {
                    new ProcessStep { ActivityName = "Import", ActivityType = ActivityTypes.Import, User = "h1\\Service_1", ObjectPath = objectPath, StartProcessTime = DateTime.Now },
                    new ProcessStep { ActivityName = "Validation", ActivityType = ActivityTypes.Validation, User = "h1\\Service_1", ObjectPath = objectPath, StartProcessTime = DateTime.Now }
                }
            };
            // After SaveChanges the returned process carries its generated Id, which tests use for
            // Load, the validation URL and the [PID=...] tags.
            using var context = db.Factory.CreateDbContext();
            context.Add(process);
            context.SaveChanges();
            return process;
        }

        /// <summary>
        /// Waits for what the page does without rendering (database rows, toasts).
        /// </summary>
        private static void Eventually(Func<bool> condition)
        {
            // SpinUntil returns false on timeout, so a condition that never holds fails the test
            // after five seconds instead of hanging.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5)));
        }

        private static bool Toasted(PageTestContext ctx, string message)
        {
            // Substring match over every toast in this context's toaster, so a fragment such as
            // "was changed to" is enough.
            return ctx.Services.GetRequiredService<IMatToaster>().Toasts.Any(t => t.Message.Contains(message));
        }

        private Process Load(int id)
        {
            using var context = db.Factory.CreateDbContext();
            // A fresh context reads the stored values rather than the entity Batch returned;
            // Single throws if the id is absent.
            return context.Processes.Single(p => p.Id == id);
        }

        [Fact]
        public void OverviewListsFiltersByStateAndOpensAReadyBatchButNotOneInUse()
        {
            // Two waiting batches differ only in activity state, and a third is in error, so both
            // the filter and the Process button have something to exclude.
            var ready = Batch("ov-ready", ProcessStates.Wa_te_werken, ActivityStates.No_state);
            Batch("ov-inuse", ProcessStates.Wa_te_werken, ActivityStates.InUse);
            Batch("ov-error", ProcessStates.ExternalProcess, ActivityStates.Error);
            using var ctx = new PageTestContext(db);
            ctx.SignIn("olga", AllRights);
            var page = ctx.Render<CyteNix.Pages.Index>();
            // Waits for the grid's asynchronous load before the other rows are checked directly.
            page.WaitForAssertion(() => Assert.Contains("ov-error", page.Markup));
            Assert.Contains("ov-inuse", page.Markup);
            // The Gebruiker column shows the batch's last active user.
            Assert.Contains(page.FindAll("div.grid-cell-ellipsis"), d => d.TextContent == "anna");
            // The state column's select filter: "Processing" keeps the ready batch and drops the one in error.
            void Click(string selector, string text = null) =>
                page.WaitForAssertion(() => page.FindAll(selector).Single(e => text == null || e.TextContent.Trim() == text).Click());
            // Click retries lookup and click inside WaitForAssertion because the filter menu
            // renders asynchronously; Single fails when the selector matches none or several.
            Click("th:nth-child(10) button.k-grid-filter"); // the state column (DefaultColumns:Overview)
            page.WaitForAssertion(() =>
            {
                // Re-found inside the retry because the menu may not exist yet on the first pass.
                var select = page.Find(".k-filter-menu select");
                Assert.Equal("Select...", select.QuerySelector("option").TextContent);
                // Change needs the option's value attribute, so the Processing option is looked up
                // by text and its value passed.
                select.Change(select.QuerySelectorAll("option").Single(o => o.TextContent == "Processing").GetAttribute("value"));
            });
            Click(".k-filter-menu button", "Filter");
            page.WaitForAssertion(() => Assert.DoesNotContain("ov-error", page.Markup));
            Assert.Contains("ov-ready", page.Markup);
            // Reopening the filter and clearing it brings back all three rows before the Process
            // buttons are counted.
            Click("th:nth-child(10) button.k-grid-filter");
            Click(".k-filter-menu button", "Clear");
            // Only the ready batch has a process button; it opens the validation screen.
            page.WaitForAssertion(() => Assert.Single(page.FindAll("button.iconbutton[title=Process]")));
            Click("button.iconbutton[title=Process]");
            // NavigationManager resolves to bunit's own, so Uri reflects the click's navigation.
            Assert.EndsWith("validation/" + ready.Id, ctx.Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public void MonitorListContextMenuChangesStateAndPriorityAndRollsBackButRefusesALockedBatch()
        {
            // The batch in error takes the state, rollback and priority changes; the Locked one is
            // used only for the refused priority change.
            var batch = Batch("mo-batch", ProcessStates.ExternalProcess, ActivityStates.Error);
            var locked = Batch("mo-locked", ProcessStates.ExternalProcess, ActivityStates.Locked);
            using var ctx = new PageTestContext(db);
            ctx.SignIn("milo", AllRights);
            var page = ctx.Render<MonitorList>();
            // Single asserts exactly one row carries the tag.
            AngleSharp.Dom.IElement Row(Process process) => page.FindAll("tr").Single(tr => tr.TextContent.Contains(process.ProcessTag1));
            void Choose(Process process, string item)
            {
                page.WaitForAssertion(() => Row(process).ContextMenu());
                // Last takes the final item with that text rather than requiring a unique match.
                page.WaitForAssertion(() => page.FindAll("li.k-menu-item").Last(li => li.TextContent.Trim() == item).Click());
            }
            // Recieved is the enum member's name as spelled.
            Choose(batch, nameof(ActivityStates.Recieved));
            Eventually(() => Load(batch.Id).ActivityState == ActivityStates.Recieved);
            // The row shows the new state in upper case.
            page.WaitForAssertion(() => Assert.Contains("RECIEVED", Row(batch).TextContent));
            Choose(batch, "Import");
            // Choosing Import opens a confirmation; CloseAndExecute runs on the renderer's
            // dispatcher and Wait blocks until it returns.
            page.InvokeAsync(() => ctx.Services.GetRequiredService<ModalService>().CloseAndExecute()).Wait();
            // The rollback sets the next activity to Import and the process to
            // ActiveWatchdogRunning, which the row shows as READY.
            Eventually(() => Load(batch.Id).NextActivityName == "Import");
            Assert.Equal(ProcessStates.ActiveWatchdogRunning, Load(batch.Id).ProcessState);
            page.WaitForAssertion(() => Assert.Contains("READY", Row(batch).TextContent));
            Choose(batch, "3");
            Eventually(() => Load(batch.Id).Priority == 3);
            // The new priority reaches both the row and the serialized object file.
            Assert.Equal(3, Crypto.DeserializeDocProcess<BaseDocumentProcess>(batch.ExternalProcessObjectPath).Priority);
            Assert.True(Toasted(ctx, "was changed to"));
            // A batch another user holds keeps its priority.
            Choose(locked, "7");
            Eventually(() => Toasted(ctx, "could not be changed"));
            // Still the 5 that Batch stored.
            Assert.Equal(5, Load(locked.Id).Priority);
        }

        [Fact]
        public void MonitorListShowLogDownloadsTheTraceOfTheLogsThatExistFromTheirFirstLine()
        {
            var batch = Batch("trace-batch", ProcessStates.ExternalProcess, ActivityStates.Error);
            using (var context = db.Factory.CreateDbContext())
            {
                // The validation step ran the day before on another service, whose log is not on disk.
                var step = context.ProcessSteps.Single(s => s.Process.Id == batch.Id && s.ActivityName == "Validation");
                (step.User, step.StartProcessTime) = ("h1\\Service_2", DateTime.Now.AddDays(-1));
                context.SaveChanges();
            }
            // Layout the trace and monitor log tests use:
            // LogFolder/host/yyyyMM/svc_{index}_{host}_{yyyyMMdd}.txt, dated today like the Import
            // step.
            string log = Path.Combine(folder, "h1", DateTime.Now.ToString("yyyyMM"), $"svc_1_h1_{DateTime.Now:yyyyMMdd}.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            // No boundary line precedes the first tag, so the untagged line 0 belongs to the batch.
            File.WriteAllText(log, $"opening trace-batch.pdf\n[PID={batch.Id}] imported\n[PID=999999] other batch\n");
            using var ctx = new PageTestContext(db);
            ctx.SignIn("tara", AllRights);
            var page = ctx.Render<MonitorList>();
            page.WaitForAssertion(() => page.FindAll("tr").Single(tr => tr.TextContent.Contains("trace-batch")).ContextMenu());
            page.WaitForAssertion(() => page.FindAll("li.k-menu-item").Single(li => li.TextContent.Trim() == "Show log").Click());
            // Waits for either outcome, so a failure surfaces as the next assertion rather than a
            // timeout.
            Eventually(() => ctx.JSInterop.Invocations["downloadFileFromStream"].Any() || Toasted(ctx, "Error while downloading the log"));
            Assert.False(Toasted(ctx, "Error while downloading the log"));
            var download = ctx.JSInterop.Invocations["downloadFileFromStream"].Single();
            Assert.Equal("LogTrace_" + batch.Id + ".txt", download.Arguments[0]);
            // The second argument is a DotNetStreamReference wrapping a MemoryStream with the
            // trace's bytes.
            var trace = System.Text.Encoding.UTF8.GetString(((MemoryStream)((Microsoft.JSInterop.DotNetStreamReference)download.Arguments[1]).Stream).ToArray());
            Assert.Contains("opening trace-batch.pdf", trace);
            Assert.Contains($"[PID={batch.Id}] imported", trace);
            // The line tagged with another PID is left out of the trace.
            Assert.DoesNotContain("other batch", trace);
        }

        [Fact]
        public async Task MonitorLogShowsLinesAppendedToTheServiceLogAndRefusesUsersWithoutMonitor()
        {
            // The service's ActivatedProject is the seeded project, whose LogFolder is the test
            // folder.
            var project = Batch("log-project", ProcessStates.ExternalProcess, ActivityStates.Error).Project;
            using (var context = db.Factory.CreateDbContext())
            {
                // Attach stops SaveChanges from inserting the existing project again.
                context.Attach(project);
                // Host h1 and index 1 match both the log file name and the page's service=h1_1
                // query.
                context.Services.Add(new CECommon.Structures.Services { HostName = "h1", ServiceIndex = 1, DisplayName = "Svc One", ServerGuid = Guid.NewGuid(), ActivatedProject = project });
                context.SaveChanges();
            }
            string log = Path.Combine(folder, "h1", DateTime.Now.ToString("yyyyMM"), $"svc_1_h1_{DateTime.Now:yyyyMMdd}.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "first line\n");
            using var ctx = new PageTestContext(db);
            ctx.SignIn("lena", AllRights);
            using var cts = new CancellationTokenSource();
            // The worker picks up appended lines in the background; it is cancelled and awaited at
            // the end so it does not outlive the test.
            var work = ctx.Services.GetRequiredService<IMonitorLogWorker>().DoWork(cts.Token);
            // Navigating before rendering lets the page read the service from the query on first
            // load.
            ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/monitorlog?service=h1_1");
            var page = ctx.Render<MonitorLog>();
            page.WaitForAssertion(() => Assert.Contains("first line", page.Find("pre").TextContent), TimeSpan.FromSeconds(5));
            // English texts, since PageTestContext sets the UI culture to en unless it is Dutch.
            Assert.Equal(("Monitor log", "Select a service"), (page.Find(".title").TextContent, page.Find("select option").TextContent));
            File.AppendAllText(log, "appended line\n");
            // The appended line appears with no further action from the test.
            page.WaitForAssertion(() => Assert.Contains("appended line", page.Find("pre").TextContent), TimeSpan.FromSeconds(5));
            cts.Cancel();
            await work;

            using var refused = new PageTestContext(db);
            // Only the MonitorLog module right, with no project or other groups; the page refuses
            // with a toast and renders no service select.
            refused.SignIn("rolf", (ClaimGroups.Modules, ((int)Modules.MonitorLog).ToString()));
            var denied = refused.Render<MonitorLog>();
            Eventually(() => Toasted(refused, "Error while loading the logs."));
            Assert.Empty(denied.FindAll("select"));
        }
    }
}
