using System.Linq;
using Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine;
using Xunit;

namespace XenAppServerConfigurationConsole.Tests
{
    public class CommandLineParserTests
    {
        private sealed class Options
        {
            /// <summary>
            /// Names match without regard to case, so "/pause" sets Pause.
            /// </summary>
            [CommandLineParameter(Name = "Pause")]
            public bool? Pause { get; set; }

            [CommandLineParameter(Name = "Confirm")]
            public bool Confirm { get; set; }

            [CommandLineParameter(Name = "FarmName", ShortName = "NEW_FARM_NAME")]
            public string FarmName { get; set; }

            [CommandLineParameter(Name = "Port")]
            public int? Port { get; set; }

            /// <summary>
            /// With an empty short name, the full name still matches.
            /// </summary>
            [CommandLineParameter(Name = "SimpleDB", ShortName = "")]
            public bool? SimpleDB { get; set; }
        }

        private sealed class Positional
        {
            /// <summary>
            /// Takes a bare argument that carries no switch name.
            /// </summary>
            [CommandLineParameter(IsNameRequired = false)]
            public string File { get; set; }
        }

        [Fact]
        public void Flags_BareIsTrueAndPlusMinusSetTheValue()
        {
            var options = new Options();
            // "/" and "-" both start a switch. Bare or "+" sets true, and a trailing "-" sets
            // false.
            var results = CommandLineParser.Parse(options, new[] { "/pause", "-Confirm+", "/SimpleDB-" });

            Assert.True(options.Pause);
            Assert.True(options.Confirm);
            Assert.False(options.SimpleDB);
            Assert.Equal(3, results.MatchedParameters.Count());
        }

        [Fact]
        public void Values_ColonOrEqualsAndShortNames()
        {
            var options = new Options();
            // Either ":" or "=" separates the value, and a value with a space stays whole. The
            // short name fills FarmName.
            CommandLineParser.Parse(options, new[] { "/NEW_FARM_NAME:My Farm", "-Port=8080" });

            Assert.Equal("My Farm", options.FarmName);
            Assert.Equal(8080, options.Port);
        }

        [Fact]
        public void Unmatched_UnknownNameBadValueOrSecondValue()
        {
            var options = new Options();
            // A bad number leaves Port null. A second value is unmatched and the first kept.
            // "loose" finds no parameter that takes a bare argument.
            var results = CommandLineParser.Parse(options, new[] { "/Bogus", "/Port:eighty", "/FarmName:a", "/FarmName:b", "loose" });

            Assert.Equal(new[] { "/Bogus", "/Port:eighty", "/FarmName:b", "loose" }, results.UnmatchedParameters);
            Assert.Null(options.Port);
            Assert.Equal("a", options.FarmName);
        }

        [Fact]
        public void Invalid_FlagWithoutName()
        {
            // A switch without a name is invalid, not merely unmatched.
            var results = CommandLineParser.Parse(new Options(), new[] { "/", "/:x", "-+" });

            Assert.Equal(3, results.InvalidParameters.Count());
            Assert.Empty(results.MatchedParameters);
        }

        [Fact]
        public void Positional_GoesToTheParameterThatNeedsNoName()
        {
            var options = new Positional();
            CommandLineParser.Parse(options, new[] { "farm.dsn" });

            Assert.Equal("farm.dsn", options.File);
        }
    }
}
