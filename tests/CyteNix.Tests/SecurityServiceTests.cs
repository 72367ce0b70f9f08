/*
 * Drives SecurityService directly against the class's fixture database. It covers creating,
 * renaming and deleting roles with their rights, replacing the roles and departments of users and
 * groups, and turning a sign-in principal into claims under Windows and OpenID Connect
 * authentication. The tests share one database per class, so each uses its own role, user and
 * group names. Reads go through LoadRole on a fresh context, so they see only what the service
 * saved. The sign-in tests first set the process-wide authentication type, which is why the
 * assembly runs tests one at a time.
 */
using System.Security.Claims;
using CECommon;
using CECommon.Structures;
using CyteNix.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyteNix.Tests
{
    public class SecurityServiceTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;
        /// <summary>
        /// Built with an empty configuration; the OpenID Connect test makes a second service that
        /// has an allowed tenant.
        /// </summary>
        private readonly SecurityService svc;

        public SecurityServiceTests(DatabaseFixture db)
        {
            this.db = db;
            svc = new SecurityService(db.Factory, NullLogger<SecurityService>.Instance, new ConfigurationBuilder().Build());
        }

        /// <summary>
        /// Fails the test if creation fails. Callers then use role.Id, so the create call has to
        /// leave the new key on the object passed in.
        /// </summary>
        private async Task<SecurityRole> CreateRole(string name, RoleTypes type, params SecurityRoleClaim[] claims)
        {
            var role = new SecurityRole { Name = name, NormalizedName = name.ToUpper(), RoleType = type, Claims = claims };
            Assert.True((await svc.CreateRoleAsync(role)).Succeeded);
            return role;
        }

        /// <summary>
        /// Loads claims, user links and group links on a new context, and returns null once the
        /// role is deleted.
        /// </summary>
        private SecurityRole LoadRole(int id)
        {
            using var context = db.Factory.CreateDbContext();
            return context.SecurityRoles.Include(p => p.Claims).Include(p => p.UserRoles).Include(p => p.GroupRoles).FirstOrDefault(p => p.Id == id);
        }

        [Fact]
        public async Task RoleIsRenamedWithItsRightsReplacedAndDeletedWithItsClaims()
        {
            var role = await CreateRole("Clerk", RoleTypes.Security, new SecurityRoleClaim(ClaimGroups.Modules.ToString(), "3"));

            // The trailing space in the new name is dropped before upper-casing, giving "SENIOR
            // CLERK". The earlier Modules value "3" is gone. The rights become "1;2" and "7" from
            // the two text arguments plus two "4;-1" entries, four claims in all.
            var res = await svc.UpdateRoleAsync(role.Id, "Senior clerk ", "1;2", "7", ["Admin", "[ALL MODULES]"], ["Delete", "[ALL ACTIONS]"]);

            Assert.True(res.Succeeded);
            var updated = LoadRole(role.Id);
            Assert.Equal("SENIOR CLERK", updated.NormalizedName);
            Assert.Equal(["1;2", "4;-1", "4;-1", "7"], updated.Claims.Select(p => p.ClaimValue).Order());
            // An unknown module name fails the whole update: the name and the four claims stay as
            // they were.
            Assert.False((await svc.UpdateRoleAsync(role.Id, "Clerk", "", "", ["NoSuchModule"], [])).Succeeded);
            Assert.Equal(("SENIOR CLERK", 4), (LoadRole(role.Id).NormalizedName, LoadRole(role.Id).Claims.Count));

            Assert.True((await svc.DeleteRoleAsync(role.Id)).Succeeded);
            Assert.Null(LoadRole(role.Id));
            using var context = db.Factory.CreateDbContext();
            // Deleting the role also removed its claim rows.
            Assert.Empty(context.SecurityRoleClaims.Where(p => p.Role.Id == role.Id));
        }

        [Fact]
        public async Task UserAndGroupRolesAreReplacedAndARoleStillHeldIsNotDeleted()
        {
            var role = await CreateRole("Operator", RoleTypes.Security);
            var department = await CreateRole("Sales", RoleTypes.department);
            var user = new SecurityUser { UserName = "piet", Email = "piet@example.org", UserExtId = "piet" };
            var group = new SecurityGroup { Name = "Operators", GroupExtId = "operators" };
            Assert.True((await svc.AddUserAsync(user)).Succeeded);
            Assert.True((await svc.AddGroupAsync(group)).Succeeded);

            // The bool is the user's lock flag; true locks the user in the sign-in tests. The
            // lists name roles and departments. The user now holds Operator and Sales, and the
            // group holds Operator.
            Assert.True((await svc.UpdateUserAsync(user.Id, false, ["Operator"], ["Sales"])).Succeeded);
            Assert.True((await svc.UpdateGroupAsync(group.Id, true, ["Operator"], [])).Succeeded);
            Assert.Equal(2, LoadRole(role.Id).UserRoles.Count + LoadRole(role.Id).GroupRoles.Count);
            Assert.Single(LoadRole(department.Id).UserRoles);

            // Empty lists take all roles and departments away from the user.
            Assert.True((await svc.UpdateUserAsync(user.Id, false, [], [])).Succeeded);
            Assert.Empty(LoadRole(department.Id).UserRoles);
            // Operator is still held through the group, so deletion is refused with at least one
            // error.
            var refused = await svc.DeleteRoleAsync(role.Id);
            Assert.False(refused.Succeeded);
            Assert.NotEmpty(refused.Errors);

            Assert.True((await svc.UpdateGroupAsync(group.Id, false, [], [])).Succeeded);
            // With no holder left, the role can be deleted.
            Assert.True((await svc.DeleteRoleAsync(role.Id)).Succeeded);
            Assert.Null(LoadRole(role.Id));
        }

        [Fact]
        public async Task SignInRegistersAFirstTimeUserAndGivesAKnownUserItsRoleClaimsUnlessLocked()
        {
            // Windows sign-in takes the external id from PrimarySid and the user name from Name.
            Global.SetAuthenticationType(AuthenticationTypes.Windows);
            var config = new ConfigurationBuilder().Build();
            var cp = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.PrimarySid, "S-1-5-21-7"), new Claim(ClaimTypes.Name, @"CORP\jan")], "Negotiate"));
            await CreateRole("Reviewer", RoleTypes.Security, new SecurityRoleClaim("Modules", "15"), new SecurityRoleClaim("OtherActions", "4;6"));

            // The first sign-in registers the user but gives no claims, since it holds no role
            // yet. The second sign-in must not add another user, which is checked below.
            Assert.Empty(await svc.InitializeUserLogin(config, cp));
            var user = (await svc.GetAllUsersAsync(false)).Single(p => p.UserExtId == "S-1-5-21-7");
            Assert.Equal(@"CORP\jan", user.UserName);
            Assert.Empty(await svc.InitializeUserLogin(config, cp));

            await svc.UpdateUserAsync(user.Id, false, ["Reviewer"], []);
            var claims = await svc.InitializeUserLogin(config, cp);
            // The role's claims come back under their own type and value.
            Assert.Equal(["Modules=15", "OtherActions=4;6"], claims.Select(p => $"{p.Type}={p.Value}").Order());
            Assert.Single(await svc.GetAllUsersAsync(false), p => p.UserExtId == "S-1-5-21-7");

            await svc.UpdateUserAsync(user.Id, true, ["Reviewer"], []);
            // A locked user gets no claims even though it still holds the role.
            Assert.Empty(await svc.InitializeUserLogin(config, cp));
        }

        [Fact]
        public async Task OpenIdConnectSignInLoadsRightsUnderEveryClaimNameAndNoneForNewOrLockedUsers()
        {
            Global.SetAuthenticationType(AuthenticationTypes.OAUTH2);
            const string tenant = "fa0c98a7-5b0a-4e96-af6b-6180d741025f";
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["AzureAD:AllowedTenants"] = tenant }).Build();
            // svc has no allowed tenants, so these sign-ins go through this service.
            var signIn = new SecurityService(db.Factory, NullLogger<SecurityService>.Instance, config);
            // The tid defaults to the allowed tenant; the last assertion passes another one.
            ClaimsPrincipal Anna(string tid = tenant) => new(new ClaimsIdentity([new Claim("oid", "oid-anna"), new Claim("tid", tid), new Claim("preferred_username", "anna"), new Claim("email", "anna@cytenix.test")], "oidc"));

            var first = await signIn.LoadClaims(Anna());
            // A first sign-in creates the user from preferred_username and email, with no rights.
            Assert.Equal(("anna", "anna@cytenix.test"), (first.User.UserName, first.User.Email));
            Assert.Empty(first.Claims);
            Assert.False(first.HasGlobalAdmin());

            // Created under Modules/OtherActions, updated under Module/Profile/Screen/General and
            // LimitAccountStatic/LimitWorkflows: all of them count at sign-in.
            var role = await CreateRole("Chief", RoleTypes.Security, new SecurityRoleClaim(ClaimGroups.Modules.ToString(), "3"));
            await CreateRole("Clerks", RoleTypes.Security, new SecurityRoleClaim(ClaimGroups.OtherActions.ToString(), "4"));
            var department = await CreateRole("North", RoleTypes.department);
            await svc.UpdateRoleAsync(role.Id, "Chief", "2", "7", ["[ALL MODULES]"], ["[ALL ACTIONS]"]);
            await svc.UpdateDepartmentAsync(department.Id, "North", "3;4", "5");
            await svc.UpdateUserAsync(first.User.Id, false, ["Chief", "Clerks"], ["North"]);

            var rights = await signIn.LoadClaims(Anna());
            // Chief's "[ALL MODULES]" becomes Modules=-1, and its "[ALL ACTIONS]" joins Clerks'
            // "4" as OtherActions=-1;4. Chief's "2" and "7" appear as Profiles and Workflows, and
            // the department's "3;4" and "5" as project_id and account_id. Ordinal order sorts
            // upper case first, so account_id follows Workflows.
            Assert.Equal(["Modules=-1", "OtherActions=-1;4", "Profiles=2", "Workflows=7", "account_id=5", "project_id=3;4"],
                rights.Claims.Select(p => $"{p.Type}={p.Value}").Order(StringComparer.Ordinal));
            Assert.True(rights.HasGlobalAdmin());
            Assert.True(rights.HasModuleView(Modules.Admin) && rights.HasProject(4) && rights.HasAccount(5) && rights.HasWorkflow(7));
            // Project and account rights are exact lists: 5 is not a project here and 3 is not an
            // account.
            Assert.False(rights.HasProject(5) || rights.HasAccount(3));

            await svc.UpdateUserAsync(first.User.Id, true, ["Chief"], ["North"]);
            var locked = await signIn.LoadClaims(Anna());
            Assert.True(locked.User.IsLocked);
            Assert.Empty(locked.Claims);
            Assert.False(locked.HasGlobalAdmin());
            // ThrowsAsync requires exactly Exception, so a derived type would fail the test. The
            // cause is a tid outside AllowedTenants.
            await Assert.ThrowsAsync<Exception>(() => signIn.LoadClaims(Anna(Guid.NewGuid().ToString())));
        }
    }
}
