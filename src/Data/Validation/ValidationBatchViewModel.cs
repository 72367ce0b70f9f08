/*
 * Drives one validation session for a batch. LoadBatch asks MonitorService to open the batch,
 * deserializes its document process, picks a validation profile and builds the document list, then
 * selects the first document still needing validation. The DocProcess and CurrentDocument setters
 * pass the process, the chosen profile and the selected document on to the document-field,
 * batch-field, pages and image-viewer view models, and hook the project's script assembly through
 * ScriptEventHelper. MoveToNextDocument and SearchDocument move the selection. The close,
 * partial-close, reject, delete, move and suspend commands run a script event and then go through
 * SaveBatchState, which swaps in the saved process file, ends the step, and either loads the next
 * batch into this same instance or navigates away.
 */
namespace CyteNix.Data.Validation;

using CECommon;
using CECommon.Structures;
using CEActValidation.Settings;
using CEImport;
using CEStructures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using CyteNix.Data.Shared.PagesViewModels;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation.Dialogs;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Data.Validation.ImageViewerViewModels;
using CyteNix.Data.Validation.StructureViewModels;
using CyteNix.Pages;
using CyteNix.Services;

/// <summary>
/// Implements IDisposable so that a session being torn down suspends a batch that is still open;
/// see Dispose(bool).
/// </summary>
public class ValidationBatchViewModel : BaseBatchViewModel, IDisposable
{
    public bool IsShowLookupDialog { get; set; } = true;

    /// <summary>
    /// Stores the services and the next-batch filter, then creates the four child view models with
    /// this instance as their parent and null for their first two arguments. ProcessedIds starts
    /// empty and gains each batch id that LoadBatch opens, so automatic loading in SaveBatchState
    /// skips batches already handled in this session.
    /// </summary>
    public ValidationBatchViewModel(ClaimsGroup cg, ModalService modalService, SpinnerService spinnerService, IServiceScopeFactory scopeFactory,
       IDbContextFactory<SqlDbContext> sqlDbContextFactory, ProjectManager projectManager, List<FilterCondition> filter)
    {
        ModalService = modalService;
        SpinnerService = spinnerService;
        ScopeFactory = scopeFactory;
        SqlDbContextFactory = sqlDbContextFactory;
        ProjectManager = projectManager;
        ClaimsGroup = cg;
        NextBatchFilter = filter;

        // Must exist before the DocProcess setter runs, because that setter initializes it with
        // the project assembly and sets its project id.
        ScriptEventHelper = new ScriptEventHelperV(this);
        FieldsViewModel = new FieldsViewModel(null, null, this, FieldTypes.Document);
        BatchFieldsViewModel = new FieldsViewModel(null, null, this, FieldTypes.Batch);
        PagesViewModel = new PagesViewModel(null, null, this);
        ImageViewerViewModel = new ImageViewerViewModel(null, null, this, modalService);
        ProcessedIds = [];
    }

    /// <summary>
    /// Checks the claim within the Validation module. The close-options dialog and the reject,
    /// delete and move commands use it to show or allow their actions.
    /// </summary>
    protected internal override bool HasGeneralClaim(ClaimTypesGeneral claim)
    {
        return ClaimsGroup.HasGeneralClaim(claim, Modules.Validation);
    }

    /// <summary>
    /// Resource lookup behind GetTranslation and the batch error messages set in LoadBatch.
    /// </summary>
    internal Microsoft.Extensions.Localization.IStringLocalizer<ZoneSelectionBatch> Localize { get; set; }

    private bool isActionsMenuExpanded = true;
    /// <summary>
    /// Collapsing the menu (false) makes the image viewer recompute its zone selection zones;
    /// expanding it only stores the value.
    /// </summary>
    public bool IsActionsMenuExpanded
    {
        get => isActionsMenuExpanded;
        set
        {
            isActionsMenuExpanded = value;
            if (!value)
            {
                ImageViewerViewModel.UpdateZoneSelectionZones();
                LogDebug($"Set IsActionsMenuExpanded {value}");
            }
        }
    }

    private BaseDocumentProcess docProcess;
    /// <summary>
    /// Order matters here. The project's script assembly is loaded and the new process's validation
    /// events are hooked before the field view models receive the process, and ProcessBatchLoaded
    /// fires last, once every child holds it. The setter reads Settings.ProjectId and
    /// Settings.Name, so Settings must be assigned first, as LoadBatch does.
    /// </summary>
    public override BaseDocumentProcess DocProcess
    {
        get => docProcess;
        set
        {
            // Unhooks the previous process only when a different instance replaces it, including
            // replacement by null.
            if (docProcess != null && docProcess != value)
            {
                //deinitialize events
                docProcess.DeInitializeValidationEvents();
            }
            if (value != null)
            {
                LogDebug("Set DocProcess");
                // The assembly folder is the Assemblies subfolder beside the project file
                // registered for Settings.ProjectId. For a ProjectPath of D:\p\x.prj the search
                // looks for '<ProjectId>.dll' in D:\p\Assemblies; GetFiles throws if that folder
                // does not exist.
                ProjectBasePath = Path.Combine(Path.GetDirectoryName(CEActRouting.Settings.ProjectsCollection.GetItem(Settings.ProjectId).ProjectPath), "Assemblies");
                var projectId = Settings.ProjectId;
                var assemblyFilePath = new DirectoryInfo(ProjectBasePath).GetFiles(projectId + ".dll").FirstOrDefault()?.FullName;
                // A missing assembly throws out of the setter before docProcess is replaced, so
                // the exception reaches the code that assigned DocProcess.
                if (assemblyFilePath == null)
                {
                    throw new Exception($"Assembly file '{assemblyFilePath}' not found");
                }
                ScriptEventHelper.Initialize(assemblyFilePath);
                //initialize events
                value.InitializeValidationEvents();
                ScriptEventHelper.CurrentProjectId = projectId;
            }
            docProcess = value;
            if (value != null)
            {
                // TempFilesList belongs to the previous batch, so it is emptied whenever a new
                // process arrives; assigning null leaves it as it is.
                TempFilesList.Clear();
            }
            // Batch-level fields use the whole batch Settings, while the document fields get their
            // per-document profile when a document is selected.
            BatchFieldsViewModel.Settings = Settings;
            BatchFieldsViewModel.DocProcess = value;
            FieldsViewModel.DocProcess = value;
            if (value != null)
            {
                // Runs the project's batch-loaded script event with the profile name, after the
                // process has reached all view models.
                ScriptEventHelper.ProcessBatchLoaded(value, Settings.Name);
            }
        }
    }

    public BaseFieldsViewModel FieldsViewModel { get; set; }
    public BaseFieldsViewModel BatchFieldsViewModel { get; set; }
    public PagesViewModel PagesViewModel { get; set; }
    public ImageViewerViewModel ImageViewerViewModel { get; set; }

