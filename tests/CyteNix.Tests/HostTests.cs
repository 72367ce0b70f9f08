using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// The real Program and Startup in-process against the test's database. The sign-in server is a
    /// host, so the request's user comes from a test scheme carrying the claims the sign-in adds.
    /// </summary>
    public class HostTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public HostTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public async Task HostPageIsServedToASignedInUserAndSignInIsAskedOtherwise()
        {
            using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
                .UseSetting("ConnectionStrings:0:connectionString", db.ConnectionString)
                .ConfigureTestServices(services => services
                    .PostConfigure<Microsoft.AspNetCore.Authentication.AuthenticationOptions>(o => o.DefaultAuthenticateScheme = "Test")
                    .AddAuthentication().AddScheme<AuthenticationSchemeOptions, TestUser>("Test", null)));

            var anonymous = await factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false }).GetAsync("/");
            Assert.Equal(System.Net.HttpStatusCode.Redirect, anonymous.StatusCode);
            Assert.StartsWith("https://localhost:5101/authorize", anonymous.Headers.Location.ToString());

            var client = factory.CreateClient();
            client.DefaultRequestHeaders.Add("X-Test-User", "admin");
            string page = await client.GetStringAsync("/");
            Assert.Contains("_framework/blazor.server.js", page);
            Assert.Contains("navbar", page);
        }

        /// <summary>
        /// Signs in the user named by the X-Test-User header, as the cookie of a real sign-in would.
        /// </summary>
        private sealed class TestUser(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
            : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
        {
            protected override Task<AuthenticateResult> HandleAuthenticateAsync()
            {
                string name = Request.Headers["X-Test-User"];
                if (string.IsNullOrEmpty(name))
                {
                    return Task.FromResult(AuthenticateResult.NoResult());
                }
                var identity = new ClaimsIdentity([new Claim(ClaimTypes.Name, name), new Claim("Modules", "-1"), new Claim("IsGlobalAdmin", "1")], "Test");
                return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), "Test")));
            }
        }
    }
}
