/*
 * Holds the three argument lists filled by CommandLineParser.Parse; the internal constructor and
 * setters let only this assembly create and fill it.
 */
using System.Collections.Generic;

namespace Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine
{
    public sealed class CommandLineParserResults
    {
        internal CommandLineParserResults()
        {
        }

        public IEnumerable<string> MatchedParameters { get; internal set; }

        public IEnumerable<string> UnmatchedParameters { get; internal set; }

        public IEnumerable<string> InvalidParameters { get; internal set; }
    }
}
