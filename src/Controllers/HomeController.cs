using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace CyteNix.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// The page UseExceptionHandler shows after an unhandled error; open to everyone, since the
        /// error may have come before sign-in.
        /// </summary>
        [AllowAnonymous]
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        [Route("Home/Error")]
        public IActionResult Error()
        {
            return Content($"An error occurred while processing your request. Request id: {HttpContext.TraceIdentifier}");
        }
    }
}
