/*
 * Runs a callback once, after a delay, on the Xamarin.Forms device timer, and lets pending runs be
 * cancelled. Start schedules a run tied to the current cancellation source. Stop swaps in a fresh
 * source and cancels the old one.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace altavel.Helpers
{
    public class StoppableTimer
    {
        private readonly TimeSpan timespan;
        private readonly Action callback;

        private CancellationTokenSource cancellation;

        public StoppableTimer(TimeSpan timespan, Action callback)
        {
            this.timespan = timespan;
            this.callback = callback;

            this.cancellation = new CancellationTokenSource();
        }

        public void Start()
        {
            // The captured copy ties this run to the source current at Start time. A later Stop
            // cancels it, while Starts made after that Stop use the new source.
            CancellationTokenSource cts = this.cancellation; // safe copy
            Device.StartTimer(this.timespan, () =>
            {
                if (cts.IsCancellationRequested)
                    return false;

                this.callback.Invoke();
                // Returning false stops the device timer, so each Start fires the callback at most
                // once.
                return false;
            });
        }

        public void Stop()
        {
            // The exchange replaces the field atomically and cancels the previous source. This
            // skips every run scheduled before the call and leaves the object ready for new
            // Starts.
            Interlocked.Exchange(ref this.cancellation, new CancellationTokenSource()).Cancel();
        }

        public void Dispose()
        {
        }
    }
}
