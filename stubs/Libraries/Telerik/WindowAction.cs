// Stand-in for Telerik UI for Blazor (not served here): WindowAction, a title bar button of a TelerikWindow, written from its callers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
    /// <summary>Runs its OnClick when given, else the window's built-in action of its Name.</summary>
    public class WindowAction : ComponentBase
    {
        [Parameter] public string Name { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [CascadingParameter] private TelerikWindow Window { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "title", Name);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            {
                if (OnClick.HasDelegate)
                {
                    return OnClick.InvokeAsync(e);
                }
                Window?.Act(Name);
                return Task.CompletedTask;
            }));
            builder.AddContent(4, Name == "Close" ? "\u00D7" : Name == "Maximize" ? "\u25A1" : Name);
            builder.CloseElement();
        }
    }
}
