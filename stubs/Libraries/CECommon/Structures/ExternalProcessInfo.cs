// Stand-in for the maker's CECommon library (not served here): ExternalProcessInfo, a row of the overview, monitor and reporting grids, written from its callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// One process or statistics record as the grids show it.
    /// </summary>
    public class ExternalProcessInfo
    {
        public int ProcessId { get; set; }
        public ProcessStates ProcessState { get; set; }
        public ActivityStates ActivityState { get; set; }
        public ActivityTypes ActivityType { get; set; }
        public string ActivityName { get; set; }
        public string ActivityStateTranslated { get; set; }
        public string Account { get; set; }
        public string Workflow { get; set; }
        public string AccountGroup { get; set; }
        public ImportObjectTypes ImportObjectType { get; set; }
        public string FileName { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string MailFolder { get; set; }
        public string UniqueUri { get; set; }
        public string ProcessServer { get; set; }
        public string ExternalProcessObjectPath { get; set; }
        public string ProcessTag1 { get; set; }
        public string ProcessTag2 { get; set; }
        public string ProcessTag3 { get; set; }
        public string ProcessTag4 { get; set; }
        public string ProcessTag5 { get; set; }
        public string ProcessTagDescription { get; set; }
        public int? ParentProcessId { get; set; }
        public string ProcessingMailFolder { get; set; }
        public string SourceMailFolder { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? ProcessEndTime { get; set; }
        public bool IsExternalProcess { get; set; }
        public bool IsExternalActivityFinished { get; set; }
        public string User { get; set; }
        /// <summary>
        /// The grids' Gebruiker column: the same user as User, which the callers set.
        /// </summary>
        public string UserCreation { get => User; set => User = value; }
        public string ExternalProcessNote { get; set; }
        public int DocumentCount { get; set; }
        public int DocumentCountError { get; set; }
        public Guid? NextActivityId { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public string Version { get; set; }
        public int Priority { get; set; }
        public bool? CanUserProcess { get; set; }
        public string ProcessResultPath { get; set; }
        public bool IsDownloadable { get; set; }

        /// <summary>
        /// The kind of the imported object in the words a user searches with: API, Mail, File, Folder, PST.
        /// </summary>
        public string TypeString => ImportObjectType switch
        {
            ImportObjectTypes.API => "API",
            ImportObjectTypes.Mail or ImportObjectTypes.MailWithAttachment or ImportObjectTypes.AttachmentInMail => "Mail",
            ImportObjectTypes.File or ImportObjectTypes.AttachmentInZip => "File",
            ImportObjectTypes.Folder => "Folder",
            ImportObjectTypes.PST => "PST",
            _ => ImportObjectType.ToString()
        };

        public string ActivityStateString => string.IsNullOrEmpty(ActivityStateTranslated) ? ActivityState.ToString() : ActivityStateTranslated;

        /// <summary>
        /// Documents, with the documents in error between brackets when there are any: "12 (2)".
        /// </summary>
        public string DocumentCountString => DocumentCountError > 0 ? $"{DocumentCount} ({DocumentCountError})" : DocumentCount.ToString();

        public string DateString => DateCreated.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
