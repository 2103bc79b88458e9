/*
 * Builds the file logger before the main parse. It reads its own log-file option, hands the
 * leftover arguments back to the caller, and picks the log path: a timestamped file in the temp
 * folder by default, or the given path with environment variables expanded and made absolute.
 */
using System;
using System.Linq;
using Obrotro;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine;
using System.IO;

namespace XenAppServerConfigurationConsole
{
    sealed class LoggerBuilder
    {
        /// <summary>
        /// Args is replaced by the parameters the parser did not match, the invalid ones included,
        /// so that CommandLine reports them.
        /// </summary>
        public ILogger Create(ref string[] args)
        {
            var results = CommandLineParser.Parse(this, args);
            args = results.UnmatchedParameters.Concat(results.InvalidParameters).ToArray();

            var logFilename = this.LogFilename;
            if (string.IsNullOrEmpty(logFilename))
            {
                var filename = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
                // The suffix has no colons, which Windows file names forbid, so a tool started as
                // Setup.exe logs to Setup_ plus date and time plus .log under the temp folder.
                filename = filename + DateTime.Now.ToString("_yyyy-MM-dd_HH-mm-ss");
                logFilename = Path.Combine(Path.GetTempPath(), filename + ".log");
            }
            else
            {
                logFilename = Environment.ExpandEnvironmentVariables(logFilename);
                // A relative path is resolved against the current directory.
                logFilename = Path.GetFullPath(logFilename);
            }

            return new FileLogger(logFilename);
        }

        [CommandLineParameter(Name = "LogFilename", ShortName = "Log")]
        string LogFilename { get; set; }
    }
}
