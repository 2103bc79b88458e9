using System.Diagnostics;
using System.Linq;
using ScriptingLib;

namespace Obrotro.GroupPolicy.Utilities
{
    public static class Log
    {
        /// <summary>
        /// Writes every entry of a policy-engine log to the trace, prefixed with the context, and
        /// returns true when none of them is an error. A null log counts as clean.
        /// </summary>
        public static bool Dump(IGPFLog log, string context)
        {
            if (log == null)
            {
                return true;
            }
            var entries = log.Cast<IGPFLogEntry>().ToArray();
            foreach (IGPFLogEntry entry in entries)
            {
                Trace.WriteLine(context + ": " + entry.Severity + ": " + entry.Message);
            }
            return !entries.Any(e => e.Severity == GPFLogSeverity.Error);
        }
    }
}
