/*
 * Drives one batch in the zone selection screen. LoadBatch registers the batch with the monitor
 * service, reads the stored document process from its external object path, takes the matching
 * zone selection profile and fills Documents with one tree entry per export document. Setting
 * DocProcess prepares the project's script events, and SelectDocument points the field and image
 * view models at the chosen document, with redraws requested through StateHasChanged. A run
 * coordinator lets only the newest content search publish results. Closing goes through the close
 * options dialog into SaveBatchState, which can write the process back, reports the step end and
 * navigates away; Dispose suspends a batch still loaded.
 */
namespace CyteNix.Data.ZoneSelection;

using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActZoneSelection.Settings;
using CEImport;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.ZoneSelection.ContentSearch;
using CyteNix.Data.ZoneSelection.Dialogs;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using CyteNix.Data.ZoneSelection.StructureViewModels;
using CyteNix.Pages;
using CyteNix.Services;

/// <summary>
/// View model for selecting zones in one batch. It loads the stored document process, keeps the field and image view
/// models on the current document, searches the pages' text, and closes, suspends or rejects the batch; written from
/// its callers and its twin ValidationBatchViewModel.
/// </summary>
public class ZoneSelectionBatchViewModel : BaseBatchViewModel, IDisposable
{
    /// <summary>
    /// Set to null after a successful save or a failed load; the DocProcess == null guards in
    /// SearchContent, ShowBatchCloseOptionsDialog, SaveBatchState and Dispose then skip their work.
    /// </summary>
    private BaseDocumentProcess docProcess;
    /// <summary>
    /// Written here only by SelectDocument; CurrentDocument and CurrentDocumentViewer both read it.
    /// </summary>
    internal TreeDocumentViewModel currentDocument;
    private bool isActionsMenuExpanded = true;
    private bool contentSearchVisibility = true;
    private ContentSearchResult selectedSearchResult;
    /// <summary>
    /// Hands each SearchContent call a run with its own cancellation token; it is disposed in
    /// Dispose.
    /// </summary>
    private readonly ContentSearchRunCoordinator contentSearchRuns = new();
    /// <summary>
    /// Keeps a second Dispose call from suspending and disposing again.
    /// </summary>
    private bool isDisposed;

    public ZoneSelectionBatchViewModel(ClaimsGroup cg, ModalService modalService, SpinnerService spinnerService, IServiceScopeFactory scopeFactory,
        IDbContextFactory<SqlDbContext> sqlDbContextFactory, ProjectManager projectManager, ZipHandlingService zipHandlingService)
    {
        ClaimsGroup = cg;
        ModalService = modalService;
        SpinnerService = spinnerService;
        ScopeFactory = scopeFactory;
        SqlDbContextFactory = sqlDbContextFactory;
        ProjectManager = projectManager;
        ZipHandlingService = zipHandlingService;
        ProcessedIds = [];
        // The helper exists from here on, but Initialize only runs once a non-null DocProcess is
        // set.
        ScriptEventHelper = new ScriptEventHelperZ(this);
        // Both child view models start without a document; SelectDocument gives them one.
        FieldsViewModel = new FieldsViewModelZ(null, null, this, FieldTypes.Document, null);
        ImageViewerViewModel = new ImageViewerViewModelZ(null, null, this, modalService);
        ActionItems = new List<ActionItem>
        {
            Action("SETDESCRIPTIONVALUE", "SetDescriptionValue", "icon-actionsetdisplayvalue"),
            Action("WHITELIST", "WhiteList", "icon-actionwhitelist"),
            Action("BLACKLIST", "BlackList", "icon-actionblacklist"),
            Action("EXTRAPOLATEALT", "Extrapolate", "icon-actionextrapolate"),
            Action("DELETEALT", "DeleteValues", "icon-actiondeletezonesbyvalue"),
            Action("CLEARALLFIELDS", "ClearAllZones", "icon-actionclearallzones"),
            Action("UNDO", "Undo", "icon-actionundo"),
        };
    }

