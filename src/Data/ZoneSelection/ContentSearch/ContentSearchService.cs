/*
 * Runs a text search over each document's OCR lines on the thread pool and groups the hits by
 * document and page. SearchAsync hands off to Search, which builds one locator and passes every
 * document to SearchDocument. That method loads OCR results from export files when the first
 * medium has none, runs the locator, and clears what it loaded. AddSearchResults turns the hits
 * into page results, and both counters are carried by reference across documents. Cancellation is
 * checked between documents, media and hits, and it surfaces as OperationCanceledException.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.Settings.ExtractionTypes;

namespace CyteNix.Data.ZoneSelection.ContentSearch
{
    /// <summary>
    /// Executes page search requests without interacting with Blazor UI state.
    /// </summary>
    internal sealed class ContentSearchService
    {
        public Task<ContentSearchResponse> SearchAsync(ContentSearchRequest request, int processId, IProgress<int>? documentProgress, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Passing the token to Task.Run as well means the task is cancelled without running if
            // cancellation comes before it starts.
            return Task.Run(() => Search(request, processId, documentProgress, cancellationToken), cancellationToken);
        }

        private static ContentSearchResponse Search(ContentSearchRequest request, int processId, IProgress<int>? documentProgress, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Builds one pattern from the lower-cased search text, with its flags set for
            // case-insensitive, whole-word fixed-text matching over OCR lines.
            var locator = new FormatLocator
            {
                UseFirstAvailableOcrResult = true,
                LocatorOcrType = LocatorOcrTypes.Line,
                Patterns =
                {
                    [0] = new Pattern(true)
                    {
                        SearchPattern = request.SearchText.ToLower(),
                        IgnoreCase = true,
                        IgnoreChars = ".,;:!?",
                        IsFixedText = true,
                        WholeWord = true,
                        IgnoreSpaces = false
                    }
                }
            };

            var contentSearchResults = new List<ContentSearchResult>();
            var count = 0;
            var alternativesCount = 0;
            var documentIndex = 0;

            foreach (var doc in request.Documents)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // documentIndex is 1-based for progress reports; the results receive documentIndex
                // - 1.
                documentIndex++;
                SearchDocument(locator, doc, processId, documentIndex, documentProgress, contentSearchResults, ref alternativesCount, ref count, cancellationToken);
            }

            return new ContentSearchResponse(contentSearchResults, alternativesCount, count);
        }

        private static void SearchDocument(FormatLocator locator, WorkflowDocument document, int processId, int documentIndex, IProgress<int>? documentProgress, List<ContentSearchResult> contentSearchResults, ref int alternativesCount, ref int uniquePagesCount, CancellationToken cancellationToken)
        {
            var alternatives = new List<IAlternative>();
            var disposeOcrResults = false;

            try
            {
                // Excluded documents are neither reported nor searched. They still reach
                // AddSearchResults with an empty list, which adds nothing.
                if (document.DocumentState.State != DocumentState.DocumentStates.Excluded)
                {
                    documentProgress?.Report(documentIndex);

                    // Only the first medium decides whether to load. If it has no OCR results,
                    // every medium with an export file is read, and the flag makes the finally
                    // block clear those results again.
                    if (document.Media.Any() && (document.Media[0].OcrResults == null || !document.Media[0].OcrResults.Any()))
                    {
                        disposeOcrResults = true;
                        foreach (var medium in document.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            medium.OcrResults = Crypto.DeserializeOcrResults(medium.OcrResultsExportFile, false, processId);
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    alternatives = locator.Execute(null, new List<WorkflowDocument> { document }, 0, new Progress<ProgressMessage>(), cancellationToken, false) ?? new List<IAlternative>();
                }

                AddSearchResults(contentSearchResults, document, documentIndex - 1, alternatives, ref alternativesCount, ref uniquePagesCount, cancellationToken);
            }
            finally
            {
                // Runs on cancellation and on exceptions too, so the OCR results loaded here are
                // dropped even when the search is cancelled or fails.
                if (disposeOcrResults)
                {
                    foreach (var medium in document.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
                    {
                        medium.OcrResults?.Clear();
                        medium.OcrResults = null;
                    }
                }
            }
        }

        /// <summary>
        /// Groups consecutive hits of one document into one result per page; a hit whose page index
        /// is not above the previous one joins the current group. For example, hits on pages 0, 0,
        /// 2, 2, 2 give two results and add 2 to uniquePagesCount and 5 to alternativesCount.
        /// </summary>
        private static void AddSearchResults(List<ContentSearchResult> contentSearchResults, WorkflowDocument document, int documentIndex, List<IAlternative> results, ref int alternativesCount, ref int uniquePagesCount, CancellationToken cancellationToken)
        {
            var pageIndex = -1;
            ContentSearchResult? currentSearchResult = null;
            foreach (var result in results)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (result.PageIndex > pageIndex || currentSearchResult == null)
                {
                    uniquePagesCount++;
                    alternativesCount++;
                    pageIndex = result.PageIndex;
                    currentSearchResult = new ContentSearchResult(documentIndex, pageIndex)
                    {
                        Document = document
                    };
                    currentSearchResult.Alternatives.Add(result as Alternative);
                    contentSearchResults.Add(currentSearchResult);
                }
                else
                {
                    alternativesCount++;
                    currentSearchResult.Alternatives.Add(result as Alternative);
                }
            }
        }
    }
}
