/*
 * Renders one form button from a ValidationFormButton, showing an icon chosen by the button's Icon
 * name followed by its Text. The button sits in a container that gets extra margins when
 * AddMargins is true. A click passes the button's Name to the parent fields view model's
 * ButtonClicked.
 */
using CEActValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyteNix.Pages.Validation.Components
{
    [Authorize]
    public class ValidationButton : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fields-btn-cont " + (AddMargins == true ? "fieldcontainermargins" : ""));
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btnsecondary iconbuttonfields");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            // Icon names are lowercased before matching, so "Search" shows icon-btn-search, and a
            // name outside the five cases renders the text with no icon. Each case has its own
            // sequence number so the renderer can tell the icons apart when the icon changes
            // between renders.
            switch (Btn.Icon.ToLower())
            {
                case "cancel":
                    builder.AddMarkupContent(5, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-cancel\"></use></svg>");
                    break;
                case "search":
                    builder.AddMarkupContent(6, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-search\"></use></svg>");
                    break;
                case "delete":
                    builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-delete\"></use></svg>");
                    break;
                case "execute":
                    builder.AddMarkupContent(8, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-execute\"></use></svg>");
                    break;
                case "question":
                    builder.AddMarkupContent(9, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-question\"></use></svg>");
                    break;
            }

            builder.OpenElement(10, "span");
            builder.AddContent(11, Btn.Text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        [Parameter] public ValidationFormButton Btn { get; set; }
        [Parameter] public CyteNix.Data.BaseFieldsViewModel Parent { get; set; }
        [Parameter] public string Class { get; set; } = "btncomptopmargin";

        [Parameter] public bool AddMargins { get; set; } = false;

        void Click(MouseEventArgs e)
        {
            // Only the button's Name is passed, so the parent identifies which button was clicked
            // by that name alone.
            Parent.ButtonClicked(Btn.Name);
        }
    }
}
