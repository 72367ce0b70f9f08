/*
 * Keeps the review state of one document's page image: the chosen medium and page, the page image
 * as a base64 data URI with its pixel size, and the selection zones drawn over it. Setting the
 * medium resets the page to -1. Setting PageIndex then loads the image file, records its size and
 * rebuilds Zones from every field's extraction alternatives on that page and medium.
 * GetZoneFromRect turns a click or a dragged rectangle into OCR words, and SetFieldValue writes a
 * chosen box back into the active field. Changes reach Parent through StateHasChanged, tagged with
 * the view region to redraw.
 */
using System.Linq;
using CECommon.Structures;
using CEActDocReview.Settings;
using CECommon.Enums;
using System.IO;
using CyteNix.Data.Validation.FieldsViewModels;
using CECommon.Interfaces;
using Telerik.Blazor.Components;
using Serilog;
using System;
using System.Collections.Generic;

namespace CyteNix.Data.DocReview.ImageViewerViewModels;

public class ImageViewerViewModelD : IDisposable
{
    #region private fields

    private WorkflowDocument document;
    private List<SelectionZoneD> zones;
    private FieldBaseViewModel field;
    private Medium currentMedium;
    private string currentImageBase64;
    private bool isMousePanning;
    /// <summary>
    /// Selection mode starts on, so panning starts off; the two setters keep these flags opposite.
    /// </summary>
    private bool isMouseSelection = true;
    private bool isShowAllZones = true;
    private int pageIndex;
    private bool isDisposed;

    #endregion

    #region constructor

    public ImageViewerViewModelD(WorkflowDocument doc, DocReviewSettings settings, DocReviewBatchViewModel parent)
    {
        Document = doc;
        Settings = settings;
        Parent = parent;
    }

    #endregion

    internal DocReviewBatchViewModel Parent { get; set; }

    public WorkflowDocument Document
    {
        get => document;
        set
        {
            if (document != value)
            {
                document = value;
                // Zones built for the old document no longer apply, so they are dropped; the list
                // may still be null here because Zones creates it only on first read.
                zones?.Clear();
            }
        }
    }

    public int ImageWidth { get; set; }
    public int ImageHeight { get; set; }
    public DocReviewSettings Settings { get; set; }

    public List<SelectionZoneD> Zones
    {
        get
        {
            // Created on first read, so callers never get null.
            return zones ?? (zones = new List<SelectionZoneD>());
        }
    }

    public ZoomingModes ZoomingMode { get; set; } = ZoomingModes.PageWhole;

    #region public methods

    public void UpdateZoneSelectionZones()
    {
        var docViewModel = Parent;

        zones?.Clear();

        // ImageWidth stays 0 until a page image has loaded, and zones are scaled by it, so before
        // that the list is only cleared.
        if (ImageWidth != 0)
        {
            // Every other field's alternatives on the current page and medium become plain zones;
            // the active Field is skipped here and added last with IsSelected set.
            foreach (var f in docViewModel.FieldsViewModel.Fields.Where(p => p.Field != null && !ReferenceEquals(p, Field)))
            {
                f.Field.ExtractionResult.Alternatives.Where(p => p.Line != null && p.PageIndex == PageIndex && p.MediaIndex == CurrentMediaIndex).ToList().ForEach(
                    p => Zones.Add(new SelectionZoneD(ImageWidth, ImageHeight, p, f.Field.ExtractionResult)));
            }

            if (Field != null)
            {
                Field.Field.ExtractionResult.Alternatives.Where(p => p.Line != null && p.PageIndex == PageIndex && p.MediaIndex == CurrentMediaIndex).ToList().ForEach(
                    p => Zones.Add(new SelectionZoneD(ImageWidth, ImageHeight, p, Field.Field.ExtractionResult) { IsSelected = true }));
            }
        }

        // The Zones region is notified even when nothing was built, so stale zones are also
        // cleared from the view.
        Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
    }

