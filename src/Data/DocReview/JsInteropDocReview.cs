/*
 * Connects the document-review page to browser script. JsInteropDocReview wraps a
 * DocReviewBatchViewModel in a JsInteropHelper, passes a DotNetObjectReference to that helper into
 * the page's LoadEvents and initializeCanvas functions, and owns both objects for disposal. Script
 * code then calls the helper's JSInvokable methods. Those methods turn mouse selections on the
 * image into field values and turn keystrokes into view-model actions. CallLoadEventsHelper must
 * run before CallInitalizeCanvasHelper, because only it creates the reference that the canvas call
 * passes.
 */
using Microsoft.JSInterop;
using CECommon.Structures;
using CyteNix.Data.Validation.ImageViewerViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using CyteNix.Data.DocReview.Dialogs;
using Serilog;
using CyteNix.Data.DocReview.StructureViewModels;

namespace CyteNix.Data.DocReview
{
    public class TreeDocType
    {
        public string Text { get; set; }
        public string DisplayName { get; set; }
        public Guid Id { get; set; }
        public bool HasChildren { get; set; }
        public Guid? ParentIdValue { get; set; }
    }

    #region Script Helper
    public class JsInteropDocReview : IDisposable
    {
        private readonly IJSRuntime jsRuntime;
        /// <summary>
        /// Only CallLoadEventsHelper sets this. Until then it is null, and
        /// CallInitalizeCanvasHelper would pass null to the script.
        /// </summary>
        private DotNetObjectReference<JsInteropHelper> objRef;

        private JsInteropHelper jsInteropHelper;

        private bool isDisposed;

        public JsInteropDocReview(IJSRuntime jsRuntime) 
         => this.jsRuntime = jsRuntime;

        /// <summary>
        /// Builds a new helper around the view model and a reference the script can keep and use to
        /// invoke the helper's JSInvokable methods. The returned string is whatever the script's
        /// LoadEvents function returns.
        /// </summary>
        public ValueTask<string> CallLoadEventsHelper(DocReviewBatchViewModel vm)
        {
            this.jsInteropHelper = new JsInteropHelper(vm);
            this.objRef = DotNetObjectReference.Create(this.jsInteropHelper);
            return this.jsRuntime.InvokeAsync<string>("LoadEvents", new object[2]
            {
                (object) "test",
                this.objRef
            });
        }

