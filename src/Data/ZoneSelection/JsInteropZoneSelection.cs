/*
 * Bridges the zone-selection view model and browser script. JsInteropZoneSelection wraps a new
 * JsInteropHelper in a DotNetObjectReference and passes it to the JavaScript LoadEvents function.
 * CallInitalizeCanvasHelper reuses that reference, so LoadEvents must be called first. Browser
 * code then calls the helper's JSInvokable methods to change selection, resize zones, turn a
 * dragged rectangle into a field value and handle shortcut keys, each updating
 * ViewModel.ImageViewerViewModel and requesting a rerender.
 */
using CECommon.Structures;
using Microsoft.JSInterop;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyteNix.Data.ZoneSelection
{
    public class JsInteropZoneSelection : IDisposable
    {
        private IJSRuntime jsRuntime;

        private DotNetObjectReference<JsInteropHelper> objRef;

        private JsInteropHelper jsInteropHelper;
        private bool isDisposed;

        public JsInteropZoneSelection(IJSRuntime jsRuntime)
        {
            this.jsRuntime = jsRuntime;
        }

        public ValueTask<string> CallLoadEventsHelper(ZoneSelectionBatchViewModel vm)
        {
            this.jsInteropHelper = new JsInteropHelper(vm);
            // The reference lets script call the helper's JSInvokable methods until it is
            // disposed.
            this.objRef = DotNetObjectReference.Create(this.jsInteropHelper);

            return this.jsRuntime.InvokeAsync<string>(
                "LoadEvents", 
                "test", 
                this.objRef);
        }

        /// <summary>
        /// Uses the reference created by CallLoadEventsHelper, so that call must come first.
        /// </summary>
        public ValueTask<string> CallInitalizeCanvasHelper(ZoneSelectionBatchViewModel vm)
        {
            return this.jsRuntime.InvokeAsync<string>("initializeCanvas", this.objRef);
        }

        public void Dispose()
        {
            Log.Debug("Disposing ZoneSelection");
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing ZoneSelection {disposing}", disposing);

            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // The reference is disposed before the helper, so script can no longer reach it.
                this.objRef?.Dispose();
                this.jsInteropHelper?.Dispose();
                this.jsInteropHelper = null;
            }

            isDisposed = true;
        }
    }

    /// <summary>
    /// Receives calls from browser script for one ZoneSelectionBatchViewModel and reaches zones
    /// through ViewModel.ImageViewerViewModel, so ViewModel must still be set.
    /// </summary>
    public class JsInteropHelper : IDisposable
    {
        bool isDisposed = false;

        public JsInteropHelper(ZoneSelectionBatchViewModel vm)
        {
            this.ViewModel = vm;
        }

        public ZoneSelectionBatchViewModel ViewModel { get; set; }

        /// <summary>
        /// Ids in idsAdd take priority, so a zone listed in both arrays ends up selected. Otherwise
        /// removeAll or a listing in idsRemove clears both selection and active state, and other
        /// zones keep theirs. Example: add {A}, remove {A, B}, removeAll false leaves A selected, B
        /// deselected and inactive, and C unchanged.
        /// </summary>
        [JSInvokable]
        public void UpdateSelectedZones(Guid[] idsAdd, Guid[] idsRemove, bool removeAll)
        {
            try
            {
                Log.Debug("Start UpdateSelectedZones");

                foreach (var zone in this.ViewModel.ImageViewerViewModel.Zones)
                {
                    if (idsAdd.Contains(zone.Id))
                    {
                        zone.IsSelected = true;
                    }
                    else if (removeAll || idsRemove.Contains(zone.Id))
                    {
                        zone.IsSelected = false;
                        zone.IsActive = false;
                    }
                }

                Log.Debug("End UpdateSelectedZones");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error setting Selected zones");
            }

            // Runs after the try block, so the actions and zones rerender even when updating
            // selection fails.
            ViewModel.ImageViewerViewModel.RefreshActions();
            ViewModel.StateHasChanged(ViewRegions.Zones);
        }

        [JSInvokable]
        public void ZoneDoubleClick(Guid id)
        {
            // Any exception from opening the dialog is discarded so the refresh below still runs.
            try
            {
                ViewModel.ImageViewerViewModel.ShowDescriptionValueDialog(false);
            }
            catch (Exception)
            {
            }

            ViewModel.ImageViewerViewModel.RefreshActions();
            ViewModel.StateHasChanged(ViewRegions.Zones);
        }

        /// <summary>
        /// Receives a dragged rectangle in image pixel coordinates. Every zone is first deselected
        /// and made inactive, then the rectangle is handled according to the mouse mode.
        /// </summary>
        [JSInvokable]
        public void HandleZoneSelection(double startX, double startY, double width, double height, MouseHandlingMode mouseHandlingMode)
        {
            try
            {
                Log.Debug("Start HandleZoneSelection");

                var image = ViewModel.ImageViewerViewModel;

                foreach (var zone in this.ViewModel.ImageViewerViewModel.Zones)
                {
                    zone.IsSelected = false;
                    zone.IsActive = false;
                }


                if (mouseHandlingMode == MouseHandlingMode.TextSelection)
                {
                    // Edges are divided by the image size and clamped to 0..1, and width or height
                    // is negative when dragging up or left. Example: ImageWidth 1000, startX 900,
                    // width 200 gives left 0.9 and right 1, since 1.1 is clamped.
                    double left = Math.Max(Math.Min(startX / image.ImageWidth, 1), 0);
                    double top = Math.Max(Math.Min(startY / image.ImageHeight, 1), 0);
                    double right = Math.Max(Math.Min((startX + width) / image.ImageWidth, 1), 0);
                    double bottom = Math.Max(Math.Min((startY + height) / image.ImageHeight, 1), 0);

                    // Min and Max order the edges whatever the drag direction. Example: startX
                    // 500, width -100 on a 1000-wide image gives left 0.5 and right 0.4, passed as
                    // 0.4 and 0.5.
                    var (zone, isFixedSelection) = image.GetZoneFromRect(
                        Math.Min(left, right),
                        Math.Min(top, bottom),
                        Math.Max(left, right),
                        Math.Max(top, bottom));

                    // The found text is written only when no zone, among those whose
                    // GetSearchResultVisibility is false, already covers it. Covering means the
                    // zone's current alternative value contains the text and its line bounds,
                    // widened by 0.0003 on each side, enclose the found zone.
                    if (zone != null && !image.Zones.Any(p =>
                    !p.GetSearchResultVisibility() && p.GetCurrentAlternative().Value.Contains(zone.Text) &&
                    zone.Left >= p.GetCurrentAlternative().Line.Left - 0.0003 &&
                    zone.Right <= p.GetCurrentAlternative().Line.Right + 0.0003 &&
                    zone.Top >= p.GetCurrentAlternative().Line.Top - 0.0003 &&
                    zone.Bottom <= p.GetCurrentAlternative().Line.Bottom + 0.0003))
                    {
                        image.SetFieldValue(zone.Text, zone.Left, zone.Top, zone.Width, zone.Height, zone.PageIndex, isFixedSelection);
                    }

                    ViewModel.ImageViewerViewModel.RefreshActions();
                    ViewModel.StateHasChanged(ViewRegions.Zones);

                }


                if (mouseHandlingMode == MouseHandlingMode.FixedSelection)
                {
                    double left = Math.Max(Math.Min(startX / image.ImageWidth, 1), 0);
                    double top = Math.Max(Math.Min(startY / image.ImageHeight, 1), 0);
                    double right = Math.Max(Math.Min((startX + width) / image.ImageWidth, 1), 0);
                    double bottom = Math.Max(Math.Min((startY + height) / image.ImageHeight, 1), 0);

                    // Writes an empty value with the normalized rectangle on the current page.
                    // Width and height are absolute differences, so a reversed drag still gives a
                    // positive size: left 0.6 and right 0.4 give x 0.4 and width 0.2.
                    image.SetFieldValue(
                        string.Empty,
                        Math.Min(left, right),
                        Math.Min(top, bottom),
                        right > left ? right - left : left - right,
                        bottom > top ? bottom - top : top - bottom,
                        image.PageIndex,
                        true);

                    ViewModel.ImageViewerViewModel.RefreshActions();
                    ViewModel.StateHasChanged(ViewRegions.Zones);
                }

                // Runs after either mode to bring the active zone into view; the null-conditional
                // call skips it when no handler is attached.
                ViewModel.StateHasChanged?.Invoke(ViewRegions.ActiveZoneIntoView);

                Log.Debug("End HandleZoneSelection");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error handling the zone selection area");

                // On failure the actions and zones are still rerendered so the view matches
                // whatever state the zones were left in.
                ViewModel.ImageViewerViewModel.RefreshActions();
                ViewModel.StateHasChanged(ViewRegions.Zones);
            }
        }

        /// <summary>
        /// Stores a moved or resized zone's new position and size as sent by script and marks it
        /// active. First throws when no zone has the id; that is logged and the rerender still
        /// runs.
        /// </summary>
        [JSInvokable]
        public void UpdateZoneModified(Guid id, double left, double top, double width, double height)
        {
            try
            {
                Log.Debug("Start UpdateZoneModified {@zoneid}", new { id });

                var image = this.ViewModel.ImageViewerViewModel;
                var zone = this.ViewModel.ImageViewerViewModel.Zones.First(p => p.Id == id);

                zone.X = left;
                zone.Y = top;
                zone.Width = width;
                zone.Height = height;
                zone.IsActive = true;

                Log.Debug("End UpdatezoneModified");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error handling the modified zone");
            }

            ViewModel.StateHasChanged(ViewRegions.Zones);
        }

        /// <summary>
        /// Maps browser key codes to view-model actions. Unlisted codes and 84 do nothing, and only
        /// the D and B cases request a rerender here. Any exception is discarded and not returned
        /// to the script caller.
        /// </summary>
        [JSInvokable]
        public void HandleKeyDown(int key)
        {
            try
            {
                ImageViewerViewModelZ image = this.ViewModel.ImageViewerViewModel;

                switch (key)
                {
                    case 13://s.enter
                        ViewModel.EnterKeyPressed();
                        break;
                    case 68://d
                        ViewModel.IsShowDocumentFieldsCollectionDialog = true;
                        ViewModel.StateHasChanged(ViewRegions.Dialogs);
                        break;
                    case 66://b
                        ViewModel.IsShowBatchFieldsCollectionDialog = true;
                        ViewModel.StateHasChanged(ViewRegions.Dialogs);
                        break;
                    case 69://e
                        // Only users holding the ValidationProperties general claim can toggle the
                        // admin buttons.
                        if (this.ViewModel.HasGeneralClaim(CECommon.ClaimTypesGeneral.ValidationProperties))
                        {
                            this.ViewModel.IsShowAdminButtons = !this.ViewModel.IsShowAdminButtons;
                        }
                        break;
                    case 77://m
                        image.MergeOverlapToSelectedZone();
                        break;
                    case 32://space
                        image.PromoteSelectedZone();
                        break;
                    case 46://del
                        image.DeleteSelectedZones();
                        break;
                    case 84://t
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Log.Debug("Disposing ZoneSelection");
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Drops the ViewModel reference once, which is the only thing the helper holds.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing ZoneSelection {disposing}", disposing);

            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                this.ViewModel = null;
            }

            isDisposed = true;
        }
    }
}