    public FieldBaseViewModel Field
    {
        get => field;
        set
        {
            if (field != value)
            {
                field = value;
                // When the new field's first alternative has a box, the viewer jumps to its page;
                // that setter loads the image and rebuilds zones itself, and the rebuild below
                // covers the case where the page does not change.
                if (CurrentAlternative?.Line != null)
                {
                    PageIndex = CurrentAlternative.PageIndex;
                }
                UpdateZoneSelectionZones();
            }
        }
    }

    public Medium CurrentMedium
    {
        get => currentMedium;
        set
        {
            // The index is recomputed before the equality check, so it refreshes even when the
            // same medium is set again; null maps to 0, and IndexOf gives -1 for a medium not in
            // Document.Media.
            CurrentMediaIndex = value == null ? 0 : Document.Media.IndexOf(value);

            if (currentMedium != null && currentMedium.Equals(value))
            {
                return;
            }

            currentMedium = value;
            // Writing the field skips the PageIndex setter, so no image loads, and CurrentImage
            // and CurrentValidationPage return null until a page is chosen.
            pageIndex = -1;

            if (currentMedium != null)
            {
                UpdateZoneSelectionZones();
            }
        }
    }

    int currentMediaIndex;
    int CurrentMediaIndex { get => currentMediaIndex; set => currentMediaIndex = value; }

    public string CurrentImage
    {
        get
        {
            // Rebases the stored page file name from the session working folder onto the directory
            // three levels above CurrentExternalObjectPath: for a/b/c/d/obj, GetParent gives
            // a/b/c/d and the two Parent steps give a/b. Both sides are lowercased, so the replace
            // ignores case and the result is lowercase. This runs before the null check, so the
            // path must resolve even when no page is set.
            var workfolder = Directory.GetParent(Parent.CurrentExternalObjectPath)!.Parent!.Parent.FullName.ToLower();
            var x = currentMedium;
            if (x == null || PageIndex < 0)
            {
                return null;
            }

            // First throws when the medium has no page with this index.
            return CurrentMedium.ValidationPages.First(p => p.Index == PageIndex).FileName.ToLower().Replace(Parent.DocProcess.SessionWorkingFolder.ToLower(), workfolder);
        }
    }

    public string CurrentImageBase64
    {
        get => currentImageBase64;
        set
        {
            currentImageBase64 = value;
            Parent?.StateHasChanged?.Invoke(ViewRegions.Image);
        }
    }

    public ValidationPage CurrentValidationPage
    {
        get
        {
            if (currentMedium == null || PageIndex < 0)
            {
                return null;
            }

            // FirstOrDefault here, so a missing page gives null rather than an exception.
            return CurrentMedium.ValidationPages.FirstOrDefault(p => p.Index == PageIndex);
        }
    }

