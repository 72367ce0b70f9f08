using System.Security.Claims;
using AngleSharp.Dom;
using Bunit;
using MatBlazor;
using CECommon;
using CECommon.Structures;
using CyteNix.Pages;
using CyteNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Events;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// The administration pages for users, groups, roles, departments, tenants, external systems
    /// and settings, rendered with a signed-in administrator (every module and action, -1).
    /// </summary>
    public class AdminPagesTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public AdminPagesTests(DatabaseFixture db)
        {
            this.db = db;
        }

        private PageTestContext Admin(string name)
        {
            var ctx = new PageTestContext(db);
            ctx.SignIn(name, (ClaimGroups.Modules, "-1"), (ClaimGroups.OtherActions, "-1"));
            return ctx;
        }

        private static IElement Row<T>(IRenderedComponent<T> page, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.FindAll("tbody tr").First(r => r.TextContent.Contains(text));

        private static IElement Button(IElement scope, string icon) =>
            scope.QuerySelectorAll("button").First(b => b.InnerHtml.Contains("#" + icon));

        private static IElement Editing<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.FindAll("tbody tr").First(r => r.QuerySelector("input.k-textbox, .k-multiselect") != null);

        /// <summary>
        /// Renders the page and waits for its first load to end: the spinner is hidden, and the
        /// render that follows is done.
        /// </summary>
        private static IRenderedComponent<T> Open<T>(PageTestContext ctx) where T : Microsoft.AspNetCore.Components.IComponent
        {
            var spinner = ctx.Services.GetRequiredService<SpinnerService>();
            using var hidden = new ManualResetEventSlim();
            Action changed = () =>
            {
                if (!spinner.IsVisible)
                {
                    hidden.Set();
                }
            };
            spinner.OnChange += changed;
            var page = ctx.Render<T>();
            Assert.True(hidden.Wait(TimeSpan.FromSeconds(10)));
            spinner.OnChange -= changed;
            page.InvokeAsync(() => { }).Wait();
            return page;
        }

        private static void Toasted<T>(PageTestContext ctx, IRenderedComponent<T> page, string error) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.WaitForAssertion(() => Assert.Contains(ctx.Services.GetRequiredService<IMatToaster>().Toasts, t => t.Message == error && t.Type == MatToastType.Danger));

        private static void Pick(Func<IElement> multiSelect, string item)
        {
            multiSelect().QuerySelector("input").Focus();
            multiSelect().QuerySelectorAll("li").First(li => li.TextContent.Trim() == item).MouseDown();
        }

        private T Save<T>(T entity) where T : class
        {
            using var context = db.Factory.CreateDbContext();
            context.Add(entity);
            context.SaveChanges();
            return entity;
        }

        [Fact]
        public async Task RoleAddedOnTheRolesPageIsListedAndGrantsItsRightsAtTheNextSignIn()
        {
            using var ctx = Admin("ria");
            var page = Open<AdminRoles>(ctx);

            page.Find("button.btnprimary").Click();
            Editing(page).QuerySelector("input.k-textbox").Change("Auditors");
            Pick(() => Editing(page).QuerySelectorAll(".k-multiselect").Last(), "Admin");
            Button(Editing(page), "icon-save").Click();
            page.WaitForAssertion(() => Assert.Contains("Admin", Row(page, "Auditors").TextContent));

            // A second user holding the new role gets its module at sign-in.
            var otto = Save(new SecurityUser { UserName = "otto", UserExtId = "oid-otto", TenantId = Guid.Parse(PageTestContext.TenantId) });
            using (var context = db.Factory.CreateDbContext())
            {
                context.Add(new SecurityUserRole { UserId = otto.Id, RoleId = context.SecurityRoles.Single(p => p.Name == "Auditors").Id });
                context.SaveChanges();
            }
            var signIn = new ClaimsPrincipal(new ClaimsIdentity([new Claim("oid", "oid-otto"), new Claim("tid", PageTestContext.TenantId)], "oidc"));
            var rights = await ctx.Services.GetRequiredService<SecurityService>().LoadClaims(signIn);
            Assert.True(rights.HasModuleView(Modules.Admin));
            Assert.False(rights.HasModuleView(Modules.Monitor));
        }

        [Fact]
        public void RoleHeldByAUserIsNotDeleted()
        {
            using var ctx = Admin("rob");
            var page = Open<AdminRoles>(ctx);

            Button(Row(page, "rob rights"), "icon-delete").Click();
            page.InvokeAsync(ctx.Services.GetRequiredService<ModalService>().CloseAndExecute).Wait();

            Toasted(ctx, page, "An error occurred: Message_Error_RoleInUse");
            Assert.Contains("rob rights", page.Markup);
            using var context = db.Factory.CreateDbContext();
            Assert.True(context.SecurityRoles.Any(p => p.Name == "rob rights"));
        }

        [Fact]
        public void UsersPageLocksAUserAndThenHidesIt()
        {
            using var ctx = Admin("uma");
            var leo = Save(new SecurityUser { UserName = "leo", UserExtId = "oid-leo", TenantId = Guid.Parse(PageTestContext.TenantId) });
            var page = Open<AdminUsers>(ctx);

            Row(page, "leo").Children[3].Click();
            Row(page, "leo").Children[3].QuerySelector("input").Change(true);
            Row(page, "leo").Children[3].KeyDown("Enter");

            page.WaitForAssertion(() =>
            {
                using var context = db.Factory.CreateDbContext();
                Assert.True(context.SecurityUsers.Single(p => p.Id == leo.Id).IsLocked);
            });
            var again = Open<AdminUsers>(ctx);
            Assert.Contains(">uma<", again.Markup);
            Assert.DoesNotContain(">leo<", again.Markup);
        }

        [Fact]
        public void UsersPageRefusesAUserWithoutTheAdminModule()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("max", (ClaimGroups.Modules, ((int)Modules.Monitor).ToString()));
            var page = Open<AdminUsers>(ctx);
            Toasted(ctx, page, "Error while loading the users.");
            Assert.Empty(page.FindAll("tbody tr"));
        }

        [Fact]
        public void GroupsPageGivesAGroupARoleAndDeletesAnother()
        {
            using var ctx = Admin("gus");
            Save(new SecurityGroup { Name = "Reviewers", GroupExtId = "g-1", TenantId = Guid.Parse(PageTestContext.TenantId) });
            Save(new SecurityGroup { Name = "Leavers", GroupExtId = "g-2", TenantId = Guid.Parse(PageTestContext.TenantId) });
            var page = Open<AdminGroups>(ctx);

            Row(page, "Reviewers").Children[1].Click();
            Pick(() => Row(page, "Reviewers").QuerySelector(".k-multiselect"), "gus rights");
            Row(page, "Reviewers").Children[1].KeyDown("Enter");
            Button(Row(page, "Leavers"), "icon-delete").Click();
            page.InvokeAsync(ctx.Services.GetRequiredService<ModalService>().CloseAndExecute).Wait();

            page.WaitForAssertion(() =>
            {
                using var context = db.Factory.CreateDbContext();
                Assert.Equal(["gus rights"], context.SecurityGroups.Where(p => p.Name == "Reviewers").SelectMany(p => p.GroupRoles.Select(r => r.Role.Name)));
                Assert.False(context.SecurityGroups.Any(p => p.Name == "Leavers"));
            });
        }

        [Fact]
        public void DepartmentsPageAddsADepartment()
        {
            using var ctx = Admin("dan");
            var page = Open<AdminDepartments>(ctx);

            page.Find("button.btnprimary").Click();
            Editing(page).QuerySelector("input.k-textbox").Change("North");
            Button(Editing(page), "icon-save").Click();

            page.WaitForAssertion(() =>
            {
                Assert.Contains("North", Row(page, "North").TextContent);
                using var context = db.Factory.CreateDbContext();
                var north = context.SecurityRoles.Include(p => p.Claims).Single(p => p.Name == "North");
                Assert.Equal(RoleTypes.Department, north.RoleType);
                Assert.Equal(["account_id", "project_id"], north.Claims.Select(p => p.ClaimType).Order());
            });
        }

        [Fact]
        public void TenantsPageEditsATenant()
        {
            using var ctx = Admin("tia");
            var tenant = Save(new Tenants { Name = "Acme", TenantId = Guid.NewGuid(), IsActive = true });
            var page = Open<AdminTenants>(ctx);

            Button(Row(page, "Acme"), "icon-edit").Click();
            Editing(page).QuerySelectorAll("input.k-textbox")[0].Change("Acme Europe");
            Button(Editing(page), "icon-save").Click();

            page.WaitForAssertion(() =>
            {
                Assert.Contains("Acme Europe", Row(page, "Acme").TextContent);
                using var context = db.Factory.CreateDbContext();
                Assert.Equal("Acme Europe", context.Tenants.Single(p => p.Id == tenant.Id).Name);
            });
        }

        [Fact]
        public void ExternalSystemsPageAddsASystemForATenantAndMasksItsSecret()
        {
            using var ctx = Admin("eva");
            Save(new Tenants { Name = "Globex", TenantId = Guid.NewGuid(), IsActive = true });
            var page = Open<AdminExternalSystems>(ctx);

            page.Find("button.btnprimary").Click();
            Editing(page).QuerySelectorAll("input.k-textbox")[1].Change("Ledger");
            Editing(page).QuerySelector("input[type=password]").Input("s3cret");
            Pick(() => Editing(page).QuerySelector(".k-multiselect"), "Globex");
            Button(Editing(page), "icon-save").Click();

            page.WaitForAssertion(() =>
            {
                Assert.Contains("Globex", Row(page, "Ledger").TextContent);
                Assert.DoesNotContain("s3cret", page.Markup);
                using var context = db.Factory.CreateDbContext();
                var ledger = context.ExternalSystems.Include(p => p.ExternalSystemTenants).Single(p => p.Name == "Ledger");
                Assert.Equal("s3cret", ledger.ClientSecret);
                Assert.Equal([context.Tenants.Single(p => p.Name == "Globex").Id], ledger.ExternalSystemTenants.Select(p => p.TenantId));
            });
        }

        [Fact]
        public void SettingsPageChangesTheLiveLogLevel()
        {
            using var ctx = Admin("sam");
            var page = Open<AdminSettings>(ctx);
            try
            {
                page.Find("select").Change(((int)LogEventLevel.Warning).ToString());
                Assert.Equal(LogEventLevel.Warning, Program.LevelSwitch.MinimumLevel);
            }
            finally
            {
                Program.LevelSwitch.MinimumLevel = LogEventLevel.Information;
            }
        }
    }
}
