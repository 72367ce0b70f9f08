// Stand-in for ITfoxtec.Identity.Saml2.MvcCore (not served here): AddSaml2, UseSaml2, MapToPhysicalFilePath, ToActionResult, ToGenericHttpRequest and the session helpers, written from their callers in src/ on top of the served ITfoxtec.Identity.Saml2.
using System.Security.Claims;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace ITfoxtec.Identity.Saml2.MvcCore
{
    public static class MapFileExtensions
    {
        // A relative path is taken from the content root.
        public static string MapToPhysicalFilePath(this IWebHostEnvironment environment, string path)
        {
            return Path.Combine(environment.ContentRootPath, path);
        }
    }

    public static class Saml2MetadataExtensions
    {
        public static ContentResult ToActionResult(this Saml2Metadata metadata)
        {
            return new ContentResult { ContentType = "text/xml", Content = metadata.ToXml() };
        }
    }

    public static class Saml2BindingActionResultExtensions
    {
        public static IActionResult ToActionResult(this Saml2RedirectBinding binding)
        {
            return new RedirectResult(binding.RedirectLocation.OriginalString);
        }

        // The post binding's page posts its form to the other party when loaded.
        public static IActionResult ToActionResult(this Saml2PostBinding binding)
        {
            return new ContentResult { ContentType = "text/html", Content = binding.PostContent };
        }
    }

    public static class HttpRequestExtensions
    {
        // The request as the bindings of ITfoxtec.Identity.Saml2 read it.
        public static Http.HttpRequest ToGenericHttpRequest(this HttpRequest request)
        {
            return new Http.HttpRequest
            {
                Method = request.Method,
                QueryString = request.QueryString.Value,
                Query = ToNameValues(request.Query),
                Form = request.HasFormContentType ? ToNameValues(request.Form) : null,
            };
        }

        private static System.Collections.Specialized.NameValueCollection ToNameValues(IEnumerable<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> values)
        {
            System.Collections.Specialized.NameValueCollection result = new();
            foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> pair in values)
            {
                result.Add(pair.Key, pair.Value);
            }
            return result;
        }
    }

    public static class Saml2SessionExtensions
    {
        // Signs the response's identity in under the SAML2 cookie scheme.
        public static async Task<ClaimsPrincipal> CreateSession(this Saml2AuthnResponse response, HttpContext context)
        {
            ClaimsPrincipal principal = new(response.ClaimsIdentity);
            await context.SignInAsync(Saml2Constants.AuthenticationScheme, principal);
            return principal;
        }

        public static async Task<Saml2LogoutRequest> DeleteSession(this Saml2LogoutRequest request, HttpContext context)
        {
            await context.SignOutAsync(Saml2Constants.AuthenticationScheme);
            return request;
        }
    }
}

namespace ITfoxtec.Identity.Saml2.MvcCore.Configuration
{
    public static class Saml2ServiceCollectionExtensions
    {
        // The SAML2 session is a cookie under the "saml2" scheme; a user without one is sent to loginPath.
        public static IServiceCollection AddSaml2(this IServiceCollection services, string loginPath = "/Auth/Login", bool slidingExpiration = false)
        {
            services.AddAuthentication(Saml2Constants.AuthenticationScheme)
                .AddCookie(Saml2Constants.AuthenticationScheme, options =>
                {
                    options.LoginPath = new PathString(loginPath);
                    options.SlidingExpiration = slidingExpiration;
                });
            return services;
        }
    }

    public static class Saml2ApplicationBuilderExtensions
    {
        // Reads the SAML2 session cookie into the request's user.
        public static IApplicationBuilder UseSaml2(this IApplicationBuilder app)
        {
            return app.UseAuthentication();
        }
    }
}
