/*
 * Drives the page image viewer during validation. It tracks the current document, medium, page and
 * field, loads the page image from disk as a base64 data URI, and rebuilds the highlighted
 * selection zones from field extraction results. Changing the medium resets the page to -1.
 * Setting a page then reads the image, records its pixel size and rebuilds the zones, which are
 * scaled by that size. Changing the field, the header type or the show-all flag also rebuilds
 * zones. Each visible change is reported to the parent batch view model through StateHasChanged
 * with the affected view region.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using CECommon.Enums;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Services;

namespace CyteNix.Data.Validation.ImageViewerViewModels
{
    public class ImageViewerViewModel : IDisposable
    {
        private WorkflowDocument? document;
        /// <summary>
        /// Created lazily by Zones, so it is null until first read and again after Dispose.
        /// </summary>
        private List<SelectionZone>? zones = null;
        private FieldBaseViewModel? field;
        private Medium? currentMedium;
        private string? currentImageBase64;
        private ZoomingModes _ZoomingMode = ZoomingModes.PageWhole;
        private bool isMousePanning = false;
        private bool isMouseSelection = true;
        private bool isShowAllZones = true;
        private ZoneHeaderTypes zoneHeaderType = ZoneHeaderTypes.FieldName;
        /// <summary>
        /// Zero-based; -1 means the current medium has no page loaded yet, a value written directly
        /// by the CurrentMedium setter.
        /// </summary>
        private int pageIndex = 0;

        public ZoomingModes ZoomingMode
        {
            get => _ZoomingMode;
            set => _ZoomingMode = value;
        }

        /// <summary>
        /// Document goes through its setter, but zones is still null here, so nothing is cleared.
        /// No medium or page is set, so ImageWidth stays 0 and any zone rebuild yields an empty
        /// list until a page image is loaded.
        /// </summary>
        public ImageViewerViewModel(WorkflowDocument doc, CEActValidation.Settings.ValidationSettings settings, ValidationBatchViewModel parent, ModalService modalService)
        {
            this.Document = doc;
            this.Settings = settings;
            this.Parent = parent;
            this.ModalService = modalService;
        }


        internal ValidationBatchViewModel Parent { get; set; }

        private ModalService ModalService { get; set; }

        /// <summary>
        /// Document file object.
        /// </summary>
        public WorkflowDocument? Document
        {
            
            get => document;
            set
            {
                // Zones belong to the previous document's pages, so they are cleared only when a
                // different document is assigned.
                if (document != value)
                {
                    document = value;
                    zones?.Clear();
                }
            }
        }

        /// <summary>
        /// The image width in pixels of the current page.
        /// </summary>
        public int ImageWidth { get; set; }

        /// <summary>
        /// The image height in pixels of the current page.
        /// </summary>
        public int ImageHeight { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool isDisposed = false;

        /// <summary>
        /// The isDisposed flag makes a second call do nothing. References are released through the
        /// property setters, and Parent is cleared last because the CurrentImageBase64 setter still
        /// reports through Parent when it changes the value.
        /// </summary>
        protected virtual void Dispose(bool disposing) 
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if(zones != null)
                    {
                        zones.Clear();
                        zones = null;
                    }
                
                    CurrentMedium = null;
                    CurrentImageBase64 = null;
                    Document = null;
                    Settings = null;
                    CurrentMedium = null;
                    ModalService = null;
                    Parent = null;
                }

                isDisposed = true;
            }
        }

        /// <summary>
        /// The validation settings.
        /// </summary>
        public CEActValidation.Settings.ValidationSettings Settings { get ; set; }

        /// <summary>
        /// Returns the live backing list and creates it on first access. UpdateZoneSelectionZones
        /// clears and refills this same list, so a caller holding it sees the new zones.
        /// </summary>
        [JsonIgnore]
        public List<SelectionZone> Zones
        {
            get
            {
                if (zones == null)
                {
                    zones = new List<SelectionZone>();
                }
                return zones;
            }
        }

        /// <summary>
        /// Clears and refills the zone list for the current page and medium, then asks the parent
        /// to redraw the zones region. Each rebuild creates new SelectionZone objects, so zone Ids
        /// change every time.
        /// </summary>
        public void UpdateZoneSelectionZones()
        {
            ValidationBatchViewModel vm = Parent;
            zones?.Clear();

            // With no page image loaded the pixel size is unknown, so the list is left empty and
            // only the redraw is requested.
            if (ImageWidth == 0)
            {
                Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                return; 
            }

            // Show-all adds zones for each visible field except the current one, keeping only
            // alternatives that have a line on this page and medium. The current field is left out
            // here so that it appears once, marked selected, below.
            if (this.IsShowAllZones)
            {
                foreach (var fieldViewModel in vm.FieldsViewModel.Fields.Where(p => p.Field is not null && p.Field.IsVisible && p != this.Field))
                {
                    fieldViewModel.Field.ExtractionResult.Alternatives.Where(p => p.Line != null && p.PageIndex == this.PageIndex && p.MediaIndex == this.CurrentMediaIndex).ToList().ForEach(p => this.Zones.Add(new SelectionZone(ImageWidth, ImageHeight, p, fieldViewModel.Field.ExtractionResult, this.ZoneHeaderType)));
                }

                #region Add the table cell zones (FSU-689)
                // Table cells are collected separately through each table's rows with the same
                // page and medium filter, and they are added whichever field is current.
                foreach (FieldTableViewModel fieldTableViewModel in vm.FieldsViewModel.Fields.Where(p => p is FieldTableViewModel))
                {
                    foreach (FieldTableRowViewModel row in fieldTableViewModel.Rows)
                        foreach (FieldTableFieldViewModel field in row.Fields.Where(p => p.Alternative.Line != null && p.Alternative.PageIndex == PageIndex && p.Alternative.MediaIndex == CurrentMediaIndex).ToList())
                        {
                            this.Zones.Add(new SelectionZone(ImageWidth, ImageHeight, field.Alternative, field.Field.ExtractionResult, this.ZoneHeaderType));
                        }
                }
                #endregion
            }

            // The current field's zones are added even with show-all off and are marked
            // IsSelected, which makes them green. A whole table field adds none here.
            if (Field != null)
            {
                if (Field is not FieldTableViewModel)
                {
                    Field.Field.ExtractionResult.Alternatives.Where(p => p.Line != null && p.PageIndex == this.PageIndex && p.MediaIndex == this.CurrentMediaIndex).ToList().ForEach(p => this.Zones.Add(new SelectionZone(ImageWidth, ImageHeight, p, Field.Field.ExtractionResult, this.ZoneHeaderType) { IsSelected = true }));
                }
            }

            Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
        }

        /// <summary>
        /// Gets and sets the current field object.
        /// </summary>
        public FieldBaseViewModel? Field
        {
            get => @field;
            set
            {
                if (@field != value)
                {
                    @field = value;

                    // CurrentAlternative reads the new @field, so this jump to the field's page
                    // must come after the assignment. The PageIndex setter may itself rebuild
                    // zones, and the rebuild below runs in any case.
                    if (CurrentAlternative is not null && CurrentAlternative.Line != null)
                    {
                        PageIndex = CurrentAlternative.PageIndex;
                    }

                    UpdateZoneSelectionZones();
                }
            }
        }

        /// <summary>
        /// The current medium object.
        /// </summary>
        public Medium? CurrentMedium
        {
            get => currentMedium;
            set
            {
                // The media index is refreshed on every assignment, even an equal one; null maps
                // to 0.
                this.CurrentMediaIndex = value is null ? 0 : Document.Media.IndexOf(value);
                
                if (currentMedium is null ||  !currentMedium.Equals(value))
                {
                    currentMedium = value;
                    // The backing field is written instead of PageIndex so that no image loads
                    // yet. Because -1 differs from any real index, the next PageIndex assignment
                    // loads the new medium's image, even when it names the same page number as
                    // before.
                    pageIndex = -1;

                    if (currentMedium is not null)
                    {
                        UpdateZoneSelectionZones();
                    }
                }
            }
        }

        /// <summary>
        /// Position of CurrentMedium within Document.Media, used to filter alternatives by
        /// MediaIndex when zones are built.
        /// </summary>
        private int CurrentMediaIndex { get; set; } = 0;

        public string? CurrentImage
        {
            get
            {
                // The base is the grandparent of the folder that holds CurrentExternalObjectPath;
                // for a/b/c/d/file it is a/b. Both paths are lowercased, so the working-folder
                // prefix is matched without regard to case, and the returned path is entirely
                // lowercase.
                var basePath = Directory.GetParent(Parent.CurrentExternalObjectPath!).Parent.Parent.FullName.ToLower();

                if (currentMedium is null || PageIndex < 0)
                {
                    return null;
                }

                // First throws when no page has the current index, whereas CurrentValidationPage
                // returns null in that case.
                return CurrentMedium.ValidationPages.First(p => p.Index == PageIndex).FileName.ToLower().Replace(Parent.DocProcess.SessionWorkingFolder.ToLower(), basePath);
            }
        }

        public string? CurrentImageBase64
        {
            get
            {
                return currentImageBase64;
            }
            set
            {
                // Notifies the image region whenever the stored value is null or differs from the
                // new one, so assigning null over null still triggers a redraw.
                if (currentImageBase64 == null || !currentImageBase64.Equals(value))
                {
                    currentImageBase64 = value;
                    Parent.StateHasChanged?.Invoke(ViewRegions.Image);
                }
            }
        }

        public ValidationPage? CurrentValidationPage
        {
            get
            {
                if (currentMedium == null || PageIndex < 0)
                {
                    return null;
                }
                return CurrentMedium.ValidationPages.FirstOrDefault(p => p.Index == PageIndex);
            }
        }

        public bool IsMousePanning
        {
            get => isMousePanning;
            set
            {
                // Panning and selection are kept as opposites, because setting one sets the other.
                // The inner call stops at its own equality check, so one change sends two
                // zone-region notifications.
                if (isMousePanning != value)
                {
                    isMousePanning = value;
                    IsMouseSelection = !value;
                    Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                }
            }
        }

        public bool IsMouseSelection
        {
            get => isMouseSelection;
            set
            {
                if (isMouseSelection != value)
                {
                    isMouseSelection = value;
                    IsMousePanning = !value;
                    Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                }
            }
        }

        public bool IsShowAllZones
        {
            get => isShowAllZones;
            set
            {
                // Unlike the other setters, this one rebuilds zones even when the value is
                // unchanged.
                this.isShowAllZones = value;
                UpdateZoneSelectionZones();
            }
        }

        public ZoneHeaderTypes ZoneHeaderType
        {
            get => zoneHeaderType;
            set
            {
                if (zoneHeaderType != value)
                {
                    zoneHeaderType = value;
                    UpdateZoneSelectionZones();
                }
            }
        }

        /// <summary>
        /// Turns a click or drag on the page into OCR words, comparing the coordinates directly
        /// with word positions, so they must be in the same units as the words. It returns (null,
        /// false) when nothing is found or on error. isFreeZone is true when the collected words do
        /// not all share one top and one bottom.
        /// </summary>
        internal (OcrLine? line, bool isFreeZone) GetZoneFromRect(double x1, double y1, double x2, double y2)
        {
            Parent.LogDebug("Start GetZoneFromRext");
            // Prefers a WordTotals result tied to a profile (non-empty ProfileId) and otherwise
            // takes any WordTotals result. With neither, the method returns (null, false).
            var result = this.CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.WordTotals && p.ProfileId != default(Guid)) ?? this.CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.WordTotals);

            if (result != null)
            {
                try
                {
                    var page = result.Pages.FirstOrDefault(p => p.PageIndex == PageIndex);

                    if (page != null)
                    {
                        OcrLine zone = new();

                        // A zero width or height counts as a click. The first word whose box
                        // contains the point is taken, unless a removed zone also contains that
                        // point.
                        if (x2 == x1 || y2 == y1)
                        {
                            OcrWord? targetWord = page.Words.FirstOrDefault(p => p.Left <= x1 && p.Left + p.Width >= x1 && p.Top <= y1 && p.Top + p.Height >= y1);

                            if (targetWord is not null)
                            {
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p => p.Left <= x1 && p.Left + p.Width >= x1 && p.Top <= y1 && p.Top + p.Height >= y1)) //#FSU-2557: don't add line if original line was deleted
                                {
                                    zone.Words.Add(targetWord);
                                    return (zone, false);
                                }
                                else
                                    return (null, false);
                            }
                        }
                        else if (x2 > x1 && y2 > y1)
                        {
                            // A drag takes every word that overlaps the rectangle at all, not only
                            // words fully inside it. A word is skipped when its top-left corner
                            // lies in a removed zone. A rectangle with x2 < x1 or y2 < y1 matches
                            // neither branch and yields no words.
                            IEnumerable<OcrWord> words = page.Words.Where(p => p.Left + p.Width >= x1 && p.Left <= x2 && (p.Top + p.Height >= y1 && p.Top <= y2));

                            foreach (var word in words)
                            {
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p => p.Left <= word.Left && p.Left + p.Width >= word.Left && p.Top <= word.Top && p.Top + p.Height >= word.Top)) //#FSU-2557: don't add line if original line was deleted
                                    zone.Words.Add(word);
                            }
                        }

                        // Example: two words with top 0.10 and equal bottoms give (zone, false).
                        // Adding a word from the next line with top 0.15 gives (zone, true).
                        if (zone.Words.Any())
                        {
                            double top = zone.Words[0].Top;
                            double bottom = zone.Words[0].Bottom;

                            if (zone.Words.Any(p => p.Top != top || p.Bottom != bottom))
                            {
                                return (zone, true);
                            }

                            return (zone, false);
                        }
                    }

                    // Reached only when no words were collected, because the paths that find words
                    // return earlier.
                    Parent.LogDebug("End GetZoneFromRect");
                }
                catch (Exception excep)
                {
                    // Failures are logged and reported to the user as a general error, then the
                    // method falls through to (null, false).
                    Parent.LogError(excep, "Words not collected from the OCRresults");
                    Parent.SendError("Message_Error_GeneralError");
                }
            }
            return (null, false);
        }

        public int PageCount
        {
            get
            {
                if (this.CurrentMedium != null)
                {
                    return this.CurrentMedium.ValidationPages.Count;
                }
                return 0;
            }
        }

        internal void SetPageIndexViewer(object s)
        {
            try
            {
                // Takes a 1-based page number from the UI. Values outside 1..PageCount are
                // ignored, and a parse failure is swallowed without any message.
                var value = Int32.Parse(s.ToString());

                if (value > 0 && value <= this.PageCount)
                {
                    this.PageIndexViewer = value;
                }

            }
            catch (Exception e)
            { }
        }
        /// <summary>
        /// The current page index on the viewer. The value ranges between 1 and document page count.
        /// </summary>
        public int PageIndexViewer
        {
            // Example: PageIndex 0 shows as page 1, and entering 3 sets PageIndex to 2.
            get => PageIndex + 1;
            set => PageIndex = value - 1;
        }

        public string PageIndexViewerString
        {
            get => PageIndexViewer.ToString();
        }

        /// <summary>
        /// The current page index. The value ranges between 0 and the document page count less one.
        /// </summary>
        public int PageIndex
        {
            get => pageIndex;
            set
            {
                // Without a medium the index is not stored and only the zones are rebuilt.
                if (CurrentMedium is null)
                {
                    UpdateZoneSelectionZones();
                    return;
                }

                // Only a changed index no greater than PageCount is applied. A negative value,
                // such as -1 after a medium change, is stored but stops before any image loads.
                if (PageIndex != value && value <= this.PageCount)
                {
                    pageIndex = value;

                    if (pageIndex < 0)
                    {
                        return;
                    }

                    Parent.LogDebug($"Set PageIndex, load image {pageIndex}");
                    // Keeps the selection in the page list in step with the viewer.
                    Parent.PagesViewModel.SelectedPageIndex = pageIndex;

                    try
                    {
                        // Open the image file, get the dimensions, and read through it for the base64.
                        using (var fs = File.OpenRead(CurrentImage))
                        {
                            // The image is decoded only to read its pixel size. The same stream is
                            // then rewound and read whole to build the data URI.
                            using (var img = Image.FromStream(fs, false, false))
                            {
                                this.ImageWidth = img.Width;
                                this.ImageHeight = img.Height;
                            }

                            fs.Seek(0, SeekOrigin.Begin);
                            byte[] bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, bytes.Length);
                            fs.Close();
                            CurrentImageBase64 = $"data:image/jpg;base64,{Convert.ToBase64String(bytes)}";
                        }

                        // Zones are rebuilt only after ImageWidth and ImageHeight are set, because
                        // each SelectionZone scales fractional positions by them.
                        UpdateZoneSelectionZones();
                        Parent.LogDebug($"PageIndex set");
                    }
                    catch (Exception ex)
                    {
                        // A failed load is logged and not rethrown.
                        Parent.LogError(ex, $"Could not load image {pageIndex}");
                    }
                }
            }
        }

        /// <summary>
        /// PagePrev and PageNext keep navigation within 0..PageCount-1, so each does nothing at its
        /// end.
        /// </summary>
        internal void PagePrev()
        {
            if (this.PageIndex > 0)
            {
                this.PageIndex--;
            }
        }

        internal void PageFirst()
        {
            this.PageIndex = 0;
        }

        internal void PageLast()
        {
            // With no medium PageCount is 0, so this assigns -1, and the PageIndex setter then
            // only refreshes the zones.
            this.PageIndex = this.PageCount - 1;
        }

        internal void PageNext()
        {
            if (this.PageIndex < this.PageCount - 1)
            {
                this.PageIndex++;
            }
        }

        public bool PageDeleteVisibility
        {
            get => true; 
        }

        public bool IsPageDeleteFlagged
        {
            // False when there is no current page.
            get => CurrentValidationPage?.IsFlaggedDeletion == true;

            set
            {
                var page = CurrentValidationPage;
                page.IsFlaggedDeletion = value;

                //update the light box so deleting works while viewing a page.
                Parent.StateHasChanged(ViewRegions.ImageOverlay);
            }
        }

        public bool IsPageEditable
        {
            get => !IsPageDeleteFlagged;
        }

        public bool CanDeletePage
        {
            // Example: for a single PDF medium with three pages, two of them already flagged, only
            // one page is unflagged, so deletion is allowed only while the current page is itself
            // flagged. A document with several media never allows it.
            get
            {
                // We should be able to delete a page if the media is singular and more than one page.
                if (this.Document is not null && this.Document.Media.Count == 1 && this.currentMedium is not null)
                {
                    // Check that there is more than one page available to delete.
                    if (this.CurrentMedium.ValidationPages.Count(q => q.IsFlaggedDeletion == false) > 1 || this.IsPageDeleteFlagged == true)
                    {
                        // Pages can only be deleted on PDF files.
                        return Path.GetExtension(this.currentMedium.FileName).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase);
                    }
                }

                // Default return is false.
                return false;
            }
        }

        public bool ImageOverlayVisibility
        {
            // The overlay shows exactly when the current page is flagged for deletion.
            get => IsPageDeleteFlagged;
        }

        /// <summary>
        /// The alternative used to pick a page when the field changes. It is null for a whole
        /// table, the cell's own alternative for a table cell, and otherwise the first alternative,
        /// but only if that alternative has a line.
        /// </summary>
        private IAlternative? CurrentAlternative
        {
            get
            {
                if (@field is FieldTableViewModel)
                {
                    return null;
                }
                else if (@field is not null && @field.Field.ExtractionResult.Alternatives.Any())
                {
                    if (@field is FieldTableFieldViewModel)
                    {
                        return ((FieldTableFieldViewModel)@field).Alternative;
                    }
                    else if(@field.Field.ExtractionResult.Alternatives.First().Line is not null)
                    {
                        return @field.Field.ExtractionResult.Alternatives.FirstOrDefault();
                    }
                }

                return null;
            }
        }

        public void SetFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, bool isMultiZone)
        {
            if (Field is not null)
            {
                // Passes the viewer's current PageIndex and the position of CurrentMedium in
                // Document.Media, then rebuilds the zones so they reflect the update.
                Field.UpdateFieldValue(value, x1, y1, width, height, this.PageIndex, Document.Media.IndexOf(CurrentMedium));
            }

            UpdateZoneSelectionZones();
        }
    }
}
