/*
 * Exercises MonitorService queries, batch locking and state changes, and FilterPredicateBuilder
 * expressions. MonitorServiceTestBase gives each test a service over the class's database, a new
 * project and two accounts. Batch builds an in-memory process with one import step, and Save
 * stores entities under that project. Claims scopes a user to that project, where -1 in a list
 * grants every item of that kind. FilterPredicateBuilderTests needs no database and runs the built
 * expressions over an in-memory array.
 */
using CECommon;
using CECommon.Structures;
using CyteNix.Pages;
using CyteNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Conditions = CyteNix.Pages.FilterCondition.Conditions;

namespace CyteNix.Tests
{
    /// <summary>
    /// A project per test, its processes made here, and the user's claims limited to that project.
    /// </summary>
    public abstract class MonitorServiceTestBase : IClassFixture<DatabaseFixture>
    {
        protected readonly DatabaseFixture db;
        protected readonly MonitorService svc;
        protected readonly Projects project = new Projects { Name = "P", Path = "/jobs/p" };
        protected readonly Accounts alpha = new Accounts { Name = "Alpha Corp" };
        protected readonly Accounts beta = new Accounts { Name = "Beta Ltd" };

        protected MonitorServiceTestBase(DatabaseFixture db)
        {
            this.db = db;
            svc = new MonitorService(db.Factory, NullLogger<SecurityService>.Instance);
        }

        protected ClaimsGroup Claims(string user, bool allGeneral = true)
        {
            // Every list except projects holds -1. Limiting projects to this test's project keeps
            // rows from other tests in the shared class database out of the counts. AllowedGeneral
            // -1 is what lets downloadable results appear.
            var cg = new ClaimsGroup { AllowedProjects = { project.Id }, AllowedAccounts = { -1 }, AllowedWorkflows = { -1 }, AllowedProfiles = { -1 }, User = new SecurityUser { UserName = user } };
            if (allGeneral)
            {
                cg.AllowedGeneral.Add(-1);
            }
            return cg;
        }

        /// <summary>
        /// The defaults give an unfinished process in Error. The import step supplies the user,
        /// note, document count and path that the queries read back.
        /// </summary>
        protected static Process Batch(Accounts account, string tag, ProcessStates processState = ProcessStates.ExternalProcess, ActivityStates activityState = ActivityStates.Error)
        {
            return new Process
            {
                Account = account,
                ImportedObject = new ImportedObject { ObjectType = ImportObjectTypes.File, Name = tag + ".pdf" },
                ProcessState = processState,
                ActivityState = activityState,
                ActivityType = ActivityTypes.Validation,
                ProcessTag1 = tag,
                StartProcessTime = DateTime.Now,
                LastUpdateTime = DateTime.Now,
                ProcessSteps = { new ProcessStep { ActivityName = "Import", ActivityType = ActivityTypes.Import, User = "Service_1", Note = "imported", DocCountEnd = 3, ObjectPath = "/jobs/p/" + tag, StartProcessTime = DateTime.Now } }
            };
        }

        protected async Task Save(params object[] entities)
        {
            using var context = db.Factory.CreateDbContext();
            // Each process gets this test's project, so callers need not set it.
            foreach (var p in entities.OfType<Process>())
            {
                p.Project = project;
            }
            // On the first Save the project and accounts have no key and are inserted through the
            // processes' navigation properties. After that IsKeySet is true, so attaching marks
            // them unchanged and they are not inserted twice.
            context.AttachRange(new object[] { project, alpha, beta }.Where(p => context.Entry(p).IsKeySet));
            context.AddRange(entities);
            await context.SaveChangesAsync();
        }
    }

    public class MonitorQueryTests : MonitorServiceTestBase
    {
        public MonitorQueryTests(DatabaseFixture db) : base(db)
        {
        }

