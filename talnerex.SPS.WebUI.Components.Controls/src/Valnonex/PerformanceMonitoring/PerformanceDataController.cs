/*
 * Keeps a bounded in-memory log of performance entries in a process-wide instance that many
 * threads can share. LogData stamps each entry with the UTC time and appends it, then drops the
 * oldest entries until no more than MaxEntries remain. GetEntries returns a copy of the queue.
 * Enabled starts from the app setting and can be switched while running; while it is false,
 * LogData stores nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Valnonex.PerformanceMonitoring.Contracts;

namespace Valnonex.PerformanceMonitoring.Server
{
    /// <summary>
    /// Collects the measuring points the pages log (source, step, time, properties) while performance
    /// monitoring is on (appSetting "PerformanceMonitoring.Enabled"); keeps the last MaxEntries of them.
    /// </summary>
    public class PerformanceDataController
    {
        public const int MaxEntries = 10000;

        private readonly ConcurrentQueue<PerformanceEntry> _entries = new ConcurrentQueue<PerformanceEntry>();

        public static PerformanceDataController Instance { get; } = new PerformanceDataController();

        public PerformanceDataController()
        {
            bool enabled;
            // A missing or unparsable setting counts as off; only text that parses as true turns
            // monitoring on.
            Enabled = bool.TryParse(ConfigurationManager.AppSettings["PerformanceMonitoring.Enabled"], out enabled) && enabled;
        }

        public bool Enabled { get; set; }

        public void LogData(string source, string step, params TestRunProperty[] properties)
        {
            if (!Enabled)
                return;
            // Null properties are stored as an empty array, so readers of an entry get no null.
            _entries.Enqueue(new PerformanceEntry(DateTime.UtcNow, source, step, properties ?? new TestRunProperty[0]));
            PerformanceEntry dropped;
            // With 10000 entries queued, adding one more makes the loop drop the single oldest
            // entry.
            while (_entries.Count > MaxEntries && _entries.TryDequeue(out dropped))
            {
            }
        }

        public IList<PerformanceEntry> GetEntries()
        {
            return _entries.ToList();
        }
    }

    public class PerformanceEntry
    {
        public PerformanceEntry(DateTime timeUtc, string source, string step, TestRunProperty[] properties)
        {
            TimeUtc = timeUtc;
            Source = source;
            Step = step;
            Properties = properties;
        }

        public DateTime TimeUtc { get; private set; }

        public string Source { get; private set; }

        public string Step { get; private set; }

        public TestRunProperty[] Properties { get; private set; }
    }
}