    public bool IsMousePanning
    {
        get => isMousePanning;
        set
        {
            if (isMousePanning != value)
            {
                isMousePanning = value;
                // Each mode setter calls the other with the opposite value; the inequality guard
                // stops the call from bouncing back, so one change sends two Zones notifications.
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
            // Rebuilds zones on every assignment, even when the value is unchanged.
            isShowAllZones = value;
            UpdateZoneSelectionZones();
        }
    }

    internal (OcrLine newZone, bool isMulti) GetZoneFromRect(double x1, double y1, double x2, double y2)
    {
        Log.Debug("Start GetZoneFromRext");

        var wordsResult = CurrentMedium.OcrResults;
        // Prefers an ABBYY OCR result with a non-empty ProfileId and falls back to any ABBYY
        // result; with neither, the method returns (null, false).
        var ocr = wordsResult?.FirstOrDefault(p => p.ResultType == RecogResultTypes.AbbyOcr && p.ProfileId != Guid.Empty)
                  ?? wordsResult?.FirstOrDefault(p => p.ResultType == RecogResultTypes.AbbyOcr);
        if (ocr != null)
        {
            try
            {
                var wordsResults = ocr.Pages.FirstOrDefault(p => p.PageIndex == PageIndex);
                if (wordsResults != null)
                {
                    var newZone = new OcrLine();
                    // A rectangle with zero width or height counts as a click at (x1, y1): the
                    // first word containing that point is taken, unless the point lies in one of
                    // the document's removed zones, which gives (null, false).
                    if (x2 == x1 || y2 == y1)
                    {
                        var wordtmp = wordsResults.Words.FirstOrDefault(p => p.Left <= x1 && p.Left + p.Width >= x1 && p.Top <= y1 && p.Top + p.Height >= y1);
                        if (wordtmp != null)
                        {
                            if (Document.RemovedZones == null || !Document.RemovedZones.Any(p => p.Left <= x1 && p.Left + p.Width >= x1 && p.Top <= y1 && p.Top + p.Height >= y1))
                            {
                                newZone.Words.Add(wordtmp);
                                return (newZone, false);
                            }

                            return (null, false);
                        }
                    }
                    else
                    {
                        // Only a rectangle dragged down and right is accepted; other drags collect
                        // no words and end in (null, false). A word is taken when its box overlaps
                        // the rectangle at all, and dropped when its top-left corner lies in a
                        // removed zone.
                        if (x2 > x1 && y2 > y1)
                        {
                            var words = wordsResults.Words.Where(p => p.Left + p.Width >= x1 && p.Left <= x2 && p.Top + p.Height >= y1 && p.Top <= y2);

                            foreach (var w in words)
                            {
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p => p.Left <= w.Left && p.Left + p.Width >= w.Left && p.Top <= w.Top && p.Top + p.Height >= w.Top))
                                {
                                    newZone.Words.Add(w);
                                }
                            }
                        }
                    }

                    if (newZone.Words.Any())
                    {
                        var h = newZone.Words[0].Top;
                        var v = newZone.Words[0].Bottom;
                        // isMulti is true when any word's Top or Bottom differs from the first
                        // word's, meaning the selection covers more than one text line.
                        if (newZone.Words.Any(p => p.Top != h || p.Bottom != v))
                        {
                            return (newZone, true);
                        }
                        return (newZone, false);
                    }
                }

                Log.Debug("End GetZoneFromRect");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Words not collected from the OCRresults");
                // The failure is logged and reported to Parent under a message key, and the method
                // falls through to (null, false).
                Parent.SendError("Message_Error_GeneralError");
            }
        }

