using CECommon.Structures;

namespace CyteNix.Data.ZoneSelection.ContentSearch
{
    /// <summary>
    /// Contains the data required for a page search without Blazor view state.
    /// </summary>
    internal sealed class ContentSearchRequest
    {
        public ContentSearchRequest(string searchText, IEnumerable<WorkflowDocument> documents)
        {
            SearchText = searchText;
            // The documents are copied into a list once, so later changes to the source sequence
            // do not affect the search; null becomes empty.
            Documents = documents?.ToList() ?? new List<WorkflowDocument>();
        }

        public string SearchText { get; }
        public IReadOnlyList<WorkflowDocument> Documents { get; }
    }
}