        [Fact]
        public async Task MonitorListPagesFiltersAndSortsTheUnfinishedProcessesTheClaimsAllow()
        {
            var finished = Batch(alpha, "t6");
            finished.ProcessFinished = true;
            await Save(Batch(alpha, "t1"), Batch(alpha, "t2"), Batch(alpha, "t3"), Batch(alpha, "t4"), Batch(beta, "t5"), finished);
            var cg = Claims("anna");
            Task<Data.PagedResult<ExternalProcessInfo>> Page(int page, int size, List<SortCondition> sorts, params FilterCondition[] filters) =>
                svc.GetAllExternalProcessesPaged(cg, filters.ToList(), sorts, page, size);

            // Five visible processes (t6 is finished) in pages of two give three pages. Sorted by
            // tag descending, page 2 holds t3 and t2.
            var second = await Page(2, 2, [new SortCondition("processtag1", true)]);
            Assert.Equal((5, 3), (second.TotalRecords, second.TotalPages));
            Assert.Equal(["t3", "t2"], second.Items.Select(p => p.ProcessTag1));
            // A Validation process shows as "Validation Module"; its user and document count come
            // from the import step.
            Assert.Equal(("Validation Module", "Service_1", 3), (second.Items[0].ActivityName, second.Items[0].User, second.Items[0].DocumentCount));

            // The "all" filter matches the account name regardless of case, so "beta" finds only
            // t5.
            Assert.Equal(["t5"], (await Page(1, 10, null, new FilterCondition("all", "beta", Conditions.None))).Items.Select(p => p.ProcessTag1));
            // Column filters apply together: the account must contain ALPHA ignoring case and the
            // tag must not be t1, sorted ascending.
            var columns = await Page(1, 10, [new SortCondition("processtag1", false)], new FilterCondition("account", "ALPHA", Conditions.Contains), new FilterCondition("processtag1", "t1", Conditions.NotEqual));
            Assert.Equal(["t2", "t3", "t4"], columns.Items.Select(p => p.ProcessTag1));
            Assert.Equal(5, (await svc.GetAllExternalProcesses(cg)).Count);

            cg.AllowedAccounts = [alpha.Id];
            // Allowing only alpha leaves four records; a page size of 0 still reports the total.
            Assert.Equal(4, (await Page(1, 0, null)).TotalRecords);
            cg.AllowedAccounts = [];
            Assert.Equal(0, (await Page(1, 10, null)).TotalRecords);
        }

        [Fact]
        public async Task OverviewMixesOpenProcessesWithDownloadableResultsForUsersAllowedToDownload()
        {
            var stats = new StatsProcess
            {
                ImportedObject = new ImportedObject { ObjectType = ImportObjectTypes.File },
                ProcessTag1 = "o3",
                ProcessResultPath = "/jobs/p/o3.zip",
                ProcessResultCanDownload = true,
                StartProcessTime = DateTime.Now,
                StatsProcessSteps = { new StatsProcessStep { ActivityName = "Import", User = "Service_1" } }
            };
            await Save(Batch(alpha, "o1"), Batch(alpha, "o2"), Batch(alpha, "o0", ProcessStates.Suspended));
            stats.ProjectId = project.Id;
            stats.AccountId = alpha.Id;
            await Save(stats);
            var cg = Claims("anna");

            // The suspended o0 is left out, which leaves o1 and o2 plus the downloadable stats
            // entry o3.
            var all = await svc.GetUserProcessOverview(cg, "", OverviewStates.Undefined, 1, 10);
            Assert.Equal(3, all.TotalRecords);
            Assert.Equal([false, false, true], all.Items.OrderBy(p => p.ProcessTag1).Select(p => p.IsDownloadable));
            // The text search ignores case when matching the tag.
            Assert.Equal(["o1"], (await svc.GetUserProcessOverview(cg, "O1", OverviewStates.Undefined, 1, 10)).Items.Select(p => p.ProcessTag1));
            Assert.Equal(["o3"], (await svc.GetUserProcessOverview(cg, "Completed", OverviewStates.Downloadable, 1, 10)).Items.Select(p => p.ProcessTag1));

            // Sorted by tag descending, page 1 of size 2 holds o3 and o2, out of three records on
            // two pages.
            var sorted = await svc.GetUserProcessOverviewPaged(cg, [], [new SortCondition("processtag1", true)], 1, 2);
            Assert.Equal((3, 2), (sorted.TotalRecords, sorted.TotalPages));
            Assert.Equal(["o3", "o2"], sorted.Items.Select(p => p.ProcessTag1));
            // Filtering the activity state on "error" keeps the two open processes and drops the
            // stats entry.
            var inMemory = await svc.GetUserProcessOverviewPaged(cg, [new FilterCondition("activitystate", "error", Conditions.Contains)], [new SortCondition("processtag1", false)], 1, 10);
            Assert.Equal(["o1", "o2"], inMemory.Items.Select(p => p.ProcessTag1));

            // Without AllowedGeneral -1 the downloadable result is left out.
            var noDownload = Claims("bob", allGeneral: false);
            Assert.Equal(["o1", "o2"], (await svc.GetUserProcessOverview(noDownload, null, OverviewStates.Undefined, 1, 10)).Items.Select(p => p.ProcessTag1).Order());
        }

