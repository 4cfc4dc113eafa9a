/*
 * Keeps timing state in static fields shared by every caller in the process. One stopwatch covers
 * a whole run, and disposable timers from CreateTimer, usually in using blocks, add their span and
 * a count to a per-name total. Report writes a total line and then one line per name, and only
 * through WriteLine subscribers, so nothing appears without one. Reset must come before a new run,
 * since both the stopwatch and the per-name totals keep adding until it is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SignsCommon
{
    /// <summary>
    /// Times a run (StartTiming/StopTiming) and the named steps inside it (CreateTimer); Report
    /// writes the totals through WriteLine.
    /// </summary>
    public static class TimerManager
    {
        private static readonly Stopwatch total = new Stopwatch();
        private static readonly Dictionary<string, TimeSpan> elapsed = new Dictionary<string, TimeSpan>();
        private static readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        public static event Action<string> WriteLine;

        public static string Description { get; set; } = string.Empty;

        /// <summary>
        /// Clears the timings, the description and the WriteLine subscribers.
        /// </summary>
        public static void Reset()
        {
            total.Reset();
            elapsed.Clear();
            counts.Clear();
            Description = string.Empty;
            // Subscribers are dropped as well, so callers must subscribe again after Reset to see
            // Report output.
            WriteLine = null;
        }

        public static void StartTiming()
        {
            // Starting again after StopTiming keeps adding, so the total is the sum of every
            // Start-Stop span since the last Reset.
            total.Start();
        }

        public static void StopTiming()
        {
            total.Stop();
        }

        public static void Report()
        {
            Write("TIMING " + Description + ": " + total.Elapsed.TotalMilliseconds.ToString("F0") + " ms");
            foreach (KeyValuePair<string, TimeSpan> timer in elapsed)
            {
                // counts has a key for each key in elapsed, since Dispose sets both. "F0" rounds
                // to whole milliseconds, so 12.6 ms prints as "13".
                Write("TIMING   " + timer.Key + ": " + counts[timer.Key] + " x, " + timer.Value.TotalMilliseconds.ToString("F0") + " ms");
            }
        }

        public static IDisposable CreateTimer(string name)
        {
            return new Timer(name);
        }

        private static void Write(string message)
        {
            if (WriteLine != null)
            {
                WriteLine(message);
            }
        }

        private sealed class Timer : IDisposable
        {
            private readonly string name;
            /// <summary>
            /// The watch starts when CreateTimer builds the timer, so a step is timed from
            /// CreateTimer to Dispose.
            /// </summary>
            private readonly Stopwatch watch = Stopwatch.StartNew();

            public Timer(string name)
            {
                this.name = name;
            }

            public void Dispose()
            {
                watch.Stop();
                TimeSpan sum;
                // For a name not yet seen, TryGetValue leaves TimeSpan.Zero and 0, so the first
                // Dispose stores just this span and a count of 1.
                elapsed.TryGetValue(name, out sum);
                elapsed[name] = sum + watch.Elapsed;
                int count;
                counts.TryGetValue(name, out count);
                counts[name] = count + 1;
            }
        }
    }
}
