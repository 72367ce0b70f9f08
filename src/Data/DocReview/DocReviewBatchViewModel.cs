/*
 * Drives one document-review session over a single batch. LoadBatch asks MonitorService for the
 * batch, deserializes the document process on a worker thread and wraps each export document in a
 * tree view model. The CurrentDocument and CurrentDocumentViewer setters then push the chosen
 * document into the fields, pages and image-viewer child view models. The DocProcess setter loads
 * the project's script assembly, builds the document-type tree used for reclassification and fires
 * the batch-loaded script event, so Settings and ProjectBasePath must be set before it runs.
 * Saving writes the process to a .temp file, which SaveBatchState rotates into place with a .bck
 * backup before logging the step end; close, reject and suspend lead there, and it then loads the
 * next batch or clears the process and navigates away.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEImport;
using CEImport.Settings;
using CEActClassification.Settings;
using CEActDocReview.Settings;
using CEActZoneSelection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using CyteNix.Data.DocReview.Dialogs;
using CyteNix.Data.DocReview.FieldsViewModels;
using CyteNix.Data.DocReview.ImageViewerViewModels;
using CyteNix.Data.DocReview.StructureViewModels;
using CyteNix.Data.Shared.PagesViewModels;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Pages;
using CyteNix.Services;
using CyteNix.Resources.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using CyteNix.Shared;
using Microsoft.EntityFrameworkCore;
using Serilog;
using CEActDocReview;
using CEStructures;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using CEActExtraction.Settings;
using System.Text.Json;
using System.Threading;

namespace CyteNix.Data.DocReview
{
    public class DocReviewBatchViewModel : BaseBatchViewModel, IDisposable
    {
        /// <summary>
        /// Backing field for DocProcess. Some methods read it directly, which skips the setter's
        /// side effects.
        /// </summary>
        private BaseDocumentProcess docProcess;
        /// <summary>
        /// Tree nodes shown expanded. The DocProcess setter resets this to every node that has
        /// children.
        /// </summary>
        public IEnumerable<object> ExpandedItems { get; set; } = new List<object>();
        /// <summary>
        /// Tree nodes shown as selected. Both current-document setters set it to the node whose Id
        /// equals the document's first document type.
        /// </summary>
        public IEnumerable<object> SelectedTreeDocTypes { get; set; } = new List<object>();
        /// <summary>
        /// The child view models are created with two null arguments and this batch as owner; their
        /// document, settings and process are filled in later by the DocProcess and
        /// current-document setters. The filter is kept for GetNextProcess when the next batch is
        /// loaded automatically.
        /// </summary>
        public DocReviewBatchViewModel(ClaimsGroup cg, ModalService modalService, SpinnerService spinnerService, IServiceScopeFactory scopeFactory, IDbContextFactory<SqlDbContext> sqlDbContextFactory, ProjectManager projectManager, List<FilterCondition> filter)
        {
            ModalService = modalService;
            SpinnerService = spinnerService;
            ScopeFactory = scopeFactory;
            SqlDbContextFactory = sqlDbContextFactory;
            ProjectManager = projectManager;
            ClaimsGroup = cg;
            NextBatchFilter = filter;
            this.ScriptEventHelper = new ScriptEventHelperD(this);
            this.FieldsViewModel = new FieldsViewModelD(null, null, this, FieldTypes.Document);
            this.PagesViewModel = new PagesViewModel(null, null, this);
            this.ImageViewerViewModel = new ImageViewerViewModelD(null, null, this);
            // Grows by one ID per LoadBatch call and is passed to GetNextProcess together with the
            // filter when the next batch is picked.
            ProcessedIds = new List<int>();
        }

        /// <summary>
        /// The claim is checked only within the DocReview module scope.
        /// </summary>
        protected internal override bool HasGeneralClaim(ClaimTypesGeneral claim)
        {
            return ClaimsGroup.HasGeneralClaim(claim, Modules.DocReview);
        }
        /// <summary>
        /// Source of translated strings for GetTranslation and the LoadBatch error messages.
        /// LoadBatch checks it for null but GetTranslation does not, so it must be set before any
        /// translated message is requested.
        /// </summary>
        internal IStringLocalizer<ZoneSelectionBatch> Localize { get; set; }

        private bool isActionsMenuExpanded = true;
        public bool IsActionsMenuExpanded
        {
            get => isActionsMenuExpanded;
            set
            {
                isActionsMenuExpanded = value;
                // Only collapsing the menu refreshes the zone overlay and logs; expanding just
                // stores the flag.
                if (!value)
                {
                    ImageViewerViewModel.UpdateZoneSelectionZones();
                    LogDebug($"Set IsActionsMenuExpanded {value}");
                }
            }
        }

        public override BaseDocumentProcess DocProcess
        {
            get
            {
                return docProcess;
            }
            // Replacing a process first detaches validation events from the outgoing one.
            // Assigning the same instance again skips that step.
            set
            {
                if (docProcess != null && docProcess != value)
                {
                    docProcess.DeInitializeValidationEvents();
                }
                if (value != null)
                {
                    LogDebug("Set DocProcess");

                    // The script assembly is the file named '<ConfigId>.dll' in ProjectBasePath.
                    // LoadBatch sets that path before assigning DocProcess. A missing file aborts
                    // the assignment with an exception before the backing field changes.
                    Guid projectId = value.ConfigId;

                    string[] assemblies = new DirectoryInfo(ProjectBasePath).GetFiles(projectId.ToString() + ".dll").Select(p => p.FullName).ToArray();
                    string assembly = assemblies.FirstOrDefault();
                    if (assembly == null)
                    {
                        throw new Exception("Assembly file '" + assembly + "' not found");
                    }

                    // The helper is initialized with the assembly before validation events are
                    // hooked and before ProcessBatchLoaded runs at the end of the setter.
                    ScriptEventHelper.Initialize(assembly);
                    value.InitializeValidationEvents();
                    ScriptEventHelper.CurrentProjectId = projectId;

                    // Builds the reclassification tree. For each assignable review field, the
                    // first processed classification that has a type named like the field's
                    // NameLastPart (ignoring case) contributes that type and then its ancestor
                    // chain.
                    var lstTreeDocTypes = new List<TreeDocType>();
                    foreach (var s in Settings.DocReviewFields.Where(p => p.IsAssignable))
                    {
                        foreach (var clsId in value.ProcessedClassificationIds)
                        {
                            // Each processed classification ID must resolve to a
                            // ClassificationSettings profile, because the result is used without a
                            // null check.
                            ClassificationSettings classificationSettings = (ProfilesCollection.GetProfile(ProfilesCollection.ClassificationSettingsProfiles, value.ConfigId, clsId) as ClassificationSettings);
                            var t = classificationSettings.DocumentTypesAll.FirstOrDefault(d => d.Name.Equals(s.NameLastPart, StringComparison.OrdinalIgnoreCase));
                            if (t != null)
                            {
                                // A default Guid parent marks a root type and is stored as null so
                                // the tree treats it as top-level. HasChildren is judged against
                                // the process's AssignableDocumentTypes, not against the nodes
                                // added so far, so a parent can be flagged before its children
                                // appear.
                                Guid? parentId = t.ParentId != default(Guid) ? t.ParentId : null;
                                lstTreeDocTypes.Add(new TreeDocType()
                                {
                                    Text = t.Name,
                                    DisplayName = t.DisplayName,
                                    Id = t.Id,
                                    ParentIdValue = parentId,
                                    HasChildren = value.AssignableDocumentTypes.Any(p => p.ParentId == t.Id)
                                });
                                // Climbs the parent chain and adds each ancestor once. It stops at
                                // a root (null or default parent) or at the first ancestor already
                                // listed, since everything above that one was added with it.
                                // Example: with A (root) > B > C and field C, the code adds C, B
                                // and A and stops when A's parent is default. A later field D
                                // under B adds D, finds B present and stops.
                                while (true)
                                {
                                    if (parentId == null)
                                    {
                                        break;
                                    }
                                    else if (parentId == default(Guid))
                                    {
                                        break;
                                    }
                                    if (lstTreeDocTypes.Any(p => p.Id == (parentId ?? default(Guid))))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // First throws if the parent Id is absent from
                                        // DocumentTypesAll, so every parent reference must resolve
                                        // within the same classification.
                                        var p = classificationSettings.DocumentTypesAll.First(p => p.Id == (parentId ?? default(Guid)));
                                        lstTreeDocTypes.Add(new TreeDocType()
                                        {
                                            Text = p.Name,
                                            DisplayName = p.DisplayName,
                                            Id = p.Id,
                                            ParentIdValue = p.ParentId != default(Guid) ? p.ParentId : null,
                                            HasChildren = value.AssignableDocumentTypes.Any(x => x.ParentId == p.Id)
                                        });
                                        parentId = p.ParentId;
                                    }
                                }
                                // Leaves the classification loop after the first match, so a type
                                // found in several classifications is added only once per field.
                                break;
                            }
                        }
                    }

                    // The unfiltered tree is also the initial filtered view, and every node with
                    // children starts expanded.
                    this.TreeDocTypes = lstTreeDocTypes;
                    this.FilteredDocTypes = this.TreeDocTypes;
                    this.ExpandedItems = lstTreeDocTypes.Where(p => p.HasChildren).ToList();

                    StateHasChanged(ViewRegions.All);
                }
                // Assigned only after the tree is built, so an exception above leaves the previous
                // process in this field.
                this.docProcess = value;
                if (value != null)
                {
                    // Temporary files tracked for the previous process are forgotten whenever a
                    // new process arrives; assigning null keeps the list.
                    TempFilesList.Clear();
                }
                this.FieldsViewModel.DocProcess = value;
                if (value != null)
                {
                    // The batch-loaded script runs last, after FieldsViewModel has received the
                    // new process.
                    this.ScriptEventHelper.ProcessBatchLoaded(value, Settings.Name);
                }
            }
        }
        /// <summary>
        /// Null until the DocProcess setter first runs with a non-null process.
        /// </summary>
        public IEnumerable<TreeDocType> TreeDocTypes { get; set; } = null!;
        public string FilteredValue { get; set; }
        public IEnumerable<TreeDocType> FilteredDocTypes { get; set; } = null!;
        /// <summary>
        /// Filters the tree as the user types. Input shorter than two characters restores the full
        /// tree, so 'i' shows everything while 'in' filters. Input must not be null, because its
        /// Length is read.
        /// </summary>
        public void ChangeValues(string input)
        {
            this.FilteredValue = input;
            if (input.Length < 2)
            {
                this.FilteredDocTypes = this.TreeDocTypes;
            }
            else
            {
                this.FilteredDocTypes = LoadFilteredData(this.FilteredValue);
            }
            StateHasChanged(ViewRegions.Actions);
        }
        /// <summary>
        /// Returns copies of the leaf nodes whose display name contains the filter
        /// (case-insensitive via ToLower), followed by the tree's own ancestor nodes of those
        /// leaves, each added once. Example: with Finance &gt; Invoices &gt; 'Invoice EU' and
        /// filter 'eu', the result is the 'Invoice EU' copy, then Invoices, then Finance. Parent
        /// nodes are never matched by name; they are only pulled in as ancestors.
        /// </summary>
        public IEnumerable<TreeDocType> LoadFilteredData(string filter)
        {
            List<TreeDocType> itemsAdd = new List<TreeDocType>();
            var srtDocTypes = TreeDocTypes.Select(c => new TreeDocType()
            {
                DisplayName = c.DisplayName,
                HasChildren = c.HasChildren,
                Id = c.Id,
                ParentIdValue = c.ParentIdValue,
                Text = c.Text
            }).Where(c => !c.HasChildren && c.DisplayName.ToLower().Contains(filter.ToLower()))
                .ToList();
            foreach (var treeDocType in srtDocTypes)
            {
                var td = treeDocType;

                // Walks up until a node has no ParentIdValue. First throws if a parent Id is not
                // in TreeDocTypes; the DocProcess setter prevents that by adding every ancestor it
                // meets.
                while (td.ParentIdValue.HasValue)
                {
                    td = TreeDocTypes.First(p => p.Id == (td.ParentIdValue ?? default(Guid)));
                    // Siblings share ancestors, so this check keeps a common parent from being
                    // listed twice.
                    if (!itemsAdd.Contains(td))
                    {
                        itemsAdd.Add(td);
                    }
                }
            }
            if (itemsAdd.Any())
            {
                srtDocTypes.AddRange(itemsAdd);
            }
            return srtDocTypes;
        }

        /// <summary>
        /// Returns the fields of the document type whose name equals, case-sensitively, the name of
        /// the current document's first document type. Processed classifications are searched in
        /// order and the first hit wins. Returns null when no classification has that name.
        /// Requires a current document with at least one document type.
        /// </summary>
        public List<CECommon.Structures.DocumentTypeField> GetDocumentFieldsCollection()
        {
            foreach (var clsId in docProcess.ProcessedClassificationIds)
            {
                {
                    ClassificationSettings classificationSettings = (ProfilesCollection.GetProfile(ProfilesCollection.ClassificationSettingsProfiles, DocProcess.ConfigId, clsId) as ClassificationSettings);
                    var docType = classificationSettings.DocumentTypesAll.FirstOrDefault(p => p.Name.Equals(CurrentDocument.Document.DocumentTypes.First().Name));
                    if (docType != null)
                    {
                        return docType.DocumentTypeFields;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Changes the current document's type to the assignable type docTypeId and re-extracts its
        /// fields. First throws if docTypeId is not among AssignableDocumentTypes.
        /// </summary>
        public void ReclassifyDoc(Guid docTypeId)
        {
            List<IExtractionResult> currentExtractionResults = new List<IExtractionResult>();
            var processDocument = CurrentDocument.Document;
            var workflowDocumentType = DocProcess.AssignableDocumentTypes.First(p => p.Id == docTypeId);
            // First pass: each assigned field of the new type keeps the document's existing result
            // of the same name (case-insensitive). A field without one gets a confirmed
            // placeholder with a single empty alternative.
            foreach (var extractionField in workflowDocumentType.AssignedFields)
            {
                var results = processDocument.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(extractionField.Name, StringComparison.InvariantCultureIgnoreCase));
                if (results != null)
                {
                    currentExtractionResults.Add(results);
                }
                else
                {
                    currentExtractionResults.Add(new ExtractionResult()
                    {
                        IsValidationConfirmed = true,
                        ExtractionField = extractionField,
                        Alternatives = new List<IAlternative>()
                        {
                            new Alternative()
                        }
                    });
                }
            }
            // Second pass: each document-type field ends up in the list with its alternatives
            // emptied. The code reuses the list entry if there is one, then the document's
            // existing result, and otherwise adds a new placeholder with no alternatives. A field
            // that is both assigned and a document-type field therefore loses the values kept in
            // the first pass and is left for the extractor to fill.
            foreach (var documentTypeField in workflowDocumentType.DocumentTypeFields)
            {
                var result2 = currentExtractionResults.FirstOrDefault(p => p.ExtractionField.Name.Equals(documentTypeField.Name, StringComparison.OrdinalIgnoreCase));
                if (result2 == null)
                {
                    var result = processDocument.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(documentTypeField.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (result != null)
                    {
                        currentExtractionResults.Add(result);
                        result.Alternatives.Clear();
                    }
                    else
                    {
                        currentExtractionResults.Add(new ExtractionResult()
                        {
                            IsValidationConfirmed = true,
                            ExtractionField = new ExtractionField
                            {
                                Name = documentTypeField.Name
                            },
                            Alternatives = new List<IAlternative>()
                        });
                    }
                }
                else
                {
                    result2.Alternatives.Clear();
                }
            }

            processDocument.DocumentTypes.RemoveAll(p => p.Id.Equals("11111111-1111-1111-1111-111111111111"));
            // The document ends up with exactly one type, the new one. Its results are replaced by
            // the rebuilt list, so results for fields the new type does not use are dropped.
            processDocument.DocumentTypes.Clear();
            processDocument.ExtractionResults.Results = currentExtractionResults;
            processDocument.DocumentTypes.Add(workflowDocumentType);

            // Extraction covers only the ExtractionField objects of the new type's
            // DocumentTypeFields, with scripts ignored and no cancellation token.
            var extractionSettings = new ExtractionSettings();
            extractionSettings.ExtractionFields.AddRange(workflowDocumentType.DocumentTypeFields.Select(p => p.ExtractionField));

            var progress = new Progress<ProgressMessage>();
            var extractor = new CEActExtraction.Extractor(progress, DocProcess.ProcessId, default(CancellationToken))
            {
                IgnoreScripts = true
            };
            extractor.ExtractFieldsDocument(docProcess, processDocument, extractionSettings, new FieldPopulator());

            // Order matters. Every result is first marked always valid and unmodified, then the
            // entries of the rebuilt list are flipped to modified and not always valid. The later
            // two lines win for every entry of the rebuilt list; the first two persist only for
            // results outside it, if the extractor places any in Results.
            processDocument.ExtractionResults.Results.ForEach(p => p.IsValidationAlwaysValid = true);
            processDocument.ExtractionResults.Results.ForEach(p => p.IsValidationModified = false);
            currentExtractionResults.ForEach(p => p.IsValidationModified = true);
            currentExtractionResults.ForEach(p => p.IsValidationAlwaysValid = false);

            // The field editors are rebuilt from the updated results before the document list and
            // the field panel are refreshed.
            FieldsViewModel.GenerateFieldsCollection(CurrentDocument.Document.ExtractionResults);

            StateHasChanged(ViewRegions.Documents);
            StateHasChanged(ViewRegions.Fields);
        }

        public BaseFieldsViewModel FieldsViewModel { get; set; }
        public PagesViewModel PagesViewModel { get; set; }
        public ImageViewerViewModelD ImageViewerViewModel { get; set; }

        /// <summary>
        /// Shared backing field for CurrentDocument and CurrentDocumentViewer. Writing it directly,
        /// as Dispose does, skips all of their side effects.
        /// </summary>
        internal TreeDocumentViewModel currentDocument;
        public override TreeDocumentViewModel CurrentDocument
        {
            get
            {
                return currentDocument;
            }
            set
            {
                // Assigning the same document does nothing, so nothing is reloaded or refreshed.
                // Assigning null clears the selection: every document becomes inactive, and null
                // settings are pushed to the pages and image view models.
                if (currentDocument != value)
                {
                    LogDebug("Set currentDocument");
                    if (value == null)
                    {
                        foreach (var doc in Documents)
                        {
                            doc.IsActive = false;
                        }
                    }
                    if (currentDocument != null)
                    {
                        this.currentDocument.IsSelected = false;
                    }
                    // Runs before the backing field changes, because it needs both the outgoing
                    // and the incoming document.
                    CheckSaveOcrResults(currentDocument, value);
                    this.currentDocument = value;
                    DocReviewSettings docReviewSettings = null;
                    WorkflowDocument currentWorkflowDocument = null;
                    if (value != null)
                    {
                        value.IsSelected = true;
                        currentWorkflowDocument = value.Document;
                        // The review settings profile is looked up by the process's ConfigId and
                        // ExternalActivitySettingsId on every change and handed to the pages and
                        // image view models.
                        docReviewSettings = (ProfilesCollection.GetProfile(ProfilesCollection.DocReviewSettingsProfiles, DocProcess.ConfigId, docProcess.ExternalActivitySettingsId) as DocReviewSettings);
                    }
                    this.PagesViewModel.Settings = docReviewSettings;
                    this.ImageViewerViewModel.Settings = docReviewSettings;
                    FieldsViewModel.SelectedField = null;
                    if (value != null)
                    {
                        value.IsActive = true;
                        // Keeps exactly one document active: the new one is switched on and every
                        // other one off.
                        foreach (var doc in Documents.Where(p => p != value))
                        {
                            doc.IsActive = false;
                        }
                        // SelectedPageIndex is the document's position in Documents, and
                        // DocumentIndexViewer is the same position counted from one; for example,
                        // the third document gives 2 and 3.
                        SelectedPageIndex = Documents.IndexOf(value);
                        // OCR results are loaded before the document reaches the child view
                        // models. The image viewer then opens the first medium at page 0; a
                        // document with no media leaves CurrentMedium null.
                        LoadOcrResults(currentWorkflowDocument);
                        FieldsViewModel.Document = currentWorkflowDocument;
                        PagesViewModel.Document = value;
                        ImageViewerViewModel.Document = currentWorkflowDocument;
                        currentDocument = value;
                        ImageViewerViewModel.CurrentMedium = currentWorkflowDocument.Media.FirstOrDefault();
                        ImageViewerViewModel.PageIndex = 0;
                        DocumentIndexViewer = Documents.IndexOf(value) + 1;

                        // Requires at least one document type on the document. The tree selection
                        // is the node whose Id matches the first one, or empty if that type is not
                        // in the tree.
                        this.SelectedTreeDocTypes = TreeDocTypes.Where(p => p.Id == value.Document.DocumentTypes.First().Id).ToList();
                    }
                    // When the document is a search match, DocumentSearchIndexViewer becomes its
                    // one-based position among matching documents; the second match gives 2.
                    if (currentDocument != null && this.currentDocument.IsSearchMatchVisibility)
                    {
                        this.DocumentSearchIndexViewer = this.Documents.Where(p => p.IsSearchMatchVisibility).ToList().IndexOf(currentDocument) + 1;
                    }
                    StateHasChanged?.Invoke(ViewRegions.Fields);
                    StateHasChanged?.Invoke(ViewRegions.Documents);
                    StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                    LogDebug("Document set");
                }
            }
        }
        public override TreeDocumentViewModel CurrentDocumentViewer
        {
            get
            {
                return this.currentDocument;

            }
            // Does the same job as CurrentDocument, with these differences: null throws, all
            // documents are made inactive before the new one is activated, and the backing field
            // changes only after the child view models are updated. The search index is refreshed
            // whenever search is visible, and the Fields region is refreshed even when the
            // document is unchanged.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                if (currentDocument != value)
                {
                    foreach (var doc in Documents)
                    {
                        doc.IsActive = false;
                    }
                    if (currentDocument != null)
                    {
                        this.currentDocument.IsSelected = false;
                    }
                    CheckSaveOcrResults(currentDocument, value);
                    DocReviewSettings docReviewSettings = null;
                    WorkflowDocument currentWorkflowDocument = null;
                    if (value != null)
                    {
                        value.IsSelected = true;
                        value.IsActive = true;
                        currentWorkflowDocument = value.Document;
                        docReviewSettings = (ProfilesCollection.GetProfile(ProfilesCollection.DocReviewSettingsProfiles, DocProcess.ConfigId, docProcess.ExternalActivitySettingsId) as DocReviewSettings);
                        SelectedPageIndex = Documents.IndexOf(value);
                    }
                    this.PagesViewModel.Settings = docReviewSettings;
                    this.ImageViewerViewModel.Settings = docReviewSettings;
                    this.FieldsViewModel.SelectedField = null;
                    LoadOcrResults(currentWorkflowDocument);
                    this.FieldsViewModel.Document = currentWorkflowDocument;
                    this.PagesViewModel.Document = value;
                    this.ImageViewerViewModel.Document = currentWorkflowDocument;
                    // Medium zero at page zero is shown first.
                    ImageViewerViewModel.CurrentMedium = currentWorkflowDocument.Media.FirstOrDefault();
                    ImageViewerViewModel.PageIndex = 0;
                    this.DocumentIndexViewer = this.Documents.IndexOf(value) + 1;
                    currentDocument = value;

                    if (currentDocument != null && this.DocumentSearchVisibility)
                    {
                        this.DocumentSearchIndexViewer = this.Documents.Where(p => p.IsSearchMatchVisibility).ToList().IndexOf(currentDocument) + 1;
                    }
                    this.SelectedTreeDocTypes = TreeDocTypes.Where(p => p.Id == value.Document.DocumentTypes.First().Id).ToList();

                    LogDebug("CurrentDocumentViewer set");
                }
                StateHasChanged?.Invoke(ViewRegions.Fields);
            }
        }

        /// <summary>
        /// Returns null when the current document's error is null or of another type; otherwise
        /// returns the translated message formatted with its parameters. Requires a current
        /// document.
        /// </summary>
        public string DocReviewErrDesc
        {
            get
            {
                if (this.CurrentDocument.Document.DocReviewErrDesc is not ErrorNotification docReviewErr)
                {
                    return null;
                }

                if (docReviewErr.Params != null)
                {
                    return string.Format(GetTranslation(docReviewErr.Message), docReviewErr.Params);
                }
                // Without parameters the translated text still passes through string.Format, so it
                // must not contain placeholders or unescaped braces.
                return string.Format(GetTranslation(docReviewErr.Message));
            }
        }

        public BatchCloseOptionsDialogViewModelD BatchCloseOptionsDialogVm { get; set; }
        public DocumentPropsDialogViewModelD DocumentPropsDialogVm { get; set; }

        /// <summary>
        /// Loads the new activity and populates the backing fields
        /// </summary>
        /// <returns></returns>
        internal async Task<bool> LoadBatch(int processId)
        {
            // Claims the batch through MonitorService, deserializes the process on a worker
            // thread, rebuilds Documents and opens the first document that fails validation. Most
            // failures are turned into BatchErrorMessage and IsShowBatchErrorDialog, and the
            // method returns true in those cases too.
            bool bLoadTemp;
            string fileAutoSaveTemp;
            this.ProcessId = processId;
            // Recorded before loading, so a batch that fails to open is still in the list passed
            // to GetNextProcess.
            ProcessedIds.Add(processId);
            try
            {
                //Create the activity
                LogInformation("Start LoadBatch");

                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();
                    // The session timestamp is sent with the load request. SaveBatchState replaces
                    // it after each successful save.
                    this.ActiveSessionTimestamp = DateTime.Now;
                    var process = await svc.LoadBatchExternal(ClaimsGroup, processId, this.ActiveSessionTimestamp, ActivityTypes.DocReviewExternalActivity);

                    this.LastProcessNote = process.ProcessNote;
                    var objectPath = process.ExternalProcessObjectPath;
                    this.CurrentExternalObjectPath = objectPath;
                    // Must be set before DocProcess is assigned, because the setter looks for the
                    // script assembly in this Assemblies folder.
                    this.ProjectBasePath = Path.Combine(process.Project.Path, "Assemblies");
                    // The auto-save path is a temp.bin inside a folder named after the object
                    // file; for example, '/b/42.bin' gives '/b/42/temp.bin'.
                    fileAutoSaveTemp = Path.Combine(Path.GetDirectoryName(objectPath), Path.GetFileNameWithoutExtension(objectPath), "temp.bin");
                    // bLoadTemp selects the auto-save file instead of the object file and enables
                    // the .tmp promotion and fallback paths below.
                    bLoadTemp = false;

                    await Task.Run(() =>
                    {
                        LogDebug("Loading batch");
                        try
                        {
                            var docProcess = Crypto.DeserializeDocProcess<BaseDocumentProcess>(bLoadTemp ? fileAutoSaveTemp : objectPath);
                            // Settings is assigned before DocProcess because the setter reads
                            // Settings.DocReviewFields and Settings.Name.
                            this.Settings = ObjectCopier.Clone(ProfilesCollection.GetProfile(ProfilesCollection.DocReviewSettingsProfiles, docProcess.ConfigId, docProcess.ExternalActivitySettingsId)) as DocReviewSettings;

                            this.DocProcess = docProcess;

                            // When the auto-save was loaded, each .tmp image whose final file
                            // exists replaces that file. A .tmp with no counterpart is left alone.
                            if (bLoadTemp)
                            {
                                var files = new DirectoryInfo(docProcess.ExternalActivityImagesPath).GetFiles("*.tmp");
                                foreach (var f in files)
                                {
                                    if (File.Exists(f.FullName.Replace(".tmp", "")))
                                    {
                                        File.Delete(f.FullName.Replace(".tmp", ""));
                                        File.Move(f.FullName, f.FullName.Replace(".tmp", ""));
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // If the auto-save fails to load, the object file is read instead and
                            // every leftover .tmp image is deleted. A failure reading the object
                            // file itself is rethrown to LoadBatch's handlers.
                            if (bLoadTemp)
                            {
                                docProcess = Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
                                var files = new DirectoryInfo(docProcess.ExternalActivityImagesPath).GetFiles("*.tmp");
                                foreach (var f in files)
                                {
                                    File.Delete(f.FullName);
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                        LogDebug("Batch loaded");
                    });

                    // docProcess here is the field set by the DocProcess setter. The tags come
                    // from the database record, not from the serialized file.
                    docProcess.ProcessTag1 = process.ProcessTag1;
                    docProcess.ProcessTag2 = process.ProcessTag2;
                    docProcess.ProcessTag3 = process.ProcessTag3;
                    docProcess.ProcessTag4 = process.ProcessTag4;
                    docProcess.ProcessTag5 = process.ProcessTag5;
                    docProcess.ProcessTagDescription = process.ProcessTagDescription;

                    // The handler is detached while Documents is rebuilt, so the bulk clear and
                    // re-add do not trigger it for each item; it is attached again afterwards.
                    Documents.CollectionChanged -= Documents_CollectionChanged;
                    this.Documents.Clear();
                    foreach (var doc in DocProcess.CurrentExportDocuments)
                    {
                        this.Documents.Add(new TreeDocumentViewModelD(doc, this, this.DocProcess, Settings));
                    }
                    Documents.CollectionChanged += Documents_CollectionChanged;

                    // Opens the first document not yet valid for the external process and moves to
                    // its next field. If every document is valid, the first one is opened; an
                    // empty batch makes First throw into the general handler below.
                    var validationDoc = this.Documents.FirstOrDefault(p => !p.Document.IsExternalProcessValid);

                    if (validationDoc == null)
                    {
                        CurrentDocumentViewer = Documents.First();
                    }
                    else
                    {
                        CurrentDocumentViewer = validationDoc;
                        await FieldsViewModel.MoveToNextField();
                    }
                }

                LogDebug("End LoadBatch");
            }
            catch (StateOutOfSynchException ex1)
            {
                // State conflicts only show the error dialog. Unlike the general case, they do not
                // log an error end for the process.
                LogError(ex1, "Error batch out of synch");
                IsShowBatchErrorDialog = true;
                if (Localize != null)
                {
                    BatchErrorMessage = Localize[nameof(ZoneSelectionStrings.Message_Error_BatchChangedExternally)];
                }
            }
            catch (StateLockedException ex1)
            {
                LogError(ex1, "Error Batch locked");
                IsShowBatchErrorDialog = true;
                if (Localize != null)
                {
                    BatchErrorMessage = Localize[nameof(ZoneSelectionStrings.Message_Error_BatchOpenAlready)];
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error LoadBatch");
                if (Localize != null)
                {
                    // The batch-not-found text is chosen by searching the exception message for
                    // 'cannot be found', and it is formatted with processId.
                    if (ex.Message.Contains("cannot be found"))
                    {
                        BatchErrorMessage = string.Format(Localize[nameof(ZoneSelectionStrings.Message_Error_BatchNotFound)], processId);
                    }
                    else
                    {
                        BatchErrorMessage = Localize[nameof(ZoneSelectionStrings.Message_Error_BatchOpening)];
                    }
                }

                // Resetting ValidationState
                await Task.Delay(5000);

                // After a five-second pause the process is logged as ended with an error. If that
                // call fails, the exception leaves LoadBatch, so the caller sees a throw instead
                // of true.
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();
                    var res = await svc.LogEndValidationErrorProcess(processId, "Connection lost (Error)", ex.Message);
                    if (!res.Succeeded)
                    {
                        throw new Exception("LogEndProcessStep error: " + string.Join("; ", res.Errors.Select(p => p.Description)));
                    }
                }

                IsShowBatchErrorDialog = true;
            }

            // Both view regions are refreshed on every path, including after handled errors.
            StateHasChanged?.Invoke(ViewRegions.All);
            StateHasChanged?.Invoke(ViewRegions.Image);


            return true;
        }

        /// <summary>
        /// Review settings for the loaded batch. They are also used by ValidateDoc, the tree
        /// builder and each TreeDocumentViewModelD.
        /// </summary>
        public DocReviewSettings Settings { get; set; }

        /// <summary>
        /// Gives each extraction result that has no alternatives one new alternative marked as
        /// modified, across all validation export documents. It runs before saving, closing or
        /// suspending, so results of those documents are not stored without alternatives.
        /// </summary>
        private void GenerateMissingAlternatives()
        {
            LogDebug("Get GenerateMissingAlternatives");
            foreach (var doc in this.DocProcess.CurrentExportDocumentsValidation)
            {
                foreach (var result in doc.ExtractionResults.Results)
                {
                    if (!result.Alternatives.Any())
                    {
                        result.Alternatives.Add(new Alternative() { IsValidationModified = true });
                    }
                }
            }
        }

        internal override async Task<bool> MoveToNextDocument()
        {
            // When the current document fails validation, the method returns true without moving.
            // When it passes, the validated script event runs, and a script exception returns
            // false without moving.
            if (Settings.ValidateDoc(this.CurrentDocument.Document))
            {
                try
                {
                    ScriptEventHelper.ProcessDocumentValidated(
                        CurrentDocument.Document, Settings.Name);
                }
                catch (Exception)
                {
                    return false;
                }

                try
                {
                    // Searches forward from the document after the current one for the first that
                    // fails validation, then wraps from the start up to and including the current
                    // one. Example: with five documents, the current one at 2 and documents 1 and
                    // 4 invalid, document 4 is chosen; with only document 1 invalid, the wrap
                    // picks 1. With no current document the search starts at 0.
                    var startIndex = -1;
                    var activeDoc = this.CurrentDocument;
                    if (activeDoc != null)
                    {
                        startIndex = this.Documents.IndexOf(activeDoc);
                    }
                    bool allValidated = true;
                    for (int i = startIndex + 1; i < this.Documents.Count(); i++)
                    {
                        if (!Settings.ValidateDoc(this.Documents[i].Document))
                        {
                            allValidated = false;
                            CurrentDocument = this.Documents[i];
                            break;
                        }
                    }
                    if (allValidated)
                    {
                        for (int i = 0; i <= startIndex; i++)
                        {
                            if (!Settings.ValidateDoc(this.Documents[i].Document))
                            {
                                allValidated = false;
                                // When the wrap lands on the current document, the setter does
                                // nothing, so the page index is reset here to show its first page.
                                if (CurrentDocument == this.Documents[i])
                                {
                                    ImageViewerViewModel.PageIndex = 0;
                                    // The program will stay at the index, refresh the image
                                }
                                CurrentDocument = this.Documents[i];
                                break;
                            }
                        }
                    }
                    // When nothing is left to validate and each document has at least one medium,
                    // the batch is closed. Depending on CloseBatchDialogLogic, this happens
                    // directly or after a confirmation popup, whose last argument is whether the
                    // setting is WithPopupAccept.
                    if (allValidated)
                    {
                        if (!Documents.Any(p => !p.Document.Media.Any()))
                        {
                            if (Settings.CloseBatchDialogLogic == CloseBatchDialogLogic.Automatic)
                            {
                                await BatchClose(false, null);
                            }
                            else
                            {
                                this.ModalService.ShowPopupConfirm(
                                    GetTranslation("Message_CloseBatch_Title"),
                                    GetTranslation("Message_CloseBatch_Confirm"),
                                    async () => await BatchClose(false, null), Settings.CloseBatchDialogLogic == CloseBatchDialogLogic.WithPopupAccept);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error moving to the next document");
                    this.SendError("Message_Error_MoveToDocument", new[] { "Move_Next" });
                }

                LogDebug("End MoveToNextDocument");
            }
            return true;
        }

        public async Task<bool> EnterKeyPressed()
        {
            if (this.PagesViewModel != null && this.DocProcess != null)
            {
                // Marks the document shown in the image viewer as confirmed and moves to the next
                // field. The method returns true whether or not a process is loaded.
                this.ImageViewerViewModel.Document.IsDocReviewConfirmed = true;
                await FieldsViewModel?.MoveToNextField();
                StateHasChanged(ViewRegions.All);
            }
            return true;
        }

        internal void ShowBatchCloseOptionsDialog()
        {
            LogDebug("Start ShowDialogs");
            try

            {
                // Closing is allowed only when every document is valid. An empty document sends an
                // error, but the dialog still opens. The dialog view model is created once with
                // the last process note; later calls only update its CanClose.
                if (this.DocProcess != null)
                {
                    bool canClose = Documents.All(p => p.Document.IsExternalProcessValid);
                    if (Documents.Any(p => !p.Document.Media.Any()))
                    {
                        SendError("Message_Error_EmptyDocuments");
                    }
                    if (BatchCloseOptionsDialogVm == null)
                    {
                        BatchCloseOptionsDialogVm = new BatchCloseOptionsDialogViewModelD(
                            canClose, this.LastProcessNote);
                    }
                    else
                    {
                        BatchCloseOptionsDialogVm.CanClose = canClose;
                    }
                    BatchCloseOptionsDialogVm.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error showing BatchcloseOptionsDialog");
                SendError(ex.Message);
            }
            LogDebug("End ShowDialogs");
        }

        internal async Task<bool> HandleBatchCloseOptions()
        {
            // Dispatches the chosen option with the note typed in the dialog; any other option
            // value does nothing. The dialog view model is dropped afterwards, so the next
            // ShowBatchCloseOptionsDialog creates a fresh one.
            switch (BatchCloseOptionsDialogVm.Option)
            {
                case BatchCloseOptions.SuspendWithChanges:
                    await BatchSuspend(true, BatchCloseOptionsDialogVm.Note);
                    break;
                case BatchCloseOptions.SuspendWithoutChanges:
                    await BatchSuspend(false, BatchCloseOptionsDialogVm.Note);
                    break;
                case BatchCloseOptions.Close:
                    await BatchClose(false, BatchCloseOptionsDialogVm.Note);
                    break;
                case BatchCloseOptions.Reject:
                    await BatchReject(BatchCloseOptionsDialogVm.Note);
                    break;
            }
            BatchCloseOptionsDialogVm = null;
            return true;
        }

        internal async Task<bool> BatchClose(bool ignoreScriptError, string note)
        {
            try
            {
                // A document without media stops the close with a popup offering to suspend with
                // changes and returns false. Invalid documents show a similar popup but return
                // true. ignoreScriptError is only logged.
                if (this.DocProcess != null)
                {
                    LogInformation($"Start BatchClose {ignoreScriptError} {note}");
                    if (Documents.Any(p => p is TreeDocumentViewModelD docD && !docD.Document.Media.Any()))
                    {
                        ModalService.ShowPopupConfirm(Localize[nameof(StringsBrateria.Confirm_BatchCloseFailed_Title)],
                                                      Localize[nameof(StringsBrateria.Confirm_BatchCloseFailed_Empty)],
                                                      async () => await BatchSuspend(true, null), true);
                        return false;
                    }
                    if (Documents.Any(p => !p.Document.IsExternalProcessValid))
                    {
                        ModalService.ShowPopupConfirm(Localize[nameof(StringsBrateria.Confirm_BatchCloseFailed_Title)],
                                                      Localize[nameof(StringsBrateria.Confirm_BatchCloseFailed_Invalid)],
                                                      async () => await BatchSuspend(true, null), true);

                    }
                    else
                    {
                        GenerateMissingAlternatives();

                        var resultScript = ScriptEventHelper.ProcessBatchClosed(
                            this.DocProcess, Settings.Name,
                            ActivityStates.SuccessfullyCompleted);

                        // Saving happens only when the batch-closed script returns true; otherwise
                        // the batch stays open and nothing is saved.
                        if (resultScript)
                        {
                            await SaveBatchState(CurrentExternalObjectPath, ActivityStates.SuccessfullyCompleted, note, true, true);
                        }
                    }
                    LogDebug("End BatchClose");
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error in BatchClose");
                SendError("Message_Error_BatchClosing");
            }

            return true;
        }

        internal async Task<bool> BatchReject(string note)
        {
            try
            {
                if (this.DocProcess != null)
                {
                    LogInformation("Start BatchReject " + note);

                    // The rejected state is recorded without saving document changes. If the
                    // batch-closed script fails, the user is asked for confirmation before the
                    // state is still recorded.
                    var resultScript = ScriptEventHelper.ProcessBatchClosed(this.DocProcess, Settings.Name, ActivityStates.Rejected);
                    if (!resultScript)
                    {
                        ModalService.ShowPopupConfirm("Script error", resultScript.ToString() + "Continue rejecting batch?",
                            async () => await SaveBatchState(CurrentExternalObjectPath, ActivityStates.Rejected, note, false, true), true);
                    }
                    else
                    {
                        await SaveBatchState(CurrentExternalObjectPath, ActivityStates.Rejected, note, false, true);
                    }
                    LogDebug("End BatchReject");
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error on BatchRejecting");
                SendError("Message_Error_BatchRejecting");
            }
            StateHasChanged(ViewRegions.All);
            return true;
        }

        internal async Task<bool> BatchDelete(string note, bool moveToErrorFolder, bool moveToProcessedFolder, bool ignoreScriptError)
        {
            try
            {
                if (this.DocProcess != null)
                {
                    LogInformation($"Start BatchDelete {note} {moveToErrorFolder} {moveToProcessedFolder} {ignoreScriptError}");

                    LogDebug("End BatchDelete");
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error on BatchDeleting");
                SendError("ZoneSelectionStrings.Message_Error_BatchDeleting");
            }
            return true;
        }

        internal async Task<bool> BatchSuspend(bool saveChanges, string note)
        {
            try
            {
                if (this.DocProcess != null)
                {
                    LogInformation($"Start BatchSuspend {saveChanges} {note}");

                    // Missing alternatives are filled even when saveChanges is false. saveChanges
                    // only decides whether SaveBatchState rewrites the process file.
                    GenerateMissingAlternatives();

                    await SaveBatchState(CurrentExternalObjectPath, ActivityStates.Suspended, note, saveChanges, true);
                    LogDebug("End BatchSuspend");
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Error on Batchsuspending");
                SendError("Message_Error_BatchSuspending");
            }
            return true;
        }

        internal async Task<bool> SaveBatchState(string objectPath, ActivityStates state, string lastProcessNote,
                                                 bool saveDocProcess, bool removeAutoSave, bool useTask = true)
        {
            // Ends the current process step in the given state and then leaves the batch. Returns
            // true only when the save, the file rotation and the step log all succeed. On any
            // failure an error is sent and false is returned, with the batch still loaded.
            LogInformation($"Start SaveBatchState {objectPath} {state} {lastProcessNote} {saveDocProcess} {removeAutoSave} {useTask}");
            try
            {
                // Deletes temp.json under objectPath. Any error here is ignored, so it never
                // blocks the state change.
                if (removeAutoSave)
                {
                    var fileAutoSaveTemp = Path.Combine(objectPath, "temp.json");
                    if (File.Exists(fileAutoSaveTemp))
                    {
                        File.Delete(fileAutoSaveTemp);
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();

                    // Captured before saving; it becomes the session timestamp only after the step
                    // is logged.
                    DateTime newDateTime = DateTime.Now;

                    if (saveDocProcess)
                    {
                        // For each document whose first medium is still a .tmp file, the file is
                        // renamed to its final name. The medium's FileName is updated before
                        // serializing, so the saved process points at the final file.
                        foreach (var wfDoc in DocProcess.CurrentExportDocumentsAll)
                        {
                            if (wfDoc.Media.Any() && wfDoc.Media[0].FileName.EndsWith(".tmp"))
                            {
                                var strFileName = wfDoc.Media[0].FileName.Replace(".tmp", "");
                                File.Move(wfDoc.Media[0].FileName, strFileName);
                                wfDoc.Media[0].FileName = strFileName;
                            }
                        }

                        // The user's display name is added only once, however often the batch is
                        // saved.
                        if (!DocProcess.ValidationUsers.Contains(ClaimsGroup.UserDisplayName))
                        {
                            DocProcess.ValidationUsers.Add(ClaimsGroup.UserDisplayName);
                        }

                        // BatchSaveAsync returns false when another operation holds
                        // IsOperationRunning, and that is treated as a failed save.
                        if (!await BatchSaveAsync(useTask).ConfigureAwait(false))
                        {
                            throw new Exception("Batch save did not complete");
                        }
                    }

                    // Rotates the files: an old .bck is removed, the current object file becomes
                    // .bck, and the freshly written .temp takes its name. Example: x.bin.temp
                    // becomes x.bin, and the previous x.bin becomes x.bin.bck.
                    if (saveDocProcess)
                    {
                        if (File.Exists(objectPath + ".bck") && File.Exists(objectPath))
                        {
                            File.Delete(objectPath + ".bck");
                        }
                        File.Move(objectPath, objectPath + ".bck");
                        File.Move(objectPath + ".temp", objectPath);
                    }

                    // Logs the step end with the process and note. A failed result is raised, so
                    // the catch blocks below report it.
                    var res = await svc.LogEndProcessStep(DocProcess, state, lastProcessNote);

                    if (!res.Succeeded)
                    {
                        throw new Exception("LogEndProcessStep error: " + string.Join("; ", res.Errors.Select(p => p.Description)));
                    }

                    this.ActiveSessionTimestamp = newDateTime;
                    LogDebug("End SaveBatchState");

                    bool doDispose = true;
                    // When auto-load is on and disposal has not started, the next batch matching
                    // NextBatchFilter is loaded in place; an ID of zero or less means none is
                    // available. Without one, DocProcess is cleared and the user is navigated back
                    // to the batch list.
                    if (this.IsAutoLoadNextBatch && ScopeFactory != null && !isDisposing)
                    {
                        using (var ssc = ScopeFactory.CreateScope())
                        {
                            var svcCol = ssc.ServiceProvider.GetService<MonitorService>();
                            var newProcessId = await svcCol.GetNextProcess(ClaimsGroup, ActivityTypes.DocReview, NextBatchFilter, ProcessedIds);
                            if (newProcessId > 0)
                            {
                                await LoadBatch(newProcessId);
                                doDispose = false;
                                StateHasChanged(ViewRegions.All);
                            }
                        }
                    }
                    if (doDispose)
                    {
                        this.DocProcess = null;
                        NavigateToBatchCollection();
                    }

                    return true;
                }

            }
            catch (StateOutOfSynchException ex1)
            {
                // Out-of-sync and locked states get their own messages. All other failures,
                // including a failed save or step log, report a generic saving error.
                LogError(ex1, "Error batch out of synch");
                SendError("Message_Error_BatchChangedExternally");
            }
            catch (StateLockedException ex2)
            {
                LogError(ex2, "Error batch was already opened by another user or service");
                SendError("Message_Error_BatchOpenAlready");
            }
            catch (Exception ex)
            {
                LogError(ex, "Error SaveBatch");
                SendError("Message_Error_BatchSaving");
            }

            return false;
        }

        internal async void GenerateHighQualityImage()
        {
            // Renders a high-quality image of the current page of a PDF medium and swaps it into
            // the viewer. The method is async void, so callers cannot await it, and exceptions in
            // its body are caught here.
            int iCurrentPage = 0;
            string fileName = null;
            string fileNameHQ = null;
            try
            {
                if (this.CurrentDocument == null)
                {
                    return;
                }
                if (ImageViewerViewModel?.CurrentMedium == null)
                {
                    return;
                }
                fileName = ImageViewerViewModel.CurrentMedium.FileName;
                iCurrentPage = this.ImageViewerViewModel.PageIndex;

                string fileNameBase = ImageViewerViewModel.CurrentMedium.ValidationPages[iCurrentPage].FileName;
                // The HQ file sits next to the page image, with _HQ.jpg appended to its base name;
                // for example, '/p/page3.jpg' gives '/p/page3_HQ.jpg'.
                fileNameHQ = Path.Combine(Path.GetDirectoryName(fileNameBase), Path.GetFileNameWithoutExtension(fileNameBase) + "_HQ.jpg");

                LogInformation("Start GenerateHighQualityImage " + fileName + " " + fileNameHQ);
                // Only PDF media are rendered. A non-PDF medium produces an error message, and a
                // PDF whose page image already ends in '_hq.jpg' is skipped without a message.
                if (Path.GetExtension(fileName).ToLower().Equals(".pdf") && !fileNameBase.EndsWith("_hq.jpg"))
                {
                    this.SpinnerService.Show(GetTranslation("Message_Spinner_GenerateHQImage"), 500);
                    try
                    {
                        await Task.Run(() =>
                        {
                            var zs = new ZoneSelector(progress: null);
                            // Rendering runs on a worker thread and replaces the page's FileName
                            // with the path the renderer returns.
                            ImageViewerViewModel.CurrentMedium.ValidationPages[iCurrentPage].FileName
                                = zs.GenerateHighQualityImage(fileName, fileNameHQ, iCurrentPage);
                        });

                        // Setting PageIndex to -1 and back forces the viewer to reload the page
                        // even though the index is unchanged.
                        var iTemp = ImageViewerViewModel.PageIndex;
                        ImageViewerViewModel.PageIndex = -1;
                        ImageViewerViewModel.PageIndex = iTemp;

                        StateHasChanged(ViewRegions.Image);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Log.Error(ex, "Eror reading HQ image '{fileNameHQ}'", fileNameHQ);
                        SendError("Message_Error_HQImageRead");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error creating the HQ image '{fileNameHQ}'", fileNameHQ);
                        SendError("Message_Error_HQImageCreate");
                    }
                }
                else if (!Path.GetExtension(fileName).ToLower().Equals(".pdf"))
                {
                    this.SendError("Message_Error_HQImageOriginalDocumentNotPDF");
                }
                LogDebug("End GenerateHighQualityImage");
            }
            catch (Exception ex)
            {
                LogError(ex, "Error processing HQ image");
                SendError("Message_Error_HQImageCreate");
            }
            finally
            {
                // The spinner is hidden on every path, including the early returns where it was
                // never shown.
                SpinnerService?.Hide();
            }
        }

        protected internal override void SearchDocument()
        {
            // Marks each document whose caption 1, 2 or 3 contains the search text
            // (case-insensitive) and moves to the next match. CanDocSearch is cleared on entry and
            // must be set again before the next search runs. An empty list or blank text only
            // hides the search results.
            if (!this.CanDocSearch)
            {
                return;
            }
            this.CanDocSearch = false;
            if (!this.Documents.Any() || string.IsNullOrWhiteSpace(this.DocumentSearchText))
            {
                this.DocumentSearchVisibility = false;

                return;
            }
            try
            {
                // Without a current document, the search starts from the first one.
                if (this.CurrentDocument == null)
                {
                    this.CurrentDocument = this.Documents[0];
                }

                var index = this.Documents.IndexOf(this.CurrentDocument);
                TreeDocumentViewModelD docWithMatch = null;
                var text = this.DocumentSearchText.ToLower();
                foreach (TreeDocumentViewModelD document in this.Documents.Where(p => p is TreeDocumentViewModelD))
                {
                    if (document.DocumentCaption1?.ToLower().Contains(text) == true
                        || document.DocumentCaption2?.ToLower().Contains(text) == true
                        || document.DocumentCaption3?.ToLower().Contains(text) == true)
                    {
                        document.IsSearchMatchVisibility = true;
                    }
                    else
                    {
                        document.IsSearchMatchVisibility = false;
                    }
                }

                // Captions take priority over position. Captions 1, 2 and 3 are tried in turn on
                // the documents after the current one, and only then on the documents from the
                // start up to and including the current one. Example: with the current index 1,
                // document 3 matching on caption 1 and document 2 on caption 2, document 3 is
                // chosen. The first hit returns, and the finally block still runs.
                for (int i = index + 1; i < this.Documents.Count; i++)
                {
                    if (this.Documents[i].DocumentCaption1?.ToLower().Contains(this.DocumentSearchText.ToLower()) == true)
                    {
                        this.CurrentDocument = this.Documents[i];
                        return;
                    }
                }

                if (docWithMatch == null)
                {
                    for (int i = index + 1; i < this.Documents.Count; i++)
                    {
                        if (this.Documents[i].DocumentCaption2?.ToLower().Contains(this.DocumentSearchText.ToLower()) == true)
                        {
                            this.CurrentDocument = this.Documents[i];
                            return;
                        }
                    }
                }

                if (docWithMatch == null)
                {
                    for (int i = index + 1; i < this.Documents.Count; i++)
                    {
                        if (this.Documents[i].DocumentCaption3?.ToLower().Contains(this.DocumentSearchText.ToLower()) == true)
                        {
                            this.CurrentDocument = this.Documents[i];
                            return;
                        }
                    }
                }

                if (docWithMatch == null)
                {
                    for (int i = 0; i <= index; i++)
                    {
                        if (this.Documents[i].DocumentCaption1?.ToLower().Contains(this.DocumentSearchText.ToLower()) == true)
                        {
                            this.CurrentDocument = this.Documents[i];
                            return;
                        }
                    }
                }

                if (docWithMatch == null)
                {
                    for (int i = 0; i <= index; i++)
                    {
                        if (this.Documents[i].DocumentCaption2?.ToLower().Contains(this.DocumentSearchText.ToLower()) == true)
                        {
                            this.CurrentDocument = this.Documents[i];
                            return;
                        }
                    }
                }

                if (docWithMatch == null)
                {
                    for (int i = 0; i <= index; i++)
                    {
                        if (this.Documents[i].DocumentCaption3?.ToLower().Contains(this.DocumentSearchText.ToLower()) == true)
                        {
                            this.CurrentDocument = this.Documents[i];
                            return;
                        }
                    }
                }
                LogDebug("End SearchDocument");
            }
            finally
            {
                // Runs on every path past the text check. It shows the search results, clamps the
                // one-based match position to the number of matches and refreshes the document
                // list.
                this.DocumentSearchVisibility = true;
                this.DocumentSearchIndexViewer = Math.Min(this.DocumentSearchCount, this.DocumentSearchIndexViewer);
                StateHasChanged(ViewRegions.Documents);
            }
        }


        /// <summary>
        /// To be called when the user saves manually (via menu or hotkey).
        /// </summary>
        /// <returns>Outcome</returns>
        public async Task<bool> BatchSave()
        {
            // BatchSaveAsync already logs and reports its errors before rethrowing. The exception
            // is therefore swallowed here, and the manual save always returns true.
            try
            {
                await BatchSaveAsync(true);
            }
            catch (Exception)
            {
            }
            return true;
        }

        internal async Task<bool> BatchSaveAsync(bool useTask)
        {
            // Writes the process to the object path with '.temp' appended; SaveBatchState later
            // moves that file over the real one. Returns false without saving when another
            // operation is running, and true when the save finishes or when no process is loaded.
            bool ownsOperation = false;
            try
            {
                if (this.DocProcess != null)
                {
                    // IsOperationRunning stops overlapping saves and is polled by Dispose.
                    // ownsOperation makes sure only the call that set the flag clears it in
                    // finally, so a refused call does not clear a running save's flag.
                    if (IsOperationRunning)
                    {
                        return false;
                    }
                    IsOperationRunning = true;
                    ownsOperation = true;

                    LogInformation("Start BatchSaveAsync");
                    GenerateMissingAlternatives();
                    var removedPagesCount = 0;
                    // Documents is captured as a list before the work may move to a worker thread.
                    var docs = Documents.ToList();

                    if (useTask)
                    {
                        await Task.Run(() => removedPagesCount = BatchSaveTask(CurrentExternalObjectPath + ".temp", removedPagesCount, docs));
                    }
                    else
                    {
                        removedPagesCount = BatchSaveTask(CurrentExternalObjectPath + ".temp", removedPagesCount, docs);
                    }

                    // The result message includes the removed-page count only when that count is
                    // non-zero.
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
                // The user is told before the rethrow, so callers such as BatchSave can drop the
                // exception without hiding the failure.
                throw new Exception(string.Format(GetTranslation("Message_Error_SavingBatch"), ex.Message));//to be recaught by SaveBatchState 
            }
            finally
            {
                if (ownsOperation)
                {
                    IsOperationRunning = false;
                }
            }

            return true;
        }

        private int BatchSaveTask(string externalObjectPath, int removedPagesCount, List<TreeDocumentViewModel> docs)
        {
            // Promotes finished .tmp files in the working folder, marks the external activity as
            // passed and serializes the process to externalObjectPath. Afterwards, if the
            // displayed medium has no OCR results in memory, they are read back from its export
            // file.
            LogInformation($"Start BatchSaveTask {externalObjectPath} {removedPagesCount} {docs.Count}");

            var tempFiles = new DirectoryInfo(docProcess.ValidationWorkingFolder).GetFiles("*.tmp");
            foreach (var f in tempFiles)
            {
                // A .tmp replaces its final file only when that file exists; a .tmp with no final
                // file stays where it is.
                if (File.Exists(f.FullName.Replace(".tmp", "")))
                {
                    File.Delete(f.FullName.Replace(".tmp", ""));
                    File.Move(f.FullName, f.FullName.Replace(".tmp", ""));
                }
            }

            this.DocProcess.IsExternalActivityPassed = true;

            Crypto.SerializeDocProcess(externalObjectPath, this.DocProcess);

            if (ImageViewerViewModel.CurrentMedium != null &&
                (ImageViewerViewModel.CurrentMedium.OcrResults == null ||
                !ImageViewerViewModel.CurrentMedium.OcrResults.Any()))
            {
                if (!string.IsNullOrWhiteSpace(ImageViewerViewModel.CurrentMedium.OcrResultsExportFile))
                {
                    var OcrResultsExportFileStr = ImageViewerViewModel.CurrentMedium.OcrResultsExportFile; 

                    // A leftover .tmp next to the OCR export file aborts the save with an
                    // exception, which reaches BatchSaveAsync's handler.
                    if (File.Exists(OcrResultsExportFileStr + ".tmp"))
                    {
                        throw new Exception("Temp ocr file should no longer exist!");
                    }
                    ImageViewerViewModel.CurrentMedium.OcrResults = Crypto.DeserializeOcrResults(OcrResultsExportFileStr);
                }
            }

            LogDebug("End BatchSaveTask");
            return removedPagesCount;
        }

        protected internal override void SetCurrentPageIndex(int index)
        {
            ImageViewerViewModel.PageIndex = index;
        }

        protected internal override void InsertSplitDocument(WorkflowDocument document, WorkflowDocument splitDoc)
        {
            // Places splitDoc right after document in Attachments, then rebuilds every tree view
            // model from CurrentExportDocuments. If document is not in Attachments, IndexOf gives
            // -1 and splitDoc is inserted at the start.
            this.DocProcess.Attachments.Insert(this.DocProcess.Attachments.IndexOf(document) + 1, splitDoc);
            this.Documents.Clear();
            foreach (var doc in DocProcess.CurrentExportDocuments)
            {
                this.Documents.Add(new TreeDocumentViewModelD(doc, this, this.DocProcess, Settings));
            }
            StateHasChanged(ViewRegions.Documents);
        }

        public override string GetTranslation(string text)
        {
            // Looks the key up in Localize, which must be set.
            return Localize[text];
        }

        #region IDisposable
        /// <summary>
        /// isDisposed makes repeated Dispose calls return at once. isDisposing is set when teardown
        /// starts and stops SaveBatchState from auto-loading another batch.
        /// </summary>
        bool isDisposed;
        bool isDisposing;

        /// <summary>
        /// Main Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method that encasulates composite disposal logic
        /// </summary>
        protected virtual async void Dispose(bool disposing)
        {
            Log.Information("Disposing DocReviewBatch {disposing}", disposing);

            if (isDisposed)
            {
                return;
            }

            // Because this method is async void, Dispose returns to its caller at the first await,
            // and the rest of the teardown runs later.
            if (disposing)
            {
                isDisposing = true;
                try
                {
                    this.DocumentSearchText = "";

                    if (this.DocProcess != null)
                    {
                        // Polls once a second until a running save finishes, then suspends without
                        // saving changes, with the note 'Connection lost'.
                        while (IsOperationRunning)
                        {
                            await Task.Delay(1000);
                        }
                        await BatchSuspend(false, "Connection lost");
                    }
                    this.PagesViewModel?.Dispose();
                    this.ImageViewerViewModel?.Dispose();
                }
                catch (Exception)
                {
                    // If teardown throws, the child view models are still disposed and a suspend
                    // is attempted once more.
                    this.PagesViewModel?.Dispose();
                    this.ImageViewerViewModel?.Dispose();
                    await BatchSuspend(false, "Connection lost");
                }

                // The callbacks are released first. Setting DocProcess to null afterwards only
                // detaches validation events and clears the fields view model's process.
                this.StateHasChanged = null;
                this.NavigateToBatchCollection = null;
                this.SendMessageAction = null;
                this.SendErrorAction = null;

                this.DocProcess = null;
                if (this.Documents != null)
                {
                    this.Documents?.Clear();
                }
                this.DisposeDocuments();
                // The backing field is cleared directly, so neither current-document setter runs
                // its reload logic during teardown.
                this.currentDocument = null;
                this.BatchCloseOptionsDialogVm = null;
                ScriptEventHelper?.Dispose();
                ScriptEventHelper = null;
                this.ModalService = null;
                this.SpinnerService = null;
                this.SqlDbContextFactory = null;
                Localize = null;
            }

            isDisposed = true;
        }
        #endregion IDisposable

    }
}
