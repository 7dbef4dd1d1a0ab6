/*
 * Keeps one process-wide elapsed-time counter made of a running Stopwatch plus an offset of
 * milliseconds already banked. Start resets the count, Stop freezes it, Resume continues it, and
 * Finish reads it and clears the state. While no stopwatch exists, IsStarted is false and the
 * elapsed time reads 0.
 */
using System.Diagnostics;

namespace SYRIVO.Helper.Diagnostics
{
    public static class GlobalStopwatch
    {
        private static Stopwatch _stopwatch;
        private static long _offset;

        public static void Start()
        {
            _offset = 0;
            _stopwatch = Stopwatch.StartNew();
        }

        public static void Resume()
        {
            if (!IsStarted) return;
            // Banking the elapsed time and starting a fresh stopwatch continues the count. For
            // example, Start, then 100 ms, then Stop gives 100; after Resume and another 50 ms,
            // ElapsedMilliseconds gives 150.
            _offset = _offset + _stopwatch.ElapsedMilliseconds;
            _stopwatch = Stopwatch.StartNew();
        }

        public static long Stop()
        {
            if (IsStarted)
                _stopwatch.Stop();
            return ElapsedMilliseconds;
        }

        public static long Finish()
        {
            if (IsStarted)
                _stopwatch.Stop();
            var value = ElapsedMilliseconds;
            // After this, IsStarted is false, ElapsedMilliseconds is 0 and Resume does nothing
            // until Start is called again.
            _stopwatch = null;
            return value;
        }

        public static long ElapsedMilliseconds
        {
            get { return IsStarted ? _offset + _stopwatch.ElapsedMilliseconds : 0; }
        }

        public static bool IsStarted
        {
            get { return _stopwatch != null; }
        }
    }
}
