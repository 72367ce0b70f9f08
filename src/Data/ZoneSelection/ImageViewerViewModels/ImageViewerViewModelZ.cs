/*
 * Backs the zone-selection image viewer. Changing CurrentMedium or PageIndex loads the page image
 * as a base64 data URL and records its pixel size. UpdateZoneSelectionZones then rebuilds Zones
 * from the alternatives of the current field, the alternatives of the other fields and the content
 * search hits. While that rebuild runs, Zones_CollectionChanged is detached. At every other time,
 * adding a zone to Zones moves its alternative into Parent.ZoneSelectionField as confirmed, and
 * removing a zone takes it out again. The zone actions (delete, promote, merge, extrapolate,
 * white/black-list, clear, description values) edit extraction results directly, record their
 * steps in UndoItems, rebuild the zones and reselect by alternative reference, because the later
 * steps are driven by SelectedZones. Parent carries logging, translations, error and message
 * display, spinners and the redraw requests for each view region.
 */
using CECommon;
using CECommon.Enums;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;
using CEScriptObjects;
using CEActZoneSelection.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using MatBlazor;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;
using System.IO;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using System.Collections.Specialized;
using Microsoft.AspNetCore.Components;
using CyteNix.Services;
using CyteNix.Data.ZoneSelection.StructureViewModels;

#pragma warning disable CS8618
#pragma warning disable CS8632
#pragma warning disable CS8619
#pragma warning disable CS8600
#pragma warning disable CS8602
#pragma warning disable CS8601
#pragma warning disable CS8603
#pragma warning disable CS8625

namespace CyteNix.Data.ZoneSelection.ImageViewerViewModels
{
    public partial class ImageViewerViewModelZ : IDisposable
    {
        /// <summary>
        /// Starts at page width; the class only stores the mode for the view to read and change.
        /// </summary>
        public ZoomingModes ZoomingMode { get; set; } = ZoomingModes.PageWidth;

        /// <summary>
        /// Backing field for Document; the setter clears the zone list whenever a different
        /// document is assigned.
        /// </summary>
        private WorkflowDocument document;
        /// <summary>
        /// Owning batch view model. Most methods use it for logging, translations, error messages,
        /// redraw requests and the current field and document, so it must be set before any of them
        /// run.
        /// </summary>
        internal ZoneSelectionBatchViewModel Parent { get; set; }
        /// <summary>
        /// Copied from Settings whenever a different non-null settings object is assigned. It feeds
        /// the description value sub-menu, the description dialog and
        /// ReloadDescriptionValueDictionary.
        /// </summary>
        internal Dictionary DescriptionValueDictionary { get; set; }

        private ModalService ModalService { get; set; }


        /// <summary>
        /// Selection and panning are kept opposite by the two mouse-mode properties; selection is
        /// the starting mode.
        /// </summary>
        private bool isMouseSelection = true;

        private ZoneSelectionSettings settings;

        /// <summary>
        /// Cleared by Zones_CollectionChanged each time a zone is added to Zones outside a rebuild.
        /// </summary>
        List<SelectionZoneZ> selectedZonesGrid = new();
        public List<SelectionZoneZ> SelectedZonesGrid
        {
            get { return selectedZonesGrid; }
            set { selectedZonesGrid = value; }
        }

        /// <summary>
        /// Holds the entries of the most recent undoable action only. Each action clears the list
        /// before recording (white-list extrapolation and black-list deletion append instead), and
        /// UndoLastAction replays every entry and then empties it.
        /// </summary>
        private List<UndoItem> UndoItems { get; } = new();

        /// <summary>
        /// Null until a medium is assigned; while null, page-based properties return null, 0 or
        /// false.
        /// </summary>
        private Medium? currentMedium;
        /// <summary>
        /// Data URL of the loaded page image; written only through CurrentImageBase64 so that the
        /// image region is redrawn.
        /// </summary>
        private string? currentImageBase64;
        private bool isMousePanning;
        private ZoneHeaderTypes zoneHeaderType;
        /// <summary>
        /// Zero-based index into the current medium's pages. The value -1 means no page is loaded,
        /// and the zone rebuild then adds nothing.
        /// </summary>
        private int pageIndex;
        /// <summary>
        /// Created lazily by the Zones getter, which attaches Zones_CollectionChanged at the same
        /// time.
        /// </summary>
        private ObservableCollection<SelectionZoneZ> zones;
        private bool isDisposed;

        #region Constructor
        /// <summary>
        /// The instance of the imageviewerviewmodel; keeps track of displaying zones, zoomlevel, selected pages, etc.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="settings"></param>
        public ImageViewerViewModelZ(WorkflowDocument doc, ZoneSelectionSettings settings, ZoneSelectionBatchViewModel parent, ModalService modalService)
        {
            // Document and Settings are assigned before Parent. Neither setter touches Parent, and
            // zones is still null here, so nothing is cleared; the Settings setter also picks up
            // the description value dictionary.
            Document = doc;
            Settings = settings;
            Parent = parent;
            ModalService = modalService;
        }
        #endregion

        #region General
        public WorkflowDocument Document
        {
            get { return document; }
            // Clearing raises a Reset event, which the handler ignores, so the alternatives of the
            // previous document stay in their fields.
            set { if (document != value) { document = value; zones?.Clear(); } }
        }

        /// <summary>
        /// Pixel size of the loaded page image. PageIndex sets it before rebuilding zones, and
        /// every new SelectionZoneZ receives it.
        /// </summary>
        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }


        internal void ClearSelectedZones()
        {
            // Resets both flags on every zone, search hits included, and requests no redraw;
            // callers redraw or rebuild afterwards.
            foreach (SelectionZoneZ zone in Zones)
            {
                zone.IsSelected = false;
                zone.IsActive = false;
            }
        }

        /// <summary>
        /// Update the list of field zones to coincide with the currently selected field and document page
        /// </summary>
        public void UpdateZoneSelectionZones()
        {
            // Rebuilds Zones for the current page. It keeps the current selection, empties the
            // list, adds the alternatives of the current field, then those of every other field,
            // then the content search hits. It sorts the list unless content search is shown and
            // restores the selection by alternative reference. Errors are logged and reported, and
            // the zone region is redrawn in every case.
            Parent.LogDebug($"Start UpdateZoneSelectionZones");
            ZoneSelectionBatchViewModel vm = Parent;
            // ToList takes a snapshot, because SelectedZones is a lazy query over Zones and would
            // be empty once the list is cleared below.
            List<SelectionZoneZ> selectedZones = SelectedZones.ToList();
            ClearSelectedZones();

            // Clear raises Reset, which the handler ignores, so removing the old zones does not
            // remove their alternatives from the field.
            zones?.Clear();

            try
            {
                // Zones are built only when the list exists, a zone selection field and a document
                // are set, and a page is loaded. pageIndex is -1 right after a medium change, so
                // the list then stays empty.
                if (zones != null && vm.ZoneSelectionField is not null && vm.FieldsViewModel.Document != null && pageIndex > -1)
                {
                    // Detached for the rebuild: with the handler attached, every Add below would
                    // mark the alternative confirmed and add it to the current field a second
                    // time.
                    zones.CollectionChanged -= Zones_CollectionChanged;

                    // Taken by position in ValidationPages, so pageIndex must lie within the list;
                    // each zone receives this page.
                    ValidationPage? valPage = CurrentMedium.ValidationPages[pageIndex];

                    // Add field alternative zones
                    vm.ZoneSelectionField.Alternatives
                        .Where(p => p.Line != null && p.PageIndex == PageIndex)
                        .ToList()
                        .ForEach(p => Zones.Add(new SelectionZoneZ(ImageWidth, ImageHeight, p, vm.ZoneSelectionField, Settings, valPage, false, this)));


                    // Add other field alternatives
                    foreach (IExtractionResult field in vm.ImageViewerViewModel.Document.ExtractionResults.Results.Where(p => p.ExtractionField.Name != vm.ZoneSelectionField.ExtractionField.Name))
                    {
                        // Alternatives of the other fields on the same page are shown as well.
                        // Fields are told apart from the current field by extraction field name,
                        // not by reference.
                        field.Alternatives
                            .Where(p => p.Line != null && p.PageIndex == PageIndex)
                            .ToList()
                            .ForEach(p => Zones.Add(new SelectionZoneZ(ImageWidth, ImageHeight, p, field, Settings, valPage, false, this)));
                    }

                    // The current medium is compared by reference with the first medium of each
                    // search result's document, and the page by index; only the first matching
                    // result set is used.
                    ContentSearchResult searchResult = vm.ContentSearchResults.FirstOrDefault(p => p.Document.Media[0] == CurrentMedium && p.PageIndex == PageIndex);
                    if (searchResult != null)
                    {
                        // When content search is shown, every hit is added as a search zone
                        // without checking it against existing zones.
                        if (Parent.ContentSearchVisibility)
                        {
                            foreach (Alternative a in searchResult.Alternatives)
                            {
                                Zones.Add(new SelectionZoneZ(ImageWidth, ImageHeight, a, null, Settings, valPage, true, this));
                            }
                        }
                        else
                        {
                            foreach (Alternative alt in searchResult.Alternatives)
                            {
                                // A hit counts as an existing field when some zone already holds
                                // the same alternative object, the same line object, or a line
                                // with an equal rectangle. For example, a zone line at Left 100,
                                // Top 40, Width 80, Height 12 marks a hit with those same four
                                // values, even when the objects differ.
                                bool isSearchExistingField = Zones.Any(p => p.GetCurrentAlternative() == alt || p.GetCurrentAlternative().Line == alt.line ||
                                        (p.GetCurrentAlternative().Line.Left == alt.line.Left && p.GetCurrentAlternative().Line.Top == alt.line.Top &&
                                        p.GetCurrentAlternative().Line.Width == alt.line.Width && p.GetCurrentAlternative().Line.Height == alt.line.Height
                                    ));
                                Zones.Add(new SelectionZoneZ(ImageWidth, ImageHeight, alt, null, Settings, valPage, true, this) { IsSearchExistingField = isSearchExistingField });

                            }
                        }

                    }

                    // The matched result, or null when the page has none, goes back to the parent
                    // without causing another refresh.
                    vm.SelectedSearchResultNoRefresh = searchResult;
                    // End Contentsearch results

                    if (!Parent.ContentSearchVisibility)
                    {
                        // Zones are ordered by G and then by their text, but only when content
                        // search is not shown; with it shown, the insertion order is kept.
                        List<SelectionZoneZ> sortedZones = zones.OrderBy(p => p.G).ThenBy(p => p.GetText()).ToList();
                        zones.Clear();
                        zones.AddRange(sortedZones);
                    }
                    // Reattached so that user edits after the rebuild again flow into the field.
                    // It is reattached only inside this branch, matching the detach above.
                    zones.CollectionChanged += Zones_CollectionChanged;

                    // The rebuild creates new zone objects, so the previous selection is restored
                    // by comparing alternatives by reference; alternatives that are gone are
                    // skipped.
                    foreach (SelectionZoneZ sz in selectedZones)
                    {
                        SelectionZoneZ az = Zones.FirstOrDefault(p => p.GetCurrentAlternative() == sz.GetCurrentAlternative());
                        if (az != null)
                        {
                            az.IsSelected = true;
                        }

                    }
                }
                Parent.LogDebug($"End UpdateZoneSelectionZones");
                // Actions are refreshed only when nothing was selected before the rebuild.
                if (!selectedZones.Any())
                {
                    RefreshActions();
                }

            }
            catch (Exception ex)
            {
                Parent.LogError(ex, "ZoneSelection zones are not updated");
                Parent.SendError("Message_Error_GeneralError");
            }
            // The zone region is redrawn even after a caught error or a skipped rebuild.
            Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
        }

        /// <summary>
        /// Read only by CurrentAlternative.
        /// </summary>
        public ZoneSelectionField? Field { get; set; }

        public ZoneSelectionSettings Settings
        {
            get { return settings; }
            set
            {
                // DescriptionValueDictionary is replaced only when the settings object really
                // changes and the new value is not null. Assigning null keeps the old dictionary
                // while clearing settings.
                if (settings != value)
                {
                    if (value != null)
                    {
                        DescriptionValueDictionary = value.DescriptionValueDictionary;
                    }

                }
                settings = value;
            }
        }

        public Medium CurrentMedium
        {
            get { return currentMedium; }
            set
            {
                // Runs when no medium was set (even if null is assigned again) or when the new
                // medium differs.
                if (currentMedium == null || !currentMedium.Equals(value))
                {
                    // Content search visibility is switched on without a refresh before the zone
                    // rebuild reads it.
                    Parent.ContentSearchVisibilityNoRefresh = true;
                    currentMedium = value;
                    // The page is unloaded, so the rebuild below leaves Zones empty. A caller must
                    // then set PageIndex to load an image and zones.
                    pageIndex = -1;
                    UpdateZoneSelectionZones();
                }
            }
        }

        public string? CurrentImage
        {
            get
            {
                // The folder three levels above the parent path. For example, "C:\A\B\C\D\obj.xml"
                // gives "c:\a\b". It is computed before the null check, so the parent path must
                // resolve even when no page is shown.
                string rootFolder = Directory.GetParent(Parent.CurrentExternalObjectPath).Parent.Parent.FullName.ToLower();
                if (currentMedium == null || PageIndex < 0)
                {
                    return null;
                }
                else
                {
                    // The page is found by its Index property (First throws when none matches),
                    // and the session working folder in its file name is replaced by the root
                    // folder, both compared in lower case. For example, "C:\Work\S1\p1.jpg" with
                    // working folder "c:\work\s1" and root "d:\x" gives "d:\x\p1.jpg".
                    return CurrentMedium.ValidationPages.First(p => p.Index == PageIndex).FileName.ToLower().Replace(Parent.DocProcess.SessionWorkingFolder.ToLower(), rootFolder);
                }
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
                currentImageBase64 = value;
                // Each assignment redraws the image region, including assigning null during
                // disposal.
                Parent.StateHasChanged?.Invoke(ViewRegions.Image);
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
                else
                {
                    // Unlike CurrentImage, a page index with no matching page gives null here
                    // instead of throwing.
                    return CurrentMedium.ValidationPages.FirstOrDefault(p => p.Index == PageIndex);
                }
            }
        }