        return (null, false);
    }

    public int PageCount => CurrentMedium != null ? CurrentMedium.ValidationPages.Count : 0;
    

    internal void SetPageIndexViewer(object s)
    {
        try
        {
            // Takes a 1-based page number as text; unparsable, null or out-of-range input is
            // ignored and the page stays as it is.
            var i = int.Parse(s.ToString());
            if (i > 0 && i <= PageCount)
            {
                PageIndexViewer = i;
            }
        }
        catch (Exception)
        {
        }
    }

    public int PageIndexViewer
    {
        // 1-based number for display: PageIndexViewer 3 means PageIndex 2.
        get => PageIndex + 1;
        set => PageIndex = value - 1;
    }

    public string PageIndexViewerString => PageIndexViewer.ToString();

    public int PageIndex
    {
        get => pageIndex;
        set
        {
            // Without a medium there is no image to load, so the value is dropped and only the
            // zones are rebuilt.
            if (currentMedium == null)
            {
                UpdateZoneSelectionZones();
                return;
            }

            // Setting the same index does nothing, and a negative value is stored without loading,
            // which is how -1 marks no page.
            if (PageIndex != value && value <= PageCount)
            {
                pageIndex = value;

                if (pageIndex < 0)
                {
                    return;
                }

                Log.Debug("Set PageIndex, load image {@pageindex}", new { pageIndex });
                // Keeps the page list's selection in step with the viewer.
                Parent.PagesViewModel.SelectedPageIndex = pageIndex;

                try
                {
                    // The stream is read once for the pixel size, without embedded colour
                    // management or image data validation, then rewound and read as raw bytes for
                    // the data URI. The index is stored before this, so on failure the new index
                    // stays while the size and image keep the previous page's values.
                    using (var stream = File.OpenRead(CurrentImage))
                    {
                        using (var img = System.Drawing.Image.FromStream(stream, false, false))
                        {
                            ImageWidth = img.Width;
                            ImageHeight = img.Height;
                        }

                        stream.Seek(0, SeekOrigin.Begin);
                        var imageBytes = new byte[stream.Length];
                        stream.Read(imageBytes, 0, imageBytes.Length);
                        stream.Close();

                        CurrentImageBase64 = $"data:image/jpg;base64,{Convert.ToBase64String(imageBytes)}";
                    }

                    // Zones are scaled by the new ImageWidth and ImageHeight, so they are rebuilt
                    // only after the image is measured.
                    UpdateZoneSelectionZones();
                    Log.Debug("PageIndex set");
                }
                catch (Exception e)
                {
                    Log.Error(e, "Could not load image {pageIndex}", pageIndex);
                }
            }
        }
    }

    internal void PagePrev()
    {
        if (PageIndex > 0)
        {
            PageIndex--;
        }
    }

    internal void PageFirst()
    {
        PageIndex = 0;
    }

    internal void PageLast()
    {
        // With no medium PageCount is 0, so this sets -1.
        PageIndex = PageCount - 1;
    }

    internal void PageNext()
    {
        if (PageIndex < PageCount - 1)
        {
            PageIndex++;
        }
    }

    public bool PageDeleteVisibility => true;

    public bool IsPageDeleteFlagged
    {
        get => CurrentValidationPage?.IsFlaggedDeletion ?? false;
        set
        {
            // Needs a current page; the getter falls back to false without one, but this setter
            // does not.
            CurrentValidationPage.IsFlaggedDeletion = value;
            Parent.StateHasChanged.Invoke(ViewRegions.ImageOverlay);
        }
    }

    public bool IsPageEditable => !IsPageDeleteFlagged;

    /// <summary>
    /// Checks whether the Current Page can be deleted
    /// </summary>
    public bool CanDeletePage
    {
        get
        {
            // True only for a document with a single medium that is a PDF, and only while more
            // than one page is unflagged or the current page is already flagged. Example: 3 pages
            // with 2 flagged leave 1 unflagged, so an unflagged current page gives false and a
            // flagged one gives true.
            if (Document != null && Document.Media.Count == 1 && currentMedium != null)
            {
                if (CurrentMedium.ValidationPages.Count(q => !q.IsFlaggedDeletion) > 1
                    || IsPageDeleteFlagged)
                {
                    return Path.GetExtension(currentMedium.FileName)
                        .Equals(".pdf", StringComparison.InvariantCultureIgnoreCase);
                }
            }

            return false;
        }
    }

    public bool ImageOverlayVisibility => IsPageDeleteFlagged;
    #endregion

    #region private properties

    /// <summary>
    /// Alternative that locates the field's page: null for a whole table; a table cell uses its own
    /// Alternative; any other field uses its first alternative, but only when that has a Line. The
    /// property pattern also yields null when Field, its extraction result or its alternatives are
    /// null or empty.
    /// </summary>
    private IAlternative CurrentAlternative =>
        Field is FieldTableViewModel ? null : Field is { Field.ExtractionResult.Alternatives.Count: > 0 }
            ? Field is FieldTableFieldViewModel fieldTableFieldViewModel
                ? fieldTableFieldViewModel.Alternative
                : Field.Field.ExtractionResult.Alternatives.First().Line != null
                    ? Field.Field.ExtractionResult.Alternatives.FirstOrDefault()
                    : null
            : null;
    #endregion

    public void SetFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, bool isMultiZone)
    {
        // The box goes to the active field with the viewer's PageIndex and the current medium's
        // position in Document.Media; when Field is null nothing is written, but zones are still
        // rebuilt.
        Field?.UpdateFieldValue(value, x1, y1, width, height, PageIndex, Document.Media.IndexOf(CurrentMedium));
        UpdateZoneSelectionZones();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // A second Dispose call does nothing.
        if (isDisposed)
        {
            return;
        }

        if (disposing)
        {
            // Parent is cleared last because the CurrentImageBase64 setter still uses it to
            // request an Image redraw; setting CurrentMedium to null resets the page to -1, and
            // setting Document to null drops the zones.
            CurrentMedium = null;
            CurrentImageBase64 = null;
            Document = null;
            Settings = null;
            CurrentMedium = null;
            Parent = null;
        }

        isDisposed = true;
    }
}
