/*
 * Holds the optional filters for the process search, and reports whether any of them is set.
 */
namespace CyteNix.Data.Reporting
{
    public class ReportingGeneralSearchCriteria
    {
        public int? ProcessId { get; set; }

        public string? Description { get; set; }

        public string? From { get; set; }

        public string? To { get; set; }

        public string? Subject { get; set; }

        public string? FileName { get; set; }

        public string? Workflow { get; set; }

        public string? Account { get; set; }

        public DateTime? StartProcessTime { get; set; }

        public DateTime? EndProcessTime { get; set; }

        /// <summary>
        /// True when the id or either time bound is set, or when any text field has non-whitespace
        /// content. A field holding only spaces counts as unset, so criteria with only blanks
        /// report no filter.
        /// </summary>
        internal bool HasAnyFilter()
        {
            return ProcessId.HasValue ||
                   !string.IsNullOrWhiteSpace(Description) ||
                   !string.IsNullOrWhiteSpace(From) ||
                   !string.IsNullOrWhiteSpace(To) ||
                   !string.IsNullOrWhiteSpace(Subject) ||
                   !string.IsNullOrWhiteSpace(FileName) ||
                   !string.IsNullOrWhiteSpace(Workflow) ||
                   !string.IsNullOrWhiteSpace(Account) ||
                   StartProcessTime.HasValue ||
                   EndProcessTime.HasValue;
        }
    }
}
