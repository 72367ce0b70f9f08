// Stand-in for ITfoxtec.Identity.Saml2.MvcCore (not served here): AddSaml2, UseSaml2, MapToPhysicalFilePath and ToActionResult, written from their callers in src/ on top of the served ITfoxtec.Identity.Saml2.
using ITfoxtec.Identity.Saml2.Schemas;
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
