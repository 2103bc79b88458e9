/*
 * Runs the console as a separate process through ConsoleRun and checks its exit code, standard
 * output and UTF-16 log. Each run gets its own temp folder and registry, on a server that is
 * installed but never configured. Tests that look at what the switches set build MainDataModel in
 * this process through ConsoleRun.Model instead. Here a commit stops at Windows-only calls, so
 * "Begin MainDataModel.Commit" in the log marks a run that got past its checks.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace XenAppServerConfigurationConsole.Tests
{
    /// <summary>
    /// The console's jobs, each through Program.Main as a user starts it; what reaches the model and
    /// is not logged before the commit stops, through Program's own calls in this process.
    /// </summary>
    public class ConsoleJobTests
    {
        /// <summary>
        /// These are exit codes as ConsoleRun restores their sign. Usage errors, refused
        /// characters, a declined /Confirm and a log file that cannot be created also end in
        /// CommitFailed.
        /// </summary>
        private const int Successful = 0, InvalidCommandLineOptions = -1, UnmatchedParameters = -2, CommitFailed = -4;

        private static string CreateArguments(ConsoleRun run)
        {
            // These are the fewest switches a Create run needs here; the DSN file path is quoted
            // in case the temp path holds spaces.
            return "/ExecutionMode:Create /FarmName:Farm1 /ObrotroAdministratorAccount:root /OdbcUserName:root "
                   + "/OdbcPassword:secret /DsnFile:\"" + run.DsnFile + "\"";
        }

        [Fact]
        public void Help_PrintsTheSwitchesAndLogsToTheDefaultFile()
        {
            // Without /LogFilename the console names its log itself inside TMPDIR, which
            // ConsoleRun points at the run's folder. The password is passed so the test can see it
            // masked.
            var run = new ConsoleRun().RunWithoutLogSwitch("/? /OdbcPassword:secret");

            Assert.Equal(Successful, run.ExitCode);
            Assert.Contains("/ExecutionMode:[Create | Join | Leave | ImagePrep]", run.Output);
            Assert.Contains("-4 - Commit Failed", run.Output);
            // Single fails unless exactly one log with the default name was written.
            string log = run.Log(Directory.GetFiles(run.Folder, "XenAppServerConfigurationConsole_*.log").Single());
            Assert.Contains("/OdbcPassword:********", log);
            Assert.DoesNotContain("secret", log);
        }

        [Fact]
        public void Create_FillsTheModelFromTheSwitchesAndCommitsUntilWindowsOnlyCalls()
        {
            var run = new ConsoleRun();
            run.Run(CreateArguments(run) + " /ZoneName:Zone2 /CustomXmlServicePort:8080");

            Assert.Equal(CommitFailed, run.ExitCode);
            string log = run.Log();
            // Each model call is logged with its arguments; zoneName comes from /ZoneName.
            Assert.Contains("SaveImaSettings(isNewFarm = True, farmName = \"Farm1\", databaseDriverName = \"ImaSql.dll\", zoneName = \"Zone2\")", log);
            Assert.Contains("SaveDefaultObrotroAdmin(userName = \"root\"", log);
            // The user's DSN file is what IMA connects through.
            Assert.Equal(File.ReadAllText(run.DsnFile), File.ReadAllText(Path.Combine(run.ImaDirectory, "MF20.dsn")));
            // The registry ACL of the credentials fails here; the rollback's service control then reports.
            Assert.Contains("System.ServiceProcess", log);
            Assert.Contains("Exit code: CommitFailed", run.Output);
        }

        [Theory]
        [InlineData("/ExecutionMode:Join /AddLocalAdmin:true", "/AddLocalAdmin cannot be used with /ExecutionMode:Join")]
        [InlineData("/ExecutionMode:Create /FarmName:Farm1 /PrepMsmq:false", "/PrepMsmq cannot be used with /ExecutionMode:Create")]
        [InlineData("/ExecutionMode:ImagePrep /FarmName:Farm1", "/FarmName cannot be used with /ExecutionMode:ImagePrep")]
        [InlineData("/ExecutionMode:Leave /RemoveCurrentServer:false", "/RemoveCurrentServer cannot be used with /ExecutionMode:Leave")]
        [InlineData("/ExecutionMode:Join /OdbcPassword:x", "Required parameter /OdbcUserName is missing")]
        public void EachModeRefusesSwitchesItForbidsOrLacks(string arguments, string message)
        {
            // Each run stops at its switch check before the commit begins, which the absent commit
            // line in the log shows.
            var run = new ConsoleRun().Run(arguments);

            Assert.Equal(CommitFailed, run.ExitCode);
            Assert.Contains(message, run.Output);
            Assert.DoesNotContain("Begin MainDataModel.Commit", run.Log());
        }

        [Theory]
        [InlineData("/PcmFarmName:a=b", "Parameter /PcmFarmName contains invalid characters")]
        [InlineData("/EdgeSightServerName:a<b", "Parameter /EdgeSightServerName contains invalid characters")]
        public void Create_RefusesInvalidCharactersNamingTheSwitch(string argument, string message)
        {
            var run = new ConsoleRun();
            run.Run(CreateArguments(run) + " " + argument);

            Assert.Equal(CommitFailed, run.ExitCode);
            Assert.Contains(message, run.Output);
        }

        [Fact]
        public void MissingPorts_GiveTheModelTheDefaultsOfTheHelp()
        {
            // No port switches are given, and the model gets 27000 for the license server and 80
            // for EdgeSight. Model starts no process.
            var model = ConsoleRun.Model("/ExecutionMode:Create /FarmName:Farm1 /ObrotroAdministratorAccount:root /OdbcUserName:root /OdbcPassword:x");

            Assert.Equal(27000, model.LicenseServerPort);
            Assert.Equal(80, model.EdgeSightServerPort);
        }

        [Fact]
        public void Join_SavesThePasswordManagerSettingsItCollects()
        {
            var model = ConsoleRun.Model("/ExecutionMode:Join /OdbcUserName:root /OdbcPassword:x");

            // The commit stops at the Windows-only calls; its action list is made by then.
            Assert.ThrowsAny<Exception>(() => model.Commit());
            // Each action holds tasks; one of them must call SetPasswordManagerSettings.
            Assert.Contains(model.Actions.SelectMany(action => action.Tasks), task => task.Method.Name == "SetPasswordManagerSettings");
        }

        [Fact]
        public void Commit_WhileACommitRuns_IsRefusedAndLeavesItRunning()
        {
            var model = ConsoleRun.Model("/ExecutionMode:Join /OdbcUserName:root /OdbcPassword:x");
            // Setting the flag by hand makes the model look mid-commit; the refusal must leave the
            // flag set.
            model.IsCommitting = true;

            Assert.Equal("Already committing.", Assert.Throws<InvalidOperationException>(() => model.Commit()).Message);
            Assert.True(model.IsCommitting);
        }

        [Fact]
        public void NotStrict_TurnsAnOverridableUsageErrorIntoAWarning()
        {
            // The message still reaches the output but is logged as a warning, and the run reaches
            // the commit. The exit code is not checked.
            var run = new ConsoleRun().Run("/ExecutionMode:Leave /ZoneName:Zone2 /NotStrict");

            Assert.Contains("/ZoneName cannot be used with /ExecutionMode:Leave", run.Output);
            Assert.Contains("Warning: /ZoneName cannot be used", run.Log());
            Assert.Contains("Begin MainDataModel.Commit", run.Log());
        }

        [Fact]
        public void NotStrict_DoesNotOverrideServerNameWithDsnFile()
        {
            var run = new ConsoleRun();
            // /NotStrict does not relax /ServerName given with /DsnFile: the run names /ServerName
            // and stops before the commit.
            run.Run(CreateArguments(run) + " /ServerName:db2 /NotStrict");

            Assert.Equal(CommitFailed, run.ExitCode);
            Assert.Contains("/ServerName", run.Output);
            Assert.DoesNotContain("Begin MainDataModel.Commit", run.Log());
        }

        [Fact]
        public void Confirm_AnsweredNoSkipsTheCommit()
        {
            var run = new ConsoleRun();
            // With a key, ConsoleRun runs the console on a terminal through script and writes "n",
            // which answers the prompt.
            run.Run(CreateArguments(run) + " /Confirm", "n");

            Assert.Equal(CommitFailed, run.ExitCode);
            Assert.Contains("(Y/N)", run.Output);
            Assert.DoesNotContain("Begin MainDataModel.Commit", run.Log());
        }

        [Fact]
        public void UnknownSwitch_IsListedAsUnmatched()
        {
            // A switch the console does not know gives UnmatchedParameters and is echoed as given.
            var run = new ConsoleRun().Run("/ExecutionMode:Leave /Bogus:1");

            Assert.Equal(UnmatchedParameters, run.ExitCode);
            Assert.Contains("/Bogus:1", run.Output);
        }

        [Fact]
        public void InvalidSwitch_IsListedAsInvalid()
        {
            // A switch with no name gives InvalidCommandLineOptions.
            var run = new ConsoleRun().Run("/ExecutionMode:Leave /:x");

            Assert.Equal(InvalidCommandLineOptions, run.ExitCode);
            Assert.Contains("/:x", run.Output);
        }

        [Fact]
        public void BracesInTheCommandLine_AreLoggedAndTheRunGoesOn()
        {
            var run = new ConsoleRun();
            // The log folder's name is wrapped in braces. The log must still be written there,
            // record the folder and reach the commit.
            string folder = Directory.CreateDirectory(Path.Combine(run.Folder, "{" + Guid.NewGuid() + "}")).FullName;
            string logFile = Path.Combine(folder, "console.log");
            run.RunWithoutLogSwitch("/ExecutionMode:Leave /LogFilename:\"" + logFile + "\"");

            Assert.Contains(folder, run.Log(logFile));
            Assert.Contains("Begin MainDataModel.Commit", run.Log(logFile));
        }

        [Fact]
        public void ALogFileThatCannotBeCreated_EndsInAFailure()
        {
            var run = new ConsoleRun();
            // The "missing" subfolder is never created, so the log file cannot be opened and the
            // run fails.
            run.RunWithoutLogSwitch("/ExecutionMode:Leave /LogFilename:\"" + Path.Combine(run.Folder, "missing", "console.log") + "\"");

            Assert.Equal(CommitFailed, run.ExitCode);
        }

        [Fact]
        public void MigrateToLgpo_OnAServerNeverConfiguredDoesNothing()
        {
            // A fresh ConsoleRun's server has no configuration, so the migration succeeds with
            // nothing to do and says so in the log.
            var run = new ConsoleRun().Run("/MigrateToLGPO");

            Assert.Equal(Successful, run.ExitCode);
            Assert.Contains("No settings to migrate", run.Log());
        }
    }
}
