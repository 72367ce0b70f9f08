// Stand-in for the maker's CEImport library (not served here): BaseDocumentProcess, the batch being imported, written from its callers in src/.
using CECommon;
using CECommon.Structures;

namespace CEImport
{
    /// <summary>
    /// A batch with its documents, settings ids, tags and working folders.
    /// GenerateWorkingFolder(folder, token, index) lays out the batch under {folder}/{token}:
    /// the attachments in "{index}", the import descriptions (n.json, batch.json) in "Import".
    /// </summary>
    public partial class BaseDocumentProcess
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public int IndexInMessageCollection { get; set; }

        public ImportInfo Info { get; set; }

        public Guid AccountSettingsId { get; set; }

        public Guid WorkflowId { get; set; }

        public InitProcessActions? InitProcessAction { get; set; }

        public int Priority { get; set; }

        public DateTime? StartDownloadTime { get; set; }

        public DateTime? StartProcessTime { get; set; }

        public string ProcessTag1 { get; set; }

        public string ProcessTag2 { get; set; }

        public string ProcessTag3 { get; set; }

        public string ProcessTag4 { get; set; }

        public string ProcessTag5 { get; set; }

        public string ProcessTagDescription { get; set; }

        /// <summary>
        /// The database row of the process; ProcessId is its key.
        /// </summary>
        public Process EntityProcess { get; set; }

        public int ProcessId => EntityProcess?.Id ?? 0;

        public int ImportedObjectId { get; set; }

        public List<ImportField> ImportBatchFields { get; set; } = new();

        /// <summary>
        /// The file names the batch expects, in upload order.
        /// </summary>
        public List<string> ExpectedDocumentCollection { get; set; } = new();

        /// <summary>
        /// Untouched copies of the documents as they were imported.
        /// </summary>
        public List<WorkflowDocument> OriginalImportedFiles { get; set; } = new();

        public string AccountTempFolder { get; set; }

        public string AttachmentWorkingFolder { get; set; }

        public string ApiImportFolder { get; set; }

        /// <summary>
        /// The batch's documents: those the batch screens work on (Attachments), or, while there are none, the
        /// imported ones (Info.Children).
        /// </summary>
        public IEnumerable<WorkflowDocument> AllExportDocumentsAll => Attachments.Count > 0 ? Attachments : Info?.Children ?? Enumerable.Empty<WorkflowDocument>();

        /// <summary>
        /// The documents that hold no file to export.
        /// </summary>
        public IEnumerable<WorkflowDocument> AllExportDocumentsError => AllExportDocumentsAll.Where(p => p.Media == null || p.Media.Count == 0);

        public void GenerateWorkingFolder(string workingFolder, string token, string index)
        {
            AccountTempFolder = Path.Combine(workingFolder, token);
            AttachmentWorkingFolder = Directory.CreateDirectory(Path.Combine(AccountTempFolder, index)).FullName;
            ApiImportFolder = Directory.CreateDirectory(Path.Combine(AccountTempFolder, "Import")).FullName;
        }

        /// <summary>
        /// Deletes the batch's folder with everything in it.
        /// </summary>
        public void DeleteMsgFolder()
        {
            if (!string.IsNullOrEmpty(AccountTempFolder) && Directory.Exists(AccountTempFolder))
            {
                Directory.Delete(AccountTempFolder, true);
            }
        }
    }
}
