// Stand-in for Microsoft.Identity.Web.UI (not served here): AddMicrosoftIdentityUI and the MicrosoftIdentity/Account/SignOut endpoint, written from their callers in src/.
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Web.UI.Areas.MicrosoftIdentity.Controllers;

namespace Microsoft.Identity.Web.UI
{
    public static class MicrosoftIdentityWebUiMvcBuilderExtensions
    {
        public static IMvcBuilder AddMicrosoftIdentityUI(this IMvcBuilder builder)
        {
            // Adds the assembly holding AccountController as an application part, once.
            return builder.ConfigureApplicationPartManager(manager =>
            {
                if (!manager.ApplicationParts.OfType<AssemblyPart>().Any(part => part.Assembly == typeof(AccountController).Assembly))
                {
                    manager.ApplicationParts.Add(new AssemblyPart(typeof(AccountController).Assembly));
                }
            });
        }
    }
}

namespace Microsoft.Identity.Web.UI.Areas.MicrosoftIdentity.Controllers
{
    [AllowAnonymous]
    [Area("MicrosoftIdentity")]
    [Route("[area]/[controller]/[action]")]
    public class AccountController : Controller
    {
        // Signs out of the cookie and OpenID Connect schemes; the identity provider then sends the browser back to the portal's root.
        [HttpGet("{scheme?}")]
        public IActionResult SignOut([FromRoute] string scheme)
        {
            return SignOut(new AuthenticationProperties { RedirectUri = Url.Content("~/") },
                CookieAuthenticationDefaults.AuthenticationScheme, scheme ?? OpenIdConnectDefaults.AuthenticationScheme);
        }
    }
}
