using CECommon.Structures;

namespace CyteNix.Data.Admin
{
    /// <summary>
    /// A processing service as the services screen edits it; PollingDays holds one flag per day.
    /// </summary>
    public class ServiceViewModel
    {
        public string DisplayName { get; set; }

        public string ActivatedProject { get; set; }

        public ServiceTypes ServiceType { get; set; }

        public bool IsProcessNewObjects { get; set; }

        public bool IsProcessPendingBatches { get; set; }

        public bool IsProcessPendingRuleMatching { get; set; }

        public bool[] PollingDays { get; set; }

        public DateTime PollingStartTime { get; set; }

        public DateTime PollingEndTime { get; set; }

        public int PollingInterval { get; set; }
    }
}
