/*
 * Pairs a search run's number with its own cancellation source. ContentSearchRunCoordinator sets
 * HasTurn once the run holds the single execution slot, which tells EndRun to release that slot.
 */
namespace CyteNix.Data.ZoneSelection.ContentSearch
{
    internal sealed class ContentSearchRun
    {
        internal ContentSearchRun(int runId, CancellationTokenSource cancellationTokenSource)
        {
            RunId = runId;
            CancellationTokenSource = cancellationTokenSource;
        }

        internal int RunId { get; }
        internal CancellationTokenSource CancellationTokenSource { get; }
        internal bool HasTurn { get; set; }

        public CancellationToken CancellationToken => CancellationTokenSource.Token;
    }
}