    /// <summary>
    /// DisplayName and ToolTip hold the resource keys Action_{key} and Action_{key}_ToolTip until LoadBatch translates them.
    /// </summary>
    private static ActionItem Action(string name, string key, string icon) => new() { Name = name, DisplayName = "Action_" + key, ToolTip = "Action_" + key + "_ToolTip", Icon = icon, IconWidth = 20, IconHeight = 20 };

    /// <summary>
    /// Must be set before LoadBatch, which translates the action items through GetTranslation, and
    /// that indexes Localize without a null check.
    /// </summary>
    internal Microsoft.Extensions.Localization.IStringLocalizer<ZoneSelectionBatch> Localize { get; set; }

    public ZoneSelectionSettings Settings { get; set; }

    public FieldsViewModelZ FieldsViewModel { get; set; }

    public ImageViewerViewModelZ ImageViewerViewModel { get; set; }

    public List<ActionItem> ActionItems { get; }

    /// <summary>
    /// The refusal ground (description value) last given; a new zone takes it.
    /// </summary>
    public string LastRefusalGround { get; set; }

    public BatchCloseOptionsDialogViewModelZ BatchCloseOptionsDialogVm { get; set; }
    public DocumentRemovalDialogViewModel DocumentRemovalDialogVm { get; set; }
    public DocumentRenameDialogViewModel DocumentRenameDialogVm { get; set; }
    public DocumentNoteDialogViewModel DocumentNoteDialogVm { get; set; }
    public DocumentTagDialogViewModel DocumentTagDialogVm { get; set; }
    public PageCommentDialogViewModel PageCommentDialogVm { get; set; }
    public ZoneDescriptionTextDialogViewModel ZoneDescriptionTextDialogVm { get; set; }
    public BwListingChangesDetailsDialogViewModel BwListingChangesDetailsDialogVm { get; set; }
    public bool IsShowBatchOverviewDialog { get; set; }