    /// <summary>
    /// When a header template is configured, FieldPopulator fills it from the process. Otherwise
    /// the header is the process id plus the tag description, with the characters from
    /// Path.GetInvalidFileNameChars removed and the text cut to 35 characters. For example, id 42
    /// with 'North/South intake' gives '42 - NorthSouth intake', and a 40-character description
    /// keeps its first 35 characters followed by '...'. With no process the header is empty.
    /// </summary>
    public override string BatchHeader
    {
        get
        {
            if (DocProcess != null)
            {
                if (!string.IsNullOrWhiteSpace(Settings.BatchHeader))
                {
                    return new FieldPopulator().ConvertText(Settings.BatchHeader, DocProcess);
                }
                else
                {
                    if (DocProcess.ProcessTagDescription != null)
                    {
                        var name = string.Concat(DocProcess.ProcessTagDescription.Split(Path.GetInvalidFileNameChars()));
                        if (name.Length > 35)
                        {
                            return $"{DocProcess.ProcessId} - {name.Substring(0, 35)}...";
                        }
                        else
                        {
                            return $"{DocProcess.ProcessId} - {name}";
                        }
                    }
                    else
                    {
                        return $"{DocProcess.ProcessId}";
                    }
                }
            }
            else
            {
                return "";
            }
        }
    }
    /// <summary>
    /// Produces the same text as BatchHeader through the same steps, for callers that need a
    /// method.
    /// </summary>
    public string GetBatchHeader()
    {
        if (DocProcess != null)
        {
            if (!string.IsNullOrWhiteSpace(Settings.BatchHeader))
            {
                return new FieldPopulator().ConvertText(Settings.BatchHeader, DocProcess);
            }
            else
            {
                if (DocProcess.ProcessTagDescription != null)
                {
                    var name = string.Concat(DocProcess.ProcessTagDescription.Split(Path.GetInvalidFileNameChars()));
                    if (name.Length > 35)
                    {
                        return $"{DocProcess.ProcessId} - {name.Substring(0, 35)}...";
                    }
                    else
                    {
                        return $"{DocProcess.ProcessId} - {name}";
                    }
                }
                else
                {
                    return $"{DocProcess.ProcessId}";
                }
            }
        }
        else
        {
            return "";
        }
    }
    /// <summary>
    /// Backing field shared by CurrentDocument and CurrentDocumentViewer. Writing it directly skips
    /// the selection side effects of both setters, which is how Dispose clears it.
    /// </summary>
    internal TreeDocumentViewModel currentDocument;
    /// <summary>
    /// Handles selecting a document. It moves the selected and active flags, hands the outgoing and
    /// incoming documents to CheckSaveOcrResults, picks the profile, passes the profile and
    /// document to the child view models, then updates the shown positions and redraws. Assigning
    /// the document that is already current does nothing.
    /// </summary>
    public override TreeDocumentViewModel CurrentDocument
    {
        get => currentDocument;
        set
        {
            if (currentDocument != value)
            {
                LogDebug("Set currentDocument");
                // Clearing the selection deactivates every document. The child view models keep
                // their previous document, because the later document assignments run only for a
                // non-null value.
                if (value == null)
                {
                    foreach (var doc in Documents)
                    {
                        doc.IsActive = false;
                    }
                }

                if (currentDocument != null)
                {
                    currentDocument.IsSelected = false;
                }
                // Runs before the backing field changes, so its first argument is still the
                // document being left.
                CheckSaveOcrResults(currentDocument, value);

                currentDocument = value;

                ValidationSettings settings = null;
                var settingsAll = Settings;
                var document = value?.Document;
                if (value != null)
                {
                    value.IsSelected = true;
                    // A Batch profile type applies the whole batch settings to every document.
                    // Otherwise the profile comes from the first stored mapping whose DocumentType
                    // matches, ignoring case, any name in the document's DocumentTypes; a document
                    // typed 'Invoice' picks a mapping for 'INVOICE'. If nothing matches, a new,
                    // empty ValidationSettings is used.
                    if (settingsAll.ProfileType == ValidationProfileTypes.Batch)
                    {
                        settings = settingsAll;
                    }
                    else
                    {
                        settings = settingsAll.StoredProfileMappings.FirstOrDefault(p => document.DocumentTypes.Any(q => q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)))?.Profile;
                        if (settings != null)
                        {
                            FieldsViewModel.Settings = settings;
                            // Clearing the field first means the following Document assignment
                            // starts from no document rather than from the one already held.
                            FieldsViewModel.document = null;
                            FieldsViewModel.Document = document;
                        }
                    }
                    if (settings == null)
                    {
                        settings = new ValidationSettings();
                    }
                }
                // With a null selection, settings stays null and is passed as null to the three
                // document-level view models, while the batch fields keep the batch settings.
                FieldsViewModel.Settings = settings;
                BatchFieldsViewModel.Settings = settingsAll;
                PagesViewModel.Settings = settings;
                ImageViewerViewModel.Settings = settings;

                if (value != null)
                {
                    value.IsActive = true;
                    foreach (var doc in Documents)
                    {
                        if (doc != value)
                        {
                            doc.IsActive = false;
                        }
                    }
                    // SelectedPageIndex holds the document's zero-based position and
                    // DocumentIndexViewer the one-based number shown to the user, so the third of
                    // five documents gives 2 and 3.
                    SelectedPageIndex = Documents.IndexOf(value);
                    // OCR results are loaded before the child view models receive the document.
                    LoadOcrResults(document);
                    FieldsViewModel.Document = document;
                    BatchFieldsViewModel.Document = document;
                    PagesViewModel.Document = value;
                    ImageViewerViewModel.Document = document;
                    currentDocument = value;
                    // The viewer starts on the document's first medium and its first page; a
                    // document without media gives a null medium.
                    ImageViewerViewModel.CurrentMedium = document.Media.FirstOrDefault();
                    ImageViewerViewModel.PageIndex = 0;
                    DocumentIndexViewer = Documents.IndexOf(value) + 1;
                }
                // When the selected document matches the search, its position is the one-based
                // rank among matching documents: with matches at positions 1, 4 and 6, selecting 4
                // gives 2.
                if (currentDocument != null && currentDocument.IsSearchMatchVisibility)
                {
                    DocumentSearchIndexViewer = Documents.Where(p => p.IsSearchMatchVisibility).ToList().IndexOf(currentDocument) + 1;
                }
                // Redraws the fields and the document list, and asks the view to bring the active
                // document into view.
                StateHasChanged?.Invoke(ViewRegions.Fields);
                StateHasChanged?.Invoke(ViewRegions.Documents);
                StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                LogDebug("Document set");
            }
        }
    }

    /// <summary>
    /// Selection path used by LoadBatch. It requires a document, clears the selected field, and
    /// applies the chosen profile to all four child view models, including the batch fields. It
    /// writes the same backing field as CurrentDocument, so reading either property returns the
    /// same document.
    /// </summary>
    public override TreeDocumentViewModel CurrentDocumentViewer
    {
        get => currentDocument;
        set
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (currentDocument != value)
            {
                LogDebug("Set currentDocumentViewer");
                // Deactivates all documents, and the new one is reactivated just below, so exactly
                // one document ends up active.
                foreach (var doc in Documents)
                {
                    doc.IsActive = false;
                }

                if (currentDocument != null)
                {
                    currentDocument.IsSelected = false;
                }
                // Receives the outgoing document because it runs before the backing field is
                // reassigned.
                CheckSaveOcrResults(currentDocument, value);

                ValidationSettings settings = null;
                var document = value.Document;
                if (value != null)
                {
                    value.IsSelected = true;
                    value.IsActive = true;
                    var settingsAll = Settings;
                    if (settingsAll.ProfileType == ValidationProfileTypes.Batch)
                    {
                        settings = settingsAll;
                    }
                    else
                    {
                        settings = settingsAll.StoredProfileMappings.FirstOrDefault(p => document.DocumentTypes.Any(q => q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)))?.Profile;
                    }
                    if (settings == null)
                    {
                        settings = new ValidationSettings();
                    }

                    // Stores the zero-based position of the new document.
                    SelectedPageIndex = Documents.IndexOf(value);
                }
                FieldsViewModel.Settings = settings;
                BatchFieldsViewModel.Settings = settings;
                PagesViewModel.Settings = settings;
                ImageViewerViewModel.Settings = settings;


                LoadOcrResults(document);
                FieldsViewModel.Document = document;
                BatchFieldsViewModel.Document = document;
                PagesViewModel.Document = value;
                ImageViewerViewModel.Document = document;
                // Clears any field still selected from the previous document.
                FieldsViewModel.SelectedField = null;
                ImageViewerViewModel.CurrentMedium = document.Media.FirstOrDefault();
                ImageViewerViewModel.PageIndex = 0;
                DocumentIndexViewer = Documents.IndexOf(value) + 1;
                currentDocument = value;
                // The search position is refreshed only while the search results are shown.
                if (currentDocument != null && DocumentSearchVisibility)
                {
                    DocumentSearchIndexViewer = Documents.Where(p => p.IsSearchMatchVisibility).ToList().IndexOf(currentDocument) + 1;
                }
                LogDebug("CurrentDocumentViewer set");
            }
            // The fields region is redrawn even when the same document is assigned again.
            StateHasChanged?.Invoke(ViewRegions.Fields);
        }
    }

    /// <summary>
    /// Created or refreshed by ShowBatchCloseOptionsDialog and set back to null by
    /// HandleBatchCloseOptions after the chosen action has run.
    /// </summary>
    public BatchCloseOptionsDialogViewModel BatchCloseOptionsDialogVm { get; set; }
    public DocumentPropsDialogViewModelV DocumentPropsDialogVm { get; set; }

    /// <summary>
    /// Opens a batch in this instance. The id is added to ProcessedIds before anything can fail,
    /// MonitorService registers the validation session with the current timestamp, the process
    /// object file is deserialized on a pool thread, and the document list is rebuilt. It returns
    /// true on every path that does not throw; failures are reported through BatchErrorMessage and
    /// IsShowBatchErrorDialog instead. SaveBatchState also calls it to load the next batch into the
    /// same view model.
    /// </summary>
    internal async Task<bool> LoadBatch(int processId)
    {
        this.ProcessId = processId;
        ProcessedIds.Add(processId);
        try
        {
            LogInformation("Start LoadBatch");
            using var serviceScope = ScopeFactory.CreateScope();
            var monitorService = serviceScope.ServiceProvider.GetService<MonitorService>();
            ActiveSessionTimestamp = DateTime.Now;
            // The timestamp passed here is the one SaveBatchState later moves forward.
            // StateOutOfSynchException and StateLockedException from this call reach their own
            // handlers below.
            var process = await monitorService.LoadBatchExternal(ClaimsGroup, processId, ActiveSessionTimestamp, ActivityTypes.Validation);
            LastProcessNote = process.ProcessNote;
            // The object path is the serialized process file. BatchSaveAsync writes next to it
            // with a '.temp' suffix, and SaveBatchState swaps the two files.
            var objectPath = process.ExternalProcessObjectPath;
            CurrentExternalObjectPath = objectPath;
            ProjectBasePath = Path.Combine(process.Project.Path, "Assemblies");

            // The auto-save file is temp.json in a folder named after the object file: for
            // D:\b\123.obj it is D:\b\123\temp.json.
            var fileAutoSaveTemp = Path.Combine(Path.GetDirectoryName(objectPath), Path.GetFileNameWithoutExtension(objectPath), "temp.json");

            var bLoadTemp = false;
            if (File.Exists(fileAutoSaveTemp))
            {
                var fileLength = new FileInfo(fileAutoSaveTemp).Length;
            }


            await Task.Run(() =>
            {
                LogDebug("Loading batch");
                try
                {
                    // Deserialization and profile setup run on a pool thread through Task.Run, so
                    // the DocProcess setter and its script initialization also run there.
                    var docProc = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(bLoadTemp ? fileAutoSaveTemp : objectPath);
                    // The profile is looked up among the validation profiles by the process's
                    // ConfigId and ExternalActivitySettingsId, and the result of
                    // ObjectCopier.Clone becomes Settings.
                    Settings = CECommon.ObjectCopier.Clone(CEImport.Settings.ProfilesCollection.GetProfile(CEImport.Settings.ProfilesCollection.ValidationSettingsProfiles, docProc.ConfigId, docProc.ExternalActivitySettingsId)) as ValidationSettings;
                    // Each mapping stores its items, and the mappings are then cloned into
                    // StoredProfileMappings, which both document setters search for per-document
                    // profiles.
                    Settings.ProfileMappings.ForEach(p => p.StoreItems());
                    Settings.StoredProfileMappings = CECommon.ObjectCopier.Clone(Settings.ProfileMappings);

                    // Settings is already assigned at this point, which the DocProcess setter
                    // needs for the project id and the profile name.
                    DocProcess = docProc;

                    if (bLoadTemp)
                    {
                        //remove all temporary files, overwrite existing
                        //go to the validation working folder
                        var validationWorkFolder = new DirectoryInfo(docProcess.ValidationWorkingFolder);
                        var tempFiles = validationWorkFolder.GetFiles("*.tmp");
                        foreach (var tempFile in tempFiles)
                        {
                            if (File.Exists(tempFile.FullName.Replace(".tmp", "")))
                            {
                                File.Delete(tempFile.FullName.Replace(".tmp", ""));
                                File.Move(tempFile.FullName, tempFile.FullName.Replace(".tmp", ""));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (bLoadTemp)
                    {
                        docProcess = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
                        //remove all temporary files, delete existing
                        //go to the validation working folder
                        var validationWorkFolder = new DirectoryInfo(docProcess.ValidationWorkingFolder);
                        var tempFiles = validationWorkFolder.GetFiles("*.tmp");
                        foreach (var tempFile in tempFiles)
                        {
                            File.Delete(tempFile.FullName);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                LogDebug("Batch loaded");
            });

            // Tag values from the monitor's process record overwrite those in the deserialized
            // file, so BatchHeader shows the record's description.
            docProcess.ProcessTag1 = process.ProcessTag1;
            docProcess.ProcessTag2 = process.ProcessTag2;
            docProcess.ProcessTag3 = process.ProcessTag3;
            docProcess.ProcessTag4 = process.ProcessTag4;
            docProcess.ProcessTag5 = process.ProcessTag5;
            docProcess.ProcessTagDescription = process.ProcessTagDescription;

            // The change handler is detached while the list is rebuilt, so clearing the list and
            // adding each document make no handler calls; it is reattached afterwards.
            Documents.CollectionChanged -= Documents_CollectionChanged;
            Documents.Clear();
            foreach (var document in DocProcess.CurrentExportDocuments)
            {
                Documents.Add(new TreeDocumentViewModelV(document, this, DocProcess, Settings));
            }
            Documents.CollectionChanged += Documents_CollectionChanged;
            // The first document that is not yet valid is selected and the cursor moves to its
            // next field. If all documents are valid, the first one is selected; an empty batch
            // makes First throw into the general handler.
            var lastInvalidDoc = Documents.FirstOrDefault(p => !p.Document.IsExternalProcessValid);
            if (lastInvalidDoc != null)
            {
                CurrentDocumentViewer = lastInvalidDoc;
                await FieldsViewModel.MoveToNextField();
            }
            else
            {
                CurrentDocumentViewer = Documents.First();
            }
            LogDebug("End LoadBatch");
        }
        catch (StateOutOfSynchException ex)
        {
            // The batch changed outside this session. The error dialog shows the localized message
            // only when Localize is set.
            LogError(ex, "Error batch out of synch");
            IsShowBatchErrorDialog = true;
            if (Localize != null)
                BatchErrorMessage = Localize["Message_Error_BatchChangedExternally"];
        }
        catch (StateLockedException ex)
        {
            LogError(ex, "Error Batch locked");
            IsShowBatchErrorDialog = true;
            if (Localize != null)
                BatchErrorMessage = Localize["Message_Error_BatchOpenAlready"];
        }
        catch (Exception ex)
        {
            LogError(ex, "Error LoadBatch");
            if (Localize != null)
            {
                // A message containing 'cannot be found' selects the not-found text with the
                // process id filled in; any other failure uses the generic opening message.
                if (ex.Message.Contains("cannot be found"))
                    BatchErrorMessage = string.Format(Localize["Message_Error_BatchNotFound"], processId);
                else
                    BatchErrorMessage = Localize["Message_Error_BatchOpening"];
            }

            // Waits five seconds, then records the failed session through
            // LogEndValidationErrorProcess. If that call reports failure, the exception leaves
            // LoadBatch.
            await Task.Delay(5000);

            using var serviceScope = ScopeFactory.CreateScope();
            var monitorService = serviceScope.ServiceProvider.GetService<MonitorService>();
            var newDateTime = DateTime.Now;
            var result = await monitorService.LogEndValidationErrorProcess(processId, "Connection lost (Error)", ex.Message);
            if (!result.Succeeded)
            {
                throw new Exception($"LogEndProcessStep error: {string.Join("; ", result.Errors.Select(p => p.Description))}");
            }

            IsShowBatchErrorDialog = true;

        }
        // Redraws every region and then the image region on each path that returns normally.
        StateHasChanged?.Invoke(ViewRegions.All);
        StateHasChanged?.Invoke(ViewRegions.Image);
        return true;
    }

    /// <summary>
    /// Validation profile of the loaded batch, set by LoadBatch before DocProcess; document-level
    /// profiles come from its StoredProfileMappings.
    /// </summary>
    public ValidationSettings Settings { get; set; }

    /// <summary>
    /// Gives every extraction result that has no alternatives one empty Alternative marked
    /// IsValidationModified, across CurrentExportDocumentsValidation. Close, suspend and save call
    /// it before writing, so every such result holds at least one alternative when the process is
    /// serialized.
    /// </summary>
    void GenerateMissingAlternatives()
    {
        LogDebug("Get GenerateMissingAlternatives");
        foreach (var doc in DocProcess.CurrentExportDocumentsValidation)
        {
            foreach (var result in doc.ExtractionResults.Results)
            {
                if (!result.Alternatives.Any())
                {
                    result.Alternatives.Add(new Alternative { IsValidationModified = true });
                }
            }
        }
    }

    /// <summary>
    /// Fires the document-validated script event for the current document and returns false if it
    /// throws, leaving the selection unchanged. It then looks for the next document that is not
    /// valid, first after the current one and then from the start up to and including it, checks
    /// the batch-level results, and offers to close only when nothing is left. Example with five
    /// documents and the current one at index 2: if index 4 is invalid it is chosen; if only index
    /// 1 is invalid, the second loop picks it.
    /// </summary>
    internal override async Task<bool> MoveToNextDocument()
    {
        try
        {
            ScriptEventHelper.ProcessDocumentValidated(CurrentDocument.Document, Settings.Name);
        }
        catch (Exception)
        {
            return false;
        }
        try
        {
            // index stays -1 when no document is selected, so the first loop covers the whole list
            // and the second loop runs zero times.
            var index = -1;
            if (CurrentDocument is TreeDocumentViewModel current)
            {
                index = Documents.IndexOf(current);
            }
            var bAllDocsValid = true;
            for (int i = index + 1; i < Documents.Count; i++)
            {
                if (!Documents[i].Document.IsExternalProcessValid)
                {
                    bAllDocsValid = false;
                    CurrentDocument = Documents[i];
                    await FieldsViewModel.MoveToNextField();
                    break;
                }
            }
            if (bAllDocsValid)
            {
                for (int i = 0; i <= index; i++)
                {
                    if (!Documents[i].Document.IsExternalProcessValid)
                    {
                        bAllDocsValid = false;
                        // Reaching the current document in the second loop means it is the only
                        // invalid one. Selecting it again would change nothing, so the viewer
                        // returns to page 0 and the mismatch is logged and shown instead.
                        if (CurrentDocument == Documents[i])
                        {
                            //special case last document was not valid, and an field outside the document was altered
                            ImageViewerViewModel.PageIndex = 0;
                            LogError(null, $"IsExternalProcessValid mismatch on document '{i}'");
                            SendError($"Fout bij document validatie: IsExternalProcessValid mismatch op document '{i}'. Batch kan niet afgerond worden.");
                            break;
                        }
                        CurrentDocument = Documents[i];
                        await FieldsViewModel.MoveToNextField();
                        break;
                    }
                }
            }
            if (bAllDocsValid)
            {
                // Batch-level results block closing while any of them is unconfirmed, modified or
                // not valid, unless it was forced. The first such result moves the cursor into the
                // batch fields.
                if (DocProcess.ExtractionResults != null)
                {
                    foreach (var doc in DocProcess.ExtractionResults.Results)
                    {
                        if (!doc.IsValidationConfirmed || doc.IsValidationModified || !doc.IsValidationValid)
                        {
                            if (!doc.IsValidationForced)
                            {
                                bAllDocsValid = false;
                                await BatchFieldsViewModel.MoveToNextField();
                                break;
                            }
                        }
                    }
                }
            }
            if (bAllDocsValid)
            {
                // Closing is offered only when every document has at least one medium. AutoClose
                // closes at once; otherwise a confirmation runs BatchClose, and its last argument
                // is true only for ShowWithReference.
                if (!Documents.Any(p => !p.Document.Media.Any()))
                {
                    if (Settings.CloseBatchDialogLogic == CloseBatchDialogLogic.AutoClose)
                    {
                        await this.BatchClose(false, null);
                    }
                    else
                    {
                        ModalService.ShowPopupConfirm(GetTranslation("Message_CloseBatch_Title"), GetTranslation("Message_CloseBatch_Confirm"), async () =>
                        {
                            await this.BatchClose(false, null);
                        }, Settings.CloseBatchDialogLogic == CloseBatchDialogLogic.ShowWithReference);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors after the script event are logged and shown, and the method still returns
            // true.
            LogError(ex, "Error moving to the next document");
            SendError("Message_Error_MoveToDocument", new[] { "Move_Next" });
        }
        LogDebug("End MoveToNextDocument");
        return true;
    }

    /// <summary>
    /// Moves to the next field of the current document and redraws everything when pages, fields
    /// and a process are all present; it always returns true.
    /// </summary>
    public async Task<bool> EnterKeyPressed()
    {
        if (this.PagesViewModel != null && this.FieldsViewModel != null && this.DocProcess != null)
        {
            this.FieldsViewModel?.MoveToNextField();
            StateHasChanged.Invoke(ViewRegions.All);
        }
        return true;
    }

    /// <summary>
    /// Works out which close actions apply. A full close needs every document valid; a partial
    /// close needs at least one valid document, PartialRelease in the profile and no
    /// PartialValidationPrevention on the process. For example, three documents with one valid and
    /// partial release allowed give CanClose false and CanClosePartial true. Documents without
    /// media produce an error message, but the dialog still opens.
    /// </summary>
    internal void ShowBatchCloseOptionsDialog()
    {
        LogDebug("Start ShowDialogs");

        try
        {
            if (this.DocProcess != null)
            {
                var canClose = Documents.All(p => p.Document.IsExternalProcessValid);
                var canClosePartial = Documents.Any(p => p.Document.IsExternalProcessValid) && Settings.PartialRelease && !docProcess.PartialValidationPrevention;
                var isPartialVisible = Settings.PartialRelease && !docProcess.PartialValidationPrevention;
                if (Documents.Any(p => !p.Document.Media.Any()))
                {
                    SendError("Message_Error_EmptyDocuments");
                }
                // A new dialog view model takes the last note and the claim-based visibility of
                // delete, move-to-error and reject. An existing one only has its three close flags
                // refreshed.
                if (BatchCloseOptionsDialogVm == null)
                {
                    BatchCloseOptionsDialogVm = new BatchCloseOptionsDialogViewModel(canClose: canClose, canClosePartial: canClosePartial, isPartialVisible: isPartialVisible, lastNote: LastProcessNote,
                        isDeleteVisible: HasGeneralClaim(ClaimTypesGeneral.Delete), isMoveToVisible: HasGeneralClaim(ClaimTypesGeneral.MoveToError), isRejectVisible: HasGeneralClaim(ClaimTypesGeneral.Reject));
                }
                else
                {
                    BatchCloseOptionsDialogVm.CanClose = canClose;
                    BatchCloseOptionsDialogVm.CanClosePartial = canClosePartial;
                    BatchCloseOptionsDialogVm.IsPartialVisible = isPartialVisible;
                }
                BatchCloseOptionsDialogVm.IsVisible = true;
            }
        }
        catch (Exception ex)
        {
            LogError(ex, "Error showing BatchcloseOptionsDialog");
            SendError(ex.Message);
        }
        LogDebug("End ShowDialogs");
    }

    /// <summary>
    /// Runs the command that matches the option picked in the dialog, passing on its note, then
    /// drops the dialog view model so the next ShowBatchCloseOptionsDialog builds a new one. An
    /// option outside the listed cases only triggers that reset.
    /// </summary>
    internal async Task<bool> HandleBatchCloseOptions()
    {
        switch (BatchCloseOptionsDialogVm.Option)
        {
            case BatchCloseOptions.SuspendWithChanges:
                await this.BatchSuspend(true, BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.SuspendWithoutChanges:
                await this.BatchSuspend(false, BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.Close:
                await this.BatchClose(false, BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.ClosePartial:
                await this.BatchClosePartial(false, BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.Reject:
                await this.BatchReject(BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.Delete:
                await this.BatchDelete(BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.MoveToError:
                await this.BatchMoveToError(BatchCloseOptionsDialogVm.Note);
                break;
            case BatchCloseOptions.MoveToProcessed:
                await this.BatchMoveToProcessed(BatchCloseOptionsDialogVm.Note);
                break;
        }
        BatchCloseOptionsDialogVm = null;
        return true;
    }

    /// <summary>
    /// Completes the batch when a process is loaded and no other command holds IsOperationRunning.
    /// Documents without media, or invalid documents, stop the close with a confirmation that
    /// offers to suspend with changes saved instead. Otherwise missing alternatives are filled, the
    /// batch-closed script runs with Completed, and only a successful script leads to
    /// SaveBatchState, which saves the process and ends the step.
    /// </summary>
    internal async Task<bool> BatchClose(bool ignoreScriptError, string note)
    {
        try
        {
            if (this.DocProcess != null)
            {
                // IsOperationRunning keeps the batch commands from overlapping; the commands set
                // it while they run and clear it when they finish.
                if (IsOperationRunning) return false;
                IsOperationRunning = true;
                LogInformation($"Start BatchClose {ignoreScriptError} {note}");
                // For users without the TrainingEnabled claim, ValidationTrainingPrevention is set
                // on the process before it is saved.
                if (!HasGeneralClaim(ClaimTypesGeneral.TrainingEnabled))
                {
                    docProcess.ValidationTrainingPrevention = true;
                }
                // The empty-document check clears the flag and returns false; the invalid-document
                // branch below only shows its popup and returns true.
                if (Documents.Any(p => !p?.Document.Media.Any() ?? false))
                {
                    ModalService.ShowPopupConfirm(Localize["Confirm_BatchCloseFailed_Title"], Localize["Confirm_BatchCloseFailed_Empty"], async () =>
                    {
                        await this.BatchSuspend(true, null);
                    }, true);
                    IsOperationRunning = false;
                    return false;
                }

                if (Documents.Any(p => !p.Document.IsExternalProcessValid))
                {
                    ModalService.ShowPopupConfirm(Localize["Confirm_BatchCloseFailed_Title"], Localize["Confirm_BatchCloseFailed_Invalid"], async () =>
                    {
                        await this.BatchSuspend(true, null);
                    }, true);
                }
                else
                {
                    GenerateMissingAlternatives();
                    var success = ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Completed);
                    if (success)
                    {
                        await SaveBatchState(CurrentExternalObjectPath, ActivityStates.Completed, note, true, true);
                    }
                }
                LogDebug("End BatchClose");
                IsOperationRunning = false;
            }
        }
        catch (Exception ex)
        {
            LogError(ex, "Error in BatchClose");
            SendError("Message_Error_BatchClosing");
            IsOperationRunning = false;
        }
        return true;
    }

    /// <summary>
    /// Releases the valid documents and keeps the rest for later validation. This is allowed only
    /// when the profile's PartialRelease is on and the process has no PartialValidationPrevention.
    /// With four documents: none invalid hands over to BatchClose, one invalid releases the other
    /// three, and four invalid reports an error.
    /// </summary>
    internal async Task<bool> BatchClosePartial(bool ignoreScriptError, string note)
    {
        try
        {
            if (this.DocProcess != null)
            {
                if (IsOperationRunning) return false;
                IsOperationRunning = true;
                LogInformation($"Start BatchClosePartial {ignoreScriptError} {note}");
                if (Documents.Any(p => !p?.Document.Media.Any() ?? false))
                {
                    ModalService.ShowPopupConfirm(Localize["Confirm_BatchCloseFailed_Title"], Localize["Confirm_BatchCloseFailed_Empty"], async () =>
                    {
                        await this.BatchSuspend(true, null);
                    }, true);
                    IsOperationRunning = false;
                    return false;
                }
                if (Settings.PartialRelease && !docProcess.PartialValidationPrevention)
                {
                    var invalidDocs = Documents.Count(p => !p.Document.IsExternalProcessValid);
                    if (invalidDocs >= 0 && invalidDocs < Documents.Count)
                    {
                        if (invalidDocs == 0)
                        {
                            // The flag is cleared before handing over, because BatchClose returns
                            // false at once while IsOperationRunning is set.
                            IsOperationRunning = false;
                            await this.BatchClose(false, note);
                        }
                        else
                        {
                            // The process is marked as partially suspended in its current
                            // activity, and each invalid document gets IsPartialValidationValid =
                            // false before the script runs and the state is saved.
                            DocProcess.PartialValidationSuspended = true;
                            DocProcess.PartialValidationActivityId = DocProcess.CurrentActivityId;
                            foreach (var doc in Documents.Where(p => !p.Document.IsExternalProcessValid))
                            {
                                doc.Document.IsPartialValidationValid = false;
                            }
                            var success = ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Completed);
                            if (success)
                            {
                                await SaveBatchState(CurrentExternalObjectPath, ActivityStates.Completed, note, true, true);
                            }
                        }
                    }
                    else
                    {
                        SendError("Batch bevat geen geldige documenten en kan niet gesloten worden");
                    }
                }
            }
            LogDebug("End BatchClosePartial");
            IsOperationRunning = false;
        }
        catch (Exception ex)
        {
            LogError(ex, "Error in BatchClosePartial");
            SendError("Message_Error_BatchClosing");
            IsOperationRunning = false;
        }
        return true;
    }

    /// <summary>
    /// Requires the Reject claim. The batch-closed script runs with Rejected; if it fails, the user
    /// can confirm to carry on. Either way the state is saved with saveDocProcess false, so edits
    /// made in this session are not written to the object file.
    /// </summary>
    internal async Task<bool> BatchReject(string note)
    {
        try
        {
            if (this.DocProcess != null && HasGeneralClaim(ClaimTypesGeneral.Reject))
            {
                if (IsOperationRunning) return false;
                IsOperationRunning = true;

                LogInformation($"Start BatchReject {note}");
                var success = ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Rejected);
                if (!success)
                {
                    ModalService.ShowPopupConfirm("Script error", success + "Continue rejecting batch?", async () =>
                    {
                        await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Rejected, note, false, true);
                    }, true);
                }
                else
                {
                    await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Rejected, note, false, true);
                }
                LogDebug("End BatchReject");
                IsOperationRunning = false;
            }
        }
        catch (Exception ex)
        {
            LogError(ex, "Error on BatchReject");
            SendError("Message_Error_BatchRejecting");
        }
        StateHasChanged.Invoke(ViewRegions.All);
        return true;
    }

    /// <summary>
    /// Follows the same flow as BatchReject with the Delete claim and the Deleted state. The outer
    /// handler catches anything that escapes the inner one, such as a failing redraw.
    /// </summary>
    internal async Task<bool> BatchDelete(string note)
    {
        try
        {
            try
            {
                if (this.DocProcess != null && HasGeneralClaim(ClaimTypesGeneral.Delete))
                {
                    if (IsOperationRunning) return false;
                    IsOperationRunning = true;

                    LogInformation($"Start BatchDelete {note}");
                    var success = ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Deleted);
                    if (!success)
                    {
                        ModalService.ShowPopupConfirm("Script error", success + "Continue deleting batch?", async () =>
                        {
                            await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Deleted, note, false, true);
                        }, true);
                    }
                    else
                    {
                        await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Deleted, note, false, true);
                    }
                    LogDebug("End BatchDelete");
                    IsOperationRunning = false;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error on BatchDeleting");
                SendError("Message_Error_BatchRejecting");
                IsOperationRunning = false;
            }
            StateHasChanged.Invoke(ViewRegions.All);
            return true;
        }
        catch (Exception ex)
        {
            LogError(ex, "Error on BatchDelete");
            SendError("ZoneSelectionStrings.Message_Error_BatchDeletion");
        }
        return true;
    }
    /// <summary>
    /// Follows the same script-then-save flow with the MoveToError claim and the Error state.
    /// </summary>
    internal async Task<bool> BatchMoveToError(string note)
    {
        try
        {
            try
            {
                if (this.DocProcess != null && HasGeneralClaim(ClaimTypesGeneral.MoveToError))
                {
                    if (IsOperationRunning) return false;
                    IsOperationRunning = true;

                    LogInformation($"Start BatchMoveToError {note}");
                    var success = ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Error);
                    if (!success)
                    {
                        ModalService.ShowPopupConfirm("Script error", success + "Continue moving batch to error?", async () =>
                        {
                            await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Error, note, false, true);
                        }, true);
                    }
                    else
                    {
                        await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Error, note, false, true);
                    }
                    LogDebug("End BatchMoveToError");
                    IsOperationRunning = false;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error on BatchMoveToError");
                SendError("Message_Error_BatchRejecting");
            }
            StateHasChanged.Invoke(ViewRegions.All);
            return true;
        }
        catch (Exception ex)
        {
            LogError(ex, "Error on BatchMoveToError");
            SendError("ZoneSelectionStrings.Message_Error_BatchDeletion");
        }
        return true;
    }
    /// <summary>
    /// Follows the same script-then-save flow, ending the step in the Processed state.
    /// </summary>
    internal async Task<bool> BatchMoveToProcessed(string note)
    {
        try
        {
            try
            {
                if (this.DocProcess != null && HasGeneralClaim(ClaimTypesGeneral.MoveToError))
                {
                    if (IsOperationRunning) return false;
                    IsOperationRunning = true;

                    LogInformation($"Start BatchMoveToProcessed {note}");
                    var success = ScriptEventHelper.ProcessBatchClosed(docProcess, Settings.Name, ActivityStates.Processed);
                    if (!success)
                    {
                        ModalService.ShowPopupConfirm("Script error", success + "Continue moving batch to error?", async () =>
                        {
                            await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Processed, note, false, true);
                        }, true);
                    }
                    else
                    {
                        await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Processed, note, false, true);
                    }
                    LogDebug("End BatchMoveToProcessed");
                    IsOperationRunning = false;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error on BatchMoveToProcessed");
                SendError("Message_Error_BatchRejecting");
                IsOperationRunning = false;
            }
            StateHasChanged.Invoke(ViewRegions.All);
            return true;
        }
        catch (Exception ex)
        {
            LogError(ex, "Error on BatchMoveToProcessed");
            SendError("ZoneSelectionStrings.Message_Error_BatchDeletion");
        }
        return true;
    }

    /// <summary>
    /// Suspends the batch, with saveChanges deciding whether the process is serialized first.
    /// Dispose and the failed-close confirmations call it, and a suspend requested while another
    /// command runs returns false.
    /// </summary>
    internal async Task<bool> BatchSuspend(bool saveChanges, string note)
    {
        try
        {
            if (this.DocProcess != null)
            {
                if (IsOperationRunning) return false;
                IsOperationRunning = true;

                LogInformation($"Start BatchSuspend {saveChanges} {note}");
                GenerateMissingAlternatives();
                await this.SaveBatchState(CurrentExternalObjectPath, ActivityStates.Suspended, note, saveChanges, true);
                LogDebug("End BatchSuspend");
                IsOperationRunning = false;
            }
        }
        catch (Exception ex)
        {
            LogError(ex, "Error on Batchsuspending");
            SendError("Message_Error_BatchSuspending");
            IsOperationRunning = false;
        }
        return true;
    }

    /// <summary>
    /// Ends the current step in the given state. With saveDocProcess, media temp names are
    /// restored, the user is recorded, and the process is serialized to objectPath + '.temp' and
    /// swapped in, with the old file kept as '.bck'. MonitorService then logs the end of the step,
    /// and the view model either loads the next batch or clears the process and navigates to the
    /// batch collection. Returns true on success and false after a reported error.
    /// </summary>
    internal async Task<bool> SaveBatchState(string objectPath, ActivityStates state, string lastProcessNote, bool saveDocProcess, bool removeAutoSave, bool useTask = true)
    {

        LogInformation($"Start SaveBatchState {objectPath} {state} {lastProcessNote} {saveDocProcess} {removeAutoSave} {useTask}");
        try
        {

            using var serviceScope = ScopeFactory.CreateScope();
            var monitorService = serviceScope.ServiceProvider.GetService<MonitorService>();
            var newDateTime = DateTime.Now;

            if (saveDocProcess)
            {
                //for each of the media, undo the .tmp removal
                foreach (var doc in DocProcess.CurrentExportDocumentsAll)
                {
                    // Only the first medium of each document is checked: a name such as
                    // scan1.tif.tmp becomes scan1.tif both on disk and in the medium.
                    if (doc.Media.Any() && doc.Media[0].FileName.EndsWith(".tmp"))
                    {
                        var newFileName = doc.Media[0].FileName.Replace(".tmp", "");
                        File.Move(doc.Media[0].FileName, newFileName);
                        doc.Media[0].FileName = newFileName;
                    }
                }
                //before serializing the current document process, add the ClaimsGroup user to the list of validating users if not already present
                if (!DocProcess.ValidationUsers.Contains(ClaimsGroup.UserDisplayName))
                {
                    DocProcess.ValidationUsers.Add(ClaimsGroup.UserDisplayName);
                }
                // BatchSaveAsync throws on failure, which sends control to the general handler
                // before any file is swapped. ConfigureAwait(IsAutoLoadNextBatch) resumes on the
                // captured context only when the next batch will be loaded.
                await this.BatchSaveAsync(useTask).ConfigureAwait(IsAutoLoadNextBatch);
            }

            UpdateResult result = null;
            if (saveDocProcess)
            {
                // Example for D:\b\123.obj: an old 123.obj.bck is deleted, 123.obj becomes
                // 123.obj.bck, and the 123.obj.temp written by BatchSaveAsync becomes 123.obj. The
                // old backup has to go first, because File.Move throws when the target already
                // exists.
                if (File.Exists(objectPath + ".bck") && File.Exists(objectPath))
                {
                    File.Delete(objectPath + ".bck");
                }
                File.Move(objectPath, objectPath + ".bck");
                File.Move(objectPath + ".temp", objectPath);
            }
            // The step is ended for every state, including when the process file was not
            // rewritten. An unsuccessful result becomes an exception carrying the joined error
            // descriptions.
            result = await monitorService.LogEndProcessStep(DocProcess, state, lastProcessNote, false);
            if (!result.Succeeded)
            {
                throw new Exception($"LogEndProcessStep error: {string.Join("; ", result.Errors.Select(p => p.Description))}");
            }


            // The session timestamp moves to the time captured before saving.
            ActiveSessionTimestamp = newDateTime;
            LogDebug("End SaveBatchState");

            bool doDispose = true;
            // Automatic loading asks for the next ValidationOnce process that matches
            // NextBatchFilter and is not in ProcessedIds. A positive id is loaded into this
            // instance, which then stays alive. isDisposed blocks this when the save comes from
            // Dispose.
            if (IsAutoLoadNextBatch && ScopeFactory != null && !isDisposed)
            {
                using var serviceScopeNew = ScopeFactory.CreateScope();
                var monitorService2 = serviceScopeNew.ServiceProvider.GetService<MonitorService>();
                try
                {
                    var processId = await monitorService2.GetNextProcess(ClaimsGroup, ActivityTypes.ValidationOnce, NextBatchFilter, ProcessedIds);
                    if (processId > 0)
                    {
                        await this.LoadBatch(processId);
                        doDispose = false;
                        StateHasChanged.Invoke(ViewRegions.All);
                    }
                }
                catch (Exception ex2)
                {
                    SendError("Fout bij automatisch laden van de volgende batch");
                    LogError(ex2, "Error automatically loading next batch");
                }
            }

            if (doDispose)
            {
                // Setting DocProcess to null unhooks the process's validation events and clears
                // the child view models' process before navigating away.
                this.DocProcess = null;
                this.NavigateToBatchCollection.Invoke();
            }

            return true;
        }
        catch (StateOutOfSynchException ex)
        {
            // These handlers report through SendError instead of rethrowing, so the caller
            // receives false.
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
        return false;
    }

    /// <summary>
    /// Renders a high-quality image of the current page when the medium's original file is a PDF
    /// and the page is not already an HQ image. The HQ file sits next to the low-quality page with
    /// '_HQ.jpg' added to its name, so D:\w\p1.jpg gives D:\w\p1_HQ.jpg. The spinner is hidden in
    /// finally on every path, including paths where it was never shown.
    /// </summary>
    internal async void GenerateHighQualityImage()
    {
        int iCurrentPage;
        string fileName;
        string fileNameHQ;
        try
        {
            if (CurrentDocument != null)
            {
                if (ImageViewerViewModel?.CurrentMedium != null)
                {
                    fileName = ImageViewerViewModel.CurrentMedium.FileName;
                    iCurrentPage = ImageViewerViewModel.PageIndex;
                    var lowQualityImage = ImageViewerViewModel.CurrentMedium.ValidationPages[iCurrentPage].FileName;
                    fileNameHQ = Path.Combine(Path.GetDirectoryName(lowQualityImage), Path.GetFileNameWithoutExtension(lowQualityImage) + "_HQ.jpg");
                    LogDebug("Start GenerateHighQualityImage " + fileName + " " + fileNameHQ);
                    // The PDF test ignores case. A page that already ends in _hq.jpg, in any case,
                    // is skipped without a message, while a non-PDF original reports an error.
                    if (Path.GetExtension(fileName).ToLower().Equals(".pdf") && !lowQualityImage.EndsWith("_hq.jpg", StringComparison.OrdinalIgnoreCase))
                    {
                        SpinnerService.Show(GetTranslation("Message_Spinner_GenerateHQImage"), 500);
                        try
                        {
                            await Task.Run(() =>
                            {
                                var zoneSelector = new CEActZoneSelection.ZoneSelector(null, 0, default);
                                // ZoneSelector renders the page on a pool thread, and the path it
                                // returns replaces the page's file name.
                                ImageViewerViewModel.CurrentMedium.ValidationPages[iCurrentPage].FileName = zoneSelector.GenerateHighQualityImage(fileName, fileNameHQ, iCurrentPage);
                            });
                            var newPageIndex = ImageViewerViewModel.PageIndex;
                            // Moving the index through -1 and back makes the current page index
                            // get set again, so the page is reloaded with the new file.
                            ImageViewerViewModel.PageIndex = -1;
                            ImageViewerViewModel.PageIndex = newPageIndex;
                            StateHasChanged.Invoke(ViewRegions.Image);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            LogError(ex, "Error reading HQ image '" + fileNameHQ + "'");
                            SendError("Message_Error_HQImageRead");
                        }
                        catch (Exception ex)
                        {
                            LogError(ex, "Error creating the HQ image '" + fileNameHQ + "'");
                            SendError("Message_Error_HQImageCreate");
                        }
                    }
                    else if (!Path.GetExtension(fileName).ToLower().Equals(".pdf"))
                    {
                        SendError("Message_Error_HQImageOriginalDocumentNotPDF");
                    }

                    LogDebug("End GenerateHighQualityImage");
                }
            }
        }
        catch (Exception ex)
        {
            LogError(ex, "Error processing HQ image");
            SendError("Message_Error_HQImageCreate");
        }
        finally
        {
            SpinnerService?.Hide();
        }
    }
    /// <summary>
    /// Marks each document whose three captions contain the search text, ignoring case through
    /// ToLower, then moves to the next match. The search runs caption by caption: captions 1, 2 and
    /// 3 in turn in the documents after the current one, then the same three passes from the first
    /// document up to and including the current one. With six documents and the current one at
    /// index 3, indexes 4 and 5 are tried for each caption before indexes 0 to 3.
    /// </summary>
    protected internal override void SearchDocument()
    {
        if (!CanDocSearch)
        {
            return;
        }
        // CanDocSearch is cleared on every call that passes the guard, including empty searches,
        // so a further search needs it set to true again.
        CanDocSearch = false;
        // An empty list or blank text hides the search results and returns before the try block,
        // so the final step does not run.
        if (!Documents.Any() || string.IsNullOrWhiteSpace(DocumentSearchText))
        {
            DocumentSearchVisibility = false;
            return;
        }
        try
        {
            // With nothing selected, the first document becomes current and the search starts
            // after it.
            if (CurrentDocument == null)
            {
                CurrentDocument = Documents[0];
            }
            var index = Documents.IndexOf(CurrentDocument);

            //set search indicator on documents
            TreeDocumentViewModel matchedDoc = null;
            var searchTextLower = DocumentSearchText.ToLower();
            foreach (var doc in Documents.Where(p => p != null))
            {
                if ((doc.DocumentCaption1?.ToLower().Contains(searchTextLower) ?? false)
                    || (doc.DocumentCaption2?.ToLower().Contains(searchTextLower) ?? false)
                    || (doc.DocumentCaption3?.ToLower().Contains(searchTextLower) ?? false))
                {
                    doc.IsSearchMatchVisibility = true;
                }
                else
                {
                    doc.IsSearchMatchVisibility = false;
                }
            }

            for (int i = index + 1; i < Documents.Count; i++)
            {
                if (Documents[i].DocumentCaption1?.ToLower().Contains(DocumentSearchText.ToLower()) ?? false)
                {
                    CurrentDocument = Documents[i];
                    return;
                }
            }
            if (matchedDoc == null) //only if not found before
            {
                for (int i = index + 1; i < Documents.Count; i++)
                {
                    if (Documents[i].DocumentCaption2?.ToLower().Contains(DocumentSearchText.ToLower()) ?? false)
                    {
                        CurrentDocument = Documents[i];
                        return;
                    }
                }
            }
            if (matchedDoc == null) //only if not found before
            {
                for (int i = index + 1; i < Documents.Count; i++)
                {
                    if (Documents[i].DocumentCaption3?.ToLower().Contains(DocumentSearchText.ToLower()) ?? false)
                    {
                        CurrentDocument = Documents[i];
                        return;
                    }
                }
            }
            if (matchedDoc == null) //only if not found before
            {
                for (int i = 0; i <= index; i++)
                {
                    if (Documents[i].DocumentCaption1?.ToLower().Contains(DocumentSearchText.ToLower()) ?? false)
                    {
                        CurrentDocument = Documents[i];
                        return;
                    }
                }
            }
            if (matchedDoc == null) //only if not found before
            {
                for (int i = 0; i <= index; i++)
                {
                    if (Documents[i].DocumentCaption2?.ToLower().Contains(DocumentSearchText.ToLower()) ?? false)
                    {
                        CurrentDocument = Documents[i];
                        return;
                    }
                }
            }
            if (matchedDoc == null) //only if not found before
            {
                for (int i = 0; i <= index; i++)
                {
                    if (Documents[i].DocumentCaption3?.ToLower().Contains(DocumentSearchText.ToLower()) ?? false)
                    {
                        CurrentDocument = Documents[i];
                        return;
                    }
                }
            }

            LogDebug("End SearchDocument");
        }
        finally
        {
            // Runs whether a match was found or not. The search stays visible and the shown
            // position is capped at DocumentSearchCount, so a position of 5 with 3 matches shows
            // 3.
            DocumentSearchVisibility = true;
            DocumentSearchIndexViewer = Math.Min(DocumentSearchCount, DocumentSearchIndexViewer);
            StateHasChanged.Invoke(ViewRegions.Documents);
        }
    }

    /// <summary>
    /// Fills missing alternatives, takes a snapshot of the document list, and runs BatchSaveTask
    /// with the '.temp' path, either on a pool thread or inline depending on useTask. On success it
    /// reports a save message. On failure it logs, shows an error and throws a new exception with
    /// the translated message, so SaveBatchState stops before swapping files.
    /// </summary>
    internal async Task<bool> BatchSaveAsync(bool useTask)
    {
        try
        {
            if (this.DocProcess != null)
            {
                LogInformation("Start BatchSaveAsync");
                GenerateMissingAlternatives();
                var removedPagesCount = 0;
                // ToList gives the save a fixed list of documents even if Documents changes while
                // the task runs.
                var docs = Documents.ToList();
                if (useTask)
                {
                    await Task.Run(() =>
                    {
                        removedPagesCount = BatchSaveTask(CurrentExternalObjectPath + ".temp", removedPagesCount, docs);
                    });
                }
                else
                {
                    removedPagesCount = BatchSaveTask(CurrentExternalObjectPath + ".temp", removedPagesCount, docs);
                }

                if (removedPagesCount == 0)
                {
                    SendMessage("Message_SavingBatch_Result");
                }
                else
                {
                    SendMessage("Message_SavingBatchWithDelete_Result", new[] { removedPagesCount.ToString() });
                }
            }
            LogDebug("End BatchSaveAsync");
        }
        catch (Exception ex)
        {
            LogError(ex, "Error saving batch");
            SendError("Message_Error_SavingBatch");
            throw new Exception(string.Format(GetTranslation("Message_Error_SavingBatch"), ex.Message));
        }
        return true;
    }

    /// <summary>
    /// Promotes each '*.tmp' file in the validation working folder that has a non-temp counterpart:
    /// the counterpart is deleted and the temp file is moved into its place, so p1.jpg.tmp next to
    /// p1.jpg becomes p1.jpg, while a temp file without a counterpart stays. The process is then
    /// marked IsExternalActivityPassed and serialized to the given path. BatchSaveAsync chooses its
    /// message from the returned count.
    /// </summary>
    private int BatchSaveTask(string externalObjectPath, int removedPagesCount, List<TreeDocumentViewModel> docs)
    {
        LogInformation($"Start BatchSaveTask {externalObjectPath} {removedPagesCount} {docs.Count}");
        //go to the validation working folder
        var validationWorkFolder = new DirectoryInfo(docProcess.ValidationWorkingFolder);
        var tempFiles = validationWorkFolder.GetFiles("*.tmp");
        foreach (var tempFile in tempFiles)
        {
            if (File.Exists(tempFile.FullName.Replace(".tmp", "")))
            {
                File.Delete(tempFile.FullName.Replace(".tmp", ""));
                File.Move(tempFile.FullName, tempFile.FullName.Replace(".tmp", ""));
            }
        }

        DocProcess.IsExternalActivityPassed = true;
        Crypto.SerializeDocProcess(externalObjectPath, DocProcess);
        if (ImageViewerViewModel.CurrentMedium?.OcrResults == null || !ImageViewerViewModel.CurrentMedium.OcrResults.Any())
        {
            if (!string.IsNullOrWhiteSpace(ImageViewerViewModel.CurrentMedium?.OcrResultsExportFile))
            {
                var ocrFileName = ImageViewerViewModel.CurrentMedium.OcrResultsExportFile;
                if (File.Exists($"{ocrFileName}.tmp"))
                {
                    throw new Exception("Temp ocr file should no longer exist!");
                }
                ImageViewerViewModel.CurrentMedium.OcrResults = Crypto.DeserializeOcrResults(ocrFileName);
            }
        }
        LogDebug("End BatchSaveTask");
        return removedPagesCount;
    }

    /// <summary>
    /// Returns the localized string for the key from Localize.
    /// </summary>
    public override string GetTranslation(string text) => Localize[text];

    /// <summary>
    /// Standard dispose pattern; the finalizer is suppressed because Dispose(true) does the
    /// releasing.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private bool isDisposed;
    /// <summary>
    /// Because this method is async void, Dispose() returns at the first await and the suspend
    /// finishes later. isDisposed is set before any waiting, so a second call does nothing, and
    /// SaveBatchState sees the flag and does not load another batch. With a process loaded, it
    /// waits one second, one more if a command is running, then suspends with changes saved; if
    /// that block throws, it disposes the children and suspends without saving.
    /// </summary>
    protected virtual async void Dispose(bool disposing)
    {
        LogInformation($"Disposing ValidationBatch {disposing}");
        if (!isDisposed)
        {
            isDisposed = true;
            if (disposing)
            {
                this.DocumentSearchText = "";
                if (this.DocProcess != null)
                {
                    try
                    {
                        await Task.Delay(1000);
                        if (this.IsOperationRunning)
                        {
                            await Task.Delay(1000);
                        }
                        await this.BatchSuspend(true, "Connection lost");
                        this.BatchFieldsViewModel?.Dispose();
                        this.FieldsViewModel?.Dispose();
                        this.PagesViewModel?.Dispose();
                        this.ImageViewerViewModel?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        this.BatchFieldsViewModel?.Dispose();
                        this.FieldsViewModel?.Dispose();
                        this.PagesViewModel?.Dispose();
                        this.ImageViewerViewModel?.Dispose();
                        await this.BatchSuspend(false, "Connection lost (no save)");
                    }
                }

                // Callbacks are cleared only after the suspend, so its navigation and messages
                // still reach the page.
                this.StateHasChanged = null;
                this.NavigateToBatchCollection = null;
                this.SendMessageAction = null;
                this.SendErrorAction = null;
                // Setting DocProcess to null also unhooks the process's validation events.
                this.DocProcess = null;
                if (Documents != null)
                {
                    Documents?.Clear();
                }
                DisposeDocuments();
                currentDocument = null;
                this.BatchCloseOptionsDialogVm = null;
                this.ScriptEventHelper?.Dispose();
                this.ScriptEventHelper = null;
                this.ModalService = null;
                this.SpinnerService = null;
                this.SqlDbContextFactory = null;
                this.Localize = null;
            }
            isDisposed = true;
        }
    }

    protected internal override void SetCurrentPageIndex(int index)
    {
        ImageViewerViewModel.PageIndex = index;
    }

    /// <summary>
    /// Inserts the split-off document directly after its source in Attachments and rebuilds the
    /// document list from CurrentExportDocuments with the current Settings. A source that is not
    /// found gives index -1, so the new document goes first.
    /// </summary>
    protected internal override void InsertSplitDocument(WorkflowDocument document, WorkflowDocument splitDoc)
    {
        DocProcess.Attachments.Insert(DocProcess.Attachments.IndexOf(document) + 1, splitDoc);
        Documents.Clear();
        foreach (var doc in DocProcess.CurrentExportDocuments)
        {
            Documents.Add(new TreeDocumentViewModelV(doc, this, DocProcess, Settings));
        }
        StateHasChanged.Invoke(ViewRegions.Documents);
    }
}
