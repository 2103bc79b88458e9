/*
 * Names the path segments the provider uses and maps each policy phase to its top-level segment
 * and back again. ServerPolicy appears in paths as "Computer".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Obrotro.GroupPolicy.DataModel;
using Obrotro.GroupPolicy.Filters;

namespace Obrotro.GroupPolicy.PowerShellProvider
{
    internal static class PathElements
    {
        public const string User = "User";
        public const string Server = "Computer";
        public const string Session = "Session";
        public const string Filters = "Filters";
        public const string Settings = "Settings";

        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static PathElements()
        {
            // The reverse map is built from the forward one, so adding a phase needs only one map
            // entry. Lookups by name ignore case, so "computer" resolves to Phase.ServerPolicy. If
            // two phases shared a name, the reverse map would keep only the last one.
            var map = new Dictionary<Phase, string>();
            var reverse = new Dictionary<string, Phase>(StringComparer.CurrentCultureIgnoreCase);

            map[Phase.UserPolicy] = User;
            map[Phase.ServerPolicy] = Server;
            map[Phase.SessionPolicy] = Session;
            
            foreach (var item in map)
                reverse[item.Value] = item.Key;

            PhaseToElement = new ReadOnlyDictionary<Phase, string>(map);
            ElementToPhase = new ReadOnlyDictionary<string, Phase>(reverse);
        }

        public static readonly IDictionary<Phase, string> PhaseToElement;
        public static readonly IDictionary<string, Phase> ElementToPhase;
    }
}
