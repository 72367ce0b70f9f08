/*
 * Holds the page list shown for the first media of a tree document and keeps selection, pager
 * position and the parent batch view model in step. Moving, removing and splitting pages all
 * follow the same order. The PDF is changed through Validator first. Then the validation pages are
 * reordered and renumbered, extraction alternatives are repointed to their new page indices, and
 * OCR results are reloaded and adjusted. Last, the page list is rebuilt and Parent is told the new
 * current index. Parent supplies the spinner, dialogs, translations and re-rendering, so it must
 * be set before any of these calls.
 */
using CECommon;
using CECommon.Settings;
using CECommon.Structures;
using CEStructures;
using CEActValidation;
using Microsoft.Extensions.Localization;
using CyteNix.Data.DocReview;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation;
using CyteNix.Services;
using Serilog;
using System.Collections.Concurrent;

namespace CyteNix.Data.Shared.PagesViewModels
{
    public class PagesViewModel : IDisposable
    {
        /// <summary>
        /// Backing field for Document. The move methods read it directly, so it must already point
        /// at the loaded document before they run.
        /// </summary>
        internal TreeDocumentViewModel document;
        public int ItemsPerPage { get; set; } = 8;
        private TreePageViewModel selectedPage;

        /// <summary>
        /// Pager position counted from 1 when set through SelectedPageIndex. It stays 0 until then.
        /// </summary>
        private int pagerIndex = 0;
        private List<TreePageViewModel> pages;


        /// <summary>
        /// Document is assigned before Settings, so the LoadPages call made by the Document setter
        /// sees Settings still null and builds no pages. Pages are only filled by a later LoadPages
        /// call or a later Document change.
        /// </summary>
        public PagesViewModel(TreeDocumentViewModel doc, SettingsProfile settings, BaseBatchViewModel parent)
        {
            Document = doc;
            Settings = settings;
            Parent = parent;
        }

        private bool isDisposed;

        internal BaseBatchViewModel Parent { get; set; }

        /// <summary>
        /// Reloads pages only when a different, non-null document is assigned. Assigning null, as
        /// Dispose does, just clears the reference.
        /// </summary>
        public TreeDocumentViewModel Document { get => document; set { if (document != value) { document = value; if (document != null) { LoadPages(); } } } }
        public SettingsProfile Settings { get; set; }

        /// <summary>
        /// Write-only. It changes the selection only when the index differs from the current one,
        /// then always recomputes the pager group. With ItemsPerPage 8, index 17 gives 17 / 8 + 1 =
        /// 3, the third group of eight. This assignment bypasses PagerIndex, so it triggers no
        /// re-render of its own.
        /// </summary>
        public int SelectedPageIndex
        {
            set
            {
                if (value != Pages.IndexOf(selectedPage))
                    SelectedPage = Pages[value];
                pagerIndex = value / ItemsPerPage + 1;
            }
        }

        public TreePageViewModel SelectedPage
        {
            get => selectedPage;
            // Keeps exactly one IsSelected flag set by clearing every page first. It then reports
            // the new position to Parent, which is -1 for null or a page not in Pages, and redraws
            // every view region. Nothing happens when the same page is assigned again.
            set
            {
                if (selectedPage != value)
                {
                    foreach (var page in Pages)
                    {
                        page.IsSelected = false;
                    }
                    if (value != null) value.IsSelected = true;
                    selectedPage = value;
                    Parent.SetCurrentPageIndex(Pages.IndexOf(selectedPage));
                    Parent.StateHasChanged(ViewRegions.All);
                }
            }
        }

        /// <summary>
        /// Re-renders only on an actual change, so setting the same group twice costs nothing.
        /// </summary>
        public int PagerIndex
        {
            get { return pagerIndex; }

            set
            {
                if (pagerIndex != value)
                {
                    pagerIndex = value;
                    Parent.StateHasChanged(ViewRegions.All);
                }
            }
        }


        /// <summary>
        /// Created lazily, so callers never see null, even before any pages are loaded.
        /// </summary>
        internal List<TreePageViewModel> Pages { get => pages ?? (pages = new List<TreePageViewModel>()); }

        /// <summary>
        /// Builds one TreePageViewModel per page of the first media, pairing each with
        /// ValidationPages[i]. ValidationPages must therefore hold at least PageCount entries. The
        /// new list is stored in pages before the first page is selected, because the SelectedPage
        /// setter iterates Pages and looks up the index in that list.
        /// </summary>
        public void LoadPages()
        {
            Pages.Clear();
            var pagesList = new List<TreePageViewModel>();
            if (Settings != null)
            {
                for (int i = 0; i < Document.Document.Media[0].PageCount; i++)
                {
                    pagesList.Add(new TreePageViewModel(Document.Document.Media[0], Document.Document.Media[0].ValidationPages[i], Document));
                }
                pages = pagesList;
                SelectedPage = pagesList.First();
            }
        }

