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

        public int Id { get; set; }

        public int Index { get; set; }

        public string Name { get; set; }

        public ServiceStates State { get; set; }

        public DateTime? LastMonitorUpdated { get; set; }

        public DateTime? LastLogUpdated { get; set; }

        public bool IsStartPending { get; set; }

        public bool IsStopPending { get; set; }

        public bool IsRestartPending { get; set; }

        public bool IsAbortPending { get; set; }

        public bool IsEditing { get; set; }

        public bool HasPendingAction => IsStartPending || IsStopPending || IsRestartPending || IsAbortPending;

        /// <summary>
        /// The pending action as the suffix of its button caption key (Start, Stop, Restart, Abort).
        /// </summary>
        public string PendingStatus => IsAbortPending ? "Abort" : IsStopPending ? "Stop" : IsRestartPending ? "Restart" : IsStartPending ? "Start" : "";
    }
}
