/*
 * Base view model for a batch of workflow documents: it keeps the document tree list, paging,
 * viewer selection, search, bulk selection, cut-and-paste reordering and file downloads for one
 * loaded process. Derived classes supply the process itself, the current document, translation and
 * claim checks, and this base works on what they expose. The Documents collection is mirrored into
 * DocProcess.Attachments: adds and removes are copied by the CollectionChanged handler, while
 * moves are copied by hand or by rebuilding the list. UI refreshes go through the StateHasChanged
 * callback, and user messages go through the SendMessage and SendError callbacks set by the
 * hosting page. OCR results are kept in memory only for the document in use: CheckSaveOcrResults
 * writes edited zones to fresh export files and frees memory, and LoadOcrResults reads them back.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;
using CEScriptObjects;
using CEStructures;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Extensions;
using CyteNix.Pages;
using CyteNix.Services;
using Serilog;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Telerik.Blazor.Components.MaskedInput;

namespace CyteNix.Data
{
    public abstract class BaseBatchViewModel : IBatchViewModel
    {
        protected IServiceScopeFactory ScopeFactory;
        private bool isShowAdminButtons;
        private bool isEnableHighContrast;
        private bool isAutoLoadNextBatch;
        private ObservableCollection<TreeDocumentViewModel> documents;
        private int documentsPagerIndex = 0;

        /// <summary>
        /// Claim, process and current-document members are supplied by the derived batch type; the
        /// members below read them but never set DocProcess.
        /// </summary>
        protected internal abstract bool HasGeneralClaim(ClaimTypesGeneral claim);
        public abstract BaseDocumentProcess DocProcess { get; set; }
        public abstract TreeDocumentViewModel CurrentDocument { get; set; }
        public abstract TreeDocumentViewModel CurrentDocumentViewer { get; set; }
        internal abstract Task<bool> MoveToNextDocument();
        public abstract string GetTranslation(string text);
        protected internal abstract void SetCurrentPageIndex(int index);
        protected internal abstract void SearchDocument();
        protected internal abstract void InsertSplitDocument(WorkflowDocument document, WorkflowDocument splitDoc);
        /// <summary>
        /// Ids of documents whose load has been processed; only exposed here, filled by derived
        /// code.
        /// </summary>
        internal List<Guid> DocumentLoadedProcessedIds { get; } = new List<Guid>();

        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public DateTime ActiveSessionTimestamp { get; set; }

        public int DocumentsPerPage { get; set; } = 15;

        internal bool IsDocumentsMenuExpanded { get; set; } = true;

        protected internal List<int> ProcessedIds { get; set; }
        protected internal int ProcessId { get; set; }

        //dit pad bevat de olv projectfile
        public string ProjectBasePath { get; set; }

        // mag alleen door control (silk) gezet worden
        public bool IsOperationRunning { get; set; }

        public bool IsBatchAutoSaved { get; set; }
        public System.Timers.Timer AutoSaveTimer { get; set; }

        public bool IsShowBatchFieldsCollectionDialog { get; set; }
        public bool IsShowDocumentFieldsCollectionDialog { get; set; }
        public bool IsShowPageTextDialog { get; set; }
        public bool IsShowBatchErrorDialog { get; set; }
        public string BatchErrorMessage { get; set; }

        /// <summary>
        /// Host callback that re-renders one view region; several members call it without a null
        /// check, so it must be set before they run.
        /// </summary>
        internal Action<ViewRegions> StateHasChanged { get; set; }
        internal Action<FieldBaseViewModel> MoveToField { get; set; }

        internal ModalService ModalService { get; set; }
        internal ZipHandlingService ZipHandlingService { get; set; }
        internal ProjectManager ProjectManager { get; set; }
        internal SpinnerService SpinnerService { get; set; }

        protected IDbContextFactory<SqlDbContext> SqlDbContextFactory { get; set; }

        protected internal ScriptEventHelperBase ScriptEventHelper { get; set; }
        public bool HasBulkSelection => Documents.Any(p => p.IsSelectedForBulkOperation);
        public LookupDialogOrigins LookupDialogOrigin { get; set; }

        internal string CurrentExternalObjectPath { get; set; }

        internal Action NavigateToBatchCollection { get; set; }

        /// <summary>
        /// Both callbacks take (title, message key, parameters); the message is passed as a key,
        /// e.g. "Message_Error_MoveToDocument", not as finished text.
        /// </summary>
        internal Action<string, string, string[]> SendMessageAction { get; set; }
        internal Action<string, string, string[]> SendErrorAction { get; set; }

        protected internal ClaimsGroup ClaimsGroup { get; protected set; }

        protected List<FilterCondition> NextBatchFilter { get; set; }
        protected string LastProcessNote { get; set; }

        /// <summary>
        /// Batch derived class is code of Batch, used by structuretree
        /// </summary>
        public virtual string BatchHeader
        {
            // Builds "ProcessId - description" for the tree header, e.g. process 42 with a
            // 50-character description gives "42 - " plus its first 35 cleaned characters plus
            // "...".
            get
            {
                if (DocProcess != null)
                {
                    //check number of invalid characters, remove them 
                    if (DocProcess.ProcessTagDescription != null)
                    {
                        // Splitting on every invalid file-name character and joining the pieces
                        // drops those characters, so the header can also serve as a file name.
                        string invalidFileNameChars = String.Concat(DocProcess.ProcessTagDescription.Split(Path.GetInvalidFileNameChars()));
                        if (invalidFileNameChars.Length > 35)
                        {
                            return DocProcess.ProcessId.ToString() + " - " + invalidFileNameChars.Substring(0, 35) + "...";
                        }
                        return DocProcess.ProcessId.ToString() + " - " + invalidFileNameChars;
                    }
                    // With no description only the id is shown, and with no process the header is
                    // empty.
                    return DocProcess.ProcessId.ToString();
                }
                return "";
            }
        }

        public bool IsShowAdminButtons
        {
            set
            {
                isShowAdminButtons = !isShowAdminButtons;
                StateHasChanged?.Invoke(ViewRegions.All);
            }
            get
            {
                return isShowAdminButtons;
            }
        }

        public bool IsEnableHighContrast
        {
            set
            {
                isEnableHighContrast = value;
                // Both the general view and the zone overlay are refreshed, since each draws with
                // the contrast setting.
                StateHasChanged.Invoke(ViewRegions.All);
                StateHasChanged.Invoke(ViewRegions.Zones);
            }
            get
            {
                return isEnableHighContrast;
            }
        }

        public bool IsAutoLoadNextBatch
        {
            set
            {
                isAutoLoadNextBatch = value;
            }
            get
            {
                return isAutoLoadNextBatch;
            }
        }

        public bool AllowBulkSelection { get; set; }
        public string BulkSelectedCount
        {
            get
            {
                // The translated text is a format string whose {0} receives the number of
                // documents currently marked for bulk work.
                return string.Format(GetTranslation("Bulk_OperationCount"), (this.Documents.Count(d => d.IsSelectedForBulkOperation)));
            }
        }

        public bool IsLookupVisible { get; set; } = false;
        public SCLookupDialog LookupDialog { get; set; }
        public ObservableCollection<TreeDocumentViewModel> Documents
        {
            get
            {
                // Created lazily so the change handler is attached exactly once per collection
                // instance; after DisposeDocuments the next read builds a new list.
                if (documents == null)
                {
                    documents = new ObservableCollection<TreeDocumentViewModel>();
                    documents.CollectionChanged += Documents_CollectionChanged;
                }
                return documents;
            }
        }

        /// <summary>
        /// Keeps DocProcess.Attachments in step with Documents for single-item adds and removes,
        /// using the same index for inserts.
        /// </summary>
        protected void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Handle the addition of a new item
                    var addedItem = ((TreeDocumentViewModel)e.NewItems[0]).Document;
                    DocProcess.Attachments.Insert(e.NewStartingIndex, addedItem);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Handle the removal of an item
                    var removedItem = e.OldItems[0] as TreeDocumentViewModel;
                    DocProcess.Attachments.Remove(removedItem.Document);
                    break;
                // Moves are not mirrored here; callers that move items update Attachments
                // themselves or call SynchAttachmentsCollection.
                case NotifyCollectionChangedAction.Move:
                    // Handle the move of an item
                    break;
                // Clearing Documents leaves Attachments as they are.
                case NotifyCollectionChangedAction.Reset:
                    // Handle the reset of the collection
                    break;
                // Replace (assigning through the indexer) lands here and throws, so items must be
                // removed and inserted instead.
                default:
                    throw new Exception("Unhandled documents observablecollection action: " + e.Action.ToString());
            }
        }
        public int DocumentCount
        {
            get
            {
                return Documents.Count;
            }
        }
        public int DocumentInvalidCount
        {
            get
            {
                // Counts documents that fail the external-process validation; the count is
                // recomputed on every read.
                return Documents.Count(p => !p.Document.IsExternalProcessValid);
            }
        }
        /// <summary>
        /// Takes a 1-based position as any object whose text is a number, e.g. "3" shows
        /// Documents[2]; values out of 1..DocumentCount and text that does not parse are ignored
        /// without notice.
        /// </summary>
        public void SetDocumentIndexViewer(object sIndex)
        {
            try
            {
                var index = int.Parse(sIndex.ToString());
                if (index > 0 && index <= DocumentCount)
                {
                    this.DocumentIndexViewer = int.Parse(sIndex.ToString());
                    this.CurrentDocumentViewer = Documents[this.DocumentIndexViewer - 1];
                }

            }
            catch (Exception)
            {
            }
        }
        public int DocumentIndexViewer { get; set; }
        public int DocumentsPagerIndex
        {
            get
            { return documentsPagerIndex; }
            set
            {
                // Setting the same page again does nothing, so no log entry or re-render is caused
                // by repeated clicks.
                if (documentsPagerIndex != value)
                {
                    documentsPagerIndex = value;
                    Log.Debug("Set documentsPagerIndex {@documentspagerindex}", value);
                    StateHasChanged(ViewRegions.Documents);
                }
            }
        }

        /// <summary>
        /// Ceiling division with 1-based pages: 31 documents at 15 per page gives 2 rest 1, so 3
        /// pages; an empty list gives 0. DocumentsPerPage must not be zero.
        /// </summary>
        public int DocumentsPagerCount
        {
            get
            {
                if (DocumentCount % DocumentsPerPage == 0)
                {
                    return (DocumentCount / DocumentsPerPage);
                }
                return (DocumentCount / DocumentsPerPage) + 1;
            }
        }

        /// <summary>
        /// Write-only: takes a 0-based index into Documents, selects that document and moves the
        /// pager to its page; -1 (no selection) is ignored.
        /// </summary>
        public int SelectedPageIndex
        {
            set
            {
                if (value != -1)
                {
                    if (value != Documents.IndexOf(CurrentDocument))
                    {
                        // Assigned only when the index differs from the current document, so
                        // selecting the shown document does not re-run the derived setter.
                        this.CurrentDocument = Documents[value];
                        Log.Debug("Set selectedPageIndex {@documentspagerindex}", value);
                    }
                    // Writes the field, not the property, so no log entry or Documents re-render
                    // is caused here; index 16 at 15 per page gives 16/15+1 = page 2.
                    documentsPagerIndex = (value / DocumentsPerPage) + 1;
                }
            }
        }

        internal void SendMessage(string message, string[] parameters = null, string title = "")
        {
            this.SendMessageAction?.Invoke(title, message, parameters);
        }
        internal void SendError(string message, string[] parameters = null, string title = "")
        {
            this.SendErrorAction?.Invoke(title, message, parameters);
        }

        internal AfterRenderActions AfterRenderAction { get; set; }

        internal void ToggleDocumentsMenuCollapse()
        {
            IsDocumentsMenuExpanded = !IsDocumentsMenuExpanded;
            AfterRenderAction = AfterRenderActions.ResizeCanvas;
        }

        // collection info for modal
        public List<FieldCollInfo> FieldInfoCollection
        {
            get
            {
                Log.Debug("Get FieldInfoCollection");
                var coll = new List<FieldCollInfo>();
                try
                {
                    if (IsShowBatchFieldsCollectionDialog)
                    {
                        // Entries are sorted by field name; pipe separators in a value become line
                        // breaks and every alternative's display value goes on its own line.
                        foreach (var item in DocProcess.ExtractionResults.Results.OrderBy(p => p.ExtractionField.Name))
                        {
                            coll.Add(new FieldCollInfo()
                            {
                                Key = item.ExtractionField.Name,
                                Value = item.Value.Replace("|", Environment.NewLine),
                                DisplayValue = string.Join(Environment.NewLine, item.Alternatives.Select(p => p.DisplayValue))
                            });
                        }
                    }
                    if (IsShowDocumentFieldsCollectionDialog && CurrentDocument != null)
                    {
                        var doc = CurrentDocument.Document;
                        foreach (var item in doc.ExtractionResults.Results.OrderBy(p => p.ExtractionField.Name))
                        {
                            coll.Add(new FieldCollInfo()
                            {
                                Key = item.ExtractionField.Name,
                                Value = item.Value.Replace("|", Environment.NewLine),
                                DisplayValue = string.Join(Environment.NewLine, item.Alternatives.Select(p => p.DisplayValue))
                            });
                        }
                    }
                    Log.Debug("End FieldInfoCollection");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error loading FieldInfoCollection");
                };
                return coll;
            }
        }

        #region Documents

        /// <summary>
        /// Selects the previous document.
        /// </summary>
        internal void SelectPrevDocument()
        {
            Log.Debug("Start SelectPrevDocument");
            try
            {
                int index = 0;
                if (CurrentDocument != null)
                {
                    index = Documents.IndexOf(CurrentDocument);
                }

                if (index > 0)
                {
                    CurrentDocumentViewer = Documents[index - 1];
                }

                // The view is asked to scroll the active document into sight even when the
                // selection did not move.
                StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                Log.Debug("End SelectPrevDocument");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error moving to previous document");
                this.SendError("Message_Error_MoveToDocument", new[] { "Move_Previous" });
            }
        }

        /// <summary>
        /// Selects the next document.
        /// </summary>
        internal void SelectNextDocument()
        {
            Log.Debug("Start SelectNextDocument");
            try
            {
                int index = 0;
                if (CurrentDocument != null)
                {
                    index = Documents.IndexOf(CurrentDocument);
                }
                if (index < Documents.Count - 1)
                {
                    CurrentDocumentViewer = Documents[index + 1];
                }

                StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                Log.Debug("End SelectNextDocument");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error moving to next document");
                this.SendError("Message_Error_MoveToDocument", new[] { "Move_Next" });
            }
        }

        /// <summary>
        /// Walks backwards from the current document to the nearest earlier one marked as a search
        /// match; if none is found, nothing changes and no re-render is asked for.
        /// </summary>
        internal void SelectPrevDocumentSearch()
        {
            Log.Debug("Start SelectPrevDocumentSearch");
            try
            {
                int index = 0;
                if (CurrentDocument != null)
                {
                    index = Documents.IndexOf(CurrentDocument);
                }
                if (Documents.Any(p => p.IsSearchMatchVisibility))
                {
                    // A missing current document gives index 0, so the loop starts at -1 and finds
                    // nothing.
                    for (int i = index - 1; i >= 0; i--)
                    {
                        if (Documents[i].IsSearchMatchVisibility)
                        {
                            CurrentDocumentViewer = Documents[i];
                            StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                            Log.Debug("End SelectPrevDocumentSearch");
                            return;
                        }
                    }
                }
                Log.Debug("No SelectPrevDocumentSearch");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error moving to previous search document");
                this.SendError("Message_Error_MoveToDocument", new[] { "Move_Previous_Search" });
            }
        }

        /// <summary>
        /// Forward counterpart of the search walk: the first match after the current document
        /// becomes the viewer document.
        /// </summary>
        internal void SelectNextDocumentSearch()
        {
            Log.Debug("Start SelectNextDocumentSearch");
            try
            {
                int index = 0;
                if (CurrentDocument != null)
                {
                    index = Documents.IndexOf(CurrentDocument);
                }
                // The Any check skips the scan at once when the current search has no matches at
                // all.
                if (Documents.Any(p => p.IsSearchMatchVisibility))
                {
                    for (int i = index + 1; i < Documents.Count; i++)
                    {
                        if (documents[i].IsSearchMatchVisibility)
                        {
                            CurrentDocumentViewer = Documents[i];
                            StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                            Log.Debug("End SelectNextDocumentSearch");
                            return;
                        }
                    }
                }
                Log.Debug("No SelectNextDocumentSearch");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error moving to next search document");
                this.SendError("Message_Error_MoveToDocument", new[] { "Move_Next_Search" });
                return;
            }
        }

        /// <summary>
        /// For Paginator
        /// </summary>
        internal void SelectPrevDocumentsPage()
        {
            // Pages are 1-based, so page 1 is the lowest the pager goes back to.
            if (documentsPagerIndex > 1)
            {
                DocumentsPagerIndex--;
            }
        }
        internal void SelectNextDocumentsPage()
        {
            // The upper bound is counted here as Count / DocumentsPerPage + 1.
            int totalPages = (Documents.Count / DocumentsPerPage) + 1;
            if (DocumentsPagerIndex < totalPages)
            {
                DocumentsPagerIndex++;
            }
        }


        /// <summary>
        /// Loads OCR results for a document only when its first medium has none in memory, so an
        /// already loaded document is not read twice.
        /// </summary>
        protected internal void LoadOcrResults(WorkflowDocument doc)
        {
            if (doc == null) return;
            if (doc.Media.Any())
            { 
                if (doc.Media[0].OcrResults == null || !doc.Media[0].OcrResults.Any())
                {
                    Log.Debug("Start LoadOcrResults {@documentid}", doc.DocumentId);
                    try
                    {
                        //release memory (used by browser, back end)
                        foreach (var item in DocProcess.AllDocumentsAllLevels.Union(DocProcess.AllDocumentsAllLevelsExcluded))
                        {
                            foreach (var medium in item.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                            {
                                medium.OcrResults?.Clear();
                                medium.OcrResults = null;
                            }
                        }

                        foreach (var medium in doc.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                        {
                            var file = medium.OcrResultsExportFile;

                            // Three levels up from the external object path: the directory holding
                            // it, then its parent and grandparent. The session working folder at
                            // the start of the stored path is swapped for that directory.
                            var basedirectory = Directory.GetParent(this.CurrentExternalObjectPath).Parent.Parent.FullName.ToLower();
                            // may be different when testing, because published dir name random chars
                            var overruleDirectory = file.ToLower().Replace(DocProcess.SessionWorkingFolder.ToLower(), basedirectory);

                            // Each medium with an export file gets its results from that file
                            // through Crypto; media without one are left as they are.
                            medium.OcrResults = Crypto.DeserializeOcrResults(overruleDirectory);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error loading OCR results");
                    }
                    Log.Debug("End LoadOcrResults");
                }
            }

        }
        /// <summary>
        /// Called when the active document changes: writes edited OCR zones of the old document to
        /// disk and then frees its results, so LoadOcrResults can read them back later.
        /// </summary>
        protected void CheckSaveOcrResults(TreeDocumentViewModel oldDocVm, TreeDocumentViewModel newDocVm, bool clearResults = true)
        {
            if (oldDocVm != null)
            {
                try
                {
                    var oldDoc = oldDocVm.Document;
                    var newDoc = newDocVm?.Document;
                    // Saving happens only when switching to a different document; with the same
                    // document (or a null new one that equals it) only the clearing step can run.
                    if (oldDoc != newDoc)
                    {
                        if (oldDoc.Media.Any(p => p.IsZonesUpdated))
                        {
                            foreach (var medium in oldDoc.Media.Where(p => p.IsZonesUpdated && !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                            {
                                // write new file, because other documents may be contain same file
                                medium.OcrResultsExportFile = Path.Combine(
                                    Path.GetDirectoryName(medium.OcrResultsExportFile),
                                    Guid.NewGuid().ToString());

                                Crypto.SerializeOcrResults(medium.OcrResultsExportFile, medium.OcrResults, DocProcess.ProcessId);

                                // Clearing the flag after writing means the same edits are not
                                // written again on the next switch.
                                medium.IsZonesUpdated = false;
                            }
                        }
                    }

                    // Clearing must come after saving, or edited zones would be dropped before
                    // being written; media without an export file are never cleared, as they could
                    // not be reloaded.
                    if (clearResults)
                    {
                        //release memory (used by browser, backend)
                        foreach (var medium in oldDoc.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                        {
                            medium.OcrResults?.Clear();
                            medium.OcrResults = null;
                        }
                    }
                    Log.Debug("End checkSaveOcrResults");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error CheckSaveOcrResults");
                }
            }
        }
        #endregion

        /// <summary>
        /// Moves the current document one place up; at the top, or when it is not in the list, only
        /// a re-render happens.
        /// </summary>
        internal void MoveupDoc()
        {
            TreeDocumentViewModel docVm = CurrentDocument;
            if (docVm != null)
            {
                int indx = Documents.IndexOf(docVm);
                if (indx > 0)
                {
                    // The Move event is ignored by the change handler, so the matching Attachments
                    // entry is moved here by remove and insert at the same indexes, which keeps
                    // both lists in the same order.
                    Documents.Move(indx, indx - 1);
                    DocProcess.Attachments.RemoveAt(indx);
                    DocProcess.Attachments.Insert(indx - 1, docVm.Document);
                }
                // always invoke batchviewmodel, even if no change
                StateHasChanged.Invoke(ViewRegions.Documents);
            }
        }
        /// <summary>
        /// Mirror of MoveupDoc: one place down, with Attachments moved by hand because the Move
        /// event is not copied.
        /// </summary>
        internal void MoveDownDoc()
        {
            TreeDocumentViewModel docVm = CurrentDocument;
            if (docVm != null)
            {
                int indx = Documents.IndexOf(docVm);
                if (indx < DocumentCount - 1)
                {
                    Documents.Move(indx, indx + 1);
                    DocProcess.Attachments.RemoveAt(indx);
                    DocProcess.Attachments.Insert(indx + 1, docVm.Document);
                }
                // always invoke batchviewmodel, even if no change
                StateHasChanged.Invoke(ViewRegions.Documents);
            }
        }

        internal void ClearBulk()
        {
            // In cut mode the bulk selection holds the rows waiting to be pasted, so it is left
            // untouched.
            if (IsOverviewCutMode)
            {
                return;
            }
            foreach (var docVm in Documents)
            {
                docVm.IsSelectedForBulkOperation = false;
            }
            // always invoke batchviewmodel, even if no change
            StateHasChanged.Invoke(ViewRegions.Documents);
        }

        /// <summary>
        /// Marks or unmarks every document for bulk work; when selecting while search results are
        /// shown, only matching documents are marked, while unselecting always clears all.
        /// </summary>
        internal void ToggleAllDocumentsForBulk(bool setSelected)
        {
            if (IsOverviewCutMode)
            {
                return;
            }
            foreach (var docVm in Documents)
            {
                if (setSelected && this.DocumentSearchVisibility)
                {
                    if (docVm.IsSearchMatchVisibility)
                    {
                        docVm.IsSelectedForBulkOperation = setSelected;
                    }
                }
                else
                {
                    docVm.IsSelectedForBulkOperation = setSelected;
                }
            }
            // always invoke batchviewmodel, even if no change
            StateHasChanged.Invoke(ViewRegions.Documents);
        }

        /// <summary>
        /// Streams the process's main imported object to the browser via the JS function
        /// downloadFileFromStream under its own file name.
        /// </summary>
        internal async Task DownloadOriginalObject(IJSRuntime js)
        {
            // IsOperationRunning blocks a second download or operation from starting while one is
            // in progress; the finally block always releases it.
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;
            try
            {
                if (DocProcess != null)
                {
                    string file = DocProcess.CurrentMainObjectPath;
                    Log.Debug("Start DownloadOriginalObject {@objectpath}", file);
                    if (File.Exists(file))
                    {
                        using var fileStream = new FileStream(file, FileMode.Open);
                        using var streamRef = new DotNetStreamReference(stream: fileStream);
                        // Cts.Token lets a pending transfer be cancelled through this view model's
                        // token source.
                        await js.InvokeVoidAsync("downloadFileFromStream", Cts.Token, Path.GetFileName(file), streamRef);
                        Log.Debug("End DownloadOriginalObject");
                    }
                    else
                    {
                        Log.Error("Original object not found");
                        this.SendError("Message_Error_MissingOriginalImportedObject");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error downloading OriginalObject");
                this.SendError("Message_Error_DownloadOriginalMail");
            }
            finally
            {
                IsOperationRunning = false;
            }
        }

        /// <summary>
        /// Downloads the first medium file of the current document, named after the document's user
        /// file name with a .pdf extension.
        /// </summary>
        internal async Task DownloadActiveDoc(IJSRuntime js)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;
            try
            {
                if (CurrentDocument != null)
                {
                    // Only Media[0] is used; a document with no media ends in the catch and shows
                    // the download error.
                    string file = CurrentDocument.Document.Media[0].FileName;
                    Log.Information("Start DownloadActiveDoc {@objectpath}", file);
                    if (File.Exists(file))
                    {
                        long length = new FileInfo(file).Length;
                        using var fileStream = new FileStream(file, FileMode.Open);
                        using var streamRef = new DotNetStreamReference(stream: fileStream);
                        await js.InvokeVoidAsync("downloadFileFromStream", Cts.Token, CurrentDocument.Document.UserFileName + ".pdf", streamRef);
                    }
                    else
                    {
                        Log.Error("Active document not found");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error downloading PDFDocument");
                this.SendError("Message_Error_DownloadPDFDocument");
            }
            finally
            {
                IsOperationRunning = false;
            }
        }

        /// <summary>
        /// Downloads the file the current document came from, keeping its extension but using the
        /// user file name.
        /// </summary>
        internal async void DownloadOriginalDoc(IJSRuntime js)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

            try
            {
                if (CurrentDocument != null)
                {
                    var doc = CurrentDocument.Document;
                    // The stored copy is preferred over the original object name; for mail
                    // messages the original object name wins whenever it is set.
                    var file = doc.OriginalStoredFileName ?? doc.OriginalObjectFileName;
                    if (doc.OriginType == OriginTypes.MailMessage && !string.IsNullOrWhiteSpace(doc.OriginalObjectFileName))
                    {
                        file = doc.OriginalObjectFileName;
                    }
                    Log.Information("Start DownloadOriginalDoc {@objectpath}", file);

                    // Blank or missing files produce a user error instead of an exception.
                    if (!string.IsNullOrWhiteSpace(file) && System.IO.File.Exists(file))
                    {
                        using var fileStream = new FileStream(file, FileMode.Open);
                        using var streamRef = new DotNetStreamReference(stream: fileStream);
                        await js.InvokeVoidAsync("downloadFileFromStream", Cts.Token, doc.UserFileName + Path.GetExtension(file), streamRef);
                    }
                    else
                    {
                        this.SendError("Message_Error_NoOriginalDocumentFile");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error downloading OriginalDocument");
                this.SendError("Message_Error_DownloadOriginalDocument");
            }
            finally
            {
                IsOperationRunning = false;
            }
        }

        public bool IsDocumentSearchActive { get; set; }
        protected bool CanDocSearch { get; set; }
        private string documentSearchText = "";
        /// <summary>
        /// Any change enables searching again through CanDocSearch; a blank value also resets all
        /// match flags and hides search results.
        /// </summary>
        public string DocumentSearchText
        {
            get
            {
                return documentSearchText;
            }
            set
            {
                if (documentSearchText != value)
                {
                    CanDocSearch = true;
                    Log.Debug("Set documentSearchText {@searchtext}", value);
                    documentSearchText = value;
                    if (string.IsNullOrWhiteSpace(documentSearchText))
                    {
                        // The field is already updated when ClearSearchDocument sets it to ""
                        // again, so the nested set stops after at most one more level.
                        ClearSearchDocument();
                        foreach (var doc in Documents)
                        {
                            doc.IsSearchMatchVisibility = false;
                        }
                        DocumentSearchVisibility = false;
                        IsDocumentSearchActive = false;
                    }
                }
            }
        }
        public bool DocumentSearchVisibility { get; set; }
        /// <summary>
        /// Counts documents flagged as search matches on each read.
        /// </summary>
        public int DocumentSearchCount
        {
            get
            {
                return Documents.Where(p => p.IsSearchMatchVisibility).Count();
            }
        }
        public int DocumentSearchIndexViewer { get; set; }

        /// <summary>
        /// Goes through the DocumentSearchText setter, so blank text also clears match flags and
        /// search state.
        /// </summary>
        protected internal void ClearSearchDocument()
        {
            DocumentSearchText = "";
            StateHasChanged.Invoke(ViewRegions.Documents);
        }

        protected internal void SwitchSearchDocument()
        {
            IsTagSearch = !IsTagSearch;
            StateHasChanged.Invoke(ViewRegions.Documents);
        }
        public bool IsOverviewCutMode { get; set; }
        /// <summary>
        /// Pastes the rows marked in cut mode right after docTarget, keeping their relative order;
        /// e.g. target at 2 and marked rows at 5 and 6 end at 3 and 4.
        /// </summary>
        public void PasteOverviewCutRows(Data.ZoneSelection.StructureViewModels.TreeDocumentViewModelZ docTarget)
        {
            if (IsOverviewCutMode)
            {
                var movedDocs = Documents.Where(p => p.IsSelectedForBulkOperation).ToList();
                int index = 0;
                foreach (var movedDoc in movedDocs)
                {
                    // on repeat, old location parent assignments must be cancelled
                    UpdateParentDocIds(movedDoc);

                    // move the doc
                    var newpostion = Documents.IndexOf(docTarget);
                    LogInformation($"Moving document '{movedDoc.Document.Media[0].FileName}' to index {newpostion}");
                    int sourceIndex = Documents.IndexOf(movedDoc);
                    // A row coming from below the target is inserted after it; a row from above
                    // lands after it anyway, because removing the row shifts the target up by one.
                    if (sourceIndex > newpostion)
                    {
                        newpostion += 1;
                    }
                    // for multiple move
                    newpostion += index;
                    Documents.Move(sourceIndex, newpostion);
                    index++;

                    // The moved row loses its parent, and the second UpdateParentDocIds spreads
                    // that to rows that follow it at its new place.
                    movedDoc.Document.ParentDocumentId = null;
                    UpdateParentDocIds(movedDoc);
                }
                IsOverviewCutMode = false;
            }
            // sync list: attachments and documents
            this.SynchAttachmentsCollection();
        }

        /// <summary>
        /// Clears parent links that no longer hold after a move. For a moved mail message, the
        /// non-mail rows after it up to the next mail message are detached.
        /// </summary>
        protected void UpdateParentDocIds(TreeDocumentViewModel movedParent)
        {
            if (movedParent.Document.OriginType == OriginTypes.MailMessage)
            {
                bool found = false;
                // set to empty from target (doc) down (Documents)
                foreach (var doc in Documents)
                {
                    // known by parent
                    if (found && doc.Document.OriginType == OriginTypes.MailMessage)
                    {
                        break;
                    }
                    if (doc == movedParent)
                    {
                        found = true;
                    }
                    if (found && doc.Document.OriginType != OriginTypes.MailMessage)
                    {
                        doc.Document.ParentDocumentId = null;
                    }
                }
            }
            // Second pass: any row that follows a non-mail row without a parent also loses its
            // parent, so one cleared link spreads down a run of attachments.
            TreeDocumentViewModel preDoc = null;
            foreach (var doc in Documents)
            {
                if (preDoc != null && preDoc.Document.OriginType != OriginTypes.MailMessage)
                {
                    if (preDoc.Document.ParentDocumentId == null)
                    {
                        doc.Document.ParentDocumentId = null;
                    }
                }
                preDoc = doc;
            }
        }
        /// <summary>
        /// Rebuilds Attachments in the order of Documents, then appends attachments not shown in
        /// Documents, keeping their previous relative order.
        /// </summary>
        protected void SynchAttachmentsCollection()
        {
            List<WorkflowDocument> tempAtt = new List<WorkflowDocument>();
            foreach (var doc in Documents)
            {
                tempAtt.Add(doc.Document);
            }
            tempAtt.AddRange(DocProcess.Attachments.Where(p => !tempAtt.Contains(p)));
            DocProcess.Attachments.Clear();
            DocProcess.Attachments.AddRange(tempAtt);
        }

        public bool IsTagSearch { get; set; }

        List<string> documentSearchTags = new List<string>();
        public List<string> DocumentSearchTags
        {
            get
            {
                return documentSearchTags;
            }
            // Compared by reference, so setting the same list instance again does nothing even if
            // its contents changed.
            set
            {
                if (this.documentSearchTags != value)
                {
                    CanDocSearch = true;
                    Log.Debug("Set documentSearchTags {@searchtags}", value?.ToString());
                    documentSearchTags = value;
                    // A null or empty tag list hides search results and also clears the search
                    // text through ClearSearchDocument.
                    if (documentSearchTags == null || documentSearchTags.Count == 0)
                    {
                        ClearSearchDocument();
                        foreach (var doc in Documents)
                        {
                            doc.IsSearchMatchVisibility = false;
                        }
                        DocumentSearchVisibility = false;
                    }
                }
            }
        }
        public List<string> AllDocumentTags
        {
            get
            {
                return GetAllDocumentTags();
            }
        }
        /// <summary>
        /// Collects every distinct tag over all documents, in the order first seen.
        /// </summary>
        private List<string> GetAllDocumentTags()
        {
            List<string> tagValues = new List<string>();
            foreach (var document in Documents)
            {
                foreach (var tag in document.DocumentTags)
                {
                    if (!tagValues.Contains(tag))
                    {
                        tagValues.Add(tag);
                    }
                }
            }
            return tagValues;
        }

        /// <summary>
        /// Only drops the reference; the next read of Documents creates a new empty collection with
        /// its handler attached.
        /// </summary>
        protected void DisposeDocuments()
        {
            documents = null;
        }

        #region logging logicalname
        /// <summary>
        /// Each helper puts the process id in front as the structured property ProcessId, so the
        /// caller's own placeholders take the arguments after it.
        /// </summary>
        internal void LogError(Exception ex, string messageTemplate)
        {
            if (ex != null)
                Log.Error(ex, "[PID:{ProcessId}] " + messageTemplate, ProcessId);
            else
                Log.Error("[PID:{ProcessId}] " + messageTemplate, ProcessId);
        }
        internal void LogDebug(string messageTemplate)
        {
            // Debug entries also carry the managed thread id as literal text ahead of the process
            // id.
            Log.Debug(Thread.CurrentThread.ManagedThreadId.ToString() + " [PID:{ProcessId}] " + messageTemplate, ProcessId);
        }
        internal void LogDebug<T0>(string messageTemplate, T0 prop0)
        {
            Log.Debug(Thread.CurrentThread.ManagedThreadId.ToString() + " [PID:{ProcessId}] " + messageTemplate, ProcessId, prop0);
        }
        internal void LogDebug<T0, T1>(string messageTemplate, T0 prop0, T1 prop1)
        {
            Log.Debug(Thread.CurrentThread.ManagedThreadId.ToString() + " [PID:{ProcessId}] " + messageTemplate, ProcessId, prop0, prop1);
        }
        internal void LogInformation(string messageTemplate)
        {
            Log.Information(" [PID:{ProcessId}] " + messageTemplate, ProcessId);
        }
        internal void LogInformation<T0>(string messageTemplate, T0 prop0)
        {
            Log.Information("[PID:{ProcessId}] " + messageTemplate, ProcessId, prop0);
        }
        internal void LogInformation<T0, T1>(string messageTemplate, T0 prop0, T1 prop1)
        {
            Log.Information("[PID:{ProcessId}] " + messageTemplate, ProcessId, prop0, prop1);
        }

        #endregion

        /// <summary>
        /// Key is the temporary file name, value the original file name.
        /// </summary>
        protected Dictionary<string, string> TempFilesList = new();//string tempfilename, original filename

        public object Lock { get; set; } = new object();

        /// <summary>
        /// Its token is passed to the JS download calls above.
        /// </summary>
        protected internal CancellationTokenSource Cts = new();
    }
}
