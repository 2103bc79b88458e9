namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
    using Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine;
    using Unity;

    public static class UnityContainerExtension
    {
        public static void RegisterUiComponents(
            this IUnityContainer container,
            IEnumerable<string> args)
        {
            var commandLine = new CommandLine(args);

            InitializeLogging(commandLine, container);

            var provider = container.Resolve<IConfigurationProvider>();

            provider.SqlSetupSourceDir =
                commandLine.SqlExpressRootDir;

            // The option is inverted: the SQL Server search is on unless NoSqlSearch was given.
            provider.PerformSqlServerLookupSearch =
                !commandLine.NoSqlSearch;

            provider.DonotClearImaStatusOnError =
                commandLine.DonotClearImaStatus;
        }

        private static void InitializeLogging(
            CommandLine commandLine,
            IUnityContainer container)
        {
            var logFilename = commandLine.LogFilename;

            if (string.IsNullOrEmpty(logFilename))
            {
                // With no log name, the file is named after the executable plus a timestamp and
                // placed in the temp folder, so "Setup.exe" gives "Setup_yyyy-MM-dd_HH-mm-ss.log".
                var defaultFilename = Path.GetFileNameWithoutExtension(
                    Environment.GetCommandLineArgs()[0]);

                defaultFilename += DateTime
                    .Now
                    .ToString("_yyyy-MM-dd_HH-mm-ss");

                logFilename = Path.Combine(
                    Path.GetTempPath(),
                    defaultFilename + ".log");
            }
            else
            {
                // Variables such as %TEMP% are expanded, and a relative result is resolved against
                // the current directory.
                var expanded = Environment.ExpandEnvironmentVariables(
                    logFilename);

                logFilename = Path.GetFullPath(expanded);
            }

            var fileLogger = new FileLogger(logFilename);
            // The GUI logger wraps the file logger, and only this wrapper is registered as
            // ILogger.
            var guiLogger = new Logger.GuiLogger(fileLogger);

            container.RegisterInstance<ILogger>(guiLogger);

            // With two components, version.ToString() yields "0.8" for the header line.
            var version = new Version(0, 8);

            guiLogger.WriteLine(
                Strings.ProductHeaderName(
                    version.ToString()));

            guiLogger.WriteLine(
                Strings.CopyrightNotice("2010"));

            guiLogger.WriteLine();

            guiLogger.WriteLine(
                Strings.ProgramStartTime(
                    DateTime.Now.ToString()));

            guiLogger.WriteLine();
        }

        private sealed class CommandLine
        {
            public CommandLine(
                IEnumerable<string> args)
            {
                // Parsing runs in the constructor, so the properties are filled as soon as the
                // object is built.
                CommandLineParser.Parse(this, args);
            }

            [CommandLineParameter(
                Name = "LogFilename",
                ShortName = "Log")]
            internal string LogFilename { get; set; }

            [CommandLineParameter(
                Name = "SqlExpressRootDir")]
            internal string SqlExpressRootDir { get; set; }

            [CommandLineParameter(
                Name = "NoSqlSearch")]
            internal bool NoSqlSearch { get; set; }

            [CommandLineParameter(
                Name = "DonotClearImaStatus")]
            internal bool DonotClearImaStatus { get; set; }
        }
    }
}
