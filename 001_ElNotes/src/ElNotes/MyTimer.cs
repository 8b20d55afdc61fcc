using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace ElNotes
{
    /// <summary>
    /// Raises Tick every Interval on the dispatcher of the thread that created it, and measures the
    /// time run since Start.
    /// </summary>
    public class MyTimer
    {
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private readonly Stopwatch watch = new Stopwatch();

        public EventHandler Tick;

        public MyTimer()
        {
            timer.Tick += (s, e) => { if (Tick != null) Tick(this, e); };
        }

        public TimeSpan Interval
        {
            get { return timer.Interval; }
            set { timer.Interval = value; }
        }

        /// <summary>
        /// Time run since Start, zeroed by Reset.
        /// </summary>
        public TimeSpan TotalTime { get { return watch.Elapsed; } }

        public bool isRunning { get { return timer.IsEnabled; } }

        public void Start()
        {
            watch.Start();
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
            watch.Stop();
        }

        public void Reset()
        {
            watch.Reset();
        }
    }
}
