/*
 * Entry point of the console tool. It prints a header, checks for administrator rights, and builds
 * a Unity container holding the core components and a file logger. It then parses the remaining
 * arguments and does one of four things: shows help, runs the LGPO migration, reports bad options,
 * or updates and commits the main data model. The logger is built first and removes its own option
 * from the list that CommandLine parses later. The chosen ExitCode becomes the process exit code,
 * and any exception that escapes to Main sets CommitFailed.
 */
using System;
using System.Linq;
using System.Text;
using Obrotro.GarbeVio.Tools.ServerConfiguration;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;
using System.IO;
using Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    /// Zero is success, AlreadyRunning is the only positive value, and failures are negative.
    /// </summary>
    enum ExitCode { AlreadyRunning = 1, Successful = 0, InvalidCommandLineOptions = -1, UnmatchedParameters = -2, InvalidParamters = -3, CommitFailed = -4 };

    enum CommandlineResult { Successful, InvalidParameters, UnmatchedParameters };

    public sealed class Program
    {
        static readonly Version ObrotroVersion = new Version(1, 1);

        static void Main()
        {
            IUnityContainer container = null;
            try
            {
                var commandLineArgs = GetCommandLineArgs();
                ShowAboutHeader(null);

                MainDataModel.VerifyCurrentUserIsAnAdministrator();

                container = new UnityContainer();
                container.RegisterCoreComponents();
                var loggerBuilder = new LoggerBuilder();
                // After this call, commandLineArgs no longer holds the log-file option, so
                // CommandLine never sees it.
                var logger = loggerBuilder.Create(ref commandLineArgs);
                // The Program constructor resolves ILogger, so this registration must come before
                // it.
                container.RegisterInstance(logger);
                ShowAboutHeader(logger);

                var program = new Program(container);
                program.Run(commandLineArgs);
            }
            catch (Exception e)
            {
                // A failure anywhere in setup or Run, including the administrator check, ends here
                // with exit code -4.
                WriteException(e);
                System.Environment.ExitCode = (int)ExitCode.CommitFailed;
            }
            finally
            {
                // Runs on every path, even when an exception happened before Run checked the
                // instance.
                SingleApplicationInstance.ReleaseInstance();

                if (container != null)
                    container.Dispose();
            }
        }

        private static void ShowAboutHeader(ILogger logger)
        {
            if (logger != null)
            {

                logger.WriteLine(Strings.ProductHeaderName(ObrotroVersion.ToString()));
                logger.WriteLine(Strings.CopyrightNotice("2010"));
                logger.WriteLine();
                logger.WriteLine(Strings.ProgramStartTime(DateTime.Now.ToString()));
                logger.WriteLine();
                // An argument whose upper-cased text contains /ODBCPASSWORD: is replaced in full,
                // so /odbcpassword:abc is logged as /OdbcPassword:******** and the value stays out
                // of the header.
                string odbcPasswordParam = "/OdbcPassword:";
                StringBuilder cmdLineBuilder = new StringBuilder();
                // Re-reads the process command line, so the log shows the full original list with
                // the log-file option included.
                var args = GetCommandLineArgs();
                foreach (string arg in args)
                {
                    if (arg.ToUpper().Contains(odbcPasswordParam.ToUpper()))
                        cmdLineBuilder.Append("/OdbcPassword:******** ");
                    else
                        cmdLineBuilder.Append(arg + " ");
                }
                logger.WriteLine(Strings.CommandLineValues(cmdLineBuilder.ToString()));
                logger.WriteLine();
            }
            else
            {
                Console.WriteLine(Strings.ProductHeaderName(ObrotroVersion.ToString()));
                Console.WriteLine(Strings.CopyrightNotice("2010"));
            }
        }

        readonly IUnityContainer _container;
        /// <summary>
        /// Set at the start of Run; ProcessCommandLine reads it and throws NullReferenceException
        /// if called first.
        /// </summary>
        CommandLine _commandLine;
        readonly ILogger _logger;

        public Program(IUnityContainer container)
        {
            _container = container;
            _logger = container.Resolve<ILogger>();
        }

        void Run(string[] args)
        {
            const string ClassName = "Program";
            using (var functionLogger = this._logger.LogFunction(ClassName, "Run"))
            {
                this._commandLine = this._container.Resolve<CommandLine>();

                ExitCode exitCode;
                if (SingleApplicationInstance.IsFirstInstance())
                {
                    // Only the first instance parses the arguments; a later copy exits with
                    // AlreadyRunning and does not touch the data model.
                    var results = this._commandLine.Parse(args);
                    exitCode = ProcessCommandLine(results);
                }
                else
                {
                    exitCode = ExitCode.AlreadyRunning;
                }

                System.Environment.ExitCode = (int)exitCode;
                _logger.WriteLine();
                _logger.WriteLine(Strings.ExitCode(exitCode.ToString()));
                Console.WriteLine();
                Console.WriteLine(Strings.ExitCode(exitCode.ToString()));
                if (this._commandLine.Pause == true)
                    Pause();
            }
        }

        ExitCode ProcessCommandLine(CommandlineResult results)
        {
            const string ClassName = "Program";
            using (var functionLogger = this._logger.LogFunction<ExitCode>(ClassName, "ProcessCommandLine"))
            {
                // Help and migration take priority over the parse result, so a help request that
                // also has unknown options still exits 0.
                if (_commandLine.NeedsHelp == true)
                {
                    _commandLine.ShowHelp();
                    return functionLogger.ReturnValue = ExitCode.Successful;
                }
                else if (this._commandLine.MigrateToLGPO == true)
                {
                    var migrationModel = this._container.Resolve<MainDataModel>();
                    migrationModel.DoMigrateToLGPO();
                    return functionLogger.ReturnValue = ExitCode.Successful;
                }

                // Successful, and any other value, falls to default.
                switch (results)
                {
                    case CommandlineResult.InvalidParameters:
                        _commandLine.PrintInvalidCommandLineOptions();
                        return functionLogger.ReturnValue = ExitCode.InvalidCommandLineOptions;

                    case CommandlineResult.UnmatchedParameters:
                        _commandLine.PrintUnmatchedParameters();
                        return functionLogger.ReturnValue = ExitCode.UnmatchedParameters;

                    default:
                        try
                        {
                            var model = this._container.Resolve<MainDataModel>();
                            _commandLine.UpdateDataModel(model);

                            var update = true;

                            if (this._commandLine.Confirm == true)
                            {
                                Console.WriteLine();
                                Console.WriteLine(Strings.Confirm);

                                // ReadKey(true) does not echo the key; keys other than Y and N are
                                // ignored, so the loop waits for one of those two.
                                while (true)
                                {
                                    var key = Console.ReadKey(true);
                                    if (key.Key == ConsoleKey.Y)
                                    {
                                        Console.WriteLine(Strings.Confirm_Yes);
                                        break;
                                    }
                                    else if (key.Key == ConsoleKey.N)
                                    {
                                        update = false;
                                        break;
                                    }
                                }
                            }

                            if (update)
                                model.Commit();

                            // The exit code comes from the model's CommitSuccessful flag, even
                            // when the user declined and Commit did not run.
                            return model.CommitSuccessful ? ExitCode.Successful : ExitCode.CommitFailed;
                        }
                        catch (Exception e)
                        {
                            // Errors from resolving, updating or committing the model are logged
                            // with the stack trace and returned as CommitFailed instead of
                            // reaching Main.
                            _logger.LogError(e.Message);
                            _logger.LogError(e.StackTrace);
                            WriteException(e);
                            return ExitCode.CommitFailed;
                        }
                }
            }
        }

        static void Pause()
        {
            Console.WriteLine();
            Console.WriteLine("Paused - Press any key to exit application.");
            Console.ReadKey(true);
        }

        static string[] GetCommandLineArgs()
        {
            var commandLine = Environment.CommandLine;
            // Variables are expanded before the command line is split, so an expanded value is
            // split as if the user had typed it.
            commandLine = Environment.ExpandEnvironmentVariables(commandLine);
            var args = CommandLineParser.CreateCommandLineParameters(commandLine);
            // Drops index 0, which is the program path.
            args = args.Where( (s,i) => i > 0).ToArray();
            return args;
        }

        /// <summary>
        /// Only the message goes to the console.
        /// </summary>
        static void WriteException(Exception e)
        {
            Console.WriteLine();
            Console.WriteLine(Strings.Exception(e.Message));
        }
    }
}
