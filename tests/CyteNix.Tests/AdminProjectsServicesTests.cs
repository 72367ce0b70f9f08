/*
 * Tests the projects, accounts, workflows and services admin pages by saving rows straight into
 * the fixture database, rendering a page for a user holding only the Admin module, and acting on
 * its controls. These tests do not use the spinner wait in AdminPagesTests. Instead,
 * WaitForAssertion polls the markup, or a fresh DbContext, until the change shows.
 */
using Bunit;
using CECommon;
using CECommon.Structures;
using CyteNix.Pages;
using CyteNix.Services;
using MatBlazor;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// The projects, accounts, workflows and services administration pages. In one collection with
    /// the other classes that set the process-wide Global.AuthenticationType (Startup does), so
    /// they do not run alongside each other.
    /// </summary>
    public class AdminProjectsServicesTests : IClassFixture<DatabaseFixture>
    {
        /// <summary>
        /// Grants the Admin module by its integer value rather than the -1 wildcard.
        /// </summary>
        private static readonly (ClaimGroups, string) AdminModule = (ClaimGroups.Modules, ((int)Modules.Admin).ToString());

        private readonly DatabaseFixture db;

        public AdminProjectsServicesTests(DatabaseFixture db)
        {
            this.db = db;
        }

        /// <summary>
        /// Saves a project with one account "&lt;name&gt; inbox" and one workflow "&lt;name&gt;
        /// review" in a single SaveChanges; the path is never read here.
        /// </summary>
        private Projects AddProject(string name)
        {
            using var context = db.Factory.CreateDbContext();
            var project = new Projects { Name = name, IsActive = true, Path = "/nowhere", ProjectGuid = Guid.NewGuid() };
            project.Accounts.Add(new Accounts { Name = name + " inbox" });
            project.Workflows.Add(new Workflows { Name = name + " review" });
            context.Projects.Add(project);
            context.SaveChanges();
            return project;
        }

        [Fact]
        public void ProjectsPageTurnsAProjectInactive()
        {
            var project = AddProject("Alpha");
            using var ctx = new PageTestContext(db);
            ctx.SignIn("pia", AdminModule);
            var page = ctx.Render<AdminProjects>();
            page.WaitForAssertion(() => Assert.Contains("Alpha", page.Markup));
            page.FindAll("tr").Single(r => r.TextContent.Contains("Alpha")).QuerySelector("button[title=Edit]").Click();
            // Takes the first cell checkbox without an onclick attribute and clears it before
            // saving.
            page.Find("td input[type=checkbox]:not([onclick])").Change(false);
            page.Find("button[title=Save]").Click();
            page.WaitForAssertion(() =>
            {
                using var context = db.Factory.CreateDbContext();
                Assert.False(context.Projects.Single(p => p.Id == project.Id).IsActive);
            });
        }

        [Fact]
        public void ProjectsPageRefusesAUserWithoutTheAdminModule()
        {
            AddProject("Gamma");
            using var ctx = new PageTestContext(db);
            ctx.SignIn("max", (ClaimGroups.Modules, ((int)Modules.Monitor).ToString()));
            var page = ctx.Render<AdminProjects>();
            var toaster = ctx.Services.GetRequiredService<IMatToaster>();
            // With only the Monitor module, loading fails with a toast and the project's name
            // never reaches the markup.
            page.WaitForAssertion(() => Assert.Contains(toaster.Toasts, t => t.Message == "Error while loading the projects."));
            Assert.DoesNotContain("Gamma", page.Markup);
        }

        [Fact]
        public void AccountsAndWorkflowsListShowTheirProject()
        {
            AddProject("Beta");
            using var ctx = new PageTestContext(db);
            ctx.SignIn("ava", AdminModule);
            var accounts = ctx.Render<AdminAccounts>();
            // Exactly one row must show both the account and its project's name; the workflows
            // page is checked the same way.
            accounts.WaitForAssertion(() => Assert.Single(accounts.FindAll("tr"), r => r.TextContent.Contains("Beta inbox") && r.TextContent.Contains("Beta")));
            var workflows = ctx.Render<AdminWorkflows>();
            workflows.WaitForAssertion(() => Assert.Single(workflows.FindAll("tr"), r => r.TextContent.Contains("Beta review") && r.TextContent.Contains("Beta")));
        }

        [Fact]
        public void ServicesPageSetsTheStopFlagOnceConfirmed()
        {
            int id;
            using (var context = db.Factory.CreateDbContext())
            {
                var service = new CECommon.Structures.Services { DisplayName = "Mail In", HostName = "host1", ServiceIndex = 1, ServerGuid = Guid.NewGuid(), ServiceType = ServiceTypes.Monitor, State = (ServiceStates)1 };
                context.Services.Add(service);
                context.SaveChanges();
                // The generated id is kept so the service can be read back later in another
                // context.
                id = service.Id;
            }
            using var ctx = new PageTestContext(db);
            ctx.SignIn("sam", AdminModule);
            var page = ctx.Render<AdminServices>();
            // The service is listed as host1_1 for HostName "host1" and ServiceIndex 1.
            page.WaitForAssertion(() => Assert.Contains("host1_1", page.Markup));
            // The log link carries the display name with its space escaped as %20.
            Assert.Equal("/monitorlog?service=Mail%20In", page.Find("a.service-action").GetAttribute("href"));
            // Clicking stop only opens the modal; the flag is still unset until it is confirmed.
            page.Find("button.service-action.stop").Click();
            var modal = ctx.Services.GetRequiredService<ModalService>();
            Assert.True(modal.IsVisible);
            // Each call opens a new context, so it reads the stored value and not a tracked copy.
            bool Pending()
            {
                using var context = db.Factory.CreateDbContext();
                return context.Services.Single(s => s.Id == id).IsStopPending;
            }
            Assert.False(Pending());
            // Not awaited; the following WaitForAssertion calls poll until the flag is stored and
            // the stop button is disabled.
            page.InvokeAsync(modal.CloseAndExecute);
            page.WaitForAssertion(() => Assert.True(Pending()));
            page.WaitForAssertion(() => Assert.True(page.Find("button.service-action.stop").HasAttribute("disabled")));
        }
    }
}
