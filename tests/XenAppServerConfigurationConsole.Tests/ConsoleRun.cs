using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Obrotro.GarbeVio.Tools.ServerConfiguration;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;

namespace XenAppServerConfigurationConsole.Tests
{
    /// <summary>
    /// Runs the console under Mono as its users do, on a server that was installed (the installer stand-in)
    /// but never configured, with its own registry, temp folder and log file.
    /// </summary>
    internal sealed class ConsoleRun
    {
        private static readonly string Here = Path.GetDirectoryName(typeof(ConsoleRun).Assembly.Location);

        public ConsoleRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DsnFile = Path.Combine(Folder, "farm.dsn");
            File.WriteAllText(DsnFile, "[ODBC]\r\nDRIVER=SQL Server\r\nSERVER=dbhost\r\nDATABASE=farm\r\n");
            Start("InstalledProductState.exe", "\"" + Path.Combine(Folder, "install") + "\"", false);
        }

        /// <summary>
        /// The installed server of the runs in this process (Mono reads the registry's folder once a process).
        /// </summary>
        private static readonly Lazy<ConsoleRun> InProcess = new Lazy<ConsoleRun>(() =>
        {
            var run = new ConsoleRun();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(run.Folder, "registry"));
            return run;
        });

        /// <summary>
        /// The model as Program fills it from the arguments (the DSN file added), in this process.
        /// </summary>
        public static MainDataModel Model(string arguments)
        {
            var container = new UnityContainer();
            container.RegisterCoreComponents();
            container.RegisterInstance<ILogger>(NullLogger.Instance);
            var commandLine = container.Resolve<CommandLine>();
            commandLine.Parse((arguments + " /DsnFile:" + InProcess.Value.DsnFile).Split(' '));
            var model = container.Resolve<MainDataModel>();
            commandLine.UpdateDataModel(model);
            return model;
        }

        public string Folder { get; private set; }

        public string DsnFile { get; private set; }

        public int ExitCode { get; private set; }

        public string Output { get; private set; }

        public string ImaDirectory
        {
            get { return Path.Combine(Folder, "install", "IMA"); }
        }

        /// <summary>
        /// The console with the arguments and /LogFilename pointing into this run's folder; with a key,
        /// it runs on a terminal (script) where the key answers its prompt.
        /// </summary>
        public ConsoleRun Run(string arguments, string key = null)
        {
            arguments += " /LogFilename:\"" + LogFile + "\"";
            return Start("XenAppServerConfigurationConsole.exe", arguments, key != null, key);
        }

        public ConsoleRun RunWithoutLogSwitch(string arguments)
        {
            return Start("XenAppServerConfigurationConsole.exe", arguments, false);
        }

        public string LogFile
        {
            get { return Path.Combine(Folder, "console.log"); }
        }

        /// <summary>
        /// The text of the log (UTF-16, as the FileLogger writes it).
        /// </summary>
        public string Log(string file = null)
        {
            return File.ReadAllText(file ?? LogFile, Encoding.Unicode);
        }

        private ConsoleRun Start(string program, string arguments, bool onTerminal, string key = null)
        {
            string command = "mono \"" + Path.Combine(Here, program) + "\" " + arguments;
            var info = onTerminal
                ? new ProcessStartInfo("script", "-qec '" + command.Replace("'", "'\\''") + "' /dev/null")
                : new ProcessStartInfo("mono", "\"" + Path.Combine(Here, program) + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            info.EnvironmentVariables["TMPDIR"] = Folder;
            using (var process = Process.Start(info))
            {
                if (key != null)
                {
                    process.StandardInput.Write(key);
                    process.StandardInput.Flush();
                }
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The console's exit codes are negative; the system keeps their low byte.
                ExitCode = (sbyte)(byte)process.ExitCode;
            }
            return this;
        }
    }
}
