using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Obrotro.GarbeVio.Tools.ServerConfiguration;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logger;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;
using Xunit;

namespace XenAppServerConfiguration.Tests
{
    /// <summary>
    /// The wizard's start below WPF: App's OnStartup registers the core components and then the UI
    /// components with the command line; the GUI logger records what the wizard logs.
    /// </summary>
    public class StartTests
    {
        private static IUnityContainer Start(params string[] args)
        {
            // Core components first, then the UI ones with the arguments, in OnStartup's order.
            var container = new UnityContainer();
            container.RegisterCoreComponents();
            container.RegisterUiComponents(args);
            return container;
        }

        private static string ReadLog(string path)
        {
            // ReadWrite sharing, because the logger still has the file open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.Unicode))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void CommandLine_SetsTheProviderAndLogsToTheNamedFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "gui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The /Log path below is expanded from this process-wide variable.
            Environment.SetEnvironmentVariable("GUI_TEST_LOGS", folder);

            // /SqlExpressRootDir sets SqlSetupSourceDir, /NoSqlSearch turns the lookup off, and
            // /DonotClearImaStatus keeps the IMA status on errors.
            var container = Start("/Log:%GUI_TEST_LOGS%/gui.log", "/SqlExpressRootDir:" + folder, "/NoSqlSearch", "/DonotClearImaStatus");
            var provider = container.Resolve<IConfigurationProvider>();
            var logger = (GuiLogger)container.Resolve<ILogger>();
            logger.LogError("disk full");

            Assert.Equal(folder, provider.SqlSetupSourceDir);
            Assert.False(provider.PerformSqlServerLookupSearch);
            Assert.True(provider.DonotClearImaStatusOnError);
            string log = ReadLog(Path.Combine(folder, "gui.log"));
            // Every log file starts with the tool's name and version.
            Assert.Contains("Server Configuration Tool, version 0.8", log);
            Assert.Contains("Error: disk full", log);
            // Messages holds the same lines as the file.
            Assert.Contains("Error: disk full", logger.Messages);

            // Without the switches the SQL Server search is on and the IMA status is cleared on errors.
            var defaults = Start("/LogFilename:" + Path.Combine(folder, "defaults.log")).Resolve<IConfigurationProvider>();
            Assert.True(defaults.PerformSqlServerLookupSearch);
            Assert.False(defaults.DonotClearImaStatusOnError);
        }

        [Fact]
        public void GuiLogger_RecordsEachKindOfEntryAndPassesItOn()
        {
            var next = new GuiLogger();
            var logger = new GuiLogger(next);

            // The typed LogFunction ends with "= value" from ReturnValue; the untyped one ends
            // with just the name.
            using (var function = logger.LogFunction<int>("MainViewModel", "Count"))
            {
                logger.LogWarning("slow");
                function.ReturnValue = 3;
            }
            using (logger.LogFunction("MainViewModel", "Cancel"))
            {
                logger.WriteLine("plain");
            }

            Assert.Equal(new[]
                         {
                             "Begin MainViewModel.Count()", "Warning: slow", "End MainViewModel.Count = 3",
                             "Begin MainViewModel.Cancel()", "plain", "End MainViewModel.Cancel"
                         },
                         logger.Messages);
            // A logger made with another passes every entry on, in the same order.
            Assert.Equal(logger.Messages, next.Messages);
        }

        [Fact]
        public void Resources_HoldEveryStringTheWizardReads()
        {
            // The wizard's own Strings (Obrotro.GarbeVio.Tools.ServerConfiguration has a class of that name too) and UiStrings.
            var wizardStrings = typeof(UiStrings).Assembly.GetType(typeof(UiStrings).Namespace + ".Strings+Raw");
            foreach (var raw in new[] { wizardStrings, typeof(UiStrings.Raw) })
            {
                // A null value is a string the wizard reads that the resources lack.
                var missing = raw.GetProperties(BindingFlags.Public | BindingFlags.Static)
                                 .Where(property => property.GetValue(null) == null)
                                 .Select(property => property.Name);
                Assert.Empty(missing);
            }
        }
    }
}
