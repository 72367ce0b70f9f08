// Stand-in for Telerik UI for Blazor (not served here): list view command button and event args, written from their callers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Telerik.Blazor.Components
{
    public class ListViewCommandEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    /// <summary>A button in a list view item that runs its command ("Edit", "Save", "Cancel") on the item.</summary>
    public class ListViewCommandButton : ComponentBase
    {
        [Parameter] public string Command { get; set; }
        [Parameter] public string Class { get; set; }
        [Parameter] public string Title { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [CascadingParameter] internal RowCommands Row { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", Class);
            builder.AddAttribute(3, "title", Title);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => Row?.Run(Command) ?? Task.CompletedTask));
            builder.AddContent(5, ChildContent);
            builder.CloseElement();
        }
    }
}
