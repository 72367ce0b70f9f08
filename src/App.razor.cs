/*
 * Builds the app's root UI directly on a render tree. Authentication state cascades down to a
 * router, which sends matched routes through an authorization-aware view with the main layout and
 * shows fixed markup when no route matches. Users who fail authorization see a centered message
 * page whose logo, alt text, title and text come from configuration keys under OrganisationLayout,
 * with its own inline style block. A toast container is rendered next to the router, so it is
 * present whatever page is shown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Configuration;
using MatBlazor;
using System.Text.Json;
using RouteData = Microsoft.AspNetCore.Components.RouteData;
namespace CyteNix
{
    [Authorize]
    public class App : ComponentBase
    {
        /// <summary>
        /// Configuration source read only through Setting when the not-authorized page renders.
        /// </summary>
        [Inject] private IConfiguration config { get; set; }
        [Inject] private NavigationManager navMan { get; set; }

        /// <summary>
        /// Raw CSS that targets the #messagepage div built in RenderNotAuthorized. It lays the
        /// figure, heading and paragraph out as a centered flex column with padding.
        /// </summary>
        private const string MessagePageStyle =
            "<style>\r\n" +
            "                    #messagepage {\r\n" +
            "                        align-items: center;\r\n" +
            "                        display: flex;\r\n" +
            "                        flex-direction: column;\r\n" +
            "                        justify-content: center;\r\n" +
            "                        padding: 66px 5%;\r\n" +
            "                        text-align: center;\r\n" +
            "                    }\r\n" +
            "                    #messagepage figure {\r\n" +
            "                        margin: 0;\r\n" +
            "                    }\r\n" +
            "                    #messagepage h1 {\r\n" +
            "                        margin: .333em 0;\r\n" +
            "                    }\r\n" +
            "                </style>";

        /// <summary>
        /// Sequence numbers are constant literals so the renderer can match frames between renders.
        /// The router goes in as ChildContent of the cascading component so every routed page can
        /// receive authentication state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingAuthenticationState>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderRouter);
            builder.CloseComponent();
            builder.AddMarkupContent(2, "\r\n\r\n");
            builder.OpenComponent<MatToastContainer>(3);
            builder.CloseComponent();
        }

        /// <summary>
        /// The router scans the assembly that contains Program for routable components. The Found
        /// template is a fragment factory: each routeData produces a new fragment that captures it
        /// and renders it through RenderRouteView.
        /// </summary>
        private void RenderRouter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Router>(0);
            builder.AddComponentParameter(1, "AppAssembly", typeof(Program).Assembly);
            builder.AddComponentParameter(2, "PreferExactMatches", true);
            builder.AddAttribute(3, "Found",
                (RenderFragment<RouteData>)(routeData => routeBuilder => RenderRouteView(routeBuilder, routeData)));
            builder.AddAttribute(4, "NotFound", (RenderFragment)RenderNotFound);
            builder.CloseComponent();
        }

        /// <summary>
        /// NotAuthorized ignores its AuthenticationState argument and returns the same message
        /// fragment for every denied user. Authorizing is shown while that state is still pending.
        /// </summary>
        private void RenderRouteView(RenderTreeBuilder builder, RouteData routeData)
        {
            builder.OpenComponent<AuthorizeRouteView>(0);
            builder.AddComponentParameter(1, "RouteData", routeData);
            builder.AddComponentParameter(2, "DefaultLayout", typeof(CyteNix.Shared.MainLayout));
            builder.AddAttribute(3, "NotAuthorized",
                (RenderFragment<AuthenticationState>)(context => RenderNotAuthorized));
            builder.AddAttribute(4, "Authorizing", (RenderFragment)RenderAuthorizing);
            builder.CloseComponent();
        }

        private void RenderNotAuthorized(RenderTreeBuilder builder)
        {
            string logo = Setting("OrganisationLayout:OrganisationLogo");

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "messagepage");
            // The figure is emitted only for a non-blank logo setting. For example, "logo.png"
            // becomes src "Images/CustLogos/logo.png". Because sequence numbers 2–5 stay fixed
            // whether or not this branch runs, the later frames still diff consistently.
            if (!string.IsNullOrWhiteSpace(logo))
            {
                builder.OpenElement(2, "figure");
                builder.OpenElement(3, "img");
                builder.AddAttribute(4, "src", "Images/CustLogos/" + logo);
                builder.AddAttribute(5, "alt", "Logo " + Setting("OrganisationLayout:OrganisationName"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(6, "h1");
            builder.AddContent(7, Setting("OrganisationLayout:UnauthorizedTitle"));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n                    ");
            builder.OpenElement(9, "p");
            builder.AddContent(10, Setting("OrganisationLayout:UnauthorizedMessage"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, "\r\n\r\n                ");
            // The style block is appended after the div as a sibling. This keeps it in the same
            // fragment, so it is present only when this page renders.
            builder.AddMarkupContent(12, MessagePageStyle);
        }

        private void RenderAuthorizing(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>Authentication in progress</h1>\r\n                ");
            builder.AddMarkupContent(1, "<p>Only visible while authentication is in progress.</p>");
        }

        private void RenderNotFound(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<h1>Page not found</h1>\r\n        ");
            builder.AddMarkupContent(1, "<p>Sorry, but there's nothing here!</p>");
        }

        /// <summary>
        /// Colon-separated keys walk nested configuration sections, and a missing key yields null.
        /// A missing organisation name therefore leaves the alt text as just "Logo ".
        /// </summary>
        private string Setting(string key) => config.GetSection(key).Value;
    }
}
