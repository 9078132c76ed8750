using System;
using System.Collections.Generic;

namespace Lc.Common
{
    /// <summary>
    /// Logging is injected: the plugin installs a sink that forwards to BepInEx.
    /// Until a sink exists, messages fall back to Console.
    /// </summary>
    internal static class Log
    {
        /// <summary>
        /// One lock guards the once-key set, because MarkOnce and ResetOnce may be called from more
        /// than one thread.
        /// </summary>
        private static readonly object Gate = new object();
        private static readonly HashSet<string> OnceKeys = new HashSet<string>(StringComparer.Ordinal);
        private static Action<LogKind, string> _sink;

        internal static bool DebugEnabled { get; set; }

        internal static void SetSink(Action<LogKind, string> sink)
        {
            // The sink is replaced without a lock; Write copies the field to a local first, so
            // each call uses one sink even if another thread swaps it.
            _sink = sink;
        }

        internal static void Debug(string message)
        {
            if (DebugEnabled) Write(LogKind.Debug, message);
        }

        internal static void Info(string message)
        {
            Write(LogKind.Info, message);
        }

        internal static void Warn(string message)
        {
            Write(LogKind.Warning, message);
        }

        internal static void Error(string message)
        {
            Write(LogKind.Error, message);
        }

        /// <summary>
        /// Logs a warning at most once per key per session; returns whether it logged.
        /// For conditions that would otherwise repeat and drown the log.
        /// </summary>
        internal static bool WarnOnce(string key, string message)
        {
            // MarkOnce returns false for a key already seen, so repeat calls with that key write
            // nothing.
            if (!MarkOnce(key)) return false;
            Write(LogKind.Warning, message);
            return true;
        }

        internal static bool ErrorOnce(string key, string message)
        {
            if (!MarkOnce(key)) return false;
            Write(LogKind.Error, message);
            return true;
        }

        /// <summary>
        /// Records the key and returns true only the first time it is seen, until ResetOnce clears
        /// the set.
        /// </summary>
        internal static bool MarkOnce(string key)
        {
            lock (Gate)
                return OnceKeys.Add(key);
        }

        /// <summary>
        /// Clearing the keys lets every once-only warning and error log again.
        /// </summary>
        internal static void ResetOnce()
        {
            lock (Gate)
                OnceKeys.Clear();
        }

        private static void Write(LogKind kind, string message)
        {
            var sink = _sink;
            try
            {
                // Before SetSink runs, output goes to the console tagged with the kind name, for
                // example "[Warning] text".
                if (sink != null) sink(kind, message);
                else System.Console.WriteLine("[" + kind + "] " + message);
            }
            catch { /* logging must never destabilize the mod */ }
        }
    }
}
