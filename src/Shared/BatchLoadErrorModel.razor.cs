/*
 * Holds a visibility flag, hidden by default, and message text for a batch-load error display.
 */
using Microsoft.AspNetCore.Components;

namespace CyteNix.Shared
{
    public class BatchLoadErrorModel : ComponentBase
    {
        protected bool IsVisible { get; set; } = false;
        protected string Message { get; set; }
    }
}