        public bool IsMousePanning
        {
            get { return isMousePanning; }
            set
            {
                // The equality check stops the recursion: setting panning to true sets selection
                // to false, which tries to set panning to true again and finds it unchanged.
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
            get { return isMouseSelection; }
            set
            {
                // Mirror of IsMousePanning; each successful change redraws the zones from both
                // setters.
                if (isMouseSelection != value)
                {
                    isMouseSelection = value;
                    IsMousePanning = !value;
                    Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                }
            }
        }


        public ZoneHeaderTypes ZoneHeaderType
        {
            get { return zoneHeaderType; }
            set
            {
                // While the header type is Preview, any assignment switches it to
                // DescriptionValue, whatever value was given; from other types the value is taken
                // only when it differs. Each switch rebuilds the zones.
                if (zoneHeaderType == ZoneHeaderTypes.Preview)
                {
                    zoneHeaderType = ZoneHeaderTypes.DescriptionValue;
                    UpdateZoneSelectionZones();
                }
                else
                {
                    if (zoneHeaderType != value)
                    {
                        zoneHeaderType = value;
                        UpdateZoneSelectionZones();
                    }
                }
            }
        }

        internal (OcrLine?, bool) GetZoneFromRect(double x1, double y1, double x2, double y2)
        {
            // Get overlapping ocr words from doc process
            Parent.LogDebug($"Start GetZoneFromRext");

            // A Generic OCR result with a non-empty profile id is preferred; otherwise the first
            // Generic result is used. With no OCR results at all, the method returns (null,
            // false).
            OcrResult ocr = CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.Generic && p.ProfileId != Guid.Empty) ?? CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.Generic);
            if (ocr != null)
            {
                try
                {
                    OcrPage currPage = ocr.Pages.FirstOrDefault(p => p.PageIndex == PageIndex);
                    if (currPage != null)
                    {
                        OcrLine line = new();
                        // A zero-width or zero-height rectangle is treated as a click. Only the
                        // first word whose box contains the point is taken.
                        if (x2 == x1 || y2 == y1)
                        {
                            OcrWord preciseOcrWord = currPage.Words.FirstOrDefault(p => p.Left <= x1 && p.Left + p.Width >= x1 && p.Top <= y1 && p.Top + p.Height >= y1);
                            if (preciseOcrWord != null)
                            {
                                // A click inside a removed zone gives (null, false) even when a
                                // word lies under it.
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p => p.Left <= x1 && p.Left + p.Width >= x1 && p.Top <= y1 && p.Top + p.Height >= y1))
                                {
                                    line.Words.Add(preciseOcrWord);
                                    return (line, false);
                                }
                                else
                                {
                                    return (null, false);
                                }
                            }
                        }
                        else if (x2 > x1 && y2 > y1)
                        {
                            // Words that overlap or touch the rectangle are collected. For
                            // example, a word from x 90 to 110 is taken for a rectangle from x 100
                            // to 200. A rectangle drawn with x2 < x1 or y2 < y1 matches neither
                            // branch and yields nothing.
                            IEnumerable<OcrWord> words = currPage.Words.Where(p => p.Left + p.Width >= x1 && p.Left <= x2 && p.Top + p.Height >= y1 && p.Top <= y2);
                            foreach (OcrWord word in words)
                            {
                                // A word is left out when its top-left corner lies inside a
                                // removed zone, even if the rest of it does not.
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p => p.Left <= word.Left && p.Left + p.Width >= word.Left && p.Top <= word.Top && p.Top + p.Height >= word.Top))
                                {
                                    line.Words.Add(word);
                                }
                            }
                        }

                        // The flag reports words that differ from the first word in top or bottom.
                        // Words at Top 10, Bottom 20 and Top 12, Bottom 22 give true; words all at
                        // Top 10, Bottom 20 give false.
                        if (line.Words.Any())
                        {
                            double t = line.Words[0].Top;
                            double b = line.Words[0].Bottom;

                            bool hasDifferentHeight = line.Words.Any(p => p.Top != t || p.Bottom != b);

                            if (hasDifferentHeight == true)
                            {
                                return (line, true);
                            }
                            else
                            {
                                return (line, false);
                            }
                        }
                    }

                    Parent.LogDebug($"End GetZoneFromRect");
                }
                catch (Exception ex)
                {
                    Parent.LogError(ex, $"Words not collected from the OCRresults");
                    Parent.SendError("Message_Error_GeneralError");
                }

            }

            // Reached when no OCR result, page or words were found, or after a caught error.
            return (null, false);
        }
        #endregion

        #region Page navigation
        public int PageCount
        {
            get
            {
                // Zero when no medium is set, so the navigation methods then have no pages to move
                // through.
                return CurrentMedium?.ValidationPages.Count() ?? 0;
            }
        }

        internal void SetPageIndexViewer(object s)
        {
            try
            {
                // Input is one-based. "3" with five pages sets PageIndex to 2, while "0", "6" or
                // text that does not parse changes nothing; parse errors are swallowed.
                int newPageIndex = int.Parse(s.ToString());
                if (newPageIndex > 0 && newPageIndex <= PageCount)
                {
                    PageIndexViewer = newPageIndex;
                }
            }
            catch { }
        }

        /// <summary>
        /// return the page index of the viewer, which is zero-based, in contrast m (the index property)  
        /// </summary>
        public int PageIndexViewer
        {
            // One-based view of PageIndex: page 1 is index 0. The setter passes value - 1 straight
            // to PageIndex, so its checks apply.
            get { return PageIndex + 1; }
            set { PageIndex = value - 1; }
        }

        public string PageIndexViewerString
        {
            get { return PageIndexViewer.ToString(); }
        }

        /// <summary>
        /// return the zero-based page index of the page and update de viewers
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                // Without a medium the value is not stored; only the zones are rebuilt.
                if (currentMedium == null)
                {
                    UpdateZoneSelectionZones();
                    return;
                }

                // Values above PageCount are ignored, and so is the current value. Assigning the
                // same index again does not reload the image; RotatePage resets the field first to
                // force a reload.
                if (PageIndex != value && value <= PageCount)
                {
                    pageIndex = value;
                    // Negative values unload the page without loading an image or rebuilding
                    // zones.
                    if (pageIndex < 0)
                    {
                        return;
                    }
                    else
                    {
                        Parent.LogDebug($"Set PageIndex, load image {pageIndex}");
                    }

                    // Load bitmap from page index
                    try
                    {
                        // The path comes from CurrentImage, so the session working folder is
                        // already mapped to the root folder.
                        using (FileStream fs = File.OpenRead(CurrentImage))
                        {
                            using (System.Drawing.Image drawImage = System.Drawing.Image.FromStream(fs, false, false))
                            {
                                ImageWidth = drawImage.Width;
                                ImageHeight = drawImage.Height;
                            }

                            // Reading the image header moved the stream position, so it is rewound
                            // before the whole file is read into memory.
                            fs.Seek(0, SeekOrigin.Begin);
                            byte[] data = new byte[fs.Length];
                            fs.Read(data, 0, data.Length);
                            fs.Close();

                            // The full file is sent to the view as a data URL with a jpg media
                            // type; the setter redraws the image region.
                            CurrentImageBase64 = string.Format("data:image/jpg;base64,{0}", Convert.ToBase64String(data));
                        }


                        // Rebuilt after ImageWidth and ImageHeight are set, because each new zone
                        // receives the page size.
                        UpdateZoneSelectionZones();

                        Parent.LogDebug("PageIndex set");
                    }
                    catch (Exception ex)
                    {
                        Parent.LogError(ex, $"Could not load image {pageIndex}");
                    }
                }
            }
        }



        internal void PagePrev()
        {
            // Stops at the first page; nothing happens on page 0.
            if (PageIndex > 0)
            {
                PageIndex--;
            }
        }

        internal void PageFirst()
        {
            // No reload when already on page 0, because the PageIndex setter ignores unchanged
            // values.
            PageIndex = 0;
        }

        internal void PageLast()
        {
            // With an empty medium this assigns -1, which unloads the page.
            PageIndex = PageCount - 1;
        }

        internal void PageNext()
        {
            // Stops at the last page, PageCount - 1.
            if (PageIndex < PageCount - 1)
            {
                PageIndex++;
            }
        }


        public bool PageDeleteVisibility
        {
            // False when no settings are set.
            get { return Settings?.AllowBatchEditing ?? false; }

        }
        #endregion

        #region Zones
        private IAlternative? CurrentAlternative
        {
            get
            {
                // The first alternative of Field, but only when that first alternative has a line;
                // a first alternative without a line gives null even if later ones have lines.
                if (Field != null && Field.ExtractionResult.Alternatives.Any() && Field.ExtractionResult.Alternatives.First().Line != null)
                {
                    return Field.ExtractionResult.Alternatives.FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
        }

        public ObservableCollection<SelectionZoneZ> Zones
        {
            get
            {
                // The handler is attached once, on creation. UpdateZoneSelectionZones and Dispose
                // detach it and reattach it or drop the list.
                if (zones == null)
                {
                    zones = new ObservableCollection<SelectionZoneZ>();
                    zones.CollectionChanged += Zones_CollectionChanged;
                }
                return zones;
            }
        }

        public SelectionZoneZ? SelectedResizableZone
        {
            get
            {
                // SingleOrDefault throws when more than one selected non-search zone is active, so
                // at most one zone may be active at a time.
                return SelectedZones.SingleOrDefault(p => p.IsActive);
            }
        }

        public void UpdateSelectedZones(SelectionZoneZ selectedZone)
        {
            try
            {
                // Deselects and deactivates every zone, then selects the given zone. Any
                // exception, such as one from a null zone, is swallowed, and the three redraws run
                // regardless.
                foreach (SelectionZoneZ zone in Zones)
                {
                    zone.IsActive = false;
                    zone.IsSelected = false;
                }
                selectedZone.IsSelected = true;
            }
            catch (Exception)
            {
            }

            // These two calls use StateHasChanged directly, unlike the conditional call that
            // follows.
            Parent.StateHasChanged(ViewRegions.Zones);
            Parent.StateHasChanged(ViewRegions.ZoomToSelectedField);
            Parent.StateHasChanged?.Invoke(ViewRegions.ActiveZoneIntoView);
        }

        internal void SelectPrevZone()
        {
            if (!Zones.Any())
            {
                return;
            }
            try
            {
                Parent.LogDebug("Start SelectPrevZone");
                // One step back from the first selected zone. The result is clamped to the list,
                // so from index 0 it stays at 0, and from index 3 it moves to 2.
                int newIndex = Zones.FindIndex(p => p.GetIsSelected()) - 1;
                foreach (SelectionZoneZ z in Zones)
                {
                    z.IsActive = false;
                    z.IsSelected = false;
                }
                Zones[Math.Max(Math.Min(newIndex, Zones.Count - 1), 0)].IsSelected = true;
                Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                Parent.StateHasChanged?.Invoke(ViewRegions.ZoomToSelectedField);
                Parent.StateHasChanged?.Invoke(ViewRegions.ActiveZoneIntoView);
                Parent.LogDebug($"End SelectPrevZone");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, "Could not set SelectPrevZone");
            }
        }

        internal void SelectNextZone()
        {
            if (!Zones.Any())
            {
                return;
            }
            try
            {
                Parent.LogDebug("Start SelectNextZone");
                // One step forward, clamped to the last zone. With five zones and index 4
                // selected, 5 clamps back to 4.
                int newIndex = Zones.FindIndex(p => p.GetIsSelected()) + 1;
                foreach (SelectionZoneZ z in Zones)
                {
                    z.IsActive = false;
                    z.IsSelected = false;
                }
                Zones[Math.Max(Math.Min(newIndex, Zones.Count - 1), 0)].IsSelected = true;
                Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                Parent.StateHasChanged?.Invoke(ViewRegions.ZoomToSelectedField);
                Parent.StateHasChanged?.Invoke(ViewRegions.ActiveZoneIntoView);
                Parent.LogDebug($"End SelectNextZone");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, "Could not set SelectNextZone");
            }
        }


        internal int SelectedZoneIndex
        {
            // One-based position of the first selected zone, for display next to ZonesCount.
            get { return Zones.FindIndex(p => p.GetIsSelected()) + 1; }
        }

        internal int ZonesCount
        {
            get { return Zones.Count; }
        }

        private void Zones_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            Parent.LogDebug($"Execute Zones_Collectionchanged action {e.Action}");
            // Only user edits reach this handler: UpdateZoneSelectionZones detaches it while
            // rebuilding, and Clear raises Reset, which is ignored.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first new item is read, so every Add must insert a single zone. Its
                    // alternative is marked always valid and confirmed and joins the current zone
                    // selection field, whatever field the zone was created with.
                    IAlternative addedAlt = ((SelectionZoneZ)e.NewItems[0]).GetCurrentAlternative();
                    addedAlt.IsValidationAlwaysValid = true;
                    addedAlt.IsValidationConfirmed = true;
                    Parent.ZoneSelectionField.Alternatives.Add(addedAlt);
                    SelectedZonesGrid.Clear();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    IAlternative remAlt = ((SelectionZoneZ)e.OldItems[0]).GetCurrentAlternative();
                    // Removing a zone from Zones removes its alternative from the current zone
                    // selection field only.
                    Parent.ZoneSelectionField.Alternatives.Remove(remAlt);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Do nothing
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Do nothing
                    break;
                // Any other action, such as Move, throws an exception.
                default:
                    throw new Exception("Unhandled observablecollection action: " + e.Action.ToString());
            }
        }

        private IEnumerable<SelectionZoneZ> SelectedZones
        {
            // A lazy query: each use re-reads the zones' flags, so callers that clear the
            // selection or rebuild must capture it first. Content search hits are left out.
            get
            {
                // Ignore searchresults
                return Zones.Where(p => p.GetIsSelected() && !p.GetSearchResultVisibility());
            }
        }
        #endregion

        #region Actions

        internal void DeleteSelectedZones()
        {
            try
            {
                Parent.LogInformation($"Start DeleteSelectedzones");
                // Needs a selected non-search zone; if there is none, the undo list is kept and
                // only the rebuild and refresh below run.
                if (SelectedZones.Any())
                {
                    UndoItems.Clear();
                    // This loop walks every selected zone, search hits included, and removes each
                    // alternative from its own extraction result. Zones is not changed here, so
                    // the handler does not fire.
                    foreach (SelectionZoneZ zone in Zones.Where(p => p.GetIsSelected()))
                    {
                        zone.GetExtractionResult().Alternatives.Remove(zone.GetCurrentAlternative());
                        UndoItems.Add(new UndoItem(Document, new List<IAlternative>() { zone.GetCurrentAlternative() }, UndoItem.UndoActions.Removed, zone.GetExtractionResult()) { OrgActionName = Parent.GetTranslation("Action_DeleteSelectedZones") });
                    }

                    ClearSelectedZones();
                    // Editing a confirmed page unconfirms it, with its own undo entry so the
                    // confirmation comes back on undo.
                    if (IsPageConfirmed)
                    {
                        IsPageConfirmed = false;
                        UndoItems.Add(new UndoItem(Document, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = PageIndex });
                    }
                }
                Parent.LogDebug($"End DeleteSelectedzones");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, "Selected zones not deleted");
                Parent.SendError("Message_Error_GeneralError");
            }
            // The rebuild, tag check and action refresh run every time, even after a caught error.
            UpdateZoneSelectionZones();
            CheckAutomatedDocumentTags(UndoItems);
            RefreshActions();
        }



        internal void PromoteSelectedZone()
        {
            // Continues when any zone is selected, search hits included; confidences are raised
            // only for the non-search ones.
            if (Zones.Any(p => p.GetIsSelected()))
            {
                UndoItems.Clear();
               
                try
                {
                     Parent.LogInformation($"Start PromoteSelectedZone");
                    foreach (SelectionZoneZ zone in SelectedZones)
                    {
                        // The old confidence is kept in the undo entry, so UndoLastAction can
                        // restore it by position.
                        UndoItem undoItem = new UndoItem(Document, new List<IAlternative>() { zone.GetCurrentAlternative() }, UndoItem.UndoActions.Confirmed, zone.GetExtractionResult()) { OrgActionName = Parent.GetTranslation("Action_ConfirmValues") };
                        undoItem.Confidences.Add(zone.GetCurrentAlternative().Confidence);
                        UndoItems.Add(undoItem);
                        // Confidence 100 marks the zone as confirmed.
                        zone.GetCurrentAlternative().Confidence = 100;
                    }

                    // Promote & confirmALL visible search alternatives and add them as zone
                    List<SelectionZoneZ> tempAddZones = Zones.Where(p => p.GetIsSelected() && p.GetSearchResultVisibility()).ToList();
                    foreach (SelectionZoneZ zone in tempAddZones)
                    {
                        IAlternative alt = zone.GetCurrentAlternative();
                        alt.DescriptionValue = Parent.LastRefusalGround;
                        // A hit becomes a new zone only when no other zone (search hits aside)
                        // already has the same alternative, line or rectangle. Adding it fires the Add handler, which
                        // moves it into the current field as confirmed.
                        if (!Zones.Any(p => !p.GetSearchResultVisibility() && (p.GetCurrentAlternative() == alt ||
                            p.GetCurrentAlternative().Line == alt.Line ||
                        (p.GetCurrentAlternative().Line.Left == alt.Line.Left && p.GetCurrentAlternative().Line.Top == alt.Line.Top &&
                        p.GetCurrentAlternative().Line.Width == alt.Line.Width && p.GetCurrentAlternative().Line.Height == alt.Line.Height
                    ))))
                        {
                            // A new zone is built on the same alternative and added to Zones,
                            // which fires the Add handler. The page is taken by position in
                            // ValidationPages.
                            Zones.Add(new SelectionZoneZ(ImageWidth, ImageHeight, zone.GetCurrentAlternative(), Parent.ZoneSelectionField, Settings, CurrentMedium.ValidationPages[pageIndex], false, this) { IsSelected = true });
                        }
                    }
                    ClearSelectedZones();
                    if (IsPageConfirmed)
                    {
                        IsPageConfirmed = false;
                        UndoItems.Add(new UndoItem(Document, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = PageIndex });
                    }
                    Parent.LogDebug($"End PromoteSelectedZone");
                }
                catch (Exception ex)
                {
                    Parent.LogError(ex, "Selected zones not promoted");
                    Parent.SendError("Message_Error_GeneralError");
                }
            }
            // Actions are refreshed before the rebuild, so they reflect the selection as it was
            // before the zones were recreated.
            RefreshActions();
            UpdateZoneSelectionZones();
        }

        internal void MergeOverlapToSelectedZone()
        {
            // Continue only if one isolated zone is selected
            if (SelectedZones.Count() != 1)
            {
                return;
            }
            // Merges every zone on the page that overlaps the one selected non-search zone into
            // that zone's field. The candidate zones come from the fields named in
            // Settings.DocumentValFields and must pass the overlap restriction level.
            List<IAlternative> selectedAlts = new();
            List<ZoneSelectionField> valFields = Settings.DocumentValFields.ToList();
            try
            {
                Parent.LogInformation($"Start MergeOverlapToSelectedZone");
                foreach (ZoneSelectionField valField in valFields)
                {
                    // Document fields are matched to the configured fields by name, ignoring case;
                    // configured fields missing from the document are skipped.
                    IExtractionResult fieldRes = Document.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (fieldRes != null)
                    {
                        List<IAlternative> lstAlts = fieldRes.Alternatives.Where(p => p.Line != null).ToList();


                        foreach (IAlternative alt in lstAlts)
                        {
                            // None selects nothing, so no merge happens. UpperLimit and LowerLimit
                            // keep alternatives whose confidence is at least the field's upper or
                            // lower limit (with an upper limit of 80, confidence 80 is kept and 79
                            // is not). AllZones keeps every zone.
                            switch (Settings.ZoneOverlapRestrictionLevel)
                            {
                                case ZoneOverlapRestrictionLevels.None: break;
                                case ZoneOverlapRestrictionLevels.UpperLimit:
                                    if (alt.Confidence >= valField.ValidConfidenceUpper)
                                    {
                                        selectedAlts.Add(alt);
                                    }
                                    break;
                                case ZoneOverlapRestrictionLevels.LowerLimit:
                                    if (alt.Confidence >= valField.ValidConfidenceLower)
                                    {
                                        selectedAlts.Add(alt);
                                    }
                                    break;
                                case ZoneOverlapRestrictionLevels.AllZones:
                                    selectedAlts.Add(alt);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

                if (selectedAlts.Any())
                {
                    // Only alternatives on the current page take part, ordered from top to bottom.
                    List<IAlternative> pageAlts = selectedAlts.Where(p => p.PageIndex == PageIndex).OrderBy(p => p.Line.Top).ToList();

                    // Select all overlapping zones to current page
                    List<IAlternative> addedAlts = new();
                    // Captured before the selection is cleared, because SelectedZones is lazy and
                    // would then be empty.
                    IAlternative currAlt = SelectedZones.First().GetCurrentAlternative();

                    ClearSelectedZones();
                    foreach (IAlternative alt in pageAlts)
                    {
                        // Horizontal and vertical overlap; touching is overlaps as well
                        if (currAlt.Line.Left <= alt.Line.Right && currAlt.Line.Right >= alt.Line.Left && currAlt.Line.Top <= alt.Line.Bottom && currAlt.Line.Bottom >= alt.Line.Top)
                        {
                            // The overlap test is inclusive: a selected zone spanning Left 10 to
                            // Right 50 overlaps one from Left 50 to Right 80. The selected zone
                            // overlaps itself, so it is selected again when it passes the
                            // restriction level. First throws when a matching alternative has no
                            // zone on screen.
                            Zones.First(p => p.GetCurrentAlternative() == alt).IsSelected = true;
                        }
                    }

                    // The target field is the field of the originally selected zone.
                    if (SelectedZones.Any())
                    {
                        // Merge all selected
                        MergeToField(Zones.First(p => p.GetCurrentAlternative() == currAlt).GetExtractionResult().ExtractionField.Name);
                    }
                }
                // Rebuilds the zones even when nothing was merged.
                UpdateZoneSelectionZones();
                Parent.LogDebug($"End MergeOverlapToSelectedZone");

            }
            catch (Exception ex)
            {
                Parent.LogError(ex, "Merge of overlapping selected zones not completed");
                Parent.SendError("Message_Error_GeneralError");
            }
        }



        private void MergeToField(string newFieldName)
        {
            double y1;
            double y2;

            try
            {
                // Replaces the selected zones with one zone spanning their bounding box. The first
                // selected alternative is kept, given one synthetic word covering the box and
                // moved to the named field; the other selected alternatives are removed from their
                // fields. No undo entry is recorded.
                Parent.LogDebug($"Start MergeToField {newFieldName}");
                List<IExtractionResult> docFields = Parent.CurrentDocument.Document.ExtractionResults.Results;

                // Create collection of alternative and descrioption values
                List<KeyValuePair<IAlternative, string>> mergeAlts = new();
                // The zone header is stored next to each alternative, but only the alternatives
                // are read below.
                foreach (SelectionZoneZ item in SelectedZones)
                {
                    mergeAlts.Add(new KeyValuePair<IAlternative, string>(item.GetCurrentAlternative(), item.Header));
                }

                // Bounding box of all selected lines. For zones from (10,20) to (60,40) and from
                // (50,30) to (120,55), mergedX is 10, y1 is 20, the width is 110 and y2 is 55,
                // giving a height of 35.
                double mergedX = mergeAlts.Min(p => p.Key.Line.Left);
                y1 = mergeAlts.Min(p => p.Key.Line.Top);
                double mergedW = mergeAlts.Max(p => p.Key.Line.Right) - mergedX;
                y2 = mergeAlts.Max(p => p.Key.Line.Bottom);

                // The first selected alternative becomes the merged zone.
                IAlternative mergedAlt = mergeAlts.First().Key;


                // Set when the selected zones differ in top or bottom; equal heights leave the
                // flag unchanged.
                if (mergeAlts.Any(p => p.Key.Line.Top != y1 || p.Key.Line.Bottom != y2))
                {
                    mergedAlt.ForcePreventZoneRemovalShrink = true;
                }
                IExtractionResult newField = docFields.First(p => p.ExtractionField.Name.Equals(newFieldName));
                // Looked up before the alternative is added to the new field. Looking it up
                // afterwards could find the new field first, because the search goes by Contains.
                IExtractionResult prevField = docFields.First(p => p.Alternatives.Contains(mergedAlt));

                // One synthetic word with confidence 100 covers the whole box and replaces the
                // kept alternative's words.
                OcrWord overlappingWord = new()
                {
                    Top = y1,
                    Left = mergedX,
                    Width = mergedW,
                    Height = y2 - y1,
                    Confidence = 100,
                    PageIndex = PageIndex
                };
                mergedAlt.Line.Words.Clear();
                mergedAlt.Line.Words.Add(overlappingWord);

                newField.Alternatives.Add(mergedAlt);
                prevField.Alternatives.Remove(mergedAlt);



                // Remove previous alternatives
                foreach (SelectionZoneZ zone in SelectedZones.Where(p => p.GetCurrentAlternative() != mergedAlt))
                {
                    // Each remaining alternative is removed from whichever document field holds
                    // it; First throws when none does.
                    prevField = docFields.First(p => p.Alternatives.Contains(zone.GetCurrentAlternative()));
                    prevField.Alternatives.Remove(zone.GetCurrentAlternative());
                }

                // The page is unconfirmed without an undo entry.
                IsPageConfirmed = false;
                UpdateZoneSelectionZones();
                ClearSelectedZones();
                // The rebuild created new zones, so the merged zone is found again by its
                // alternative and selected.
                Zones.First(p => p.GetCurrentAlternative() == mergedAlt).IsSelected = true;
                Parent.LogDebug($"End MergetoField");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Field not merged {newFieldName}");
                Parent.SendError("Message_Error_GeneralError");
            }
        }

        private void CheckSaveOcrResults(TreeDocumentViewModelZ? oldDocVm)
        {
            if (oldDocVm != null)
            {
                try
                {
                    WorkflowDocument doc = oldDocVm.Document;
                    // Check whether zones are added or removed
                    if (doc.Media.Any(p => p.IsZonesUpdated))
                    {
                        // Only media that are flagged as changed and already have an export file
                        // path are written again.
                        foreach (Medium medium in doc.Media.Where(p => p.IsZonesUpdated && !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                        {
                            Guid def = Guid.NewGuid();

                            // Results go to a new file with a random name in the same folder, and
                            // the medium's path points to it.
                            medium.OcrResultsExportFile = System.IO.Path.Combine(Path.GetDirectoryName(medium.OcrResultsExportFile), Guid.NewGuid().ToString());
                            CECommon.Crypto.SerializeOcrResults(medium.OcrResultsExportFile, medium.OcrResults, Parent.ProcessId);

                            // The flag is reset so that the same medium is not written again until
                            // it changes.
                            medium.IsZonesUpdated = false;
                        }
                    }
                    Serilog.Log.Debug($"End checkSaveOcrResults");
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, $"Error checking SavedOcrResults");
                }
            }
        }

        internal async Task RotatePage(int rotation)
        {
            // Needs a current document and a current page.
            if (Parent.currentDocument == null || CurrentValidationPage == null)
            {
                return;
            }
            // Nothing changes until the user confirms the popup; the work runs inside the
            // callback.
            ModalService.ShowPopupConfirm("Pagina draaien", $"Weet je zeker dat je de pagina wil draaien?", async () =>
            {

                try
                {
                    Serilog.Log.Debug("Start RotatePage {@rotation} {@currentpage}", rotation, CurrentValidationPage.Index);
                    Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_RotatingPage"), 500);
                    // The file work runs on a background task while the spinner is shown.
                    await Task.Run(() =>
                    {
                        foreach (Medium medium in Parent.CurrentDocument.Document.Media)
                        {
                            // Each medium that has a page with the same Index as the current page
                            // is processed.
                            ValidationPage vPage = medium.ValidationPages.FirstOrDefault(p => p.Index == CurrentValidationPage.Index);
                            if (vPage != null)
                            {
                                Serilog.Log.Debug("Save file {@objectpath}", medium.FileName);
                                string tmpFilename = System.IO.Path.Combine(Path.GetDirectoryName(CurrentValidationPage.FileName), Guid.NewGuid().ToString() + ".jpg");
                                // A rotation of 90 turns the page image with Rotate90FlipNone; any
                                // other value uses Rotate270FlipNone. The PDF below receives the
                                // raw rotation value.
                                using (Aspose.Imaging.Image objImage = Aspose.Imaging.Image.Load(CurrentValidationPage.FileName))
                                {
                                    if (rotation == 90)
                                    {
                                        objImage.RotateFlip(Aspose.Imaging.RotateFlipType.Rotate90FlipNone);
                                    }
                                    else
                                    {
                                        objImage.RotateFlip(Aspose.Imaging.RotateFlipType.Rotate270FlipNone);
                                    }


                                    objImage.Save(tmpFilename);

                                    // The current page now points to the newly saved image, so the
                                    // next page load shows the rotated file.
                                    CurrentValidationPage.FileName = tmpFilename;
                                }


                                string fileName = CurrentValidationPage.FileName;
                                bool needsMove = false;
                                // A medium whose name already ends in "_rv.pdf" (any case) is
                                // edited in place; otherwise a sibling copy is written. For
                                // example, "scan.pdf" becomes "scan_rv.pdf".
                                string newFileName = medium.FileName.ToLower().EndsWith("_rv.pdf") ? medium.FileName : Path.Combine(System.IO.Path.GetDirectoryName(medium.FileName), System.IO.Path.GetFileNameWithoutExtension(medium.FileName) + "_rv" + ".pdf");
                                using (Aspose.Pdf.Facades.PdfPageEditor editor = new())
                                {
                                    editor.BindPdf(medium.FileName);
                                    // The validation page index is zero-based and the editor is
                                    // given Index + 1.
                                    editor.ProcessPages = new int[] { CurrentValidationPage.Index + 1 };
                                    editor.Rotation = rotation;
                                    // For in-place editing, the editor still has the source bound.
                                    // Output goes to a side file ("x_rv.pdf.pdf"), which replaces
                                    // the source only after the using block has released the
                                    // editor.
                                    if (medium.FileName.Equals(newFileName))
                                    {
                                        editor.Save(newFileName + ".pdf");
                                        needsMove = true;
                                    }
                                    else
                                    {
                                        editor.Save(newFileName);
                                        // The medium now refers to the rotated copy, so a later
                                        // rotation edits that copy in place.
                                        medium.FileName = newFileName;
                                    }

                                }

                                // Swaps the side file in after the editor is disposed.
                                if (needsMove)
                                {
                                    File.Delete(newFileName);
                                    File.Move(newFileName + ".pdf", newFileName);
                                }
                                // OCR results that are not in memory are loaded from their export
                                // file before the page is cleared.
                                if (medium.OcrResults == null && !string.IsNullOrWhiteSpace(medium.OcrResultsExportFile))
                                {
                                    string serFile = medium.OcrResultsExportFile;
                                    medium.OcrResults = CECommon.Crypto.DeserializeOcrResults(serFile);
                                }

                                // After the page is cleared, the medium is flagged as changed, and
                                // CheckSaveOcrResults writes its OCR results to a new export file.
                                Parent.CurrentDocument.Document.ClearPage(medium, CurrentValidationPage.Index);
                                medium.IsZonesUpdated = true;
                                CheckSaveOcrResults(Parent.CurrentDocument as TreeDocumentViewModelZ);

                            }
                        }
                    });

                    // Setting the backing field to -1 first makes the PageIndex setter see a
                    // change, so it reloads the rotated image, its size and the zones.
                    int ppi = PageIndex;

                    this.pageIndex = -1;
                    this.PageIndex = ppi;
                    Parent.StateHasChanged(ViewRegions.Image);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, $"Could not rotate page");
                    // The exception is logged and thrown again from the callback; the spinner is
                    // hidden in any case.
                    throw;
                }
                finally
                {
                    Parent.SpinnerService?.Hide();
                }
            });

            Serilog.Log.Debug($"End RotatePage");
        }
        #endregion

        #region Document functions
        public bool IsPageDeleteFlagged
        {
            get { return CurrentValidationPage?.IsFlaggedDeletion ?? false; }
            set
            {
                // Needs a current page. Flagging a page for deletion clears the selection and
                // refreshes the actions; unflagging only redraws the overlay.
                CurrentValidationPage.IsFlaggedDeletion = value;
                if (value)
                {
                    ClearSelectedZones();
                    RefreshActions();

                }
                Parent.StateHasChanged(ViewRegions.ImageOverlay);
            }
        }

        public bool IsPageEditable
        {
            get { return !IsPageDeleteFlagged; }
        }
        public bool IsPageConfirmedOnViewer
        {
            get { return IsPageConfirmed; }
            set
            {
                // Update only when page will be confirmed
                if (value != IsPageConfirmed)
                {
                    // The overlap check runs for either direction of change. If the fields view
                    // model reports overlapping zones, an error is sent and the confirmation stays
                    // as it is.
                    if (Parent.FieldsViewModel.CheckOverlappingZones())
                    {
                        Parent.SendError("Message_Error_OverlappingFields");
                        return;
                    }
                    IsPageConfirmed = value;
                }
            }
        }

        public bool IsPageConfirmedOffViewer
        {
            get { return !IsPageConfirmed; }
            set
            {
                // Inverted view of IsPageConfirmed; it writes only when the inverted value
                // changes.
                if (value != !IsPageConfirmed)
                {
                    IsPageConfirmed = !value;
                }
            }
        }

        public bool IsPageConfirmed
        {
            get { return CurrentValidationPage?.IsZoneSelectionConfirmed ?? false; }
            set
            {
                // Needs a current page. An actual change redraws every region.
                if (CurrentValidationPage.IsZoneSelectionConfirmed != value)
                {
                    CurrentValidationPage.IsZoneSelectionConfirmed = value;
                    Parent.StateHasChanged(ViewRegions.All);
                }
            }
        }

        public bool CanDeletePage
        {
            get
            {
                // Allowed only for documents with one medium. There must be at least two pages not
                // flagged for deletion, or the current page must already be flagged so it can be
                // unflagged. The medium file must also be a PDF (extension compared ignoring
                // case). For example, with three pages of which two are flagged and the current
                // page unflagged, the result is false.
                if (Document != null && Document.Media.Count == 1 && CurrentMedium != null)
                {
                    if (CurrentMedium.ValidationPages.Count(q => !q.IsFlaggedDeletion) > 1 || IsPageDeleteFlagged)
                    {
                        return Path.GetExtension(currentMedium.FileName).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase);
                    }

                }
                return false;
            }
        }

        public bool ImageOverlayVisibility
        {
            // The overlay is shown exactly when the current page is flagged for deletion.
            get { return IsPageDeleteFlagged; }
        }


        internal void UpdateAllZoneLines(int type, int sign)
        {
            if (currentMedium == null)
            {
                return;
            }
            // The OCR result is chosen as in GetZoneFromRect.
            OcrResult ocr = CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.Generic && p.ProfileId != Guid.Empty) ?? CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.Generic);
            try
            {
                Parent.LogDebug($"Start UpdateAllZoneLines {type} {sign}");

                if (ocr != null)
                {
                    OcrPage currPage = ocr.Pages.FirstOrDefault(p => p.PageIndex == PageIndex);
                    if (currPage != null)
                    {
                        // The medium is flagged so that its changed OCR results are written to a
                        // new export file later.
                        CurrentMedium.IsZonesUpdated = true;
                        // The step is one eighth of the average line height: lines of height 16
                        // and 24 give a step of 2.5. A page with no lines makes Average throw, and
                        // the catch reports it.
                        double fac = currPage.Lines.Select(p => p.Height).Average() / 8;

                        // A type of 0 changes word heights; any other type moves words vertically.
                        // The sign sets the direction, so a sign of -1 with a step of 2.5 lowers
                        // each height by 2.5.
                        foreach (OcrLine oline in currPage.Lines)
                        {
                            foreach (OcrWord owd in oline.Words)
                            {
                                if (type == 0)
                                {
                                    owd.Height += fac * sign;
                                }
                                else
                                {
                                    owd.Top += fac * sign;
                                }
                            }
                        }

                        foreach (IExtractionResult result in Parent.FieldsViewModel.Document.ExtractionResults.Results)
                        {
                            foreach (IAlternative alt in result.Alternatives.Where(p => p.Line != null && p.PageIndex == PageIndex))
                            {
                                OcrWord firstOverlapWord = alt.Line.Words.FirstOrDefault();
                                // Alternatives whose first word belongs to the OCR page were
                                // already moved by the loop above, so they are skipped to avoid
                                // shifting them twice. Only alternatives with their own word
                                // copies are adjusted here.
                                if (firstOverlapWord != null && !currPage.Words.Contains(firstOverlapWord))
                                {
                                    foreach (OcrWord word in alt.Line.Words)
                                    {
                                        if (type == 0)
                                        {
                                            word.Height += fac * sign;
                                        }
                                        else
                                        {
                                            word.Top += fac * sign;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs even when no OCR page was found, so the page is unconfirmed and the zones
                // are rebuilt in any case; this needs a current page.
                IsPageConfirmed = false;
                UpdateZoneSelectionZones();

                Parent.LogDebug($"End UpdateAllZoneLines");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Zone lines are not updated");
                Parent.SendError("Message_Error_GeneralError");
            }
        }


        internal void RefreshActions()
        {
            // Every action is deselected. With no current document every action is disabled;
            // otherwise the names below set IsEnabled from the selection, undo state and claims,
            // and other names keep their previous value.
            ZoneSelectionBatchViewModel vm = Parent;
            try
            {
                Parent.LogDebug($"Start RefreshActions");
                bool anyAreSelected = SelectedZones.Any();
                foreach (ActionItem action in vm.ActionItems)
                {
                    WorkflowDocument? doc = vm.CurrentDocument?.Document;
                    action.IsSelected = false;
                    if (doc == null)
                    {
                        action.IsEnabled = false;
                    }
                    else
                    {
                        switch (action.Name)
                        {
                            case "SETDESCRIPTIONVALUE":
                                action.IsEnabled = anyAreSelected;
                                break;
                            case "BLACKLIST":
                            case "WHITELIST":
                                // White- and black-list actions need a selected zone and the
                                // PortalAdmin claim.
                                action.IsEnabled = anyAreSelected && Parent.HasGeneralClaim(ClaimTypesGeneral.PortalAdmin);
                                break;
                            case "UNDO":
                                action.IsEnabled = UndoItems.Any();
                                break;
                            case "DELETEALT":
                            case "EXTRAPOLATEALT":
                                action.IsEnabled = anyAreSelected;
                                break;
                            case "CLEARALLFIELDS":
                                // Clearing all fields needs no selection.
                                action.IsEnabled = true; break;

                            default: break;
                        }
                    }
                }

                Parent.StateHasChanged?.Invoke(ViewRegions.Actions);

                Parent.LogDebug($"End RefreshActions");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, "Could not refresh the list of actions");
                Parent.SendError("Message_Error_GeneralError");
            }
        }
        #endregion

        #region Fields functions

        public void ReloadDescriptionValueDictionary()
        {
            // The exception is never thrown. It only carries the dictionary's state into an
            // error-level log entry, with a count of -1 when the dictionary or its list is null.
            var ex = new Exception($"Dictionary null: {(DescriptionValueDictionary == null ? "true" : "false")} - Count: {(DescriptionValueDictionary == null || DescriptionValueDictionary.DictionaryDataList == null ? "-1" : (object)DescriptionValueDictionary.DictionaryDataList.Count)}");
            Serilog.Log.ForContext("ProcessId", Parent.DocProcess.ProcessId).Error(ex, $"RefreshDescriptionValueDictionary triggered");
            if (DescriptionValueDictionary != null)
            {
                // The dictionary is unloaded and loaded again; with no dictionary, only the
                // logging and the redraw happen.
                DescriptionValueDictionary.UnloadDatabase();
            }
            if (DescriptionValueDictionary != null)
            {
                DescriptionValueDictionary.LoadDataList();
            }
            Serilog.Log.ForContext("ProcessId", Parent.DocProcess.ProcessId).Information($"RefreshDescriptionValueDictionary executed: Dictionary null: {(DescriptionValueDictionary == null ? "true" : "false")} - Count: {(DescriptionValueDictionary == null || DescriptionValueDictionary.DictionaryDataList == null ? "-1" : (object)DescriptionValueDictionary.DictionaryDataList.Count)}");

            Parent.StateHasChanged(ViewRegions.All);
        }

        public void ComposeContextMenuActions(ActionItem item)
        {

            // Toggles the clicked menu: its previous state is kept, every action is closed and
            // emptied, and then the clicked one flips. Clicking an open menu therefore closes it.
            bool wasSelected = item.IsSelected;

            item.Items.Clear();

            foreach (ActionItem sitem in Parent.ActionItems)
            {
                sitem.Items.Clear();
                sitem.IsSelected = false;
            }

            item.IsSelected = !wasSelected;

            // With no current document, the toggled item stays without sub-items.
            WorkflowDocument doc = Parent.CurrentDocument?.Document;
            if (doc == null)
            {
                return;
            }

            if (item.IsSelected)
            {
                List<IExtractionResult> docFields = doc.ExtractionResults.Results;
                item.PopupHeader = item.DisplayName;
                try
                {
                    Parent.LogDebug($"Start ComposeContextMenuActions {item.DisplayName}");
                    switch (item.Name)
                    {
                        case "SETDESCRIPTIONVALUE":
                            item.Items.Add(new ActionSubItem("SETDESCRIPTIONVALUEFREETEXT", Parent.GetTranslation("FreeText_Option")));
                            if (DescriptionValueDictionary != null)
                            {
                                // When the loaded list is empty, the dictionary is unloaded and
                                // loaded once more before the entries are listed.
                                DescriptionValueDictionary.LoadDataList();
                                if (!DescriptionValueDictionary.DictionaryDataList.Any())
                                {
                                    DescriptionValueDictionary.UnloadDatabase();
                                    DescriptionValueDictionary.LoadDataList();
                                }
                                foreach (DictionaryData piece in DescriptionValueDictionary.DictionaryDataList)
                                {
                                    // Keys with parentheses use the text between the first "(" and
                                    // the next ")" as their command id and the full key as the
                                    // label. For example, "Name (X1)" splits into "Name ", "X1"
                                    // and "", giving "SETDESCRIPTIONVALUE_X1".
                                    if (piece.Key.Contains("("))
                                    {
                                        item.Items.Add(new ActionSubItem("SETDESCRIPTIONVALUE_" + piece.Key.Split(new char[] { '(', ')' })[1], piece.Key));
                                    }
                                    else
                                    {
                                        item.Items.Add(new ActionSubItem("SETDESCRIPTIONVALUE_" + piece.Key, piece.Key));
                                    }
                                }
                            }
                            break;
                        case "UNDO":
                            if (UndoItems.Any())
                            {
                                // The label comes from the first undo entry with an action name.
                                // First throws when no entry has one, and the catch reports it.
                                item.Items.Add(new ActionSubItem("UNDO", UndoItems.First(p => p.OrgActionName != null).OrgActionName));
                            }
                            break;
                        case "WHITELIST":
                            // Offers every field whose name starts with "WL_". The command keeps
                            // the full field name, and the label drops the prefix, so "WL_Names"
                            // gives "WHITELIST_WL_Names" with the label "Names".
                            foreach (IExtractionResult field in docFields.Where(p => p.ExtractionField.Name.StartsWith("WL_")))
                            {
                                item.Items.Add(new ActionSubItem("WHITELIST_" + field.ExtractionField.Name, field.ExtractionField.Name.Replace("WL_", "")));
                            }
                            break;

                        case "BLACKLIST":
                            foreach (IExtractionResult field in docFields.Where(p => p.ExtractionField.Name.StartsWith("BL_")))
                            {
                                item.Items.Add(new ActionSubItem("BLACKLIST_" + field.ExtractionField.Name, field.ExtractionField.Name.Replace("BL_", "")));
                            }
                            break;
                        case "EXTRAPOLATEALT":
                            item.Items.Add(new ActionSubItem("EXTRAPOLATEALT_PAGE", Parent.GetTranslation("Action_Sub_CurrentPage")));
                            item.Items.Add(new ActionSubItem("EXTRAPOLATEALT_DOC", Parent.GetTranslation("Action_Sub_CurrentDocument")));
                            item.Items.Add(new ActionSubItem("EXTRAPOLATEALT_BATCH", Parent.GetTranslation("Action_Sub_AllDocuments")));
                            item.Items.Add(new ActionSubItem("EXTRAPOLATEALT_BATCHINVALID", Parent.GetTranslation("Action_Sub_AllInvalidDocuments")));
                            break;
                        case "DELETEALT":
                            // This popup header is fixed text and is not translated.
                            item.PopupHeader = "Delete values on";
                            item.Items.Add(new ActionSubItem("DELETEALT_PAGE", Parent.GetTranslation("Action_Sub_CurrentPage")));
                            item.Items.Add(new ActionSubItem("DELETEALT_DOC", Parent.GetTranslation("Action_Sub_CurrentDocument")));
                            item.Items.Add(new ActionSubItem("DELETEALT_BATCH", Parent.GetTranslation("Action_Sub_AllDocuments")));
                            item.Items.Add(new ActionSubItem("DELETEALT_BATCHINVALID", Parent.GetTranslation("Action_Sub_AllInvalidDocuments")));
                            break;
                        case "CLEARALLFIELDS":
                            item.Items.Add(new ActionSubItem("CLEARALLFIELDS_PAGE", Parent.GetTranslation("Action_Sub_CurrentPage")));
                            item.Items.Add(new ActionSubItem("CLEARALLFIELDS_DOC", Parent.GetTranslation("Action_Sub_CurrentDocument")));
                            item.Items.Add(new ActionSubItem("CLEARALLFIELDS_BATCH", Parent.GetTranslation("Action_Sub_AllDocuments")));
                            item.Items.Add(new ActionSubItem("CLEARALLFIELDS_BATCHINVALID", Parent.GetTranslation("Action_Sub_AllInvalidDocuments")));
                            break;
                        default: break;
                    }
                    Parent.LogDebug($"End ComposeContextMenuActions");
                }
                catch (Exception ex)
                {
                    Parent.LogError(ex, $"Context menu not composed {item.DisplayName}");
                    Parent.SendError("Message_Error_GeneralError");
                }
            }

        }

        protected internal void RunContext(string param)
        {
            try
            {
                Parent.LogDebug($"Start RunContext {param}");
                // Prefixed commands are checked first, case-sensitively. The prefix is stripped by
                // Replace, so "WHITELIST_WL_Names" calls AssignToWhiteList with "WL_Names".
                if (param.StartsWith("WHITELIST_"))
                {
                    AssignToWhiteList(param.Replace("WHITELIST_", ""));
                }
                else if (param.StartsWith("BLACKLIST_"))
                {
                    AssignToBlackList(param.Replace("BLACKLIST_", ""), false);
                }
                else if (param.StartsWith("SETDESCRIPTIONVALUE_"))
                {
                    SetDescriptionValue(param.Replace("SETDESCRIPTIONVALUE_", ""));
                }
                else
                {
                    // The remaining commands are matched after upper-casing. Unknown commands do
                    // nothing.
                    switch (param.ToUpper())
                    {
                        case "SETDESCRIPTIONVALUEFREETEXT":
                            ShowDescriptionValueDialog(true);
                            break;
                        case "UNDO":
                            UndoLastAction(); break;
                        case "EXTRAPOLATEALT_PAGE":
                            // The returned task is discarded, so this method's catch does not see
                            // its failures; ExtrapolateField reports its own errors.
                            _ = ExtrapolateField(SearchLocations.Page); break;
                        case "EXTRAPOLATEALT_DOC":
                            _ = ExtrapolateField(SearchLocations.Document); break;
                        case "EXTRAPOLATEALT_BATCH":
                            _ = ExtrapolateField(SearchLocations.Batch); break;
                        case "EXTRAPOLATEALT_BATCHINVALID":
                            _ = ExtrapolateField(SearchLocations.BatchInvalid); break;
                        case "EXTRAPOLATEALT_GLOBAL":
                            _ = ExtrapolateField(SearchLocations.Global); break;

                        case "DELETEALT_PAGE":
                            DeleteField(SearchLocations.Page, false); break;
                        case "DELETEALT_DOC":
                            DeleteField(SearchLocations.Document, false); break;
                        case "DELETEALT_BATCH":
                            DeleteField(SearchLocations.Batch, false); break;
                        case "DELETEALT_BATCHINVALID":
                            DeleteField(SearchLocations.BatchInvalid, false); break;
                        case "DELETEALT_GLOBAL":
                            DeleteField(SearchLocations.Global, false); break;

                        case "CLEARALLFIELDS_PAGE":
                            ClearAllFields(SearchLocations.Page, false, false); break;
                        case "CLEARALLFIELDS_DOC":
                            ClearAllFields(SearchLocations.Document, false, false); break;
                        case "CLEARALLFIELDS_BATCH":
                            ClearAllFields(SearchLocations.Batch, false, false); break;
                        case "CLEARALLFIELDS_BATCHINVALID":
                            ClearAllFields(SearchLocations.BatchInvalid, false, false); break;
                        case "CLEARALLFIELDS_GLOBAL":
                            ClearAllFields(SearchLocations.Global, false, false); break;

                        case "CLEARUNCONFFIELDS_PAGE":
                            ClearAllFields(SearchLocations.Page, true, false); break;
                        case "CLEARUNCONFFIELDS_DOC":
                            ClearAllFields(SearchLocations.Document, true, false); break;
                        case "CLEARUNCONFFIELDS_BATCH":
                            ClearAllFields(SearchLocations.Batch, true, false); break;
                        case "CLEARUNCONFFIELDS_BATCHINVALID":
                            ClearAllFields(SearchLocations.BatchInvalid, true, false); break;
                        case "CLEARUNCONFFIELDS_GLOBAL":
                            ClearAllFields(SearchLocations.Global, true, false); break;
                        default: break;
                    }
                }
                Parent.LogDebug($"End RunContext");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Context command not completed {param}");
                Parent.SendError("Message_Error_GeneralError");
            }

        }

        internal void ShowDescriptionValueDialog(bool isFreeText)
        {
            try
            {
                Parent.LogDebug($"Start ShowDescriptionValueDialog");
                if (SelectedZones.Any())
                {
                    // The dialog opens only when a non-search zone is selected and starts from the
                    // first selected zone's description value. The callback runs later and applies
                    // the chosen value to the zones selected at that time.
                    Parent.ZoneDescriptionTextDialogVm = new(SelectedZones.First().GetCurrentAlternative().DescriptionValue, DescriptionValueDictionary, () =>
                    {
                        string newValue = Parent.ZoneDescriptionTextDialogVm.DescriptionValue;
                        if (newValue != null)
                        {

                            if (newValue.Contains("("))
                            {
                                // A chosen value with parentheses is reduced to the trimmed text
                                // between them, matching the command ids built in
                                // ComposeContextMenuActions.
                                newValue = Parent.ZoneDescriptionTextDialogVm.DescriptionValue.Split(new char[] { '(', ')' })[1].Trim();
                            }
                            SetDescriptionValue(newValue);
                        }

                        // The dialog view model is disposed and cleared whether or not a value was
                        // chosen.
                        Parent.ZoneDescriptionTextDialogVm.Dispose();
                        Parent.ZoneDescriptionTextDialogVm = null;
                    }, Parent.Localize, isFreeText);
                }
                Parent.StateHasChanged(ViewRegions.Dialogs);
                Parent.LogDebug($"End ShowDescriptionValueDialog");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error ShowDescriptionValueDialog");
                Parent.SendError("Message_Error_Confirmation");
            }

        }

        internal void UndoLastAction()
        {
            if (UndoItems.Any())
            {
                // Nothing is undone until the user confirms.
                ModalService.ShowPopupConfirm(Parent.GetTranslation("Message_Undo_Title"), Parent.GetTranslation("Message_Confirm_Undo"), () =>
                {
                    try
                    {
                        Parent.LogInformation($"Start UndoLastAction {UndoItems[0].UndoAction}");
                        // Entries are replayed in the order they were recorded.
                        foreach (UndoItem item in UndoItems)
                        {
                            switch (item.UndoAction)
                            {
                                case UndoItem.UndoActions.Added:
                                    foreach (IAlternative alt in item.Alternatives)
                                    {
                                        // Added entries are undone by removing their alternatives
                                        // from the recorded extraction result.
                                        item.ExtractionResult.Alternatives.Remove(alt);
                                    }
                                    break;
                                case UndoItem.UndoActions.Removed:
                                    foreach (IAlternative alt in item.Alternatives)
                                    {
                                        // Removed entries put their alternatives back into the
                                        // recorded extraction result.
                                        item.ExtractionResult.Alternatives.Add(alt);
                                    }
                                    break;
                                case UndoItem.UndoActions.Confirmed:
                                    for (int k = 0; k < item.Alternatives.Count; k++)
                                    {
                                        // Confirmed entries restore confidences by position, so
                                        // Confidences must line up with Alternatives.
                                        item.Alternatives[k].Confidence = item.Confidences[k];
                                    }
                                    break;
                                case UndoItem.UndoActions.Assigned:
                                    for (int k = 0; k < item.Alternatives.Count; k++)
                                    {
                                        // Assigned entries move the alternatives back from the
                                        // target field to the field they came from.
                                        item.ExtractionResult.Alternatives.Remove(item.Alternatives[k]);
                                        item.OrgExtractionResult.Alternatives.Add(item.Alternatives[k]);
                                    }

                                    break;
                                case UndoItem.UndoActions.BlackListed:
                                    for (int k = 0; k < item.Alternatives.Count; k++)
                                    {
                                        // Black-list entries are undone by value, not by
                                        // reference, because AssignToBlackList adds new value-only
                                        // alternatives. Every alternative in the black-list field
                                        // whose value equals a recorded value is removed.
                                        item.ExtractionResult.Alternatives.RemoveAll(p => p.Value?.Equals(item.Alternatives[k].Value) ?? false);
                                    }
                                    break;
                                case UndoItem.UndoActions.PageUnconfirmed:
                                    // The page is reconfirmed on the document's first medium, by
                                    // position.
                                    item.Document.Media[0].ValidationPages[item.PageIndex].IsZoneSelectionConfirmed = true;
                                    break;
                                case UndoItem.UndoActions.SetDescriptionValue:
                                    foreach (IAlternative alt in item.Alternatives)
                                    {
                                        alt.DescriptionValue = item.OldDescriptionValue;
                                    }

                                    break;
                                default: break;
                            }
                        }


                        // Page entries carry no alternatives, so they are left out of the count.
                        // For example, Removed entries holding 2, 1 and 1 alternatives plus one
                        // page entry give 4.
                        int numUndo = UndoItems.Where(p => !p.UndoAction.Equals(UndoItem.UndoActions.PageUnconfirmed)).Sum(p => p.Alternatives.Count);
                        UndoItem action = UndoItems.FirstOrDefault(p => !p.UndoAction.Equals(UndoItem.UndoActions.PageUnconfirmed));
                        if (action != null)
                        {
                            // The message type follows the first entry that is not a page entry,
                            // and it reports the number of distinct documents touched.
                            switch (UndoItems.First(p => !p.UndoAction.Equals(UndoItem.UndoActions.PageUnconfirmed)).UndoAction)
                            {
                                case UndoItem.UndoActions.Added:
                                    Parent.SendMessage("Message_Undo_Add", new string[] { numUndo.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                                    break;
                                case UndoItem.UndoActions.Removed:
                                    Parent.SendMessage("Message_Undo_Remove", new string[] { numUndo.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                                    break;
                                case UndoItem.UndoActions.Confirmed:
                                    Parent.SendMessage("Message_Undo_Confirm", new string[] { numUndo.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                                    break;
                                case UndoItem.UndoActions.Assigned:
                                    Parent.SendMessage("Message_Undo_Assign", new string[] { numUndo.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                                    break;
                                case UndoItem.UndoActions.BlackListed:
                                    Parent.SendMessage("Message_Undo_BlackList", new string[] { numUndo.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                                    break;
                                case UndoItem.UndoActions.SetDescriptionValue:
                                    Parent.SendMessage("Message_Undo_DescriptionValue", new string[] { numUndo.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                                    break;
                            }
                        }

                        Parent.LogDebug("End UndoLastAction");
                    }
                    catch (Exception ex)
                    {
                        Parent.LogError(ex, $"Error performing UndoLastAction");
                        Parent.SendError("Message_Error_GeneralError");
                    }

                    // Runs even after a caught error. Tags are checked before the list is cleared,
                    // because the entries name the touched documents.
                    CheckAutomatedDocumentTags(UndoItems);
                    UndoItems.Clear();
                    UpdateZoneSelectionZones();
                    RefreshActions();
                });


            }
        }

        private void CheckAutomatedDocumentTags(List<UndoItem> changedDocuments)
        {
            #region DocumentTagging
            // Runs only when document tagging is automated. Each entry's document is tagged by
            // whether any configured field has a zone.
            if (Settings.IsDocumentTaggingAutomated)
            {
                List<ZoneSelectionField> valFields = Settings.DocumentValFields.ToList();

                foreach (UndoItem undo in changedDocuments)
                {
                    bool hasZones = false;
                    foreach (ZoneSelectionField valField in valFields)
                    {
                        // Fields are matched by name, ignoring case; missing fields count as
                        // having no zones.
                        IExtractionResult result = undo.Document.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));
                        hasZones = result != null && result.Alternatives.Any(p => p.Line != null);
                        // The loop stops at the first field with zones; without the break, a later
                        // field with no zones would reset the flag.
                        if (hasZones)
                        {
                            break;
                        }
                    }

                    if (Settings.DocumentTagValueDictionary != null)
                    {
                        if (Settings.DocumentTagValueDictionary.DictionaryDataList == null || Settings.DocumentTagValueDictionary.DictionaryDataList.Any() == false)
                        {
                            Settings.DocumentTagValueDictionary.LoadDataList();
                        }

                        // Needs at least two tag entries. The first entry is the tag for no zones,
                        // and the second the tag for zones.
                        if (Settings.DocumentTagValueDictionary.DictionaryDataList.Count > 1)
                        {
                            if (undo.Document.DocumentTags.Contains(Settings.DocumentTagValueDictionary.DictionaryDataList[0].Key))
                            {
                                undo.Document.DocumentTags.Remove(Settings.DocumentTagValueDictionary.DictionaryDataList[0].Key);
                            }
                            // Always remove unvalid tag
                            if (undo.Document.DocumentTags.Contains(Settings.DocumentTagValueDictionary.DictionaryDataList[1].Key))
                            {
                                undo.Document.DocumentTags.Remove(Settings.DocumentTagValueDictionary.DictionaryDataList[1].Key);
                            }
                            // Both tags are removed and one is added, so a document with zones
                            // ends up tagged with the second key and one without zones with the
                            // first. For tags [A, B] and a document with zones, A is removed and B
                            // is set.
                            undo.Document.DocumentTags.Add(Settings.DocumentTagValueDictionary.DictionaryDataList[hasZones ? 1 : 0].Key);
                        }
                    }
                }
            }
            #endregion


        }

        private void SetDescriptionValue(string value)
        {
            // Starts a new undo history even if no zone is selected.
            UndoItems.Clear();
            Parent.LogInformation("Start SetDescriptionValue " + value);
            try
            {
                foreach (SelectionZoneZ item in SelectedZones)
                {
                    // One undo entry per selected non-search zone, holding that zone's old
                    // description value.
                    UndoItems.Add(new UndoItem(Document, new List<IAlternative>() { item.GetCurrentAlternative() }, UndoItem.UndoActions.SetDescriptionValue, null));
                    UndoItems.Last().OrgActionName = Parent.GetTranslation("Action_SetDescriptionValue");
                    UndoItems.Last().OldDescriptionValue = item.GetCurrentAlternative().DescriptionValue;
                    // The new value is set through the zone. The old value is read from the
                    // current alternative just before that.
                    item.DescriptionValue = value;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged without a message to the user; actions are refreshed and zones
                // redrawn in any case.
                Parent.LogError(ex, $"Could not set all zones with description value {value}");
            }
            finally
            {
                RefreshActions();
                Parent.StateHasChanged(ViewRegions.Zones);
                Parent.LogDebug($"End SetDescriptionValue");
            }
        }

        private async void AssignToWhiteList(string newFieldName)
        {
            // Only one such operation runs at a time; the flag is reset in the finally block,
            // including on the early return below.
            if (Parent.IsOperationRunning)
            {
                return;
            }
            Parent.IsOperationRunning = true;
            try
            {
                Parent.LogInformation($"Start AssignToWhiteList {newFieldName}");
                List<IExtractionResult> docFields = Parent.CurrentDocument.Document.ExtractionResults.Results;
                foreach (SelectionZoneZ z in SelectedZones)
                {
                    // Values are compared after removing . , ; : ? ! and ignoring case. Two
                    // selected zones with equal cleaned text, such as "abc," and "ABC", must share
                    // both the field and the description value; otherwise the whole action is
                    // refused.
                    string old = string.Join("", z.GetCurrentAlternative().Value.Split(new char[] { '.', ',', ';', ':', '?', '!' }));
                    if (SelectedZones.Any(p => p != z && string.Join("", p.GetCurrentAlternative().Value.Split(new char[] { '.', ',', ';', ':', '?', '!' })).Equals(old, StringComparison.InvariantCultureIgnoreCase) &&
                        (p.GetExtractionResult() != z.GetExtractionResult() || !p.GetCurrentAlternative().DescriptionValue.Equals(z.GetCurrentAlternative().DescriptionValue))
                        ))
                    {
                        Parent.SendError("Message_Error_WhiteListIncompatibility");
                        return;
                    }
                }
                UndoItems.Clear();
                List<IAlternative> selectedAlts = SelectedZones.Select(p => p.GetCurrentAlternative()).ToList();
                foreach (SelectionZoneZ zone in SelectedZones)
                {
                    // Each alternative moves from its current field to the white-list field, and
                    // the undo entry records the field it came from.
                    IExtractionResult docField = docFields.First(p => p.Alternatives.Contains(zone.GetCurrentAlternative()));
                    IExtractionResult whiteListfield = docFields.First(p => p.ExtractionField.Name.Equals(newFieldName));
                    whiteListfield.Alternatives.Add(zone.GetCurrentAlternative());
                    docField.Alternatives.Remove(zone.GetCurrentAlternative());
                    UndoItems.Add(new UndoItem(Document, new List<IAlternative>() { zone.GetCurrentAlternative() }, UndoItem.UndoActions.Assigned, whiteListfield) { OrgExtractionResult = docField, OrgActionName = Parent.GetTranslation("Action_WhiteList") });
                }
                // The rebuild creates new zones, so the moved alternatives are selected again by
                // reference; the extrapolation below works on SelectedZones.
                UpdateZoneSelectionZones();
                ClearSelectedZones();
                foreach (IAlternative alt in selectedAlts)
                {
                    SelectionZoneZ zne = Zones.FirstOrDefault(p => p.GetCurrentAlternative() == alt);
                    if (zne != null)
                    {
                        zne.IsSelected = true;
                    }
                }
                // With a white-list name, ExtrapolateField matches ignoring case, does not clear
                // the undo list and does not check IsOperationRunning, which this method still
                // holds. Its hits go to the field of the first selected zone.
                await ExtrapolateField(SearchLocations.Batch, newFieldName.Replace("WL_", ""));
                Parent.LogDebug("End AssignToWhiteList");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error assigning to 'white list' {newFieldName}");
                Parent.SendError("Message_Error_WhiteList");
            }
            finally
            {
                Parent.IsOperationRunning = false;
            }
        }

        private void AssignToBlackList(string newFieldName, bool isConfirmed)
        {
            Parent.LogInformation($"Start AssignToBlackList {newFieldName}");
            // The first call only asks for confirmation; the confirm callback calls again with
            // isConfirmed set to true.
            if (!isConfirmed)
            {
                Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Message_BlackList_Title"), Parent.GetTranslation("Message_BlackList_Zones_Confirm"), () =>
                {
                    AssignToBlackList(newFieldName, true);
                });
                return;
            }


            if (Parent.IsOperationRunning)
            {
                return;
            }
            Parent.IsOperationRunning = true;
            try
            {
                List<IExtractionResult> docFields = Parent.CurrentDocument.Document.ExtractionResults.Results;
                List<string> newFieldValues = new();

                UndoItems.Clear();
                // The black-list field is found by name, ignoring case; First throws when it is
                // missing.
                IExtractionResult newField = docFields.First(p => p.ExtractionField.Name.Equals(newFieldName, StringComparison.InvariantCultureIgnoreCase));
                List<IAlternative> selectedAlts = SelectedZones.Select(p => p.GetCurrentAlternative()).ToList();



                foreach (SelectionZoneZ zone in SelectedZones)
                {
                    IExtractionResult docField = docFields.First(p => p.Alternatives.Contains(zone.GetCurrentAlternative()));

                    // The undo entries keep the selected alternatives, whose values UndoLastAction
                    // uses to remove the value-only black-list entries again.
                    UndoItems.Add(new UndoItem(Document, new List<IAlternative>() { zone.GetCurrentAlternative() }, UndoItem.UndoActions.BlackListed, newField) { OrgActionName = Parent.GetTranslation("Action_BlackList") });

                    newFieldValues.Add(zone.GetCurrentAlternative().Value);
                }
                // The zones are rebuilt and the selection restored by alternative, because
                // DeleteField below removes values matching SelectedZones.
                UpdateZoneSelectionZones();
                ClearSelectedZones();
                foreach (IAlternative alt in selectedAlts)
                {
                    SelectionZoneZ zne = Zones.FirstOrDefault(p => p.GetCurrentAlternative() == alt);
                    if (zne != null)
                    {
                        zne.IsSelected = true;
                    }
                }

                // With a black-list name, DeleteField skips its confirmation, keeps the undo
                // entries above and matches values ignoring case across the batch.
                DeleteField(SearchLocations.Batch, false, newFieldName.Replace("BL_", ""));
                // assign to black list field after deleting all values; we do not need an orgcollection / undo type, to undo this we just need to remove the added fields.
                // also, we need the orginal extracted ones (not blacklisted field alternatives)

                newFieldValues.ForEach(p => newField.Alternatives.Add(new Alternative() { Value = p }));
                // The added alternatives have no line, so they are not shown as zones, and the
                // clearing and deleting code, which only removes alternatives with lines, leaves
                // them in place.
                Parent.LogDebug("End AssignToblackList");

            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error assigning to 'black list' {newFieldName}");
                Parent.SendError("Message_Error_BlackList");
            }
            finally
            {
                Parent.IsOperationRunning = false;
            }
        }

        internal void ClearAllFields(SearchLocations location, bool unconfOnly, bool isConfirmed, bool suppressConfirm = false, bool isBatchClose = false)
        {
            Parent.LogInformation($"Start ClearAllFields {location} {unconfOnly} {isConfirmed} {suppressConfirm} {isBatchClose}");
            string description = "";
            try
            {
                // A batch close skips confirmation, the undo history and page unconfirmation, and
                // only removes zones.
                if (!isBatchClose)
                {
                    if (!suppressConfirm && !isConfirmed)
                    {
                        switch (location)
                        {
                            case SearchLocations.Page:
                                description = Parent.GetTranslation("Message_Part_CurrentPage");
                                break;
                            case SearchLocations.Document:
                                description = Parent.GetTranslation("Message_Part_CurrentDocument");
                                break;
                            case SearchLocations.Batch:
                            case SearchLocations.Global:
                                description = Parent.GetTranslation("Message_Part_AllDocuments");
                                break;
                            case SearchLocations.BatchInvalid:
                                description = Parent.GetTranslation("Message_Part_InvalidDocuments");
                                break;
                            default:
                                break;
                        }

                        // The popup text is built from the optional unconfident part and the
                        // location; on confirm, the method runs again with isConfirmed set.
                        Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Message_ClearFields_Title"), string.Format(Parent.GetTranslation("Message_ClearFields_Confirm"), unconfOnly ? Parent.GetTranslation("Message_Unconfident") : "", description), () =>
                        {
                            ClearAllFields(location, unconfOnly, true, suppressConfirm, isBatchClose);
                        }); return;
                    }


                    // A confirmed run starts a new undo history and unconfirms the current page
                    // with an undo entry.
                    UndoItems.Clear();

                    if (IsPageConfirmed)
                    {
                        UndoItems.Add(new UndoItem(Document, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = PageIndex, OrgActionName = unconfOnly ? Parent.GetTranslation("Action_ClearAllUnconfidentZones") : Parent.GetTranslation("Action_ClearAllZones") });

                        IsPageConfirmed = false;
                    }
                }

                // The current document is taken only when the parent's current document is a
                // TreeDocumentViewModelZ; otherwise it stays null and page or document clearing
                // fails in the catch.
                WorkflowDocument currDoc = null;
                TreeDocumentViewModelZ zVM = Parent.CurrentDocument as TreeDocumentViewModelZ;
                if (zVM != null)
                {
                    currDoc = zVM.Document;
                }
                List<WorkflowDocument> docs = new();
                BaseDocumentProcess docProcess = Parent.DocProcess;
                // Page and Document both work on the current document, and Page also filters by
                // page index below. Batch and Global take every export document that is not
                // removed; BatchInvalid takes only those that are not externally valid.
                switch (location)
                {
                    case SearchLocations.Page:
                        docs.Add(currDoc);
                        break;
                    case SearchLocations.Document:
                        docs.Add(currDoc);
                        break;
                    case SearchLocations.Batch:
                    case SearchLocations.Global:
                        docs.AddRange(docProcess.CurrentExportDocuments.Where(p => p.DocumentState.State != DocumentState.DocumentStates.Removed));
                        break;
                    case SearchLocations.BatchInvalid:
                        docs.AddRange(docProcess.CurrentExportDocuments.Where(p => !p.IsExternalProcessValid && p.DocumentState.State != DocumentState.DocumentStates.Removed));
                        break;
                    default: break;
                }

                int cnt = 0;
                foreach (WorkflowDocument doc in docs)
                {
                    foreach (IExtractionResult field in doc.ExtractionResults.Results)
                    {

                        // The threshold follows the settings level: the field's upper or lower
                        // validation limit, or 0 for AllZones and any other level. For example,
                        // with an upper limit of 80, zones at 95 and 60 give one unconfident zone,
                        // the one at 60.
                        int minConfidence = 0;
                        switch (Settings.ValidConfidenceLevel)
                        {
                            case ValidConfidenceLevels.UpperLimit:
                                minConfidence = field.ValidationMinConfidenceUpper;
                                break;
                            case ValidConfidenceLevels.LowerLimit:
                                minConfidence = field.ValidationMinConfidenceLower;
                                break;
                            case ValidConfidenceLevels.AllZones:
                                minConfidence = 0;
                                break;
                        }

                        List<IAlternative> removedAlts = null;
                        if (field != null)
                        {
                            // Only alternatives with a line (zones) are removed. On Page, only
                            // those on the viewer's current page index are removed, in whichever
                            // documents were collected.
                            if (location == SearchLocations.Page)
                            {
                                if (unconfOnly)
                                {
                                    removedAlts = field.Alternatives.Where(p => p.Line != null && p.PageIndex == PageIndex && p.Confidence < minConfidence).ToList();
                                }
                                else
                                {
                                    removedAlts = field.Alternatives.Where(p => p.Line != null && p.PageIndex == PageIndex).ToList();
                                }
                                cnt += removedAlts.Count();
                                foreach (IAlternative alt in removedAlts)
                                {
                                    field.Alternatives.Remove(alt);
                                }
                            }
                            else
                            {
                                if (unconfOnly)
                                {
                                    removedAlts = field.Alternatives.Where(p => p.Line != null && p.Confidence < minConfidence).ToList();
                                    cnt += removedAlts.Count();
                                    foreach (IAlternative alt in removedAlts)
                                    {
                                        field.Alternatives.Remove(alt);
                                    }

                                }
                                else
                                {
                                    removedAlts = field.Alternatives.Where(p => p.Line != null).ToList();
                                    cnt += removedAlts.Count();
                                    foreach (IAlternative alt in removedAlts)
                                    {
                                        field.Alternatives.Remove(alt);
                                    }
                                }


                            }
                        }
                        // Outside a batch close, each field with removals gets a Removed undo
                        // entry, and every confirmed page that lost a zone is unconfirmed with its
                        // own entry.
                        if (!isBatchClose && removedAlts != null && removedAlts.Any())
                        {
                            UndoItems.Add(new UndoItem(doc, removedAlts, UndoItem.UndoActions.Removed, field) { OrgActionName = unconfOnly ? Parent.GetTranslation("Action_ClearAllUnconfidentZones") : Parent.GetTranslation("Action_ClearAllZones") });

                            // Pages are addressed by position on the document's first medium.
                            foreach (int pgIndex in removedAlts.Select(p => p.PageIndex).Distinct())
                            {
                                if (doc.Media[0].ValidationPages[pgIndex].IsZoneSelectionConfirmed)
                                {
                                    doc.Media[0].ValidationPages[pgIndex].IsZoneSelectionConfirmed = false;
                                    UndoItems.Add(new UndoItem(doc, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = pgIndex });
                                }
                            }
                        }
                    }
                }
                ClearSelectedZones();

                UpdateZoneSelectionZones();
                RefreshActions();


                CheckAutomatedDocumentTags(UndoItems);

                Parent.SendMessage("Message_Zones_Deleted", new string[] { cnt.ToString() });
                Parent.LogDebug("End ClearAllFields");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error deleting all zones {description}");
                Parent.SendError("Message_Error_ZoneDeletion");
            }

        }

        private void DeleteField(SearchLocations location, bool isConfirmed, string? blackListField = null)
        {
            // A black-list call matches ignoring case, skips the confirmation and keeps the
            // existing undo entries; a normal call does neither.
            bool isIgnoreCase = blackListField != null;
            string description = "";
            try
            {
                Parent.LogInformation($"Start DeleteField {location} {isConfirmed} {blackListField}");
                if (blackListField == null)
                {
                    if (!isConfirmed)
                    {
                        switch (location)
                        {
                            case SearchLocations.Page:
                                description = Parent.GetTranslation("Message_Part_CurrentPage");
                                break;
                            case SearchLocations.Document:
                                description = Parent.GetTranslation("Message_Part_CurrentDocument");
                                break;
                            case SearchLocations.Batch:
                            case SearchLocations.Global:
                                description = Parent.GetTranslation("Message_Part_AllDocuments");
                                break;
                            case SearchLocations.BatchInvalid:
                                description = Parent.GetTranslation("Message_Part_InvalidDocuments");
                                break;
                            default: break;
                        }
                        Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Message_DeleteFields_Title"), string.Format(Parent.GetTranslation("Message_DeleteValues_Confirm"), description), () =>
                        {
                            DeleteField(location, true, blackListField);
                        });
                        return;
                    }
                    UndoItems.Clear();
                }

                WorkflowDocument currDoc = null;
                TreeDocumentViewModelZ zVM = Parent.CurrentDocument as TreeDocumentViewModelZ;
                if (zVM != null)
                {
                    currDoc = zVM.Document;
                }

                List<WorkflowDocument> docs = new();
                BaseDocumentProcess docProcess = Parent.DocProcess;
                switch (location)
                {
                    case SearchLocations.Page:
                        docs.Add(currDoc);
                        break;
                    case SearchLocations.Document:
                        docs.Add(currDoc);
                        break;
                    case SearchLocations.Batch:
                    case SearchLocations.Global:
                        docs.AddRange(docProcess.CurrentExportDocumentsZoneSelection.Where(p => p.DocumentState.State != DocumentState.DocumentStates.Removed));
                        break;
                    case SearchLocations.BatchInvalid:
                        docs.AddRange(docProcess.CurrentExportDocumentsZoneSelection.Where(p => !p.IsExternalProcessValid && p.DocumentState.State != DocumentState.DocumentStates.Removed));
                        break;
                    default: break;
                }

                int cnt = 0;
                foreach (WorkflowDocument doc in docs)
                {
                    // Each document, each selected zone and each field are combined. The selected
                    // zone's own alternative matches itself and is deleted too; a second selected
                    // zone with the same value finds nothing left.
                    foreach (SelectionZoneZ zoneToDelete in SelectedZones)
                    {

                        foreach (IExtractionResult field in doc.ExtractionResults.Results)
                        {
                            List<IAlternative> removedAlts = new List<IAlternative>();
                            if (field != null)
                            {
                                if (location == SearchLocations.Page)
                                {
                                    // On Page, an alternative must also be on the same page index
                                    // as the selected zone. The page therefore comes from the
                                    // zone, not from the viewer.
                                    List<IAlternative> newAlts = field.Alternatives.Where(p => p.Line != null && p.PageIndex == zoneToDelete.GetCurrentAlternative().PageIndex && IsCleanedMatch(p.Value, zoneToDelete.GetCurrentAlternative().Value, isIgnoreCase)).ToList();
                                    removedAlts.AddRange(newAlts);
                                    cnt += newAlts.Count();
                                    foreach (IAlternative alt in newAlts)
                                    {
                                        field.Alternatives.Remove(alt);
                                    }
                                }
                                else
                                {
                                    // Other locations remove every zone with a matching cleaned
                                    // value in each collected document.
                                    List<IAlternative> newAlts = field.Alternatives.Where(p => p.Line != null && IsCleanedMatch(p.Value, zoneToDelete.GetCurrentAlternative().Value, isIgnoreCase)).ToList();
                                    removedAlts.AddRange(newAlts);
                                    cnt += newAlts.Count();
                                    foreach (IAlternative alt in newAlts)
                                    {
                                        field.Alternatives.Remove(alt);
                                    }
                                }
                            }

                            if (removedAlts.Any())
                            {
                                UndoItems.Add(new UndoItem(doc, removedAlts, UndoItem.UndoActions.Removed, field) { OrgActionName = Parent.GetTranslation("Action_DeleteValues") });

                                // Confirmed pages that lost a zone are unconfirmed, each with its
                                // own undo entry, addressed on the first medium by position.
                                foreach (int pgIndex in removedAlts.Select(p => p.PageIndex).Distinct())
                                {
                                    if (doc.Media[0].ValidationPages[pgIndex].IsZoneSelectionConfirmed)
                                    {
                                        doc.Media[0].ValidationPages[pgIndex].IsZoneSelectionConfirmed = false;
                                        UndoItems.Add(new UndoItem(doc, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = pgIndex });
                                    }
                                }
                            }
                        }
                    }
                }
                ClearSelectedZones();

                UpdateZoneSelectionZones();
                RefreshActions();

                CheckAutomatedDocumentTags(UndoItems);

                // A black-list run reports the field name, the number removed and the number of
                // documents touched instead of the plain deletion count.
                if (blackListField == null)
                {
                    #region deletefield
                    Parent.SendMessage("Message_Zones_Deleted", new string[] { cnt.ToString() });
                    #endregion
                }
                else
                {
                    Parent.SendMessage("Message_BlackList_Zones_Result", new string[] { blackListField, cnt.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString() });
                }
                Parent.LogDebug("End DeleteField");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error deleting zone {description}");
                Parent.SendError("Message_Error_DeleteField");
            }
            // Runs after the catch as well, so the selection is always cleared.
            ClearSelectedZones();
        }

        /// <summary>
        /// Two strings match when they are equal after removing punctuation, quotes, pipes and spaces; case is ignored when isIgnoreCase is true
        /// </summary>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <param name="isIgnoreCase"></param>
        /// <returns></returns>
        private bool IsCleanedMatch(string val1, string val2, bool isIgnoreCase)
        {
            // Only the comparison mode depends on the flag; both values are cleaned the same way.
            StringComparison comp = isIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            if (string.IsNullOrWhiteSpace(val1))
            {
                return false;
            }
            else
            {
                // Removes . , ; : ? ! " ' | and spaces before comparing, so "A.B C" matches "ABC".
                // A hyphen is not removed, so "12-34" does not match "1234". A blank first value
                // never matches.
                return string.Join("", val1.Split(new char[] { '.', ',', ';', ':', '?', '!', '"', '\'', '|', ' ' })).Equals(string.Join("", val2.Split(new char[] { '.', ',', ';', ':', '?', '!', '"', '\'', '|', ' ' })), comp);
            }

        }
        private async Task ExtrapolateField(SearchLocations location, string? whiteListField = null)
        {
            // A white-list call matches ignoring case, does not take or release IsOperationRunning
            // (its caller holds it) and appends to the caller's undo entries with no action name.
            // The Undo menu label then comes from the caller's entries.
            bool isIgnoreCase = whiteListField != null;
            if (whiteListField == null)
            {
                if (Parent.IsOperationRunning)
                {
                    return;
                }
                Parent.IsOperationRunning = true;
            }
            try
            {
                Parent.LogInformation($"Start ExtrapolateField {location} {whiteListField}");
                char[] splitChars = new char[] { '.', ',', ';', ':', '?', '!', '"', '\'', '|', ' ', '-' };
                // The same compatibility rule as in AssignToWhiteList: selected zones with equal
                // cleaned text must share field and description value, otherwise nothing is
                // extrapolated. The finally block still runs on this return.
                foreach (SelectionZoneZ z in SelectedZones)
                {
                    string textCleaned = string.Join("", z.GetCurrentAlternative().Value.Split());
                    if (SelectedZones.Any(p => p != z && string.Join("", p.GetCurrentAlternative().Value.Split(splitChars)).Equals(textCleaned, StringComparison.InvariantCultureIgnoreCase) &&
                        (p.GetExtractionResult() != z.GetExtractionResult() || !p.GetCurrentAlternative().DescriptionValue.Equals(z.GetCurrentAlternative().DescriptionValue))
                        ))
                    {
                        Parent.SendError("Message_Error_ExtrapolationIncompatibility");
                        return;
                    }
                }

                if (whiteListField == null)
                {
                    UndoItems.Clear();
                }
                // The current page is unconfirmed with an undo entry before any search runs.
                if (IsPageConfirmed)
                {
                    IsPageConfirmed = false;
                    UndoItems.Add(new UndoItem(Document, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = PageIndex, OrgActionName = whiteListField != null ? null : Parent.GetTranslation("Action_Extrapolate") });
                }

                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_Extrapolating"), 500);
                int cntAddedZones = 0;
                int cntTotalZones = 0;

                // The search runs on a background task. Counters and undo entries are filled there
                // and read after the await.
                await Task.Run(() =>
                {
                    WorkflowDocument currDoc = null;
                    TreeDocumentViewModelZ zVM = Parent.CurrentDocument as TreeDocumentViewModelZ;
                    if (zVM != null)
                    {
                        currDoc = zVM.Document;
                    }

                    List<WorkflowDocument> docs = new();
                    Dictionary<string, string> zoneData = new();

                    // The keys are the cleaned texts of the selected zones, with . , ; : ? ! " ' |
                    // spaces and - removed. The value is the first zone's description for each
                    // key, so "AB-1" and "ab1" become one key, "AB1". Blank values are skipped.
                    foreach (SelectionZoneZ zone in SelectedZones)
                    {
                        if (!string.IsNullOrWhiteSpace(zone.GetCurrentAlternative().Value))
                        {
                            string textCleaned = string.Join("", zone.GetCurrentAlternative().Value.Split(splitChars));
                            if (!zoneData.Any(p => p.Key.Equals(textCleaned, StringComparison.OrdinalIgnoreCase)))
                            {
                                zoneData.Add(textCleaned, zone.GetDescriptionValue());
                            }
                        }
                    }


                    // Hits are added to the field of the first selected zone, looked up by exact
                    // name in each document; First throws when nothing is selected or a document
                    // lacks the field.
                    string fieldName = SelectedZones.First().GetExtractionResult().ExtractionField.Name;

                    FormatLocator searchLocator = new();
                    searchLocator.UseFirstAvailableOcrResult = true;
                    searchLocator.LocatorOcrType = CECommon.Interfaces.LocatorOcrTypes.None;
                    // A fixed-text, whole-word search that ignores spaces and the listed
                    // punctuation. Only the pattern text changes per key below.
                    searchLocator.Patterns[0] = new Pattern(true) { 
                        SearchPattern = "", 
                        IgnoreCase = isIgnoreCase, 
                        IgnoreChars = ".,;:!?-\"'|", 
                        IsFixedText = true, 
                        WholeWord = true,
                        IgnoreSpaces = true
                    };

                    BaseDocumentProcess docProcess = Parent.DocProcess;
                    switch (location)
                    {
                        case SearchLocations.Page:
                            docs.Add(currDoc);
                            // Page searches only the first selected zone's page, given as its
                            // one-based number.
                            searchLocator.Region.SearchablePages = SelectedZones.First().GetCurrentAlternative().PageIndexViewer.ToString();
                            break;
                        case SearchLocations.Document:
                            docs.Add(currDoc);
                            break;
                        case SearchLocations.Batch:
                        case SearchLocations.Global:
                            docs.AddRange(docProcess.CurrentExportDocumentsZoneSelection.Where(p => p.DocumentState.State != DocumentState.DocumentStates.Removed));
                            break;
                        case SearchLocations.BatchInvalid:
                            docs.AddRange(docProcess.CurrentExportDocumentsZoneSelection.Where(p => !p.IsExternalProcessValid && p.DocumentState.State != DocumentState.DocumentStates.Removed));
                            break;
                        default: break;
                    }

                    List<IAlternative> addedAlts = new List<IAlternative>();
                    int cntFound = 1;
                    foreach (WorkflowDocument doc in docs)
                    {
                        // Cancellation through the parent's token is checked before each document;
                        // it ends the task with an exception, which the catch reports.
                        Parent.Cts.Token.ThrowIfCancellationRequested();
                        Parent.SpinnerService.Update(string.Format(Parent.GetTranslation("Message_Spinner_Extrapolating_Doc"), cntFound++));

                        bool needsNulling = false;
                        // When the first medium has no OCR results in memory, those of every
                        // medium with an export file are loaded here and dropped again after the
                        // document.
                        if (doc.Media.Any() && (doc.Media[0].OcrResults == null || !doc.Media[0].OcrResults.Any()))
                        {
                            needsNulling = true;
                            // Load
                            foreach (Medium medium in doc.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                            {
                                medium.OcrResults = CECommon.Crypto.DeserializeOcrResults(medium.OcrResultsExportFile);
                            }
                        }

                        IExtractionResult field = doc.ExtractionResults.Results.First(p => p.ExtractionField.Name.Equals(fieldName));
                        foreach (KeyValuePair<string, string> keyZone in zoneData)
                        {
                            // In ignore-case mode the pattern is lower-cased.
                            searchLocator.Patterns[0].SearchPattern = isIgnoreCase ? keyZone.Key?.ToLower() : keyZone.Key;
                            List<IAlternative> searchResults = searchLocator.Execute(null, new List<WorkflowDocument>() { doc }, 0, new Progress<ProgressMessage>(), default, false, ".*", null, false);
                            bool hasAddedAlt = false;

                            foreach (IAlternative res in searchResults)
                            {
                                cntTotalZones++;
                                bool isAddable = true;
                                foreach (IExtractionResult eField in doc.ExtractionResults.Results)
                                {
                                    // Existing zones on the same page that fully contain the hit
                                    // block it from being added. For example, a zone from (10,10)
                                    // to (100,30) contains a hit from (20,12) to (60,28).
                                    IEnumerable<IAlternative> overlappingAlts = eField.Alternatives.Where(p => p.Line != null && p.Line.Left <= res.Line.Left && p.Line.Right >= res.Line.Right && p.Line.Top <= res.Line.Top && p.Line.Bottom >= res.Line.Bottom && p.Line.PageIndex == res.Line.PageIndex);

                                    if (overlappingAlts.Any())
                                    {
                                        isAddable = false;
                                    }
                                    foreach (IAlternative alt in overlappingAlts)
                                    {
                                        // A blocking zone takes the key's description value and
                                        // confidence 100, each change with its own undo entry.
                                        if (alt.DescriptionValue?.Equals(keyZone.Value) != true)
                                        {
                                            UndoItems.Add(new UndoItem(Document, new List<IAlternative>() { alt }, UndoItem.UndoActions.SetDescriptionValue, eField) { OrgActionName = whiteListField != null ? null : Parent.GetTranslation("Action_Extrapolate"), OldDescriptionValue = alt.DescriptionValue });
                                            alt.DescriptionValue = keyZone.Value;
                                        }
                                        if (alt.Confidence < 100)
                                        {
                                            UndoItems.Add(new UndoItem(Document, new List<IAlternative>() { alt }, UndoItem.UndoActions.Confirmed, eField) { OrgActionName = whiteListField != null ? null : Parent.GetTranslation("Action_Extrapolate"), Confidences = { alt.Confidence } });
                                            alt.Confidence = 100;
                                        }
                                    }
                                }

                                // A hit that no zone contains is added to the target field with
                                // the key's description value.
                                if (isAddable)
                                {
                                    res.DescriptionValue = keyZone.Value;
                                    field.Alternatives.Add(res);
                                    addedAlts.Add(res);
                                    cntAddedZones++;
                                    hasAddedAlt = true;
                                }
                                // addedAlts is cleared after each use, so each added hit gets its
                                // own Added entry, and any confirmed page it lands on is
                                // unconfirmed with an undo entry.
                                if (addedAlts.Any())
                                {
                                    UndoItems.Add(new UndoItem(doc, new List<IAlternative>(addedAlts), UndoItem.UndoActions.Added, field) { OrgActionName = whiteListField != null ? null : Parent.GetTranslation("Action_Extrapolate") });

                                    foreach (int pgIndex in addedAlts.Select(p => p.PageIndex).Distinct())
                                    {
                                        if (doc.Media[0].ValidationPages[pgIndex].IsZoneSelectionConfirmed)
                                        {
                                            UndoItems.Add(new UndoItem(doc, null, UndoItem.UndoActions.PageUnconfirmed, null) { PageIndex = pgIndex });
                                            doc.Media[0].ValidationPages[pgIndex].IsZoneSelectionConfirmed = false;
                                        }
                                    }
                                    addedAlts.Clear();

                                }
                            }
                            // For the Batch location only, a key that added a hit unconfirms every
                            // page of every medium in that document, without undo entries.
                            if (location == SearchLocations.Batch & hasAddedAlt)
                            {
                                doc.Media.ForEach(p =>
                                {
                                    p.ValidationPages.ForEach(q => q.IsZoneSelectionConfirmed = false);
                                });
                            }

                        }

                        // If loaded and added - remove; serialize first
                        if (needsNulling)
                        {
                            // OCR results loaded above are cleared and set to null again, leaving
                            // the media as they were found.
                            foreach (Medium medium in doc.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                            {
                                medium.OcrResults?.Clear();
                                medium.OcrResults = null;
                            }
                        }
                    }
                });

                ClearSelectedZones();

                // Runs after the background task: the selection is cleared, the zones rebuilt and
                // the tags of every document with undo entries checked.
                UpdateZoneSelectionZones();
                RefreshActions();


                CheckAutomatedDocumentTags(UndoItems);

                if (whiteListField == null)
                {
                    // The message reports hits added, distinct documents in the undo entries and
                    // all hits found; a white-list run also names the field.
                    Parent.SendMessage("Message_Extrapolation_Result", new string[] { cntAddedZones.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString(), cntTotalZones.ToString() });

                }
                else
                {
                    Parent.SendMessage("Message_WhiteList_Result", new string[] { whiteListField, cntAddedZones.ToString(), UndoItems.Select(p => p.Document).Distinct().Count().ToString(), cntTotalZones.ToString() });

                }
                Parent.LogDebug($"End ExtrapolateField");

            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error extrapolating text");
                Parent.SendError("Message_Error_Extrapolation");
            }
            finally
            {
                Parent.SpinnerService?.Hide();
                // Only a call that took the operation flag releases it; the spinner is hidden in
                // either case.
                if (whiteListField == null)
                {
                    Parent.IsOperationRunning = false;

                }
            }




        }

        /// <summary>
        /// Set the value during zone selection and remove it from the freetext search by setting the corresponding flag
        /// </summary>
        /// <param name="value"></param>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pageIndex"></param>
        public void SetFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, bool isMultiZone)
        {
            // Needs a zone selection field; without one, an error is sent and nothing changes.
            if (Parent.ZoneSelectionField == null)
            {
                Parent.SendError("Message_Error_ZoneSelection");
                return;
            }
            try
            {
                Parent.LogInformation($"Start SetFieldValue {pageIndex} {isMultiZone}");
                // A zone is created only for a positive width and height. The pageIndex used here
                // is the parameter, not the viewer's page.
                if (width > 0 && height > 0)
                {
                    OcrWord fakeWord = new() { PageIndex = pageIndex, Height = height, Left = x1, Top = y1, Text = value, Width = width };
                    OcrLine fakeLine = new();
                    fakeLine.Words.Add(fakeWord);
                    // The alternative is given a single synthetic word and line with the drawn
                    // rectangle, the medium's position in the document and the parent's last
                    // refusal ground as description. Adding it fires the Add handler, which puts
                    // it into the current field as confirmed.
                    Zones.Add(new SelectionZoneZ(ImageWidth, ImageHeight, new Alternative() { MediaIndex = Document.Media.IndexOf(CurrentMedium), Line = fakeLine, Value = value, DescriptionValue = Parent.LastRefusalGround, ForcePreventZoneRemovalShrink = isMultiZone }, Parent.ZoneSelectionField, Settings, CurrentMedium.ValidationPages[pageIndex], false, this) { IsSelected = true });
                    // After clearing, only the newly added zone, the last in the list, is
                    // selected, and the page is unconfirmed.
                    ClearSelectedZones();
                    Zones.Last().IsSelected = true;
                    IsPageConfirmed = false;
                }

                // Tags are checked for the current document even when no zone was created.
                List<UndoItem> changedDocumentsVariable = new List<UndoItem>();
                changedDocumentsVariable.Add(new UndoItem(Parent.CurrentDocument.Document, null, UndoItem.UndoActions.Added, null));
                CheckAutomatedDocumentTags(changedDocumentsVariable);

                Parent.LogDebug($"End SetFieldValue");
            }
            catch (Exception ex)
            {
                Parent.LogError(ex, $"Error setting field value {value}");
                Parent.SendError("Message_Error_GeneralError");
            }
        }
        #endregion

        #region Disposable
        /// <summary>
        /// Runs the disposing path once and suppresses finalization; Parent must still be set,
        /// because the first step logs through it.
        /// </summary>
        public void Dispose()
        {
            Parent.LogDebug($"Disposing ImageViewer");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Parent.LogDebug($"Disposing ImageViewer {disposing}");
            // A second call returns after logging, leaving the already released references as they
            // are.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (zones != null)
                {
                    // The handler is detached before clearing, so clearing the list cannot reach
                    // the field update logic.
                    zones.CollectionChanged -= Zones_CollectionChanged;
                    zones.Clear();
                    zones = null;
                }
                // Assigning null runs the CurrentMedium setter, which unloads the page and runs a
                // zone rebuild while Parent is still set; Parent is released last for that reason.
                CurrentMedium = null;
                CurrentImageBase64 = null;
                Document = null;
                Settings = null;
                CurrentMedium = null;
                UndoItems.Clear();
                ClearSelectedZones();

                UndoItems.Clear();
                ModalService = null;
                Parent = null;
            }
            isDisposed = true;

        }
        #endregion
    }
}
