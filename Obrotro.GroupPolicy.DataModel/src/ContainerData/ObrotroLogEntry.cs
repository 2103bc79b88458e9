using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// The log the policy engine writes to: every message is traced as it comes and kept, so
    /// Log.Dump can list them again when an engine call fails.
    /// </summary>
    internal class ObrotroLogEntry : IGPFLog
    {
        private readonly List<IGPFLogEntry> _entries = new List<IGPFLogEntry>();

        public void Add(GPFLogSeverity severity, string message)
        {
            Trace.WriteLine("GPF " + severity + ": " + message);
            lock (_entries)
            {
                _entries.Add(new Entry { Severity = severity, Message = message });
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (_entries)
            {
                return _entries.ToArray().GetEnumerator();
            }
        }

        private sealed class Entry : IGPFLogEntry
        {
            public GPFLogSeverity Severity { get; set; }

            public string Message { get; set; }
        }
    }
}