    /// <summary>
    /// The current document's result of the profile's first field that is not a white (WL_) or black (BL_) list:
    /// drawn and promoted zones go there.
    /// </summary>
    public IExtractionResult ZoneSelectionField
    {
        get
        {
            // Example: with fields WL_Names, Amount and BL_Ids, Amount is chosen and the
            // document's result named amount in any case is returned. The prefix test is
            // case-sensitive, so wl_Names counts as an ordinary field. Null when there are no
            // settings, no such field, no document or no matching result.
            var valField = Settings?.DocumentValFields.FirstOrDefault(p => !p.Name.StartsWith("WL_") && !p.Name.StartsWith("BL_"));
            return valField == null ? null : FieldsViewModel.Document?.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.InvariantCultureIgnoreCase));
        }
    }

    public bool IsActionsMenuExpanded
    {
        get => isActionsMenuExpanded;
        set
        {
            isActionsMenuExpanded = value;
            // Only collapsing refreshes the viewer's zones; expanding just stores the flag.
            if (!value)
            {
                ImageViewerViewModel.UpdateZoneSelectionZones();
            }
        }
    }

    protected internal override bool HasGeneralClaim(ClaimTypesGeneral claim)
    {
        // Claims are checked for the zone selection module only.
        return ClaimsGroup.HasGeneralClaim(claim, Modules.Zoneselection);
    }

    public override BaseDocumentProcess DocProcess
    {
        get => docProcess;
        set
        {
            // A non-null value needs Settings already set, because ProjectId and Name are read
            // here and below; LoadBatch therefore assigns Settings first.
            if (value != null)
            {
                // The project's script assembly, named after the project id, sits in its "Assemblies" folder.
                ProjectBasePath = Path.Combine(Path.GetDirectoryName(CEActRouting.Settings.ProjectsCollection.GetItem(Settings.ProjectId).ProjectPath), "Assemblies");
                var assemblyFilePath = new DirectoryInfo(ProjectBasePath).GetFiles(Settings.ProjectId + ".dll").FirstOrDefault()?.FullName;
                if (assemblyFilePath == null)
                {
                    // Thrown before docProcess is assigned, so the previous process stays in
                    // place.
                    throw new Exception($"Assembly file '{Settings.ProjectId}.dll' not found in '{ProjectBasePath}'");
                }
                // The helper is initialized with the assembly before its project id is set and
                // before ProcessBatchLoaded runs on it.
                ScriptEventHelper.Initialize(assemblyFilePath);
                ScriptEventHelper.CurrentProjectId = Settings.ProjectId;
            }
            // A null value reaches the fields view model too but skips the script setup and the
            // temp file reset.
            docProcess = value;
            FieldsViewModel.DocProcess = value;
            if (value != null)
            {
                TempFilesList.Clear();
                ScriptEventHelper.ProcessBatchLoaded(value, Settings.Name);
            }
        }
    }

    public override TreeDocumentViewModel CurrentDocument
    {
        get => currentDocument;
        set
        {
            // Assigning the document that is already current does nothing, so its viewer page is
            // not reset to the first one; null is accepted here and clears the selection.
            if (currentDocument != value)
            {
                SelectDocument(value);
            }
        }
    }

    public override TreeDocumentViewModel CurrentDocumentViewer
    {
        get => currentDocument;
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            // Unlike CurrentDocument, this setter rejects null, so the viewer always gets a
            // document.
            if (currentDocument != value)
            {
                SelectDocument(value);
            }
        }
    }

    /// <summary>
    /// Makes the document current: fields, OCR words and the viewer follow it, starting at its first page.
    /// </summary>
    private void SelectDocument(TreeDocumentViewModel value)
    {
        LogDebug("Set currentDocument");
        if (currentDocument != null)
        {
            // The old document loses IsSelected, and the loop below leaves IsActive true on the
            // new one only.
            currentDocument.IsSelected = false;
        }
        foreach (var doc in Documents)
        {
            doc.IsActive = doc == value;
        }
        currentDocument = value;
        // Settings are handed on even when value is null, so the child view models match the
        // batch's profile either way.
        FieldsViewModel.Settings = Settings;
        ImageViewerViewModel.Settings = Settings;
        if (value != null)
        {
            value.IsSelected = true;
            LoadOcrResults(value.Document);
            FieldsViewModel.Document = value.Document;
            ImageViewerViewModel.Document = value.Document;
            // The viewer starts on the document's first medium, or none if it has no media, and on
            // page index 0.
            ImageViewerViewModel.CurrentMedium = value.Document.Media.FirstOrDefault();
            ImageViewerViewModel.PageIndex = 0;
            // One-based for display: the third entry in Documents shows as 3.
            DocumentIndexViewer = Documents.IndexOf(value) + 1;
        }
        StateHasChanged?.Invoke(ViewRegions.All);
        StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
        StateHasChanged?.Invoke(ViewRegions.Image);
    }

    internal async Task<bool> LoadBatch(int processId)
    {
        ProcessId = processId;
        ProcessedIds.Add(processId);
        // Runs before the try, so a missing Localize throws out of LoadBatch instead of opening
        // the error dialog.
        ActionItems.ForEach(p => (p.DisplayName, p.ToolTip) = (GetTranslation(p.DisplayName), GetTranslation(p.ToolTip)));
        try
        {
            LogInformation("Start LoadBatch");
            using var serviceScope = ScopeFactory.CreateScope();
            var monitorService = serviceScope.ServiceProvider.GetService<MonitorService>();
            // The same timestamp is stored here and sent to the monitor service for this session.
            ActiveSessionTimestamp = DateTime.Now;
            var process = await monitorService.LoadBatchExternal(ClaimsGroup, processId, ActiveSessionTimestamp, ActivityTypes.ZoneSelection);
            LastProcessNote = process.ProcessNote;
            CurrentExternalObjectPath = process.ExternalProcessObjectPath;
            // Deserializing and profile lookup run on a worker thread; Settings is assigned before
            // DocProcess because the DocProcess setter reads Settings.ProjectId and Settings.Name.
            await Task.Run(() =>
            {
                var docProc = Crypto.DeserializeDocProcess<BaseDocumentProcess>(CurrentExternalObjectPath);
                Settings = ObjectCopier.Clone(CEImport.Settings.ProfilesCollection.GetProfile(CEImport.Settings.ProfilesCollection.ZoneSelectionSettingsProfiles, docProc.ConfigId, docProc.ExternalActivitySettingsId));
                DocProcess = docProc;
            });
            // The tags and tag description from the monitor's process record replace those read
            // from the stored file.
            docProcess.ProcessTag1 = process.ProcessTag1;
            docProcess.ProcessTag2 = process.ProcessTag2;
            docProcess.ProcessTag3 = process.ProcessTag3;
            docProcess.ProcessTag4 = process.ProcessTag4;
            docProcess.ProcessTag5 = process.ProcessTag5;
            docProcess.ProcessTagDescription = process.ProcessTagDescription;

            // The handler is detached while the list is rebuilt, so the Clear and each Add do not
            // reach Documents_CollectionChanged; it is attached again afterwards.
            Documents.CollectionChanged -= Documents_CollectionChanged;
            Documents.Clear();
            foreach (var document in DocProcess.CurrentExportDocuments)
            {
                Documents.Add(new TreeDocumentViewModelZ(document, this, DocProcess));
            }
            Documents.CollectionChanged += Documents_CollectionChanged;
            // A batch with no export documents makes First throw; the general catch then shows
            // Message_Error_BatchOpening, since that message lacks "cannot be found", and logs an
            // error end.
            CurrentDocumentViewer = Documents.First();
            LogDebug("End LoadBatch");
        }
        catch (StateOutOfSynchException ex)
        {
            LogError(ex, "Error batch out of synch");
            IsShowBatchErrorDialog = true;
            BatchErrorMessage = Localize?["Message_Error_BatchChangedExternally"];
        }
        catch (StateLockedException ex)
        {
            LogError(ex, "Error Batch locked");
            IsShowBatchErrorDialog = true;
            BatchErrorMessage = Localize?["Message_Error_BatchOpenAlready"];
        }
        catch (Exception ex)
        {
            LogError(ex, "Error LoadBatch");
            IsShowBatchErrorDialog = true;
            // Example: for process 42 and a message containing "cannot be found", the
            // BatchNotFound text is formatted with 42; with no Localize the text is just "42".
            BatchErrorMessage = ex.Message.Contains("cannot be found") ? string.Format(Localize?["Message_Error_BatchNotFound"] ?? "{0}", processId) : Localize?["Message_Error_BatchOpening"];
            docProcess = null;
            using var serviceScope = ScopeFactory.CreateScope();
            await serviceScope.ServiceProvider.GetService<MonitorService>().LogEndValidationErrorProcess(processId, "Connection lost (Error)", ex.Message);
        }
        StateHasChanged?.Invoke(ViewRegions.All);
        // True on every path; a failed load shows through IsShowBatchErrorDialog and
        // BatchErrorMessage.
        return true;
    }

    internal override async Task<bool> MoveToNextDocument()
    {
        try
        {
            // An exception from the script's validation handler stops the move and returns false,
            // leaving the current document as it is.
            ScriptEventHelper.ProcessDocumentValidated(CurrentDocument.Document, Settings.Name);
        }
        catch (Exception)
        {
            return false;
        }
        int index = Documents.IndexOf(CurrentDocument);
        // Before the last document the next one is opened and focus goes to its next field; on the
        // last one the close options dialog opens instead.
        if (index < Documents.Count - 1)
        {
            CurrentDocument = Documents[index + 1];
            await FieldsViewModel.MoveToNextField();
        }
        else
        {
            ShowBatchCloseOptionsDialog();
            StateHasChanged?.Invoke(ViewRegions.Dialogs);
        }
        return true;
    }

    public async Task<bool> EnterKeyPressed()
    {
        if (DocProcess != null && CurrentDocument != null)
        {
            await FieldsViewModel.MoveToNextField();
            StateHasChanged?.Invoke(ViewRegions.All);
        }
        return true;
    }

    #region Content search

    public string ContentSearchText { get; set; }

    /// <summary>
    /// The search panel (true) or the list of the page's zones (false); switching shows the page's zones again.
    /// </summary>
    public bool ContentSearchVisibility
    {
        get => contentSearchVisibility;
        set
        {
            contentSearchVisibility = value;
            ImageViewerViewModel.UpdateZoneSelectionZones();
            StateHasChanged?.Invoke(ViewRegions.Actions);
        }
    }

    /// <summary>
    /// Stores the flag without refreshing zones or redrawing, for callers that refresh on their
    /// own.
    /// </summary>
    internal bool ContentSearchVisibilityNoRefresh
    {
        set => contentSearchVisibility = value;
    }

    public bool ContentSearchResultVisibility { get; set; }

    public List<ContentSearchResult> ContentSearchResults { get; private set; } = new();

    public int ContentSearchCount { get; private set; }

    /// <summary>
    /// IndexOf gives -1 when nothing is selected, so this shows 0; otherwise it is the one-based
    /// position.
    /// </summary>
    public int ContentSearchIndexViewer => ContentSearchResults.IndexOf(SelectedSearchResult) + 1;

    /// <summary>
    /// Selecting a result opens its document and page, where its hits show as zones.
    /// </summary>
    public ContentSearchResult SelectedSearchResult
    {
        get => selectedSearchResult;
        set
        {
            selectedSearchResult = value;
            if (value != null)
            {
                // A result's document must be among Documents, or First throws.
                CurrentDocument = Documents.First(p => p.Document == value.Document);
                if (ImageViewerViewModel.PageIndex != value.PageIndex)
                {
                    ImageViewerViewModel.PageIndex = value.PageIndex;
                }
                else
                {
                    // When the result is on the page already shown, its zones are refreshed here
                    // so its hits appear.
                    ImageViewerViewModel.UpdateZoneSelectionZones();
                }
            }
            StateHasChanged?.Invoke(ViewRegions.Actions);
            StateHasChanged?.Invoke(ViewRegions.ActiveSearchResultIntoView);
        }
    }

    internal ContentSearchResult SelectedSearchResultNoRefresh
    {
        set => selectedSearchResult = value;
    }

    /// <summary>
    /// A new list on each read, holding the selected result or nothing.
    /// </summary>
    public List<ContentSearchResult> SelectedSearchResultList => SelectedSearchResult == null ? new() : new() { SelectedSearchResult };

    /// <summary>
    /// Searches the batch's documents for ContentSearchText (whole words, case ignored) and opens the first hit; a
    /// newer search cancels one still running.
    /// </summary>
    public async Task SearchContent()
    {
        if (string.IsNullOrWhiteSpace(ContentSearchText) || DocProcess == null)
        {
            return;
        }
        var run = contentSearchRuns.BeginRun();
        try
        {
            // Waits until earlier runs have ended; false means a newer search has already taken
            // over, and the finally block still ends this run.
            if (!await contentSearchRuns.WaitForTurnAsync(run))
            {
                return;
            }
            SpinnerService.Show(GetTranslation("Message_Spinner_Process_ContentSearch"), 500);
            var request = new ContentSearchRequest(ContentSearchText, DocProcess.CurrentExportDocuments);
            var response = await new ContentSearchService().SearchAsync(request, ProcessId, null, run.CancellationToken);
            // A newer search began while this one ran: its results are disposed unused and nothing
            // on screen changes.
            if (!contentSearchRuns.IsCurrent(run))
            {
                response.DisposeResults();
                return;
            }
            ContentSearchResults = response.Results;
            ContentSearchCount = response.UniquePagesCount;
            ContentSearchResultVisibility = true;
            // The field is set directly to skip the setter's zone refresh, since selecting the
            // first result below refreshes the viewer.
            contentSearchVisibility = true;
            SelectedSearchResult = ContentSearchResults.FirstOrDefault();
            if (SelectedSearchResult == null)
            {
                // With no hits the selected result is null, and the setter does not touch the
                // viewer, so the zones are refreshed here.
                ImageViewerViewModel.UpdateZoneSelectionZones();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            LogError(ex, "Error searching the pages");
            SendError("Message_Error_SearchContent");
        }
        finally
        {
            // Runs on every path, including the early return after a lost turn and a cancellation,
            // so the coordinator never keeps a finished run; the spinner is hidden even when it
            // was never shown.
            contentSearchRuns.EndRun(run);
            SpinnerService?.Hide();
            StateHasChanged?.Invoke(ViewRegions.Actions);
        }
    }

    public void ClearSearchContent()
    {
        // A running search is cancelled, and its OperationCanceledException is swallowed in
        // SearchContent.
        contentSearchRuns.CancelActiveRun();
        ContentSearchText = "";
        ContentSearchResults = new();
        ContentSearchCount = 0;
        ContentSearchResultVisibility = false;
        // The field is cleared directly, so the current document and page stay as they are.
        selectedSearchResult = null;
        ImageViewerViewModel.UpdateZoneSelectionZones();
        StateHasChanged?.Invoke(ViewRegions.Actions);
    }

    public void SelectPrevSearchResult()
    {
        int index = ContentSearchResults.IndexOf(SelectedSearchResult);
        // At the first result, or with nothing selected (index -1), this does nothing.
        if (index > 0)
        {
            SelectedSearchResult = ContentSearchResults[index - 1];
        }
    }

    public void SelectNextSearchResult()
    {
        int index = ContentSearchResults.IndexOf(SelectedSearchResult);
        // With nothing selected, index -1 picks the first result: for three results, -1 < 2
        // selects item 0; an empty list gives -1 < -1, so nothing happens.
        if (index < ContentSearchResults.Count - 1)
        {
            SelectedSearchResult = ContentSearchResults[index + 1];
        }
    }

    #endregion

    #region Dialogs and closing

    internal void ShowBatchCloseOptionsDialog()
    {
        if (DocProcess == null)
        {
            return;
        }
        // Every document must be confirmed or excluded; an empty document list counts as closable.
        bool canClose = Documents.All(p => p.Document.IsZoneSelectionPagesConfirmed || p.IsExcluded);
        // An existing dialog is reused with its earlier state, but CanClose is refreshed on each
        // opening.
        BatchCloseOptionsDialogVm ??= new BatchCloseOptionsDialogViewModelZ(canClose, LastProcessNote);
        BatchCloseOptionsDialogVm.CanClose = canClose;
        BatchCloseOptionsDialogVm.IsVisible = true;
        StateHasChanged?.Invoke(ViewRegions.Dialogs);
    }

    internal async Task<bool> HandleBatchCloseOptions()
    {
        var dialog = BatchCloseOptionsDialogVm;
        // The property is cleared before acting, so the dialog is gone after the redraw whichever
        // option was chosen, even when nothing is saved.
        BatchCloseOptionsDialogVm = null;
        switch (dialog.Option)
        {
            case BatchCloseOptions.SuspendWithChanges:
                await SaveBatchState(ActivityStates.Suspended, dialog.Note, true);
                break;
            case BatchCloseOptions.SuspendWithoutChanges:
                await SaveBatchState(ActivityStates.Suspended, dialog.Note, false);
                break;
            case BatchCloseOptions.Close:
                // Completing needs both CanClose and a true result from the script's batch closed
                // handler; otherwise nothing is saved and the batch stays open.
                if (dialog.CanClose && ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Completed))
                {
                    await SaveBatchState(ActivityStates.Completed, dialog.Note, true);
                }
                break;
            case BatchCloseOptions.Reject:
            // Delete is handled exactly like Reject, and a rejection never writes the process
            // file.
            case BatchCloseOptions.Delete:
                if (HasGeneralClaim(ClaimTypesGeneral.Reject) && ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Rejected))
                {
                    await SaveBatchState(ActivityStates.Rejected, dialog.Note, false);
                }
                break;
        }
        StateHasChanged?.Invoke(ViewRegions.All);
        return true;
    }

    /// <summary>
    /// With saveDocProcess the batch is written to objectPath + ".temp" and swapped in, keeping a ".bck"; then the
    /// step end is reported and the page leaves the batch.
    /// </summary>
    internal async Task<bool> SaveBatchState(ActivityStates state, string note, bool saveDocProcess)
    {
        // IsOperationRunning blocks a second save while one runs; the finally block always resets
        // it.
        if (DocProcess == null || IsOperationRunning)
        {
            return false;
        }
        IsOperationRunning = true;
        string objectPath = CurrentExternalObjectPath;
        LogInformation($"Start SaveBatchState {objectPath} {state} {note} {saveDocProcess}");
        try
        {
            using var serviceScope = ScopeFactory.CreateScope();
            var monitorService = serviceScope.ServiceProvider.GetService<MonitorService>();
            if (saveDocProcess)
            {
                // The user is added once, however often the batch is saved.
                if (!DocProcess.ValidationUsers.Contains(ClaimsGroup.UserDisplayName))
                {
                    DocProcess.ValidationUsers.Add(ClaimsGroup.UserDisplayName);
                }
                DocProcess.IsExternalActivityPassed = true;
                var medium = ImageViewerViewModel.CurrentMedium;
                await Task.Run(() =>
                {
                    // Only the viewer's current medium is written, and only when its zones changed
                    // and it has an export file.
                    if (medium?.IsZonesUpdated == true && !string.IsNullOrWhiteSpace(medium.OcrResultsExportFile))
                    {
                        Crypto.SerializeOcrResults(medium.OcrResultsExportFile, medium.OcrResults, ProcessId);
                        medium.IsZonesUpdated = false;
                    }
                    // Example for objectPath batch.dat: batch.dat.temp is written, any old
                    // batch.dat.bck is deleted, batch.dat becomes batch.dat.bck and batch.dat.temp
                    // becomes batch.dat. If serializing fails, the stored file is left untouched.
                    Crypto.SerializeDocProcess(objectPath + ".temp", DocProcess);
                    if (File.Exists(objectPath + ".bck"))
                    {
                        File.Delete(objectPath + ".bck");
                    }
                    File.Move(objectPath, objectPath + ".bck");
                    File.Move(objectPath + ".temp", objectPath);
                });
                SendMessage("Message_SavingBatch_Result");
            }
            // The step end is reported even when nothing was written, as for suspending without
            // changes or rejecting.
            var result = await monitorService.LogEndProcessStep(DocProcess, state, note, false);
            if (!result.Succeeded)
            {
                throw new Exception($"LogEndProcessStep error: {string.Join("; ", result.Errors.Select(p => p.Description))}");
            }
            // Cleared only after success, so a later Dispose does not suspend the batch again.
            docProcess = null;
            NavigateToBatchCollection?.Invoke();
            return true;
        }
        catch (StateOutOfSynchException ex)
        {
            LogError(ex, "Error batch out of synch");
            SendError("Message_Error_BatchChangedExternally");
        }
        catch (StateLockedException ex)
        {
            LogError(ex, "Error batch was already opened by another user or service");
            SendError("Message_Error_BatchOpenAlready");
        }
        catch (Exception ex)
        {
            LogError(ex, "Error SaveBatch");
            SendError("Message_Error_BatchSaving");
        }
        finally
        {
            IsOperationRunning = false;
        }
        // False after the guard or any error; the process stays loaded and can be saved again.
        return false;
    }

    /// <summary>
    /// The changes dialog offers no store of its own here: closing it just hides it.
    /// </summary>
    internal void HandleBwListingChangesDetails()
    {
        BwListingChangesDetailsDialogVm = null;
        StateHasChanged?.Invoke(ViewRegions.Dialogs);
    }

    internal void ShowBatchOverviewDialog()
    {
        IsShowBatchOverviewDialog = true;
        StateHasChanged?.Invoke(ViewRegions.Dialogs);
    }

    internal async Task EnablePageCommentDialogDraggable(IJSRuntime js)
    {
        await js.InvokeVoidAsync("makeDialogDraggable", ".pagecommentdialog");
    }

    #endregion

    public override string GetTranslation(string text) => Localize[text];

    protected internal override void SetCurrentPageIndex(int index)
    {
        ImageViewerViewModel.PageIndex = index;
    }

    /// <summary>
    /// Documents are found by name (DocumentCaption1..3, case ignored), the next match after the current one first.
    /// </summary>
    protected internal override void SearchDocument()
    {
        if (!Documents.Any() || string.IsNullOrWhiteSpace(DocumentSearchText))
        {
            DocumentSearchVisibility = false;
            return;
        }
        // Example: for "inv", documents A "Invoice 1", B "Letter" and C "invoice 2" with A
        // current, the order tried is B, C, A, so C is chosen; if the current document is the only
        // match it stays current.
        string text = DocumentSearchText.ToLower();
        bool Matches(TreeDocumentViewModel doc) => new[] { doc.DocumentCaption1, doc.DocumentCaption2, doc.DocumentCaption3 }.Any(p => p?.ToLower().Contains(text) == true);
        foreach (var doc in Documents)
        {
            doc.IsSearchMatchVisibility = Matches(doc);
        }
        // With no current document IndexOf gives -1, and the search starts at the first document.
        int index = Documents.IndexOf(CurrentDocument);
        var next = Documents.Skip(index + 1).Concat(Documents.Take(index + 1)).FirstOrDefault(Matches);
        if (next != null)
        {
            CurrentDocument = next;
        }
        DocumentSearchVisibility = true;
        StateHasChanged?.Invoke(ViewRegions.Documents);
    }

    protected internal override void InsertSplitDocument(WorkflowDocument document, WorkflowDocument splitDoc)
    {
        // The split document goes right after its source in Attachments, and the tree entries are
        // rebuilt from the export documents with the change handler detached.
        DocProcess.Attachments.Insert(DocProcess.Attachments.IndexOf(document) + 1, splitDoc);
        Documents.CollectionChanged -= Documents_CollectionChanged;
        Documents.Clear();
        foreach (var doc in DocProcess.CurrentExportDocuments)
        {
            Documents.Add(new TreeDocumentViewModelZ(doc, this, DocProcess));
        }
        Documents.CollectionChanged += Documents_CollectionChanged;
        StateHasChanged?.Invoke(ViewRegions.Documents);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// A batch still open when the page goes (connection lost) is suspended with its changes.
    /// </summary>
    protected virtual async void Dispose(bool disposing)
    {
        if (isDisposed || !disposing)
        {
            return;
        }
        isDisposed = true;
        if (DocProcess != null)
        {
            try
            {
                // The callbacks are still set here, so a successful suspend navigates to the batch
                // collection before they are cleared below.
                await SaveBatchState(ActivityStates.Suspended, "Connection lost", true);
            }
            catch (Exception ex)
            {
                LogError(ex, "Error suspending the batch on dispose");
            }
        }
        // The callbacks are dropped so that nothing raised later reaches the page.
        StateHasChanged = null;
        NavigateToBatchCollection = null;
        SendMessageAction = null;
        SendErrorAction = null;
        contentSearchRuns.Dispose();
        FieldsViewModel?.Dispose();
        ImageViewerViewModel?.Dispose();
        DisposeDocuments();
        ScriptEventHelper?.Dispose();
        ScriptEventHelper = null;
    }
}
