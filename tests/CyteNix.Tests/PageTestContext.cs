using System.Security.Claims;
using Bunit;
using CECommon;
using CECommon.Structures;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.JSInterop;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

// Tests share the static sign-in type (Global.AuthenticationType) that Startup and SecurityService set.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyteNix.Tests
{
    /// <summary>
    /// A bunit context holding the services Startup.ConfigureServices registers, with the settings
    /// of src/appsettings.json pointed at the test's database, and a signed-in user made in that
    /// database with the rights given (ClaimGroups name, value) as the sign-in would see them.
    /// </summary>
    public sealed class PageTestContext : BunitContext
    {
        public const string TenantId = "fa0c98a7-5b0a-4e96-af6b-6180d741025f";

        public PageTestContext(DatabaseFixture db, Dictionary<string, string> settings = null)
        {
            string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));
            var values = new Dictionary<string, string>
            {
                ["ConnectionStrings:0:connectionString"] = db.ConnectionString,
                ["AzureAD:AllowedTenants"] = TenantId,
            };
            foreach (var pair in settings ?? [])
            {
                values[pair.Key] = pair.Value;
            }
            Configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(root, "appsettings.json")).AddInMemoryCollection(values).Build();
            Db = db;
            var env = new TestEnvironment(root);
            Services.AddSingleton(Configuration);
            Services.AddSingleton<IWebHostEnvironment>(env);
            new Startup(env, Configuration).ConfigureServices(Services);
            // AddServerSideBlazor's circuit navigation and JS runtime give way to bunit's own.
            Services.AddSingleton<NavigationManager>(sp => sp.GetRequiredService<BunitNavigationManager>());
            Services.AddSingleton<IJSRuntime>(JSInterop.JSRuntime);
            JSInterop.Mode = JSRuntimeMode.Loose;
            // The pages' texts in English whatever the machine's culture, unless the test chose one.
            if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "nl")
            {
                System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en");
            }
        }

        public IConfiguration Configuration { get; }

        public DatabaseFixture Db { get; }

        /// <summary>
        /// Makes a user with one role holding the rights given, and signs it in.
        /// </summary>
        public SecurityUser SignIn(string userName, params (ClaimGroups Group, string Value)[] rights)
        {
            var user = new SecurityUser { UserName = userName, Email = userName + "@example.org", UserExtId = Guid.NewGuid().ToString(), TenantId = Guid.Parse(TenantId) };
            var role = new SecurityRole { Name = userName + " rights", NormalizedName = userName.ToUpper() + " RIGHTS", RoleType = RoleTypes.Security };
            foreach (var right in rights)
            {
                role.Claims.Add(new SecurityRoleClaim(right.Group.ToString(), right.Value));
            }
            using (var context = Db.Factory.CreateDbContext())
            {
                context.SecurityUsers.Add(user);
                context.SecurityRoles.Add(role);
                context.SaveChanges();
                user.UserRoles.Add(new SecurityUserRole { UserId = user.Id, RoleId = role.Id });
                context.SaveChanges();
            }
            var auth = AddAuthorization();
            auth.SetAuthorized(userName);
            // The policies run through the real handlers that Startup registers, on the claims
            // the sign-in adds (SecurityService.LoadClaims, as Startup's OnTokenValidated does).
            Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
            Services.AddSingleton<IAuthorizationPolicyProvider, DefaultAuthorizationPolicyProvider>();
            var signIn = new List<Claim> { new("oid", user.UserExtId), new("tid", TenantId), new("preferred_username", userName) };
            var group = Services.GetRequiredService<Services.SecurityService>().LoadClaims(new ClaimsPrincipal(new ClaimsIdentity(signIn, "test"))).GetAwaiter().GetResult();
            signIn.AddRange(group.Claims);
            if (group.HasGlobalAdmin())
            {
                signIn.Add(new Claim("IsGlobalAdmin", "1"));
            }
            auth.SetClaims(signIn.ToArray());
            return user;
        }

        private sealed class TestEnvironment(string root) : IWebHostEnvironment
        {
            public string WebRootPath { get; set; } = Path.Combine(root, "wwwroot");
            public IFileProvider WebRootFileProvider { get; set; } = new NullFileProvider();
            public string ApplicationName { get; set; } = "CyteNix";
            public IFileProvider ContentRootFileProvider { get; set; } = new NullFileProvider();
            public string ContentRootPath { get; set; } = root;
            public string EnvironmentName { get; set; } = "Development";
        }
    }
}
