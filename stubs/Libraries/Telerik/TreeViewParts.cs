// Stand-in for Telerik UI for Blazor (not served here): tree view binding and event args, written from their callers.
using Microsoft.AspNetCore.Components;

namespace Telerik.Blazor.Components
{
    /// <summary>Names the fields a TelerikTreeView reads from its items; it renders nothing itself.</summary>
    public class TreeViewBinding : ComponentBase
    {
        [Parameter] public string TextField { get; set; } = "Text";
        [Parameter] public string ParentIdField { get; set; } = "ParentId";
    }

    public class TreeViewItemDoubleClickEventArgs : EventArgs
    {
    }
}
