// Stand-in for the maker's CECommon library (not served here): ExternalProcessInfo, written from its callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// One process as the overview and report lists show it.
    /// </summary>
    public class ExternalProcessInfo
    {
        public int ProcessId { get; set; }

        public string Account { get; set; }

        public string Workflow { get; set; }

        public ProcessStates ProcessState { get; set; }

        public string ActivityName { get; set; }

        public ActivityStates ActivityState { get; set; }

        public string User { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime? ProcessEndTime { get; set; }

        public ImportObjectTypes ImportObjectType { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string Subject { get; set; }

        public string FileName { get; set; }

        public int DocumentCount { get; set; }

        public int DocumentCountError { get; set; }

        public string ProcessTag1 { get; set; }

        public string ProcessTag2 { get; set; }

        public string ProcessTag3 { get; set; }

        public string ProcessTag4 { get; set; }

        public string ProcessTag5 { get; set; }

        public string ProcessTagDescription { get; set; }

        public string ExternalProcessNote { get; set; }

        public string ProcessResultPath { get; set; }

        public bool IsDownloadable { get; set; }
    }
}
