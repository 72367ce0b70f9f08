/*
 * Result of a page search: the list of per-page hits plus the two counts the search tallied. A
 * null list becomes an empty one. DisposeResults disposes every hit, so the hits must not be used
 * after it is called.
 */
using CyteNix.Data.ZoneSelection;

namespace CyteNix.Data.ZoneSelection.ContentSearch
{
    /// <summary>
    /// Contains the result of a page search.
    /// </summary>
    internal sealed class ContentSearchResponse
    {
        public ContentSearchResponse(List<ContentSearchResult> results, int alternativesCount, int uniquePagesCount)
        {
            Results = results ?? new List<ContentSearchResult>();
            AlternativesCount = alternativesCount;
            UniquePagesCount = uniquePagesCount;
        }

        public List<ContentSearchResult> Results { get; }
        public int AlternativesCount { get; }
        public int UniquePagesCount { get; }

        public void DisposeResults()
        {
            Results.ForEach(p => p.Dispose());
        }
    }
}
