/*
 * Tracks elapsed session time against a cap through one lazily created shared instance. StartTimer
 * records the start and begins a repeating 60-second timer; each tick, on the main thread, adds
 * the time since StartTime to TimeConsumed and raises NextTimePeriod while below MaxSessionTime,
 * otherwise SessionExpired. StopTimer sets a flag that ends the timer at its next tick, and
 * RestartTimer folds the last interval into TimeConsumed before resuming.
 */
using System;
using Xamarin.Forms;

namespace GUI.Registration
{
    public class SessionTimerEventArgs : EventArgs
    {
        public TimeSpan TimeConsumed { get; private set; }

        internal SessionTimerEventArgs(TimeSpan timeSpan)
        {
            TimeConsumed = timeSpan;
        }
    }

    public class SessionTimer
    {
        /// <summary>
        /// PublicationOnly lets concurrent first reads each build an instance, but only one is kept
        /// and returned.
        /// </summary>
        static System.Lazy<SessionTimer> instance = new Lazy<SessionTimer>(() => new SessionTimer(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
        public static SessionTimer Current
        {
            get { return instance.Value; }
        }

        public TimeSpan MaxSessionTime { get; set; }
        public TimeSpan TimeConsumed { get; set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public bool IsRunning { get; private set; }
        bool IsStopped { get; set; }

        public event EventHandler<SessionTimerEventArgs> NextTimePeriod;
        public event EventHandler SessionExpired;

        private SessionTimer()
        {
        }

        private void RunTimer()
        {
            if (!IsRunning) {
                IsRunning = true;
                Device.StartTimer(TimeSpan.FromSeconds(60), () => {
                    Device.BeginInvokeOnMainThread(() => {
                        EndTime = DateTime.Now;
                        // With 5 minutes already consumed and 3 since StartTime, this gives 8
                        // minutes.
                        TimeSpan timeConsumed = TimeConsumed + (EndTime - StartTime);
                        if (timeConsumed.Ticks < MaxSessionTime.Ticks)
                            NextTimePeriod?.Invoke(this, new SessionTimerEventArgs(timeConsumed));
                        else
                            SessionExpired?.Invoke(this, EventArgs.Empty);
                    });
                    // Because IsRunning clears only here, a restart before this tick reuses the
                    // live timer instead of starting a second one.
                    if (IsStopped)
                        IsRunning = false;
                    return !IsStopped;
                });
            }
        }

        public void StartTimer()
        {
            StartTime = DateTime.Now;
            RunTimer();
        }

        public void RestartTimer()
        {
            TimeConsumed += (EndTime - StartTime);
            StartTime = DateTime.Now;
            IsStopped = false;
            RunTimer();
        }

        public TimeSpan StopTimer()
        {
            IsStopped = true;
            EndTime = DateTime.Now;
            return TimeConsumed + (EndTime - StartTime);
        }
    }
}
