/*
 * Receives an image viewer view model from its parent as a parameter, and lets outside code ask
 * this component to re-render.
 */
using CECommon.Structures;
using CEImport;
using CEScriptObjects;
using MatBlazor;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using CyteNix.Pages.ZoneSelection.Components;



namespace CyteNix.Pages.ZoneSelection.Components
{
    [Authorize]
    public partial class ImageOverlayZ
    {

        [Parameter]
        public ImageViewerViewModelZ ImgVm { get; set; }

        public void NotifyStateHasChanged()
        {
            // Runs StateHasChanged through the component's dispatcher, so callers on other threads
            // can use it; the task is not awaited, so this returns before rendering ends.
            InvokeAsync(StateHasChanged);
        }
    }
}