        /// <summary>
        /// The vm argument is not used here. The canvas is wired to whichever helper the most
        /// recent CallLoadEventsHelper created.
        /// </summary>
        public ValueTask<string> CallInitalizeCanvasHelper(DocReviewBatchViewModel vm) 
         => this.jsRuntime.InvokeAsync<string>("initializeCanvas", new object[]
         {
            this.objRef
         });

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The isDisposed guard makes repeated calls do nothing. The reference is released before
        /// the helper drops its view model, so the script can no longer reach the helper.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
                return;
            if (disposing)
            {
                this.objRef?.Dispose();
                this.jsInteropHelper?.Dispose();
                this.jsInteropHelper = null;
            }
            this.isDisposed = true;
        }
    }

    /// <summary>
    /// Receives callbacks from browser script on behalf of one DocReviewBatchViewModel. After
    /// Dispose, ViewModel is null.
    /// </summary>
    public class JsInteropHelper : IDisposable
    {
        private bool isDisposed;
        public JsInteropHelper(DocReviewBatchViewModel vm) => ViewModel = vm;

        public DocReviewBatchViewModel ViewModel { get; set; }

        [JSInvokable]
        public void UpdateSelectedZones(Guid[] idsAdd, Guid[] idsRemove, bool removeAll)
        {
        }

        [JSInvokable]
        public void ZoneDoubleClick(Guid id)
        {
        }

        /// <summary>
        /// Coordinates arrive in image pixels and are converted to fractions of the image size,
        /// clamped to 0..1. Every zone is deselected and deactivated first, so a new selection
        /// always replaces the old one.
        /// </summary>
        [JSInvokable]
        public void HandleZoneSelection(double startX, double startY, double width, double height, MouseHandlingMode mouseHandlingMode)
        {
            try
            {
                var imageViewer = this.ViewModel.ImageViewerViewModel;
                this.ViewModel.ImageViewerViewModel.Zones.ForEach(p =>
                              {
                                  p.IsSelected = false;
                                  p.IsActive = false;
                              });
                // Text mode snaps to an OCR line. Each rectangle is ordered so that dragging up or
                // left still yields a valid box: startX 150 with width -100 on a 1000-pixel image
                // gives x0 0.15 and x1 0.05, passed as left 0.05 and right 0.15. When a line is
                // found, its own text and coordinates become the field value rather than the drawn
                // box.
                if (mouseHandlingMode == MouseHandlingMode.TextSelection)
                {
                    // Add a single zone (either draw a new rectangle or a user clicked on a zone)
                    double x0 = Math.Max(Math.Min(startX / imageViewer.ImageWidth, 1), 0);
                    double y0 = Math.Max(Math.Min(startY / imageViewer.ImageHeight, 1), 0);
                    // A box that runs past the edge is cut at the border: startX 900 with width
                    // 300 on a 1000-pixel-wide image gives 1.2, which is clamped to 1.
                    double x1 = Math.Max(Math.Min((startX + width) / imageViewer.ImageWidth, 1), 0);
                    double y1 = Math.Max(Math.Min((startY + height) / imageViewer.ImageHeight, 1), 0);

                    var (ocrLine, isTextSearch) = imageViewer.GetZoneFromRect(Math.Min(x0, x1), Math.Min(y0, y1), Math.Max(x0, x1), Math.Max(y0, y1));
                    if (ocrLine != null)
                    {
                        imageViewer.SetFieldValue(
                            ocrLine.Text,
                            ocrLine.Left,
                            ocrLine.Top,
                            ocrLine.Width,
                            ocrLine.Height,
                            ocrLine.PageIndex,
                            isTextSearch);
                    }
                    this.ViewModel.StateHasChanged(ViewRegions.Zones);
                }
                // Fixed mode stores the drawn box itself with empty text on the viewer's current
                // page. Width and height are absolute differences, so they stay positive whichever
                // direction the mouse was dragged.
                if (mouseHandlingMode == MouseHandlingMode.FixedSelection)
                {
                    double x0 = Math.Max(Math.Min(startX / imageViewer.ImageWidth, 1), 0);
                    double y0 = Math.Max(Math.Min(startY / imageViewer.ImageHeight, 1), 0);
                    double x1 = Math.Max(Math.Min((startX + width) / imageViewer.ImageWidth, 1), 0);
                    double y1 = Math.Max(Math.Min((startY + height) / imageViewer.ImageHeight, 1), 0);

                    imageViewer.SetFieldValue(
                        "",
                        Math.Min(x0, x1),
                        Math.Min(y0, y1),
                        x1 > x0 ? (x1 - x0) : (x0 - x1),
                        y1 > y0 ? (y1 - y0) : (y0 - y1),
                        imageViewer.PageIndex,
                        true);
                }
            }
            catch (Exception)
            {
                // Any failure is swallowed after the zones region is asked to redraw.
                this.ViewModel.StateHasChanged(ViewRegions.Zones);
            }
        }

        /// <summary>
        /// Key codes not listed are ignored, and any exception is swallowed, so a failing action
        /// does not reach the script.
        /// </summary>
        [JSInvokable]
        public void HandleKeyDown(int key)
        {
            try
            {
                var imageViewer = this.ViewModel.ImageViewerViewModel;
                switch (key)
                {
                    case 13: // Enter
                        this.ViewModel.EnterKeyPressed();
                        break;
                    case 27: // ESC
                        if (this.ViewModel.IsLookupVisible)
                        {
                            this.ViewModel.IsLookupVisible = false;
                            this.ViewModel.StateHasChanged(ViewRegions.All);
                        }
                        break;
                    case 69: // E
                        // The toggle works only for users who hold the show-admin-buttons claim.
                        // For anyone else the key does nothing.
                        if (this.ViewModel.HasGeneralClaim(CECommon.ClaimTypesGeneral.ShowAdminButtons))
                            this.ViewModel.IsShowAdminButtons = !this.ViewModel.IsShowAdminButtons;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
                return;
            if (disposing)
                ViewModel = null;
            this.isDisposed = true;
        }

    }
    #endregion
}
