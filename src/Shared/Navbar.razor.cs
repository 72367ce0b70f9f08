/*
 * Navigation bar state: a collapsible menu, a user-settings panel, a what's-new panel and a
 * language picker. Opening the what's-new panel converts a markdown file under the content root to
 * HTML with Markdig. Changing language triggers full-page navigation to a culture endpoint,
 * passing it the current path and query. PageModel comes in as a parameter or is replaced through
 * AddPage and RemovePage.
 */
using CECommon;

using Markdig;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;

using CyteNix.Pages;

using System.Security.Claims;


namespace CyteNix.Shared
{
    [Authorize]
    public partial class Navbar : LayoutComponentBase
    {

        [Inject]
        private IWebHostEnvironment env { get; set; }

        [Inject]
        private IStringLocalizer<CyteNix.Pages.Index> L { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; }

        private bool collapseNavMenu = true;
        protected List<string> LanguageColl { get; } = new List<string> { "EN", "NL" };

        [Parameter]
        public CompBase PageModel { get; set; }

        public bool IsWhatsNewActive { get; set; } = false;
        public bool IsWhatsNewVisible { get; set; } = false;
        public bool IsUserSettingsVisible { get; set; } = false;
        private string HtmlContent { get; set; }

        public void DeactivateWhatsNew()
        {
            IsWhatsNewActive = false;
        }

        public void ToggleUserSettings()
        {
            IsUserSettingsVisible = !IsUserSettingsVisible;
        }

        public async Task ToggleWhatsNew()
        {
            // The file is read only when the panel opens, and closing the panel keeps the last
            // HtmlContent.
            IsWhatsNewVisible = !IsWhatsNewVisible;
            if (IsWhatsNewVisible)
            {
                var filePath = Path.Combine(env.ContentRootPath, "Systemfiles/whatsnew.md");
                if (File.Exists(filePath))
                {
                    var markdown = await File.ReadAllTextAsync(filePath);
                    HtmlContent = Markdown.ToHtml(markdown);
                }
                else
                {
                    HtmlContent = "<p>Bestand niet gevonden.</p>";
                }
            }

            // This runs on both opening and closing, so any toggle clears the active flag.
            DeactivateWhatsNew();
        }

        public void AddPage(CompBase page)
        {
            PageModel = page;
        }

        public void RemovePage()
        {
            PageModel = null;
        }

        /// <summary>
        /// When expanded the value is null, which Blazor omits as an attribute value, so no class
        /// is applied.
        /// </summary>
        private String NavMenuCssClass => (collapseNavMenu ? "collapse" : null);

        private void ToggleNavMenu()
        {
            collapseNavMenu = !collapseNavMenu;
        }

        private string GetLanguageText()
        {
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            // These are case-sensitive substring checks made in this order, so "nl-BE" gives NL
            // and "es-ES" falls through to EN.
            if (culture.Contains("en")) return "EN";
            if (culture.Contains("fr")) return "FR";
            if (culture.Contains("de")) return "DE";
            if (culture.Contains("nl")) return "NL";
            return "EN";
        }

        private void SetDisplayLanguage(string culture)
        {
            culture = culture.ToLower();

            // The unescaped path and query are escaped once as redirectUri, so their own '?' and
            // '&' do not split the outer query string.
            var currentUri = new Uri(NavigationManager.Uri).GetComponents(UriComponents.PathAndQuery, UriFormat.Unescaped);

            //Maak landging pagina aan waarnaarw geredirect moet worden met juiste taal cookie.
            string returnUrl = $"?culture={Uri.EscapeDataString(culture)}&" + $"redirectUri={Uri.EscapeDataString(currentUri)}";
            // With forceLoad true, the browser sends a real HTTP request instead of using
            // client-side routing, so the server-side endpoint is reached.
            NavigationManager.NavigateTo("/Culture/SetCulture" + returnUrl, true);
        }
    }
}
