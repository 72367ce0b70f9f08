/*
 * Raises a parameterless event every ten seconds from a repeating timer started in the
 * constructor; Dispose stops and releases that timer.
 */
using System;
using System.Timers;

namespace CyteNix.Services
{
    public class RefreshDisplayService : IDisposable
    {
        public event Action OnRefreshTick;

        private readonly System.Timers.Timer timer;
        private const int INTERVAL_MS = 10000; // 10 seconds

        public RefreshDisplayService()
        {
            timer = new System.Timers.Timer(INTERVAL_MS);
            timer.Elapsed += TimerTick;
            timer.Enabled = true;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so handlers that touch UI state must switch to their own
        /// context.
        /// </summary>
        private void TimerTick(object sender, ElapsedEventArgs e)
        {
            OnRefreshTick?.Invoke();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
