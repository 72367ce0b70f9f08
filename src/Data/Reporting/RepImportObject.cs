/*
 * Shared record for an imported item, such as an email or file, with its size, receipt and
 * processing times, process state and count, and the processing runs linked to it.
 */
using CECommon.Structures;
using CECommon;

namespace CyteNix.Data.Reporting
{
    public class RepImportObject
    {
        public InitProcessActions? InitProcessAction { get; set; } = null!;

        public int Id { get; set; }

        public decimal? Size { get; set; }

        public DateTime? DateReceived { get; set; }

        public DateTime? DateLastProcessed { get; set; }

        private ICollection<StatsProcess> processes = null!;

        /// <summary>
        /// Virtual collection of StatsProcess for lazy loading
        /// </summary>
        public virtual ICollection<StatsProcess> Processes
        {
            get { return processes; }
            set { processes = value; }
        }

        public ProcessStates? ProcessState { get; set; }

        public int ProcessCount { get; set; }

        public int DbType { get; set; }

        public ActivityTypes? LastExportActivity { get; set; } = null!;

        /// <summary>
        /// Shows N/A when no export activity is set or it equals zero; otherwise shows the enum's
        /// Description text.
        /// </summary>
        public string ExportActivityString =>
            LastExportActivity != null && LastExportActivity != 0
                ? LastExportActivity.Description()
                : "N/A";
    }
}
