using CECommon;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.MvcCore;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Security.Authentication;

namespace CyteNix.Controllers
{
    /// <summary>
    /// The sign-out link of the navigation bar under the OpenID Connect sign-in, and the service
    /// provider's endpoints of the SAML2 sign-in (the addresses that /Metadata publishes).
    /// </summary>
    [Route("Auth")]
    public class AuthController : Controller
    {
        private const string ReturnUrl = "ReturnUrl";

        private readonly Saml2Configuration config;

        public AuthController(IOptions<Saml2Configuration> configAccessor)
        {
            config = configAccessor.Value;
        }

        /// <summary>
        /// AddSaml2's login path: sends the browser to the identity provider with an authn request,
        /// keeping the page asked for in the relay state.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("Login")]
        public IActionResult Login(string returnUrl = null)
        {
            Saml2RedirectBinding binding = new();
            binding.SetRelayStateQuery(new Dictionary<string, string> { { ReturnUrl, returnUrl ?? Url.Content("~/") } });
            return binding.Bind(new Saml2AuthnRequest(config)).ToActionResult();
        }

        /// <summary>
        /// Reads the identity provider's signed response (a bad signature, issuer or audience
        /// throws) and turns it into the cookie session.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("AssertionConsumerService")]
        public async Task<IActionResult> AssertionConsumerService()
        {
            Saml2PostBinding binding = new();
            Saml2AuthnResponse response = new(config);
            binding.Unbind(Request.ToGenericHttpRequest(), response);
            if (response.Status != Saml2StatusCodes.Success)
            {
                throw new AuthenticationException($"SAML response status: {response.Status}");
            }
            await response.CreateSession(HttpContext);
            string returnUrl = binding.GetRelayStateQuery().GetValueOrDefault(ReturnUrl);
            return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "~/");
        }

        /// <summary>
        /// A logout request from the identity provider: ends the session and answers it.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("SingleLogout")]
        public async Task<IActionResult> SingleLogout()
        {
            Saml2PostBinding binding = new();
            Saml2LogoutRequest request = new(config);
            binding.Unbind(Request.ToGenericHttpRequest(), request);
            await request.DeleteSession(HttpContext);
            Saml2LogoutResponse response = new(config) { InResponseToAsString = request.IdAsString, Status = Saml2StatusCodes.Success };
            return new Saml2PostBinding { RelayState = binding.RelayState }.Bind(response).ToActionResult();
        }

        /// <summary>
        /// The identity provider's answer to the logout request of Logout.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("LoggedOut")]
        public IActionResult LoggedOut()
        {
            new Saml2PostBinding().Unbind(Request.ToGenericHttpRequest(), new Saml2LogoutResponse(config));
            return LocalRedirect("~/");
        }

        /// <summary>
        /// Ends the portal's cookie and the session at the sign-in server, which sends the browser
        /// back to the start page.
        /// </summary>
        [HttpGet("Logout")]
        public async Task<IActionResult> Logout()
        {
            if (Global.AuthenticationType == AuthenticationTypes.SAML2)
            {
                Saml2LogoutRequest request = await new Saml2LogoutRequest(config, User).DeleteSession(HttpContext);
                return new Saml2PostBinding().Bind(request).ToActionResult();
            }
            return SignOut(new AuthenticationProperties { RedirectUri = "/" }, CookieAuthenticationDefaults.AuthenticationScheme, OpenIdConnectDefaults.AuthenticationScheme);
        }
    }
}
