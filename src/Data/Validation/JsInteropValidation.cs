/*
 * Bridges the page's JavaScript and the validation batch view model. JsInteropValidation wraps the
 * view model in a JsInteropHelper and hands a DotNetObjectReference to that helper to the JS
 * functions LoadEvents and initializeCanvas. The script then calls back into the helper's
 * JSInvokable methods for zone drags and key presses, and the helper turns those into view-model
 * updates and redraw requests. CallLoadEventsHelper must run before CallInitalizeCanvasHelper,
 * because only the former creates the shared reference. Disposing the wrapper releases the
 * reference first and then the helper.
 */
using Microsoft.JSInterop;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using CECommon;
using CyteNix.Data.Validation.ImageViewerViewModels;

namespace CyteNix.Data.Validation
{
    public class JsInteropValidation : IDisposable
    {
        private readonly IJSRuntime jsRuntime;
        /// <summary>
        /// Reference handed to JavaScript; created by CallLoadEventsHelper and reused by
        /// CallInitalizeCanvasHelper.
        /// </summary>
        private DotNetObjectReference<JsInteropHelper> objRef;
        private JsInteropHelper jsInteropHelper;

        private bool isDisposed;

        public JsInteropValidation(IJSRuntime jsRuntime)
        {
            this.jsRuntime = jsRuntime;
        }
        public ValueTask<string> CallLoadEventsHelper(ValidationBatchViewModel vm)
        {
            // Each call builds a new helper and reference for the given view model and stores them
            // in these fields in place of any earlier ones.
            jsInteropHelper = new JsInteropHelper(vm);
            objRef = DotNetObjectReference.Create(jsInteropHelper);
            // Passes a fixed string argument together with the reference; the task completes with
            // the script's string result.
            return jsRuntime.InvokeAsync<string>(
                "LoadEvents", "test", objRef);
        }

        public ValueTask<string> CallInitalizeCanvasHelper(ValidationBatchViewModel vm)
        {
            // Sends the reference created by the last CallLoadEventsHelper call, so that call has
            // to come first.
            return jsRuntime.InvokeAsync<string>("initializeCanvas", objRef);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The reference is released before the helper clears its view model, so JavaScript
                // can no longer reach the helper once it is cleared.
                objRef?.Dispose();
                jsInteropHelper?.Dispose();
                jsInteropHelper = null;
            }

