using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Mvc;

namespace CyteNix.Controllers
{
    /// <summary>
    /// The sign-out link of the navigation bar under the OpenID Connect sign-in.
    /// </summary>
    [Route("Auth")]
    public class AuthController : Controller
    {
        /// <summary>
        /// Ends the portal's cookie and the session at the sign-in server, which sends the browser
        /// back to the start page.
        /// </summary>
        [HttpGet("Logout")]
        public IActionResult Logout()
        {
            return SignOut(new AuthenticationProperties { RedirectUri = "/" }, CookieAuthenticationDefaults.AuthenticationScheme, OpenIdConnectDefaults.AuthenticationScheme);
        }
    }
}