        [Fact]
        public async Task ExternalProcessInfoNamesTheAccountOfADownloadableResult()
        {
            var stats = new StatsProcess
            {
                Project = project,
                Account = beta,
                ImportedObject = new ImportedObject { ObjectType = ImportObjectTypes.File },
                ProcessResultPath = "/jobs/p/r1.zip",
                ProcessResultCanDownload = true,
                StartProcessTime = DateTime.Now,
                StatsProcessSteps = { new StatsProcessStep { ActivityName = "Import", User = "Service_1" } }
            };
            await Save(stats);

            var entry = Assert.Single(await svc.GetExternalProcessInfo(Claims("anna"), [], 0, default));
            // The account name is read from the stats process's Account.
            Assert.Equal(("Beta Ltd", true), (entry.Account, entry.IsDownloadable));
        }
    }

    public class MonitorBatchTests : MonitorServiceTestBase
    {
        public MonitorBatchTests(DatabaseFixture db) : base(db)
        {
        }

        [Fact]
        public async Task ReadyBatchOpensForOneUserAndIsRefusedToAnotherWhileHeld()
        {
            var batch = Batch(alpha, "b1", ProcessStates.Ready, ActivityStates.No_state);
            await Save(batch);

            // Opening marks the batch Preview for the opening user, and returns the note of its
            // step and its project path.
            var opened = await svc.LoadBatchExternal(Claims("anna"), batch.Id, DateTime.Now, ActivityTypes.Validation);

            Assert.Equal((ActivityStates.Preview, "anna", "imported", "/jobs/p"), (opened.ActivityState, opened.LastActiveUser, opened.ProcessNote, opened.Project.Path));
            // While the first user holds the batch, a second user's attempt raises
            // StateLockedException.
            await Assert.ThrowsAsync<StateLockedException>(() => svc.LoadBatchExternal(Claims("bob", allGeneral: false), batch.Id, DateTime.Now, ActivityTypes.Validation));
        }

        [Fact]
        public async Task MonitorChangesStateThenPriorityAndRefusesAChangeFromAStaleRow()
        {
            var batch = Batch(alpha, "s1");
            await Save(batch);
            var cg = Claims("anna");
            // Reloads the single row through a processid Equal filter.
            async Task<ExternalProcessInfo> Row() => (await svc.GetAllExternalProcessesPaged(cg, [new FilterCondition("processid", batch.Id.ToString(), Conditions.Equal)], null, 1, 1)).Items.Single();

            // stale keeps the LastUpdateTime from before the first change.
            var stale = await Row();
            Assert.True((await svc.UpdateStateChangedMonitor(batch.Id, ActivityStates.Ready, 0, 0, stale.LastUpdateTime, DateTime.Now, true, "Changed state", "anna")).Succeeded);
            var row = await Row();
            // The second change keeps the current state and sets priority 7, passing the fresh
            // timestamp.
            Assert.True((await svc.UpdateStateChangedMonitor(batch.Id, row.ActivityState, 0, 7, row.LastUpdateTime, DateTime.Now, false, "Changed priority", "anna")).Succeeded);

            row = await Row();
            Assert.Equal((ActivityStates.Ready, 7, "Changed priority"), (row.ActivityState, row.Priority, row.ExternalProcessNote));
            using var context = db.Factory.CreateDbContext();
            // Each change adds one Monitor process step under the acting user.
            Assert.Equal(2, context.ProcessSteps.Count(p => p.Process.Id == batch.Id && p.ActivityType == ActivityTypes.Monitor && p.User == "anna"));
            // The old timestamp no longer matches the stored one, so the change is refused with
            // StateOutOfSynchException.
            await Assert.ThrowsAsync<StateOutOfSynchException>(() => svc.UpdateStateChangedMonitor(batch.Id, ActivityStates.Error, 0, 1, stale.LastUpdateTime, DateTime.Now, true, "late", "bob"));
        }
    }