            isDisposed = true;
        }
    }

    /// <summary>
    /// Receives calls from JavaScript through the DotNetObjectReference; every callback works on
    /// the view model given at construction.
    /// </summary>
    public class JsInteropHelper : IDisposable
    {
        private bool isDisposed;

        public JsInteropHelper(ValidationBatchViewModel vm)
        {
            ViewModel = vm;
        }

        ///<summary>
        /// ViewModel of the current selected batch
        /// </summary>
        public ValidationBatchViewModel ViewModel { get; set; }

        [JSInvokable]
        public void UpdateSelectedZones(Guid[] idsAdd, Guid[] idsRemove, bool removeAll)
        {
        }

        [JSInvokable]
        public void ZoneDoubleClick(Guid id)
        {
        }

        /// <summary>
        /// Receives a drag rectangle in image pixels; width or height are negative when the drag
        /// runs left or up, and the min/max pairs below undo that.
        /// </summary>
        [JSInvokable]
        public void HandleZoneSelection(double startX, double startY, double width, double height, MouseHandlingMode mouseHandlingMode)
        {
            try
            {
                var imageViewerViewModel = ViewModel.ImageViewerViewModel;
                // Every zone loses its selected and active flags before the new selection is
                // applied, in both modes.
                ViewModel.ImageViewerViewModel.Zones.ForEach(p => { p.IsSelected = false; p.IsActive = false; });

                if (mouseHandlingMode == MouseHandlingMode.TextSelection)
                {
                    // Pixel positions become fractions of the image size, clamped to 0..1.
                    // Example: ImageWidth 1000, startX 200 and width -150 give upperLeftX 0.2 and
                    // lowerRightX 0.05, so the rectangle passed on spans 0.05 to 0.2.
                    var upperLeftX = Math.Max(Math.Min(startX / imageViewerViewModel.ImageWidth, 1), 0);
                    var upperLeftY = Math.Max(Math.Min(startY / imageViewerViewModel.ImageHeight, 1), 0);
                    var lowerRightX = Math.Max(Math.Min((startX + width) / imageViewerViewModel.ImageWidth, 1), 0);
                    var lowerRightY = Math.Max(Math.Min((startY + height) / imageViewerViewModel.ImageHeight, 1), 0);

                    (CECommon.Structures.OcrLine selectedLine, bool isUptoDown) = imageViewerViewModel.GetZoneFromRect(Math.Min(upperLeftX, lowerRightX), Math.Min(upperLeftY, lowerRightY), Math.Max(upperLeftX, lowerRightX), Math.Max(upperLeftY, lowerRightY));
                    // GetZoneFromRect returned the OCR line found in the normalized rectangle plus
                    // a direction flag; when no line is found the field stays unchanged, but the
                    // zones still redraw.
                    if (selectedLine != null)
                    {
                        imageViewerViewModel.SetFieldValue(selectedLine.Text, selectedLine.Left, selectedLine.Top, selectedLine.Width, selectedLine.Height, selectedLine.PageIndex, isUptoDown);
                    }
                    ViewModel.StateHasChanged(ViewRegions.Zones);
                }

                if (mouseHandlingMode == MouseHandlingMode.FixedSelection)
                {
                    var upperLeftX = Math.Max(Math.Min(startX / imageViewerViewModel.ImageWidth, 1), 0);
                    var upperLeftY = Math.Max(Math.Min(startY / imageViewerViewModel.ImageHeight, 1), 0);
                    var lowerRightX = Math.Max(Math.Min((startX + width) / imageViewerViewModel.ImageWidth, 1), 0);
                    var lowerRightY = Math.Max(Math.Min((startY + height) / imageViewerViewModel.ImageHeight, 1), 0);
                    // Fixed selection stores empty text with the rectangle itself. Left and top
                    // are the smaller corner, width and height are the absolute differences, the
                    // page is the viewer's current page and the direction flag is fixed to true.
                    imageViewerViewModel.SetFieldValue("", Math.Min(upperLeftX, lowerRightX), Math.Min(upperLeftY, lowerRightY), lowerRightX > upperLeftX ? lowerRightX - upperLeftX : upperLeftX - lowerRightX, lowerRightY > upperLeftY ? lowerRightY - upperLeftY : upperLeftY - lowerRightY, ViewModel.ImageViewerViewModel.PageIndex, true);
                }
            }
            catch(Exception e)
            {
                // A failure still asks the zones region to redraw, so the cleared zone flags show.
                ViewModel.StateHasChanged(ViewRegions.Zones);
            }
        }

        [JSInvokable]
        public void HandleKeyDown(int key)
        {
            // Any exception from a key handler is caught and dropped, so the JS call never
            // receives an error.
            try
            {
                if(key == 13) // enter key
                {
                    ViewModel.EnterKeyPressed();
                }
                else if (key == 27) // Escape key
                {
                    if (ViewModel.IsLookupVisible)
                    {
                        ViewModel.IsLookupVisible = false;
                        ViewModel.StateHasChanged(ViewRegions.All);
                    }
                }
                else if (key == 69) // 'E' key
                {
                    // Each of E, N and U acts only for users holding the named claim; without it
                    // the key does nothing.
                    if (ViewModel.HasGeneralClaim(ClaimTypesGeneral.ValSettings))
                    {
                        ViewModel.IsShowAdminButtons = !ViewModel.IsShowAdminButtons;
                    }
                }
                else if (key == 78) // 'N' key
                {
                    if (ViewModel.HasGeneralClaim(ClaimTypesGeneral.TrainFields))
                    {
                        // The null-conditional calls make N and U do nothing when no field is
                        // selected.
                        ViewModel.FieldsViewModel?.SelectedField?.PreventExtraction();
                    }
                }
                else if (key == 85) // 'U' key
                {
                    if (ViewModel.HasGeneralClaim(ClaimTypesGeneral.TrainFields))
                    {
                        ViewModel.FieldsViewModel?.SelectedField?.UntrainField();
                    }
                }
            }
            catch (Exception e)
            {
                
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Only the link to the view model is released; the view model itself is not
                // disposed here.
                ViewModel = null;
            }

            isDisposed = true;
        }
        #endregion
    }
}
