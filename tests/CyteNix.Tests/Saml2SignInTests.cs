/*
 * Starts the web application in-process through WebApplicationFactory in SAML2 mode, against an
 * identity provider described by a metadata file that the constructor writes to a temp path. The
 * tests check that the metadata endpoint exists only under SAML2. They also run a full sign-in,
 * where a response signed with the published key is accepted and one signed with any other key is
 * refused, and they check the error raised for a missing configured claim. Each instance makes its
 * own signing key and deletes the metadata file in Dispose.
 */
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using CECommon;
using CyteNix.Services;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.IdentityModel.Tokens.Saml2;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// The real Startup in-process in SAML2 mode, with the settings of src/appsettings.json and the
    /// metadata of an identity provider whose signing certificate the test makes.
    /// </summary>
    public sealed class Saml2SignInTests : IClassFixture<DatabaseFixture>, IDisposable
    {
        /// <summary>
        /// The sign-in test expects the seed script to create a user with this oid whose rights
        /// include the admin users page.
        /// </summary>
        private const string AdminOid = "a4c86361-4fa9-405e-9013-738ac47a6348";
        private readonly DatabaseFixture db;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own key. Responses signed
        /// with it match the metadata, and responses signed with any other key do not.
        /// </summary>
        private readonly X509Certificate2 idpKey = MakeCertificate();
        private readonly string metadataFile = Path.GetTempFileName();

        public Saml2SignInTests(DatabaseFixture db)
        {
            this.db = db;
            EntityDescriptor entity = new(IdpConfig(idpKey))
            {
                IdPSsoDescriptor = new IdPSsoDescriptor
                {
                    SigningCertificates = [idpKey],
                    SingleSignOnServices = [new SingleSignOnService { Binding = ProtocolBindings.HttpRedirect, Location = new Uri("https://idp.test/sso") }],
                },
            };
            File.WriteAllText(metadataFile, new Saml2Metadata(entity).CreateMetadata().ToXml());
        }

        public void Dispose() => File.Delete(metadataFile);

        /// <summary>
        /// The self-signed certificate is valid from one day before now to one day after.
        /// </summary>
        private static X509Certificate2 MakeCertificate() =>
            new CertificateRequest("CN=idp.test", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));

        /// <summary>
        /// Metadata and responses share this issuer and key, which ties a signed response to the
        /// published metadata.
        /// </summary>
        private static Saml2Configuration IdpConfig(X509Certificate2 key) => new() { Issuer = "https://idp.test", SigningCertificate = key };

        /// <summary>
        /// The overrides switch the authentication type, point SAML2 at the temp metadata file and
        /// send the first connection string to the fixture database. All other settings stay as the
        /// application configures them.
        /// </summary>
        private WebApplicationFactory<Program> Portal(string authenticationType) =>
            new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Authentication:AuthenticationType"] = authenticationType,
                ["Authentication:Saml2:IdPMetadata"] = metadataFile,
                ["ConnectionStrings:0:connectionString"] = db.ConnectionString,
            })));

        private static FormUrlEncodedContent SignedResponse(X509Certificate2 key, string oid)
        {
            Saml2AuthnResponse response = new(IdpConfig(key))
            {
                Status = Saml2StatusCodes.Success,
                Destination = new Uri("https://localhost/Auth/AssertionConsumerService"),
                NameId = new Saml2NameIdentifier(oid),
                ClaimsIdentity = new ClaimsIdentity([new Claim("oid", oid), new Claim("preferred_username", "admin"), new Claim("email", "admin@cytenix.test")]),
            };
            response.CreateSecurityToken("cytenix-portal");
            // The post binding yields an HTML form. The regex takes the value of its SAMLResponse
            // input so the test can post it as form data.
            string posted = new Saml2PostBinding().Bind(response).PostContent;
            return new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["SAMLResponse"] = Regex.Match(posted, "name=\"SAMLResponse\" value=\"([^\"]+)\"").Groups[1].Value,
                ["RelayState"] = "ReturnUrl=%2Fadminworkflows",
            });
        }

        [Fact]
        public async Task MetadataNamesTheAssertionConsumerServiceUnderSaml2Only()
        {
            using (var saml = Portal("SAML2"))
            {
                string xml = await saml.CreateClient().GetStringAsync("/Metadata");
                // Under SAML2 the metadata lists the assertion consumer service on the test host;
                // under OAUTH2 the same route answers 400.
                Assert.Contains("Location=\"http://localhost/Auth/AssertionConsumerService\"", xml);
            }
            using var oauth = Portal("OAUTH2");
            Assert.Equal(HttpStatusCode.BadRequest, (await oauth.CreateClient().GetAsync("/Metadata")).StatusCode);
        }

        [Fact]
        public async Task SignedResponseSignsAKnownUserInWithTheirRightsAndAnotherKeyIsRefused()
        {
            using (var context = db.Factory.CreateDbContext())
            {
                // The seed script is found by climbing five folders up from the test output
                // directory.
                context.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/SignIn/seed.sql")));
            }
            using var portal = Portal("SAML2");
            // Redirects are not followed, so each Location header can be checked, and the https
            // base address matches the response's Destination.
            var client = portal.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri("https://localhost") });

            // An anonymous request is sent to /Auth/Login, which in turn redirects to the identity
            // provider's SSO endpoint with a SAMLRequest query.
            var login = await client.GetAsync("/adminworkflows");
            Assert.Equal("/Auth/Login", login.Headers.Location.AbsolutePath);
            Assert.StartsWith("https://idp.test/sso?SAMLRequest=", (await client.GetAsync(login.Headers.Location)).Headers.Location.AbsoluteUri);

            // A response signed by a fresh key not in the metadata fails with 500, and the next
            // request is still redirected, so no sign-in happened.
            var refused = await client.PostAsync("/Auth/AssertionConsumerService", SignedResponse(MakeCertificate(), AdminOid));
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/adminworkflows")).StatusCode);

            // With the published key the user is redirected to the RelayState path. The page then
            // shows both the admin users link and the logout link.
            var accepted = await client.PostAsync("/Auth/AssertionConsumerService", SignedResponse(idpKey, AdminOid));
            Assert.Equal("/adminworkflows", accepted.Headers.Location.OriginalString);
            string page = await client.GetStringAsync("/adminworkflows");
            Assert.Contains("href=\"/adminusers\"", page);
            Assert.Contains("href=\"Auth/Logout\"", page);
        }

        [Fact]
        public async Task SamlSignInReportsAMissingConfiguredClaimByName()
        {
            // InitializeUserLogin is expected to use the Saml2 claim names from config while this
            // authentication type is set.
            Global.SetAuthenticationType(AuthenticationTypes.SAML2);
            var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Saml2:UserIdentifierClaim"] = "oid",
                ["Saml2:UserNameClaim"] = "preferred_username",
                ["Saml2:UserEmailClaim"] = "mail",
            }).Build();
            // The principal carries "email", but config asks for "mail", so the error must name
            // the missing claim.
            var cp = new ClaimsPrincipal(new ClaimsIdentity([new Claim("oid", "x"), new Claim("preferred_username", "kees"), new Claim("email", "kees@example.org")], "saml"));
            var ex = await Assert.ThrowsAsync<Exception>(() => new SecurityService(db.Factory, NullLogger<SecurityService>.Instance, config).InitializeUserLogin(config, cp));
            Assert.StartsWith("Expected claim 'mail' not found", ex.Message);
        }
    }
}
