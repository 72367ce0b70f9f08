/*
 * Toolbar component base that takes a batch view model as its parameter, reads the image viewer
 * view model through it, and passes Enter key presses on to the batch.
 */
using CECommon.Structures;
using CEImport;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using MatBlazor;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using CyteNix.Data.ZoneSelection;
using CyteNix.Pages.ZoneSelection.Components;
using System.Runtime.CompilerServices;

namespace CyteNix.Pages.ZoneSelection.Components
{
    public class ImageToolbarModelZ : ComponentBase
    {

        [Parameter]
        public ZoneSelectionBatchViewModel BatchVm { get; set; }
        /// <summary>
        /// Null when BatchVm is unset; it is read from BatchVm each time, not stored.
        /// </summary>
        public ImageViewerViewModelZ ImgVm { get => BatchVm?.ImageViewerViewModel; }

        public void HandleBtnEnterKey(KeyboardEventArgs e)
        {
            // Compares physical key codes, so the main Enter key and the keypad Enter both trigger
            // the batch action, and other keys do nothing.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                BatchVm?.EnterKeyPressed();
            }
        }

        public void NotifyStateHasChanged()
        {
            // Same dispatch as the overlay: safe to call from other threads, and it does not wait
            // for the render.
            InvokeAsync(StateHasChanged);
        }
    }
}
