/*
 * Adds extra claims to an authenticated user by asking a scoped SecurityService for them and
 * appending them to the principal's identity. Failures are logged and rethrown, so the claims step
 * either completes or aborts the authentication.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Services;
using Serilog;
using System.Security.Claims;

namespace CyteNix.Data.Requirements
{
    public class ClaimsTransformer : IClaimsTransformation
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IConfiguration configuration;

        public ClaimsTransformer(IHttpContextAccessor httpContextAccessor, IConfiguration iConfig)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.configuration = iConfig;
        }
        /// <summary>
        /// Casts the identity to ClaimsIdentity, so an identity of another type throws here and
        /// ends in the catch below. The returned claims are appended to that identity in place, and
        /// the same principal object is returned rather than a copy.
        /// </summary>
        public async Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
        {
            try
            {
                var ci = (ClaimsIdentity)principal.Identity;
                {
                    
                    var scopeFactory = httpContextAccessor.HttpContext.RequestServices.GetRequiredService<IServiceScopeFactory>();
                    
                    var conn = httpContextAccessor.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpConnectionFeature>();
                    var ipAddress = conn?.LocalIpAddress;
                    // A fresh scope gives SecurityService its own scoped dependencies, and the
                    // using block disposes them once the claims have been added.
                    using (var scope = scopeFactory.CreateScope())
                    {
                        var service = scope.ServiceProvider.GetService<SecurityService>();
                        var claims = await service.InitializeUserLogin(configuration, principal);
                        foreach (var claim in claims)
                        {
                            ci.AddClaim(claim);
                        }
                    }
                }
                return principal;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error on user login");
                // Rethrowing after logging keeps the caller from going on with a principal that
                // lacks the added claims.
                throw;
            }
        }
    }
}
