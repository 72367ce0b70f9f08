// Stand-in for Microsoft.Identity.Web.MicrosoftGraph (not served here): AddMicrosoftGraph, written from its callers in src/.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Microsoft.Identity.Web
{
    public static class MicrosoftGraphExtensions
    {
        // Reads BaseUrl and Scopes (space-separated) from the section; a scoped GraphServiceClient gets
        // the signed-in user's token for those scopes from Microsoft.Identity.Web's ITokenAcquisition.
        public static MicrosoftIdentityAppCallsWebApiAuthenticationBuilder AddMicrosoftGraph(this MicrosoftIdentityAppCallsWebApiAuthenticationBuilder builder, IConfigurationSection configurationSection)
        {
            string baseUrl = configurationSection["BaseUrl"] ?? "https://graph.microsoft.com/v1.0";
            string[] scopes = (configurationSection["Scopes"] ?? "User.Read").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            builder.Services.AddScoped(provider => new GraphServiceClient(
                new BaseBearerTokenAuthenticationProvider(new UserTokenProvider(provider.GetRequiredService<ITokenAcquisition>(), scopes)), baseUrl));
            return builder;
        }

        private sealed class UserTokenProvider : IAccessTokenProvider
        {
            private readonly ITokenAcquisition tokenAcquisition;
            private readonly string[] scopes;

            public UserTokenProvider(ITokenAcquisition tokenAcquisition, string[] scopes)
            {
                this.tokenAcquisition = tokenAcquisition;
                this.scopes = scopes;
            }

            public AllowedHostsValidator AllowedHostsValidator { get; } = new();

            /// <summary>
            /// Every request gets a user token for the configured scopes; Microsoft.Identity.Web's
            /// own client also lets one request ask for other scopes or for an app-only token.
            /// </summary>
            public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
            {
                return tokenAcquisition.GetAccessTokenForUserAsync(scopes);
            }
        }
    }
}
