using Microsoft.Extensions.Configuration;

namespace CyteNix.Services;

/// <summary>
/// Validates and resolves the DossierManager return/launch URL so login redirects are restricted
/// to configured trusted hosts (open-redirect prevention).
/// </summary>
public static class SafeRedirect
{
    /// <summary>
    /// Determines whether a redirect target is safe to send the browser to. Allows root-relative
    /// application paths and absolute URLs whose host exactly matches an entry in the trusted
    /// host list. Protocol-relative URLs (<c>//host</c>/<c>\\host</c>) and external absolute
    /// URLs are rejected.
    /// </summary>
    public static bool IsAllowed(string? url, IEnumerable<string> allowedHosts)
    {
        // Null, empty and whitespace-only targets are never allowed, so callers fall back to the
        // configured portal URL.
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        var trimmed = url.Trim();

        // Reject control characters (incl. CR/LF) to prevent header injection / response splitting.
        if (trimmed.Any(char.IsControl))
        {
            return false;
        }
        if (trimmed.StartsWith('/'))
        {
            // Root-relative app path. Reject protocol-relative / backslash-trick forms,
            // which browsers treat as external hosts.
            return !trimmed.StartsWith("//")
                && !trimmed.StartsWith("/\\")
                && !trimmed.StartsWith("/%2f", StringComparison.OrdinalIgnoreCase)
                && !trimmed.StartsWith("/%5c", StringComparison.OrdinalIgnoreCase);
        }
        // Only absolute http and https URLs reach the host check; other schemes and relative paths
        // without a leading slash fall through to false.
        if (Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
        {
            // Host comparison is exact and case-insensitive, so a subdomain of a trusted host does
            // not match.
            return allowedHosts != null
                && allowedHosts.Any(h => !string.IsNullOrWhiteSpace(h)
                    && string.Equals(h, uri.Host, StringComparison.OrdinalIgnoreCase));
        }
        return false;
    }

    /// <summary>
    /// Builds the set of trusted return-URL hosts: the configured
    /// <c>DossierManager:PortalUrl</c> host plus any explicitly listed
    /// <c>DossierManager:AllowedReturnUrlHosts</c>.
    /// </summary>
    public static IReadOnlyList<string> GetDossierManagerAllowedHosts(IConfiguration configuration)
    {
        var hosts = new List<string>();

        // A missing or unparsable PortalUrl adds no host; the list can then hold only the extra
        // hosts, or be empty, in which case every absolute URL is rejected.
        var portalUrl = configuration.GetValue<string>("DossierManager:PortalUrl");
        if (!string.IsNullOrWhiteSpace(portalUrl) && Uri.TryCreate(portalUrl, UriKind.Absolute, out var portalUri))
        {
            hosts.Add(portalUri.Host);
        }

        var extraHosts = configuration.GetSection("DossierManager:AllowedReturnUrlHosts").Get<string[]>();
        if (extraHosts != null)
        {
            foreach (var h in extraHosts.Where(h => !string.IsNullOrWhiteSpace(h)))
            {
                // Entries are trimmed so that padding in configuration still matches uri.Host
                // exactly.
                hosts.Add(h.Trim());
            }
        }

        return hosts;
    }

    /// <summary>
    /// Returns the caller-supplied return URL if it resolves to a trusted host; otherwise falls
    /// back to the configured DossierManager portal URL.
    /// </summary>
    public static string? ResolveDossierManagerReturnUrl(string? returnUrl, IConfiguration configuration)
    {
        var allowedHosts = GetDossierManagerAllowedHosts(configuration);

        if (IsAllowed(returnUrl, allowedHosts))
        {
            return returnUrl;
        }

        // This fallback is null when PortalUrl is not configured, so callers must handle a null
        // result.
        return configuration.GetValue<string>("DossierManager:PortalUrl");
    }
}
