/*
 * Renders a modal TelerikWindow with a fixed "Delete or move batch" title, a single Close action
 * and an empty content fragment. Its Visible parameter is the literal false, and the Close action
 * calls OnClose, which changes no state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using CyteNix.Data;

using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Components
{
    [Authorize]
    public class PageTextDialog : ComponentBase
    {
        [Parameter]
        public IBatchViewModel ViewModel { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style></style>\r\n\r\n");
            builder.OpenComponent<TelerikWindow>(1);
            // Visible is hard-coded to false, so nothing in this component ever makes the window
            // show.
            builder.AddComponentParameter(2, "Visible", false);
            builder.AddComponentParameter(3, "Modal", true);
            builder.AddAttribute(4, "WindowTitle", (RenderFragment)(title =>
            {
                title.AddMarkupContent(5, "<strong>Delete or move batch</strong>");
            }));
            builder.AddAttribute(6, "WindowActions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<WindowAction>(7);
                actions.AddComponentParameter(8, "Name", "Close");
                // The click runs OnClose through an EventCallback tied to this component, which
                // re-renders afterwards even though OnClose changes nothing.
                actions.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                actions.CloseComponent();
            }));
            builder.AddAttribute(10, "WindowContent", (RenderFragment)(content => { }));
            builder.CloseComponent();
        }

        private void OnClose()
        {
        }
    }
}
