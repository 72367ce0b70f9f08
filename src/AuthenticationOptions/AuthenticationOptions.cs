using CECommon;

namespace CyteNix.AuthenticationOptions
{
    /// <summary>
    /// The "Authentication" settings section: which sign-in the portal uses and that sign-in's
    /// settings.
    /// </summary>
    public class AuthenticationOptions
    {
        public AuthenticationTypes AuthenticationType { get; set; }
        public WindowsOptions Windows { get; set; }
        public Saml2Options Saml2 { get; set; }
        public OAuthProvider OAuthProvider { get; set; }
    }

    public class WindowsOptions
    {
        public bool Enable { get; set; }
    }

    public class Saml2Options
    {
        /// <summary>
        /// A URL (any text holding "http") or a file path of the identity provider's metadata.
        /// </summary>
        public string IdPMetadata { get; set; }
        public string SigningCertificateFile { get; set; }
        public string SigningCertificatePassword { get; set; }
    }

    /// <summary>
    /// The OpenID Connect provider of the OAUTH2 sign-in.
    /// </summary>
    public class OAuthProvider
    {
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string CallbackPath { get; set; }
        public List<string> Scopes { get; set; } = new List<string>();
        public List<string> ValidIssuers { get; set; } = new List<string>();
    }
}
