using System;
using System.Diagnostics;
using System.ServiceProcess;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    /// <summary>
    /// The results produced by an external shell execution.
    /// </summary>
    public sealed class ShellResults
    {
        /// <summary>
        /// Constructs a new <see cref="ShellResults"/> instance.
        /// </summary>
        /// <param name="exitCode">The exit code produced by the shell.</param>
        /// <param name="stdOut">The standard output stream produced by the shell.</param>
        /// <param name="stdErr">The standard error stream produced by the shell.</param>
        public ShellResults(int exitCode, System.IO.StreamReader stdOut, System.IO.StreamReader stdErr)
        {
            ExitCode = exitCode;
            // The streams are read to the end here, so the result holds plain strings and does not
            // depend on the streams staying open. A null reader gives an empty string.
            StdOut = stdOut != null ? stdOut.ReadToEnd() : string.Empty;
            StdError = stdErr != null ? stdErr.ReadToEnd() : string.Empty;
        }

        /// <summary>
        /// Exit code result of the shell execution request.
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// Standard output result of the shell execution request.
        /// </summary>
        public string StdOut { get; private set; }

        /// <summary>
        /// Standard error result of the shell execution request.
        /// </summary>
        public string StdError { get; private set; }
    }

    /// <summary>
    /// Utilities for executing external shells.
    /// </summary>
    /// <remarks>
    /// This class allows for launching an external shell specifying the command,
    /// arguments, and a timeout after which execution of the shell process will be
    /// terminated. Additionally, this class will perform redirection for standard
    /// out and standard error out and return these results in the <see cref="ShellResults"/>
    /// class. 
    /// </remarks>
    public static class ShellUtil
    {
        /// <summary>
        /// Execute an external process.
        /// </summary>
        /// <param name="command">The path to the external executable.</param>
        /// <param name="arguments">The arguments to pass along to the executable.</param>
        /// <param name="workingDir">The working directory of the process, or <c>null</c> for the default.</param>
        /// <param name="timeout">The time to wait before forcefully terminating the spawned process.</param>
        /// <returns>Shell results structure.</returns>
        /// <exception cref="ProcessStartException">Failed to start the requested process.</exception>
        /// <exception cref="System.ServiceProcess.TimeoutException">The process did not return in the required time.</exception>
        public static ShellResults RunProcess(string command, string arguments, string workingDir, TimeSpan timeout)
        {
            var processInfo = new ProcessStartInfo(command, arguments);
            processInfo.RedirectStandardOutput = true;
            processInfo.RedirectStandardError = true;
            // Redirecting standard output and error requires UseShellExecute to be false. With
            // shell execution the redirect settings cannot be used.
            processInfo.UseShellExecute = false;
            processInfo.CreateNoWindow = true;
            if (workingDir != null)
            {
                processInfo.WorkingDirectory = workingDir;
            }

            using (var process = Process.Start(processInfo))
            {
                // Process.Start can return null without throwing, so null is converted into the
                // documented start exception.
                if (process == null)
                    throw new ProcessStartException(ExceptionStrings.ShellUtil_CouldNotStartProcess(command));

                using (var stdOut = process.StandardOutput)
                using (var stdErr = process.StandardError)
                {
                    // Both streams are read while the process runs, so a child that writes a lot
                    // of output does not block on a full pipe buffer. The timeout is truncated to
                    // whole milliseconds.
                    var outText = stdOut.ReadToEndAsync();
                    var errText = stdErr.ReadToEndAsync();
                    if (!process.WaitForExit((int)timeout.TotalMilliseconds))
                    {
                        // The child is killed before the exception is thrown, so a timed-out
                        // process is not left running. Any output it produced is discarded.
                        process.Kill();
                        throw new System.ServiceProcess.TimeoutException(ExceptionStrings.ShellUtil_ProcessTimedOut(command));
                    }
                    // The text already read from both streams is handed to the ShellResults
                    // constructor.
                    return new ShellResults(process.ExitCode, ToReader(outText.Result), ToReader(errText.Result));
                }
            }
        }

        private static System.IO.StreamReader ToReader(string text)
        {
            var encoding = new System.Text.UTF8Encoding(false);
            return new System.IO.StreamReader(new System.IO.MemoryStream(encoding.GetBytes(text)), encoding, false);
        }
    }
}
