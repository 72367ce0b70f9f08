/*
 * Serialises page searches through a one-slot semaphore and tracks the newest run by its number
 * and cancellation source. The expected order is BeginRun, WaitForTurnAsync, work that checks
 * IsCurrent, then EndRun on every path, because EndRun is what disposes the run's source and frees
 * the slot. If run 3 begins while run 2 still waits behind run 1, run 2's wait throws and run 3
 * takes its place.
 */
namespace CyteNix.Data.ZoneSelection.ContentSearch
{
    /// <summary>
    /// Keeps only the latest page search relevant.
    /// A newer run cancels older runs and may replace an older run while it is waiting for execution.
    /// </summary>
    internal sealed class ContentSearchRunCoordinator : IDisposable
    {
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        private readonly object _runLock = new();
        private CancellationTokenSource? _activeCancellationTokenSource;
        private int _activeRunId;

        public ContentSearchRun BeginRun()
        {
            lock (_runLock)
            {
                // The superseded source is only cancelled here; that run's own EndRun disposes it.
                _activeCancellationTokenSource?.Cancel();
                var cancellationTokenSource = new CancellationTokenSource();
                _activeCancellationTokenSource = cancellationTokenSource;
                var runId = ++_activeRunId;

                return new ContentSearchRun(runId, cancellationTokenSource);
            }
        }

        public void CancelActiveRun()
        {
            lock (_runLock)
            {
                if (_activeCancellationTokenSource == null)
                {
                    return;
                }

                // Bumping the number makes IsCurrent false for the active run. Its source stays
                // recorded so that the run's EndRun still clears it.
                _activeRunId++;
                _activeCancellationTokenSource.Cancel();
            }
        }

        public async Task<bool> WaitForTurnAsync(ContentSearchRun run)
        {
            // Cancellation during the wait throws and leaves HasTurn false, so EndRun releases
            // nothing for this run.
            await _semaphore.WaitAsync(run.CancellationToken);
            run.HasTurn = true;

            // A superseded run that got the slot returns false here but must still call EndRun.
            return IsCurrent(run);
        }

        public bool IsCurrent(ContentSearchRun? run)
        {
            if (run == null)
            {
                return false;
            }

            lock (_runLock)
            {
                return run.RunId == _activeRunId
                    && ReferenceEquals(_activeCancellationTokenSource, run.CancellationTokenSource)
                    && !run.CancellationTokenSource.IsCancellationRequested;
            }
        }

        public void EndRun(ContentSearchRun? run)
        {
            if (run == null)
            {
                return;
            }

            lock (_runLock)
            {
                if (ReferenceEquals(_activeCancellationTokenSource, run.CancellationTokenSource))
                {
                    _activeCancellationTokenSource = null;
                }
            }

            run.CancellationTokenSource.Dispose();
            if (run.HasTurn)
            {
                _semaphore.Release();
            }
        }

        public void Dispose()
        {
            lock (_runLock)
            {
                _activeCancellationTokenSource?.Cancel();
                _activeCancellationTokenSource?.Dispose();
                _activeCancellationTokenSource = null;
            }

            _semaphore.Dispose();
        }
    }
}
