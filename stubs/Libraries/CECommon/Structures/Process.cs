// Stand-in for the maker's CECommon library (not served here): the process entities, written from their callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// A file or mail taken in; processes handle it.
    /// </summary>
    public class ImportedObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public ImportObjectTypes ObjectType { get; set; }

        public DateTime? DateReceived { get; set; }

        public DateTime? DateLastModified { get; set; }

        public DateTime? LastAccessed { get; set; }

        /// <summary>
        /// Services.Id of the service handling the object, null when none.
        /// </summary>
        public int? ActiveServiceId { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string ParentFolder { get; set; }

        public string UniqueUri { get; set; }

    }

    /// <summary>
    /// A running process; its steps log each activity.
    /// </summary>
    public class Process
    {
        public int Id { get; set; }

        public ImportedObject ImportedObject { get; set; }

        public Projects Project { get; set; }

        public Accounts Account { get; set; }

        public Workflows Workflow { get; set; }

        public Services Service { get; set; }

        public ICollection<ProcessStep> ProcessSteps { get; set; } = new List<ProcessStep>();

        public int ProjectId { get; set; }

        public int AccountId { get; set; }

        public int? WorkflowId { get; set; }

        /// <summary>
        /// Services.Id of the service that owns the process; null when none does.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey(nameof(Service))]
        public int? ServerId { get; set; }

        public InitProcessActions? InitProcessAction { get; set; }

        public ActivityStates ActivityState { get; set; }

        public ProcessStates ProcessState { get; set; }

        public int? ProfileId { get; set; }

        public int? ImportedObjectId { get; set; }

        public int? ParentProcessId { get; set; }

        public int? CreationUserId { get; set; }

        public bool ProcessFinished { get; set; }

        public ActivityTypes ActivityType { get; set; }


        public Guid? NextActivityId { get; set; }

        public string NextActivityName { get; set; }

        public DateTime? StartDownloadTime { get; set; }

        public DateTime? EndDownloadTime { get; set; }

        public DateTime? StartProcessTime { get; set; }

        public DateTime? EndProcessTime { get; set; }

        public DateTime? LastUpdateTime { get; set; }

        public int LicenseCount { get; set; }

        public int AdvLicenseCount { get; set; }

        public string Version { get; set; }

        public int Priority { get; set; }

        public string ExternalProcessObjectPath { get; set; }

        public string LastActiveUser { get; set; }

        public bool IsExternalActivityFinished { get; set; }

        public string AccountGroup { get; set; }

        public string ProcessResultPath { get; set; }

        public string ProcMailFolder { get; set; }

        public string SrcMailFolder { get; set; }


        public string ProcessTag1 { get; set; }

        public string ProcessTag2 { get; set; }

        public string ProcessTag3 { get; set; }

        public string ProcessTag4 { get; set; }

        public string ProcessTag5 { get; set; }

        public string ProcessTagDescription { get; set; }
        public string ProcessNote { get; set; }

        public int DocCount { get; set; }

        public int DocCountError { get; set; }

    }

    public class ProcessStep
    {
        public int Id { get; set; }

        public Process Process { get; set; }

        public ActivityTypes ActivityType { get; set; }

        public Guid ActivityId { get; set; }

        public string ActivityName { get; set; }

        public ActivityStates State { get; set; }

        public string User { get; set; }

        public string ObjectPath { get; set; }

        public DateTime? StartProcessTime { get; set; }

        public DateTime? EndProcessTime { get; set; }

        public string Note { get; set; }

        public int DocCountStart { get; set; }

        public int DocCountEnd { get; set; }

        public int DocCountErrStart { get; set; }

        public int DocCountErrEnd { get; set; }
    }

    /// <summary>
    /// The statistics record of a process.
    /// </summary>
    public class StatsProcess
    {
        public int Id { get; set; }

        public ImportedObject ImportedObject { get; set; }

        public Accounts Account { get; set; }

        public Workflows Workflow { get; set; }

        public ICollection<StatsProcessStep> StatsProcessSteps { get; set; } = new List<StatsProcessStep>();

        public int? ProjectId { get; set; }

        public Projects Project { get; set; }

        public int? AccountId { get; set; }

        public int? WorkflowId { get; set; }

        public ProcessStates ProcessState { get; set; }

        public DateTime? StartProcessTime { get; set; }

        public DateTime? EndProcessTime { get; set; }

        public string LastActiveUser { get; set; }

        public int DocCount { get; set; }

        public int DocCountError { get; set; }

        /// <summary>
        /// The result file of the process, offered for download.
        /// </summary>
        public string ProcessResultPath { get; set; }

        public bool ProcessResultCanDownload { get; set; }

        public string ProcessResultRemovedByUser { get; set; }

        public DateTime? ProcessResultRemovedTime { get; set; }

        public int? ImportedObjectId { get; set; }

        public string AccountGroup { get; set; }


        public string ProcessTag1 { get; set; }

        public string ProcessTag2 { get; set; }

        public string ProcessTag3 { get; set; }

        public string ProcessTag4 { get; set; }

        public string ProcessTag5 { get; set; }

        public string ProcessTagDescription { get; set; }
        public string ProcessNote { get; set; }

    }

    public class StatsProcessStep
    {
        public int Id { get; set; }

        public StatsProcess StatsProcess { get; set; }

        public string ActivityName { get; set; }

        public ActivityTypes ActivityType { get; set; }

        public ActivityStates State { get; set; }

        public string User { get; set; }

        public string Note { get; set; }

        public int DocCountStart { get; set; }

        public int DocCountEnd { get; set; }

        public int DocCountErrStart { get; set; }

        public int DocCountErrEnd { get; set; }

        public DateTime? StartProcessTime { get; set; }

        public DateTime? EndProcessTime { get; set; }
    }

    public class ExtInfo
    {
        public int Id { get; set; }

        public ICollection<ExtInfoUser> ExtInfoUsers { get; set; } = new List<ExtInfoUser>();

        public int ProcessId { get; set; }

        public Guid DocumentId { get; set; }
    }

    public class ExtInfoUser
    {
        public int Id { get; set; }

        public Guid DocumentId { get; set; }
    }
}
