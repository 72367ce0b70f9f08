using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;

namespace CyteNix.Data.AuthenticationProviders
{
    /// <summary>
    /// Lets a GraphServiceClient be built where the sign-in gives no Graph token (Windows, SAML2, OAUTH2):
    /// requests go out without authorization.
    /// </summary>
    public class DummyAuthenticationProvider : IAuthenticationProvider
    {
        public Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            return Task.CompletedTask;
        }
    }
}