        /// <summary>
        /// Swaps the selected page with the one before it. Index 0 returns at once because there is
        /// no earlier page.
        /// </summary>
        internal void MovePagePrev()
        {
            var media = document.Document.Media[0];
            media.IsZonesUpdated = true;
            var page = SelectedPage;
            var pageIndex = page.PageIndex;
            if (pageIndex < 1) return;
            Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_MovingPagePrev"), 500);
            try
            {
                var validator = new Validator();
                // The PDF is reordered before any in-memory list, so an exception here reaches the
                // catch with the page lists still untouched.
                validator.MovePagesPdf(media, pageIndex + 2, pageIndex);
                media.ValidationPages.Remove(page.Page);
                // Example: moving index 3 puts the page at position 2 and pushes the former page 2
                // to position 3. The loop below then rewrites every Index to match its position, 0
                // to n-1.
                media.ValidationPages.Insert(pageIndex - 1, page.Page);
                for (int j = 0; j < media.ValidationPages.Count; j++) { media.ValidationPages[j].Index = j; }
                // Only alternatives that have a located Line are repointed. Those on the moved
                // page go down one index and those on the page before go up one, so field
                // locations follow their pages.
                foreach (var extraction in document.Document.ExtractionResults.Results)
                {
                    foreach (var alt in extraction.Alternatives.Where(p => p.Line != null))
                    {
                        if (alt.MediaIndex == 0 && alt.PageIndex == pageIndex)
                        {
                            alt.PageIndex = pageIndex - 1;
                        }
                        else if (alt.PageIndex == pageIndex - 1)
                        {
                            alt.PageIndex = pageIndex;
                        }
                    }
                }
                Parent.LoadOcrResults(document.Document);
                // Each profile's OCR page for the moved page is first recorded in StoredOcrPages
                // under its ProfileId. The two OCR pages are then swapped, along with their
                // PageIndex values.
                foreach (var ocrResult in document.Document.Media[0].OcrResults)
                {
                    page.StoredOcrPages.Add(ocrResult.ProfileId, ocrResult.Pages[pageIndex]);
                    var ocrPage = ocrResult.Pages[pageIndex];
                    var previousOcrPage = ocrResult.Pages[pageIndex - 1];
                    ocrResult.Pages.Remove(ocrPage);
                    ocrResult.Pages.Insert(pageIndex - 1, ocrPage);
                    ocrPage.PageIndex = pageIndex - 1;
                    previousOcrPage.PageIndex = pageIndex;
                }
                media.PageCount = media.ValidationPages.Count;
                //There was an issue where the same page contains zones from different pages in the UI. Easiest way to fix this problem for now is just to reload the UI
                Pages.Clear();
                var newPages = new List<TreePageViewModel>();
                if (Settings != null)
                {
                    for (var i = 0; i < Document.Document.Media[0].PageCount; i++)
                    {
                        newPages.Add(new TreePageViewModel(Document.Document.Media[0], Document.Document.Media[0].ValidationPages[i], Document));
                    }
                    pages = newPages;
                    // Selection follows the moved page to its new position. The Math.Min clamp
                    // keeps it within the rebuilt list.
                    Parent.SetCurrentPageIndex(Math.Min(pageIndex - 1, newPages.Count - 1));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error removing page {pageIndex} in document {Parent.DocumentIndexViewer - 1}");
                Parent.SendError("Message_Error_PageDeletion");
            }
            finally
            {
                Parent.SpinnerService?.Hide();
                Parent.StateHasChanged(ViewRegions.All);
            }
        }

        /// <summary>
        /// Mirror of MovePagePrev. It swaps the selected page with the next one, and the last page
        /// (index Count - 1) returns at once.
        /// </summary>
        internal void MovePageNext()
        {
            var media = document.Document.Media[0];
            media.IsZonesUpdated = true;
            var page = SelectedPage;
            var pageIndex = page.PageIndex;
            if (pageIndex >= media.ValidationPages.Count - 1) return;
            Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_MovingPageNext"), 500);
            try
            {
                var validator = new Validator();
                validator.MovePagesPdf(media, pageIndex + 1, pageIndex + 3);
                media.ValidationPages.Remove(page.Page);
                // Example: with 5 pages, moving index 2 places it at position 3, and the former
                // page 3 drops to 2 before all indices are renumbered.
                media.ValidationPages.Insert(pageIndex + 1, page.Page);
                for (int j = 0; j < media.ValidationPages.Count; j++) { media.ValidationPages[j].Index = j; }
                foreach (var extraction in document.Document.ExtractionResults.Results)
                {
                    foreach (var alt in extraction.Alternatives.Where(p => p.Line != null))
                    {
                        if (alt.MediaIndex == 0 && alt.PageIndex == pageIndex)
                        {
                            alt.PageIndex = pageIndex + 1;
                        }
                        else if (alt.PageIndex == pageIndex + 1)
                        {
                            alt.PageIndex = pageIndex;
                        }
                    }
                }
                Parent.LoadOcrResults(document.Document);
                foreach (var ocrResult in document.Document.Media[0].OcrResults)
                {
                    // Stores the current OCR page per profile before swapping it with the
                    // following page and exchanging their PageIndex values.
                    page.StoredOcrPages.Add(ocrResult.ProfileId, ocrResult.Pages[pageIndex]);
                    var ocrPage = ocrResult.Pages[pageIndex];
                    var nextOcrPage = ocrResult.Pages[pageIndex + 1];
                    ocrResult.Pages.Remove(ocrPage);
                    ocrResult.Pages.Insert(pageIndex + 1, ocrPage);
                    ocrPage.PageIndex = pageIndex + 1;
                    nextOcrPage.PageIndex = pageIndex;
                }
                media.PageCount = media.ValidationPages.Count;
                //There was an issue where the same page contains zones from different pages in the UI. Easiest way to fix this problem for now is just to reload the UI
                Pages.Clear();
                var newPages = new List<TreePageViewModel>();
                if (Settings != null)
                {
                    for (var i = 0; i < Document.Document.Media[0].PageCount; i++)
                    {
                        newPages.Add(new TreePageViewModel(Document.Document.Media[0], Document.Document.Media[0].ValidationPages[i], Document));
                    }
                    pages = newPages;
                    // Selects the page at its new position one further on, clamped to the last
                    // page of the rebuilt list.
                    Parent.SetCurrentPageIndex(Math.Min(pageIndex + 1, newPages.Count - 1));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error removing page {pageIndex} in document {Parent.DocumentIndexViewer - 1}");
                Parent.SendError("Message_Error_PageDeletion");
            }
            finally
            {
                Parent.SpinnerService?.Hide();
                Parent.StateHasChanged(ViewRegions.All);
            }
        }

        /// <summary>
        /// The removal itself lives in the delegate handed to ShowPopupConfirm, so it depends on
        /// that dialog to invoke it. Every value is read inside the delegate, so the selection used
        /// is the one current when the delegate runs.
        /// </summary>
        internal void RemovePage()
        {
            Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Confirm_PageDelete_Title"),
            Parent.GetTranslation("Confirm_PageDelete_Message"),
            () =>
            {
                var media = document.Document.Media[0];
                media.IsZonesUpdated = true;
                var page = SelectedPage;
                int index = page.PageIndex;
                if (index == -1) return;
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_RemovingPage"), 500);
                try
                {
                    var validator = new Validator();
                    // Validator rewrites the PDF without this page and the result is kept on the
                    // removed page's view model.
                    page.PdfPage = validator.UpdateDocumentPdf(media, index);
                    media.ValidationPages.Remove(page.Page);
                    // Closes the gap left by the removed page. Example: removing index 2 from 5
                    // pages turns indices 3 and 4 into 2 and 3.
                    foreach (var vp in media.ValidationPages.Where(p => p.Index > index))
                    {
                        vp.Index--;
                    }
                    foreach (var extraction in document.Document.ExtractionResults.Results)
                    {
                        // Alternatives located on the removed page lose their Line. Located ones
                        // on later pages move down one index so they still point at the same
                        // physical page.
                        foreach (var alt in extraction.Alternatives.Where(p => p.Line != null))
                        {
                            if (alt.MediaIndex == 0 && alt.PageIndex == index)
                            {
                                alt.Line = null;
                            }
                            if (alt.Line != null)
                            {
                                if (alt.PageIndex > index)
                                {
                                    alt.PageIndex -= 1;
                                }
                            }
                        }
                    }
                    Parent.LoadOcrResults(document.Document);
                    // Keeps each profile's OCR page for the removed page in StoredOcrPages, then
                    // deletes it from that profile's results.
                    foreach (var ocrResult in document.Document.Media[0].OcrResults)
                    {
                        page.StoredOcrPages.Add(ocrResult.ProfileId, ocrResult.Pages[index]);
                        ocrResult.DeletePage(index);
                    }
                    media.PageCount = media.ValidationPages.Count;
                    //There was an issue where the same page contains zones from different pages in the UI. Easiest way to fix this problem for now is just to reload the UI
                    Pages.Clear();
                    var pagesList = new List<TreePageViewModel>();
                    if (Settings != null)
                    {
                        for (var i = 0; i < Document.Document.Media[0].PageCount; i++)
                        {
                            pagesList.Add(new TreePageViewModel(Document.Document.Media[0], Document.Document.Media[0].ValidationPages[i], Document));
                        }
                        pages = pagesList;
                        // Selects the page that slid into the removed slot. When the last page was
                        // removed, it selects the new last page instead: with 5 pages and index 4
                        // removed, Math.Min(4, 3) gives 3.
                        Parent.SetCurrentPageIndex(Math.Min(index, pagesList.Count - 1));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error removing page {index} in document {Parent.DocumentIndexViewer - 1}");
                    Parent.SendError("Message_Error_PageDeletion");
                }
                finally
                {
                    Parent.SpinnerService?.Hide();
                    Parent.StateHasChanged(ViewRegions.All);
                }
            }, true);
        }
        /// <summary>
        /// After confirmation, cuts the document at the selected page. The pages before it stay in
        /// the original, and that page and all later ones move into a new document of type T
        /// inserted right after it.
        /// </summary>
        internal void SplitDocument<T>(bool clearFields) where T : TreeDocumentViewModel
        {
            Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Confirm_SplitDocument_Title"),
            Parent.GetTranslation("Confirm_SplitDocument_Message"),
            async () =>
            {
                Parent.SpinnerService.Show(Parent.GetTranslation("Message_Spinner_SplittingDoc"), 500);
                var index = Pages.IndexOf(selectedPage);
                try
                {
                    // Nothing happens at index 0, since the original would be left empty, or at
                    // -1, when no page is selected. The split-document logic below also relies on
                    // index being at least 1.
                    if (index > 0)
                    {
                        var parent = Parent;
                        var doc = Document;

                        var media = Document.Document.Media[0];
                        // The clone gets its own DocumentId, so the two documents can be told
                        // apart, as the First lookup further down does.
                        var splitDoc = ObjectCopier.Clone(doc.Document);
                        splitDoc.DocumentId = Guid.NewGuid();
                        var splitMedia = splitDoc.Media[0];
                        var validator = new Validator();
                        validator.SplitDocumentPdf(doc.Document.Media[0], splitMedia, index);

                        splitMedia.IsZonesUpdated = true;
                        try
                        {
                            // The split media gets its own copy of the OCR export file, under a
                            // new GUID name in the same directory. That way each document's
                            // trimmed results can be written back without touching the other's.
                            splitMedia.OcrResultsExportFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(media.OcrResultsExportFile), Guid.NewGuid().ToString());
                            System.IO.File.Copy(media.OcrResultsExportFile, splitMedia.OcrResultsExportFile);
                            parent.LoadOcrResults(doc.Document);
                            foreach (var ocrResult in media.OcrResults)
                            {
                                // Deletes from the last page downward so the lower indices still
                                // to be deleted keep their positions. Example: with 6 pages and
                                // index 2, pages 5, 4, 3 and 2 are deleted and the original keeps
                                // 0 and 1.
                                for (int pageIndex = ocrResult.Pages.Count - 1; pageIndex >= index; pageIndex--)
                                {
                                    ocrResult.DeletePage(pageIndex);
                                }
                            }
                            // Results are written to a ".tmp"-suffixed path, and the suffix is not
                            // doubled when the export name already ends in ".tmp".
                            Crypto.SerializeOcrResults(media.OcrResultsExportFile + (media.OcrResultsExportFile.EndsWith(".tmp") ? "" : ".tmp"), media.OcrResults, parent.DocProcess.ProcessId);

                            parent.LoadOcrResults(splitDoc);
                            foreach (var ocrResult in splitMedia.OcrResults)
                            {
                                // The split document drops the pages before index, again from the
                                // highest down. With 6 pages and index 2, it keeps old pages 2 to
                                // 5, which become 0 to 3.
                                for (int pageIndex = index - 1; pageIndex >= 0; pageIndex--)
                                {
                                    ocrResult.DeletePage(pageIndex);
                                }
                            }
                            Crypto.SerializeOcrResults(splitMedia.OcrResultsExportFile + (splitMedia.OcrResultsExportFile.EndsWith(".tmp") ? "" : ".tmp"), splitMedia.OcrResults, parent.DocProcess.ProcessId);

                            media.ValidationPages.RemoveAll(p => p.Index >= index);
                            // Validation pages are split by their Index, and the split side is
                            // renumbered from 0 by subtracting index.
                            splitMedia.ValidationPages.RemoveAll(p => p.Index < index);
                            foreach (var vp in splitMedia.ValidationPages)
                            {
                                vp.Index -= index;
                            }
                            foreach (var extraction in doc.Document.ExtractionResults.Results)
                            {
                                foreach (var alt in extraction.Alternatives.Where(p => p.Line != null))
                                {
                                    if (alt.MediaIndex == 0 && alt.PageIndex >= index)
                                    {
                                        alt.Line = null;
                                    }
                                }
                            }
                            // In the split document, alternatives on pages that stayed behind lose
                            // their Line and are parked on page 0. The others shift down by index.
                            // Because index is at least 1, a parked alternative at page 0 never
                            // meets the second check.
                            foreach (var extraction in splitDoc.ExtractionResults.Results)
                            {
                                foreach (var alt in extraction.Alternatives.Where(p => p.Line != null))
                                {
                                    if (alt.MediaIndex == 0)
                                    {
                                        if (alt.PageIndex < index)
                                        {
                                            alt.Line = null;
                                            alt.PageIndex = 0;
                                        }
                                        if (alt.PageIndex >= index)
                                        {
                                            alt.PageIndex -= index;
                                        }
                                    }
                                }
                            }
                            // Resets every extracted field of the new document to a single blank
                            // alternative. A true validation result is turned false, and fields
                            // are flagged as modified unless they are marked always valid.
                            if (clearFields)
                            {

                                foreach (var result in splitDoc.ExtractionResults.Results)
                                {
                                    var alternative = result.Alternatives.FirstOrDefault();
                                    result.Alternatives.Clear();
                                    if (alternative != null)
                                    {
                                        result.Alternatives.Add(alternative);
                                        alternative.Value = "";
                                        alternative.DisplayValue = "";
                                        alternative.DescriptionValue = "";
                                        if (alternative.IsValidationRuleValid == true)
                                        {
                                            alternative.IsValidationRuleValid = false;
                                        }
                                    }
                                    if (!result.IsValidationAlwaysValid)
                                    {
                                        result.IsValidationModified = true;
                                    }
                                }
                            }

                            media.PageCount = media.ValidationPages.Count;
                            splitMedia.PageCount = splitMedia.ValidationPages.Count;

                            // A Validation or DocReview parent supplies its own settings for the
                            // new document instead of this view model's Settings.
                            var settings = Settings;
                            if (parent is ValidationBatchViewModel val)
                            {
                                settings = val.Settings;
                            }
                            if (parent is DocReviewBatchViewModel dR)
                            {
                                settings = dR.Settings;
                            }
                            // T must have a public constructor taking the split document, the
                            // parent, its DocProcess and the settings, in that order. Otherwise
                            // Activator throws and the outer catch reports the split error.
                            var newDoc = Activator.CreateInstance(typeof(T), new object[] { splitDoc, parent, parent.DocProcess, settings }) as T;

                            // The new document is placed directly after the original in
                            // Parent.Documents and becomes the current viewer.
                            Parent.Documents.Insert(Parent.Documents.IndexOf(doc) + 1, newDoc);
                            parent.CurrentDocumentViewer = parent.Documents.First(p => p?.Document == splitDoc);

                            // The script event receives the name from this view model's Settings,
                            // not from the parent-specific settings chosen above.
                            parent.ScriptEventHelper.ProcessAfterDocumentSplit(splitDoc, doc.Document, Settings.Name, clearFields);
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error splitting document {Parent.DocumentIndexViewer - 1} at page {index}");
                    Parent.SendError("Message_Error_SplitDocument");
                }
                finally
                {
                    // Hides the spinner whether the split succeeded or failed. This method
                    // requests no re-render here.
                    Parent.SpinnerService?.Hide();
                }
            }, true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Follows the usual dispose pattern, and isDisposed makes repeat calls do nothing. Setting
        /// Document to null goes through its setter, which skips LoadPages for null. Each page view
        /// model is disposed before the list is emptied.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;
            if (disposing)
            {
                this.Document = null;
                this.Settings = null;
                this.Parent = null;
                pages?.ForEach(p => p.Dispose());
                pages?.Clear();
            }
            isDisposed = true;
        }
    }

}
