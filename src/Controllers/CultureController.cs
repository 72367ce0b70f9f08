using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;

namespace CyteNix.Controllers
{
    /// <summary>
    /// The language buttons of the navigation bar land here with a full page load.
    /// </summary>
    [Route("[controller]/[action]")]
    public class CultureController : Controller
    {
        /// <summary>
        /// Stores the culture in the cookie that CookieRequestCultureProvider reads, then goes back
        /// to the page; a redirect address outside this site goes to the start page instead.
        /// </summary>
        public IActionResult SetCulture(string culture, string redirectUri)
        {
            if (!string.IsNullOrWhiteSpace(culture))
            {
                Response.Cookies.Append(CookieRequestCultureProvider.DefaultCookieName,
                    CookieRequestCultureProvider.MakeCookieValue(new RequestCulture(culture, culture)),
                    new Microsoft.AspNetCore.Http.CookieOptions { Expires = DateTimeOffset.UtcNow.AddYears(1) });
            }
            return LocalRedirect(Url.IsLocalUrl(redirectUri) ? redirectUri : "/");
        }
    }
}