    public class FilterPredicateBuilderTests
    {
        /// <summary>
        /// The three items have a tag with a time of day, a null tag, and a tag with no start time
        /// set.
        /// </summary>
        private static readonly Process[] Items =
        [
            new Process { Id = 1, ProcessTag1 = "Invoice 12", StartProcessTime = new DateTime(2024, 3, 5, 15, 0, 0) },
            new Process { Id = 2, ProcessTag1 = null, StartProcessTime = new DateTime(2024, 3, 6) },
            new Process { Id = 3, ProcessTag1 = "Order" },
        ];

        /// <summary>
        /// Compiles the expression and runs it over Items, returning the Ids of the matches in
        /// order.
        /// </summary>
        private static int[] Ids(System.Linq.Expressions.Expression<Func<Process, bool>> predicate) => Items.Where(predicate.Compile()).Select(p => p.Id).ToArray();

        private static System.Linq.Expressions.Expression<Func<Process, bool>> Tag(Conditions condition, string value) => FilterPredicateBuilder.StringCondition<Process>(p => p.ProcessTag1, condition, value);

        private static int[] Date(Conditions condition, DateTime value) => Ids(FilterPredicateBuilder.DateCondition<Process>(p => p.StartProcessTime, condition, value));

        [Fact]
        public void StringDateAndOrOperatorsMatchAsTheGridFiltersMean()
        {
            Assert.Equal([1], Ids(Tag(Conditions.Contains, "VOICE")));
            // String conditions ignore case, and Equal matches "voice" inside "Invoice 12".
            Assert.Equal([1], Ids(Tag(Conditions.Equal, "voice")));
            Assert.Equal([1], Ids(Tag(Conditions.StartsWith, "inv")));
            Assert.Equal([3], Ids(Tag(Conditions.EndsWith, "DER")));
            // NotEqual "invoice" excludes "Invoice 12" and keeps the null tag.
            Assert.Equal([2, 3], Ids(Tag(Conditions.NotEqual, "invoice")));
            // The text "null" in any case stands for a null tag: Equal finds it, NotEqual keeps
            // the rest.
            Assert.Equal([2], Ids(Tag(Conditions.Equal, "null")));
            Assert.Equal([1, 3], Ids(Tag(Conditions.NotEqual, "NULL")));

            // A midnight value covers the whole day, so it takes in Id 1's afternoon time. A value
            // with a time of day compares exactly, so noon excludes it.
            Assert.Equal([1], Date(Conditions.LessOrEqual, new DateTime(2024, 3, 5)));
            Assert.Empty(Date(Conditions.LessOrEqual, new DateTime(2024, 3, 5, 12, 0, 0)));
            Assert.Equal([2], Date(Conditions.GreaterOrEqual, new DateTime(2024, 3, 6)));

            // OrElse joins two expressions, so a match of either is enough.
            Assert.Equal([1, 3], Ids(FilterPredicateBuilder.OrElse(Tag(Conditions.StartsWith, "inv"), Tag(Conditions.EndsWith, "der"))));
        }
    }
}
