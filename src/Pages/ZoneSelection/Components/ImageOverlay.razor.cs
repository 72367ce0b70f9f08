/*
 * Code-behind for a Blazor component drawn from an ImageViewerViewModelZ parameter, with a method
 * other code can call to make it re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Admin;
using CyteNix.Data.Enumerations;
using CyteNix.Data.Shared;
using CyteNix.Data.ZoneSelection;
using Telerik.Blazor.Components;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using CECommon.Enumerators;

namespace CyteNix.Pages.ZoneSelection.Components
{
    public class ImageOverlayModel : ComponentBase
    {
        [Parameter]
        public ImageViewerViewModelZ ImgVm { get; set; }

        /// <summary>
        /// Queues StateHasChanged through InvokeAsync so callers outside the renderer's context can
        /// refresh it.
        /// </summary>
        public void NotifyStateHasChanged()
        {
            InvokeAsync(StateHasChanged);
        }
    }
}
