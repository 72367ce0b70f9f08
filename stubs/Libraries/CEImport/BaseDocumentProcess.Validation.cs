// Stand-in for the maker's CEImport library (not served here): the members of BaseDocumentProcess the batch screens
// use (documents, folders, extraction results, validation state, reclassification), written from their callers in src/.
using CECommon.Interfaces;
using CECommon.Structures;
using CEActValidation.Settings;
using CEActExtraction.Settings;
using Newtonsoft.Json;

namespace CEImport
{
    public partial class BaseDocumentProcess : IDocumentProcess
    {
        /// <summary>
        /// Guid of the project whose file holds the batch's settings.
        /// </summary>
        public Guid ConfigId { get; set; }

        /// <summary>
        /// Id of the settings profile of the activity the batch waits in (e.g. its validation profile).
        /// </summary>
        public Guid ExternalActivitySettingsId { get; set; }

        public Guid CurrentActivityId { get; set; }

        /// <summary>
        /// The documents of the batch, in order.
        /// </summary>
        public List<WorkflowDocument> Attachments { get; set; } = new();

        [JsonIgnore]
        public List<WorkflowDocument> CurrentExportDocuments => Attachments;

        [JsonIgnore]
        public List<WorkflowDocument> CurrentExportDocumentsAll => Attachments;

        [JsonIgnore]
        public IEnumerable<WorkflowDocument> CurrentExportDocumentsValidation => Attachments.Where(p => p.DocumentState.State != DocumentState.DocumentStates.Removed);

        [JsonIgnore]
        public IEnumerable<WorkflowDocument> AllDocumentsAllLevels => CurrentExportDocumentsValidation;

        [JsonIgnore]
        public IEnumerable<WorkflowDocument> AllDocumentsAllLevelsExcluded => Attachments.Where(p => p.DocumentState.State == DocumentState.DocumentStates.Removed);

        /// <summary>
        /// The document whose fields captions and headers read; null for the batch's own.
        /// </summary>
        [JsonIgnore]
        public WorkflowDocument SelectedDocument { get; set; }

        /// <summary>
        /// The batch-level fields.
        /// </summary>
        public ExtractionResults ExtractionResults { get; set; } = new();

        public List<WorkflowDocumentType> CurrentAssignedDocumentTypes { get; set; } = new();

        public Dictionary<string, Translation> Translations { get; set; } = new();

        [JsonIgnore]
        public List<CEActRouting.Settings.Project> StoredProjects => CEActRouting.Settings.ProjectsCollection.Projects.Where(p => p.Id == ConfigId).ToList();

        /// <summary>
        /// Folder the batch was written in by the services; page file names start with it.
        /// </summary>
        public string SessionWorkingFolder { get; set; }

        /// <summary>
        /// Folder of the batch's working files; edits wait there as "*.tmp" until the batch is saved.
        /// </summary>
        public string ValidationWorkingFolder { get; set; }

        /// <summary>
        /// The imported object (mail, file) the batch was made from.
        /// </summary>
        public string CurrentMainObjectPath { get; set; }

        public List<string> ValidationUsers { get; set; } = new();

        public bool IsExternalActivityPassed { get; set; }

        public bool ValidationTrainingPrevention { get; set; }

        public bool PartialValidationPrevention { get; set; }

        public bool PartialValidationSuspended { get; set; }

        public Guid PartialValidationActivityId { get; set; }

        /// <summary>
        /// The stand-in's results raise no events, so there is nothing to wire to the scripts.
        /// </summary>
        public void InitializeValidationEvents()
        {
        }

        public void DeInitializeValidationEvents()
        {
        }

        /// <summary>
        /// Gives the document the assigned type of that name and a result for every document field of the settings
        /// (empty, required as the field is) that it lacks; without keepValues the existing values are emptied.
        /// </summary>
        public void ReclassifyDoc(WorkflowDocument doc, string docTypeName, bool keepValues, ValidationSettings settings)
        {
            var type = CurrentAssignedDocumentTypes.First(p => p.Name.Equals(docTypeName));
            doc.DocumentTypes.Clear();
            doc.DocumentTypes.Add(type);
            foreach (var field in settings.DocumentValFields.Where(f => !doc.ExtractionResults.Results.Any(r => r.ExtractionField.Name.Equals(f.Name, StringComparison.InvariantCultureIgnoreCase))))
            {
                var result = new ExtractionResult { ExtractionField = new ExtractionField { Name = field.Name }, IsValidationFieldRequired = field.IsRequired };
                result.Value = "";
                doc.ExtractionResults.Results.Add(result);
            }
            if (!keepValues)
            {
                doc.ExtractionResults.Results.ForEach(p => p.Value = "");
            }
        }
    }
}
