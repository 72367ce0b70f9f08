/*
 * Code-behind for a Blazor toolbar that reaches the image viewer through its batch view model and
 * forwards Enter presses to the batch.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Admin;
using CyteNix.Data.Enumerations;
using CyteNix.Data.Shared;
using CyteNix.Data.ZoneSelection;
using Telerik.Blazor.Components;
using Telerik.DataSource;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;

namespace CyteNix.Pages.ZoneSelection.Components
{
    public class ImageToolbarModel : ComponentBase
    {
        #region Properties

        [Parameter]
        public ZoneSelectionBatchViewModel BatchVm { get; set; }

        /// <summary>
        /// Read from the batch each time, so it is null when BatchVm is null.
        /// </summary>
        public ImageViewerViewModelZ ImgVm => BatchVm?.ImageViewerViewModel;

        #endregion

        #region Methods

        public void HandleBtnEnterKey(KeyboardEventArgs e)
        {
            // Checks the physical key code, so main and keypad Enter both count; a null BatchVm
            // does nothing.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                BatchVm?.EnterKeyPressed();
            }
        }

        public void NotifyStateHasChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        #endregion
    }
}
