/*
 * Turns the tool's command-line switches into settings on a MainDataModel. Parse hands this
 * instance and the arguments to CommandLineParser and reports invalid or unmatched switches. The
 * two Print methods then list the offending switches from the saved parser results.
 * UpdateDataModel reads the required ExecutionMode and dispatches to a per-mode Set method. That
 * method copies values into the model, applies defaults and checks which switches may appear
 * together. Each check either throws a logged exception or, when /NotStrict is on and the rule
 * allows it, only writes a warning.
 */
using System;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Unity;
using Obrotro.GarbeVio.Tools;
using Obrotro.GarbeVio.Tools.ServerConfiguration;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.DeleteForRensaRa.CommandLine;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Utils;

namespace XenAppServerConfigurationConsole
{
    /// <summary>
    /// A null property means the switch was not given, and every helper below relies on that. Parse
    /// must run first: UpdateDataModel reads the switch properties and the Print methods read
    /// _parserResults, both of which Parse fills.
    /// </summary>
    internal sealed class CommandLine
    {
        /// <summary>
        /// Scope name passed to every _logger.LogFunction call, so the log shows which method of
        /// this class is running.
        /// </summary>
        private const string ClassName = "CommandLine";
        /// <summary>
        /// Used in three places: the XML service port default, the test that decides whether the
        /// XML service shares its port with Internet services, and the EdgeSight port default.
        /// </summary>
        private const int DefaultXmlServicePort = 80;
        /// <summary>
        /// Applied to LicenseServerPort whenever that switch is absent, even when no license server
        /// name is given.
        /// </summary>
        private const int DefaultLicenseServerPort = 27000;
        /// <summary>
        /// Lowercased in SetOdbcAccount before comparison, so the effective default is 'windows'.
        /// </summary>
        private const string DefaultAuthenticationType = "Windows";
        /// <summary>
        /// Any one of these characters anywhere in /FarmName rejects it, because the check uses
        /// IndexOfAny; for example, 'Farm.One' fails on the dot.
        /// </summary>
        private const string InvalidFarmNameCharacters = @"""'<>/|\;:.*?=[]()#`";
        /// <summary>
        /// Shared by the database, license, SmartAuditor and EdgeSight server name checks; for
        /// example, 'srv_01' fails because the underscore is listed.
        /// </summary>
        private const string InvalidServerCharacters = @"`~!@#$%^&*()=+_[]{}\|;:'""<>/?,";
        /// <summary>
        /// A narrower set than InvalidFarmNameCharacters: '.', ';', ':', '*', '?', brackets,
        /// parentheses and '#' are accepted in /PcmFarmName although they would reject /FarmName.
        /// </summary>
        private const string InvalidPacFarmNameCharacters = @"""'<>/|\=`";

        /// <summary>
        /// Kept after construction because SetDatabaseParams passes it to the database contexts it
        /// builds.
        /// </summary>
        private readonly IUnityContainer _container;
        /// <summary>
        /// Set by Parse and read by PrintInvalidCommandLineOptions and PrintUnmatchedParameters.
        /// Parse sets it back to null on success, so those two methods work only after Parse
        /// returned one of the failure results.
        /// </summary>
        private CommandLineParserResults _parserResults;
        private readonly ILogger _logger;
        /// <summary>
        /// Supplies the current farm name in Join mode and receives a custom SQL Express setup
        /// directory in Create mode.
        /// </summary>
        private readonly IConfigurationProvider _configurationProvider;

        //Command Line Params
        #region

        //Obrotro Config Tool Specific Params
        [CommandLineParameter(Name = "Help", ShortName = "?")]
        public bool? NeedsHelp { get; set; }

        [CommandLineParameter(Name = "Pause")]
        public bool? Pause { get; set; }
        
        [CommandLineParameter(Name = "MigrateToLGPO")]
        public bool? MigrateToLGPO { get; set; }
        
        [CommandLineParameter(Name = "Confirm")]
        public bool? Confirm { get; set; }

        /// <summary>
        /// When true, ShouldNotBeDefined violations and overridable conflicts become warnings, and
        /// the local-administrator checks on the admin and ODBC accounts are skipped. Null counts
        /// as false.
        /// </summary>
        [CommandLineParameter(Name = "NotStrict")]
        public bool? NotStrict { get; set; }

        /// <summary>
        /// Only read with /SimpleDB in Create mode. Join with /SimpleDB refuses it, and alongside a
        /// DSN file it is an overridable conflict.
        /// </summary>
        [CommandLineParameter(Name = "SqlExpressRootDir")]
        internal string SqlExpressRootDir { get; set; }

        //Old DumpEnv Params
        [CommandLineParameter(Name = "ExecutionMode", ShortName = "FARM_SELECTION")]
        private string OperationMode { get; set; }

        /// <summary>
        /// Required and validated only in Create mode. Join takes the farm name from the
        /// configuration provider and does not read this value, and Leave and ImagePrep refuse it.
        /// </summary>
        [CommandLineParameter(Name = "FarmName", ShortName = "NEW_FARM_NAME")]
        private string FarmName { get; set; }

        /// <summary>
        /// Required in Create mode and refused in Join, Leave and ImagePrep. A value with no domain
        /// part is rebuilt as a local-machine account.
        /// </summary>
        [CommandLineParameter(Name = "ObrotroAdministratorAccount")]
        private string ObrotroAdministratorAccount { get; set; }

        /// <summary>
        /// Only an explicit true selects the SQL Express context; null or false means a DSN file is
        /// required instead.
        /// </summary>
        [CommandLineParameter(Name = "SimpleDB", ShortName = "")]
        private bool? SimpleDB { get; set; }

        /// <summary>
        /// With /SimpleDB it is required in Join and refused in Create. Alongside a DSN file it is
        /// a non-overridable conflict, so /NotStrict cannot excuse it.
        /// </summary>
        [CommandLineParameter(Name = "ServerName", ShortName = "")]
        private string ServerName { get; set; }

        /// <summary>
        /// Resolved to a full path relative to the current directory, and the file must exist on
        /// disk.
        /// </summary>
        [CommandLineParameter(Name = "DsnFile", ShortName = "SILENT_DSNFILE")]
        private string DsnFile { get; set; }

        /// <summary>
        /// Accepts 'Windows' or 'Sql' in any letter case; anything else throws
        /// InvalidParamUsageException from SetOdbcAccount.
        /// </summary>
        [CommandLineParameter(Name = "AuthenticationType", ShortName = "")]
        private string AuthenticationType { get; set; }

        /// <summary>
        /// Required in both database branches, because SetOdbcAccount runs before the SimpleDB
        /// choice is made.
        /// </summary>
        [CommandLineParameter(Name = "OdbcUserName", ShortName = "ODBC_USER_NAME")]
        private string OdbcUserName { get; set; }

        /// <summary>
        /// Passes through GetRequiredParam like every other required string, so %NAME% sequences
        /// are expanded from the environment.
        /// </summary>
        [CommandLineParameter(Name = "OdbcPassword", ShortName = "ODBC_PASSWORD")]
        private string OdbcPassword { get; set; }

        [CommandLineParameter(Name = "LicenseServerName", ShortName = "LICENSE_SERVER_NAME")]
        private string LicenseServerName { get; set; }

        /// <summary>
        /// Nullable so that an omitted switch can be told apart from a value. Omitted means 27000.
        /// Giving it without /LicenseServerName is an overridable conflict.
        /// </summary>
        [CommandLineParameter(Name = "LicenseServerPort", ShortName = "LICENSE_SERVER_PORT")]
        private int? LicenseServerPort { get; set; }

        /// <summary>
        /// Only an explicit true takes the prohibiting branch of SetShadowingParams; null and false
        /// both allow the three sub-options below.
        /// </summary>
        [CommandLineParameter(Name = "ProhibitShadowing", ShortName = "SHADOWING_CHOICE")]
        private bool? ProhibitShadowing { get; set; }

        /// <summary>
        /// This switch and the next two are read only when shadowing is allowed and the server is
        /// being configured for the first time.
        /// </summary>
        [CommandLineParameter(Name = "ProhibitRemoteControl", ShortName = "SHADOW_PROHIBIT_REMOTE_ICA")]
        private bool? ProhibitRemoteControl { get; set; }

        [CommandLineParameter(Name = "ForceShadowPopup", ShortName = "SHADOW_PROHIBIT_NO_NOTIFICATION")]
        private bool? ForceShadowPopup { get; set; }

        [CommandLineParameter(Name = "ForceShadowLogging", ShortName = "SHADOW_PROHIBIT_NO_LOGGING")]
        private bool? ForceShadowLogging { get; set; }

        [CommandLineParameter(Name = "SmartAuditorServerName")]
        private string SmartAuditorServerName { get; set; }

        /// <summary>
        /// When absent, the model keeps the ZoneName it already held.
        /// </summary>
        [CommandLineParameter(Name = "ZoneName", ShortName = "ZONE_NAME")]
        private string ZoneName { get; set; }

        /// <summary>
        /// Defaults to 80, and is a conflict when /SkipXmlSetting is true.
        /// </summary>
        [CommandLineParameter(Name = "CustomXmlServicePort", ShortName = "XML_PORT_NUMBER")]
        private int? CustomXmlServicePort { get; set; }

        /// <summary>
        /// This switch and the next default to true when omitted, unlike most bool switches here,
        /// which default to false.
        /// </summary>
        [CommandLineParameter(Name = "AddAnonymousUsersToRemoteDesktopUserGroup", ShortName = "ADD_ANON_USERS")]
        private bool? AddAnonymousUsersToRemoteDesktopUserGroup { get; set; }

        [CommandLineParameter(Name = "AddUsersGroupToRemoteDesktopUserGroup", ShortName = "CREATE_REMOTE_DESKTOP_USERS")]
        private bool? AddUsersGroupToRemoteDesktopUserGroup { get; set; }

        [CommandLineParameter(Name = "AddAuthenticatedUsersToRemoteDesktopUserGroup")]
        private bool? AddAuthenticatedUsersToRemoteDesktopUserGroup { get; set; }

        [CommandLineParameter(Name = "AddLocalAdmin")]
        private bool? AddLocalAdmin { get; set; }
        
        /// <summary>
        /// When true, the model's XmlServicePort and port-sharing flag are left untouched.
        /// </summary>
        [CommandLineParameter(Name = "SkipXmlSetting")]
        private bool? SkipXmlSetting { get; set; }

        /// <summary>
        /// An absent or empty path makes the model use Active Directory instead of a central store.
        /// </summary>
        [CommandLineParameter(Name = "SsoPluginUncPath")]
        private string SsoPluginUncPath { get; set; }

        [CommandLineParameter(Name = "OnlinePluginServerUrl")]
        private string OnlinePluginServerUrl { get; set; }

        [CommandLineParameter(Name = "PcmFarmName")]
        private string PcmFarmName { get; set; }

        [CommandLineParameter(Name = "PcmWorkloadName")]
        private string PcmWorkloadName { get; set; }

        [CommandLineParameter(Name = "EdgeSightCompanyName")]
        private string EdgeSightCompanyName { get; set; }

        [CommandLineParameter(Name = "EdgeSightServerName")]
        private string EdgeSightServerName { get; set; }

        /// <summary>
        /// Defaults to DefaultXmlServicePort (80).
        /// </summary>
        [CommandLineParameter(Name = "EdgeSightServerPort")]
        private int? EdgeSightServerPort { get; set; }

        /// <summary>
        /// Read only in ImagePrep mode, where it defaults to true; Create, Join and Leave refuse
        /// it.
        /// </summary>
        [CommandLineParameter(Name = "RemoveCurrentServer")]
        private bool? RemoveCurrentServer { get; set; }

        /// <summary>
        /// Follows the same mode rules and default as RemoveCurrentServer.
        /// </summary>
        [CommandLineParameter(Name = "PrepMsmq")]
        private bool? PrepMsmq { get; set; }

        [CommandLineParameter(Name = "RemoveAnonymousObrotroAccounts")]
        private bool? RemoveAnonymousObrotroAccounts { get; set; }
        #endregion

        /// <summary>
        /// Resolves the logger and configuration provider once, up front, so a resolution failure
        /// surfaces from this constructor rather than later during parsing.
        /// </summary>
        public CommandLine(IUnityContainer container)
        {
            _container = container;
            _logger = container.Resolve<ILogger>();
            _configurationProvider = _container.Resolve<IConfigurationProvider>();
        }

        /// <summary>
        /// Parse the command line arguments.
        /// </summary>
        /// <param name="args">The command line arguments</param>
        /// <returns>The result of parsing the command line</returns>
        public CommandlineResult Parse(string[] args)
        {
            using (_logger.LogFunction(ClassName, "Parse"))
            {
                // Stored in the field so the Print methods can list the offending switches after a
                // failure return.
                _parserResults = CommandLineParser.Parse(this, args);

                //No default behavior for this tool, so if no parameters are specified, assume the user
                //wants help.
                if(_parserResults.MatchedParameters.Count() == 0)
                {
                    // Help is flagged, but the checks below still run, so a run with only bad
                    // switches reports InvalidParameters or UnmatchedParameters rather than
                    // Successful.
                    NeedsHelp = true;
                }

                //check for invalid parameters
                if ( _parserResults.InvalidParameters.Count() > 0 )
                {
                    // Invalid switches are checked before unmatched ones, so when both occur only
                    // InvalidParameters is reported.
                    return CommandlineResult.InvalidParameters;
                }

                //check for unmatched.
                if ( _parserResults.UnmatchedParameters.Count() > 0 )
                {
                    return CommandlineResult.UnmatchedParameters;
                }

                // Released after success; from here on the Print methods have no results to read.
                _parserResults = null;

                return CommandlineResult.Successful;
            }
        }

        public void UpdateDataModel(MainDataModel dataModel)
        {
            // ExecutionMode is stored on the model before dispatch because SetDatabaseParams and
            // SetLicenseServerParams branch on model.ExecutionMode.
            using (_logger.LogFunction(ClassName, "UpdateDataModel"))
            {
                //The execution mode is the one parameter allowed for all
                //configuration types.
                dataModel.ExecutionMode = GetRequiredExecutionMode();

                // GetRequiredExecutionMode throws for anything but these four modes, so no default
                // branch is needed.
                switch ( dataModel.ExecutionMode )
                {
                    case ExecutionMode.Create:
                        SetCreateFarmParams(dataModel);
                        break;

                    case ExecutionMode.Join:
                        SetJoinFarmParams(dataModel);
                        break;

                    case ExecutionMode.ImagePrep:
                        SetProvisionServerParams(dataModel);
                        break;

                    case ExecutionMode.Leave:
                        // Leave copies nothing into the model; it only checks that no
                        // farm-building switch was given.
                        SetLeaveFarmParams();
                        break;
                }
            }
        }

        #region Common Farm Configuration Params

        /// <summary>
        /// Create mode. The farm name is required and validated first, then the shared settings are
        /// read, then the admin account and local-admin flag, which only Create accepts.
        /// </summary>
        private void SetCreateFarmParams(MainDataModel model)
        {
            model.FarmName = GetFarmName(true);
            SetCommonCreateAndJoinParams(model);

            //Create Farm Specific Params
            SetObrotroAdminAccount(model);
            SetAddLocalAdmin(model);
        }

        /// <summary>
        /// Join mode. The farm name comes from the server's stored configuration, and the admin
        /// account and local-admin switches are refused before the shared settings are read.
        /// </summary>
        private void SetJoinFarmParams(MainDataModel model)
        {
            model.FarmName = GetFarmName(false);

            //Join Farm Specific Params
            ShouldNotBeDefined(()=>ObrotroAdministratorAccount);
            ShouldNotBeDefined(()=>AddLocalAdmin);
            SetCommonCreateAndJoinParams(model);
        }

        /// <summary>
        /// Settings shared by Create and Join. The ImagePrep-only switches are refused first, then
        /// each area is read in turn. Validation failures throw, so the first failing setter stops
        /// the chain and later switches go unchecked in that run.
        /// </summary>
        private void SetCommonCreateAndJoinParams(MainDataModel model)
        {
            ShouldNotBeDefined(()=>RemoveCurrentServer);
            ShouldNotBeDefined(()=>PrepMsmq);
            SetDatabaseParams(model);
            SetLicenseServerParams(model);
            SetShadowingParams(model);
            SetSmartAuditorParams(model);
            SetZoneParams(model);
            SetXmlServiceParams(model);
            SetRemoteDesktopUsers(model);
            SetSingleSignOnParams(model);
            SetOnlinePluginParams(model);
            SetPowerAndCapacityParams(model);
            SetEdgeSightParams(model);
            SetRemoveAnonymousObrotroAccountsParams(model);
        }

        /// <summary>
        /// In the required case, environment variables are expanded before the length test, so the
        /// 32-character limit applies to the expanded text. A 32-character name passes and a
        /// 33-character one throws InvalidParamValueException. The length test runs before the
        /// character test.
        /// </summary>
        private string GetFarmName(bool required)
        {
            string farmName;
            if ( required )
            {
                farmName = GetRequiredParam(()=>FarmName);
                if ( farmName.Length > 32 )
                {
                    _logger.LogError("FarmName is too long, must be less than or equal to 32 characters");
                    throw new InvalidParamValueException("FarmName", farmName);
                }
                if ( farmName.IndexOfAny(InvalidFarmNameCharacters.ToCharArray()) >= 0 )
                {
                    throw new InvalidCharactersExecption("FarmName", InvalidFarmNameCharacters);
                }
            }
            else
            {
                //Otherwise, get the farm name stored in the server
                farmName = _configurationProvider.CurrentFarmName;
            }

            return farmName;
        }

        #endregion


        #region Leave Farm Only

        /// <summary>
        /// Leave refuses every Create and Join switch and both ImagePrep switches; the model
        /// receives nothing beyond ExecutionMode.
        /// </summary>
        private void SetLeaveFarmParams()
        {
            SetCommonLeaveAndProvisionParams();
            ShouldNotBeDefined(()=>RemoveCurrentServer);
            ShouldNotBeDefined(()=>PrepMsmq);
        }

        #endregion

        #region ImagePrep/Provision Only

        /// <summary>
        /// Both flags default to true, so '/ExecutionMode:ImagePrep' alone sets
        /// RemoveServerFromFarm and PrepareMsmqForSysprep; '/PrepMsmq:false' turns off only the
        /// second.
        /// </summary>
        private void SetProvisionServerParams(MainDataModel model)
        {
            SetCommonLeaveAndProvisionParams();

            model.RemoveServerFromFarm = GetOptionParam(()=>RemoveCurrentServer, true);
            model.PrepareMsmqForSysprep = GetOptionParam(()=>PrepMsmq, true);
        }

        /// <summary>
        /// Shared by Leave and ImagePrep. Each listed switch must be null; otherwise
        /// ShouldNotBeDefined throws, or only warns under /NotStrict. Switches not listed here,
        /// such as SkipXmlSetting and RemoveAnonymousObrotroAccounts, are neither read nor refused
        /// in these modes.
        /// </summary>
        private void SetCommonLeaveAndProvisionParams()
        {
            ShouldNotBeDefined(() => FarmName);
            ShouldNotBeDefined(() => ObrotroAdministratorAccount);
            ShouldNotBeDefined(() => SimpleDB);
            ShouldNotBeDefined(() => AuthenticationType);
            ShouldNotBeDefined(() => SqlExpressRootDir);
            ShouldNotBeDefined(() => ServerName);
            ShouldNotBeDefined(() => DsnFile);
            ShouldNotBeDefined(() => OdbcUserName);
            ShouldNotBeDefined(() => OdbcPassword);
            ShouldNotBeDefined(() => LicenseServerName);
            ShouldNotBeDefined(() => LicenseServerPort);
            ShouldNotBeDefined(() => ProhibitShadowing);
            ShouldNotBeDefined(() => ProhibitRemoteControl);
            ShouldNotBeDefined(() => ForceShadowPopup);
            ShouldNotBeDefined(() => ForceShadowLogging);
            ShouldNotBeDefined(() => SmartAuditorServerName);
            ShouldNotBeDefined(() => SsoPluginUncPath);
            ShouldNotBeDefined(() => OnlinePluginServerUrl);
            ShouldNotBeDefined(() => PcmFarmName);
            ShouldNotBeDefined(() => PcmWorkloadName);
            ShouldNotBeDefined(() => EdgeSightCompanyName);
            ShouldNotBeDefined(() => EdgeSightServerName);
            ShouldNotBeDefined(() => EdgeSightServerPort);
            ShouldNotBeDefined(() => ZoneName);
            ShouldNotBeDefined(() => CustomXmlServicePort);
            ShouldNotBeDefined(() => AddAnonymousUsersToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddUsersGroupToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddAuthenticatedUsersToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddLocalAdmin);
        }

        #endregion

        #region 0 Configurtion Params

        private ExecutionMode GetRequiredExecutionMode()
        {
            using (_logger.LogFunction(ClassName, "GetRequiredExecutionMode"))
            {
                // Matching is case-insensitive: 'Create', 'CREATE' and 'create' all map to Create.
                // An unknown value is logged and thrown in its lowercased form.
                string executionMode = GetRequiredParam(() => OperationMode).ToLower();

                switch (executionMode)
                {
                    case "create":
                        return ExecutionMode.Create;

                    case "join":
                        return ExecutionMode.Join;

                    case "imageprep":
                        return ExecutionMode.ImagePrep;

                    case "leave":
                        return ExecutionMode.Leave;

                    default:
                        InvalidParamValueException ex = new InvalidParamValueException("ExecutionMode", executionMode);
                        _logger.LogException(ex);
                        throw ex;
                }
            }
        }

        #endregion


        #region Database configuration params

        /// <summary>
        /// Example: '/SimpleDB /ExecutionMode:Join /ServerName:dbhost' builds a
        /// SqlExpressDatabaseContext pointing at dbhost. In Create mode the SQL Express server is
        /// this machine instead.
        /// </summary>
        private void SetDatabaseParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetDatabaseParams"))
            {
                // Runs first in both branches, so /OdbcUserName and /OdbcPassword are required
                // even with /SimpleDB.
                SetOdbcAccount(model);

                if (SimpleDB != null && SimpleDB == true )
                {
                    // Both conflicts are overridable, so under /NotStrict a DSN file or an
                    // authentication type given here is only warned about, and the DSN file is not
                    // used.
                    CanNotUseWith(()=>DsnFile, ()=>SimpleDB, true);
                    CanNotUseWith(()=>AuthenticationType, ()=>SimpleDB, true);

                    string databaseServerName = Environment.MachineName;

                    // Leave and ImagePrep never reach this method, so only Create and Join are
                    // handled.
                    switch ( model.ExecutionMode )
                    {
                        case ExecutionMode.Create:
                            // The provider's setup source directory is replaced only when a
                            // non-empty value was given.
                            string sqlExpressRootDir = GetOptionParam(() => SqlExpressRootDir);
                            if (!string.IsNullOrEmpty(sqlExpressRootDir))
                            {
                                _configurationProvider.SqlSetupSourceDir = sqlExpressRootDir;
                            }

                            ShouldNotBeDefined(()=>ServerName);
                            break;

                        case ExecutionMode.Join:
                            ShouldNotBeDefined(()=>SqlExpressRootDir);

                            databaseServerName = GetRequiredParam(()=>ServerName);
                            if ( databaseServerName.IndexOfAny(InvalidServerCharacters.ToCharArray()) >= 0 )
                            {
                                throw new InvalidCharactersExecption("ServerName", InvalidServerCharacters);
                            }
                            break;
                    }

                    // Takes the first supported driver whose connection type is Sql, so the order
                    // returned by GetSupportedOdbcDrivers decides which one wins when several
                    // qualify.
                    OdbcDriverInfo info = model
                        .GetSupportedOdbcDrivers()
                        .Where(driver => driver.ConnectionType == ConnectionType.Sql)
                        .FirstOrDefault();

                    model.DatabaseContext = new SqlExpressDatabaseContext(_container)
                                                {
                                                    DriverName = info.DriverName,
                                                    DatabaseServerName = databaseServerName
                                                };
                }
                else
                {
                    string dsnFile = GetRequiredParam(()=>DsnFile);
                    // A relative name such as 'farm.dsn' is resolved against the process's current
                    // directory before the existence test.
                    dsnFile = Path.GetFullPath(dsnFile);
                    if (!File.Exists(dsnFile))
                    {
                        InvalidParamValueException ex = new InvalidParamValueException("DsnFile", Strings.FileNotFound(dsnFile));
                        _logger.LogException(ex);
                        throw ex;
                    }

                    // Non-overridable, so ServerName alongside a DSN file still throws under
                    // /NotStrict; the SqlExpressRootDir conflict below becomes only a warning.
                    CanNotUseWith(()=>ServerName, ()=>DsnFile, false);
                    CanNotUseWith(()=>SqlExpressRootDir, ()=>DsnFile, true);

                    model.DatabaseContext = new CustomDsnDatabaseContext(_container, dsnFile);
                }
            }
        }

        #endregion

        #region License Server Params

        private void SetLicenseServerParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetLicenseServerParams"))
            {
                // GetOptionParam turns a missing name into the empty string, so the IndexOfAny
                // test below needs no null check.
                string licenseServerName = GetOptionParam(()=>LicenseServerName);
                if ( licenseServerName.IndexOfAny(InvalidServerCharacters.ToCharArray()) >= 0 )
                {
                    throw new InvalidCharactersExecption("LicenseServerName", InvalidServerCharacters);
                }
                model.LicenseServerName = licenseServerName;

                // Set even when no license server name is given.
                model.LicenseServerPort = GetOptionParam(()=>LicenseServerPort, DefaultLicenseServerPort);

                if (!string.IsNullOrEmpty(model.LicenseServerName))
                {
                    model.LicenseServerType = LicenseServerType.Standard;
                }
                else
                {
                    //If no license server specified, use 2-hour grace fo new servers or no grace fo
                    //servers being reconfigured, such as new servers trying to join the farm.
                    model.LicenseServerType = (model.ExecutionMode == ExecutionMode.Create)
                        ? LicenseServerType.NoServerEmbeddedSession
                        : LicenseServerType.NoServerNoSession;
                    // Checked against the raw property, so the default 27000 assigned above does
                    // not trigger it. For example, '/LicenseServerPort:27001' without a name
                    // throws unless /NotStrict is on.
                    MustUsedWith(()=>LicenseServerPort, ()=>LicenseServerName, true);
                }
            }
        }

        #endregion

        #region Shadowing Params

        private void SetShadowingParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetShadowingParams"))
            {
                // An omitted switch reads as false, so the sub-options are honoured unless
                // '/ProhibitShadowing:true' was passed.
                model.ProhibitShadowing = GetOptionParam(()=>ProhibitShadowing);

                if (model.ProhibitShadowing == false)
                {
                    // The sub-options apply only on a first-time configuration. Otherwise a
                    // warning goes to both log and console, and the three switches are left
                    // unread.
                    if (model.IsFirstTimeServerConfigured)
                    {
                        model.ProhibitRemoteControlShadowing = GetOptionParam(()=>ProhibitRemoteControl);
                        model.ForceShadowPopup = GetOptionParam(()=>ForceShadowPopup);
                        model.ForceShadowLogging = GetOptionParam(()=>ForceShadowLogging);
                    }
                    else
                    {
                        _logger.LogWarning(Strings.Warning_SettingShadowingMoreThanOnce);
                        Console.WriteLine(Strings.Warning(Strings.Warning_SettingShadowingMoreThanOnce));
                    }
                }
                else
                {
                    // Reached only when ProhibitShadowing is true, so any of the three
                    // sub-switches counts as a conflict here: parentIs is true, which differs from
                    // the required false.
                    CanOnlyUseWhen(()=>ProhibitRemoteControl, ()=>ProhibitShadowing, false, true);
                    CanOnlyUseWhen(()=>ForceShadowPopup, ()=>ProhibitShadowing, false, true);
                    CanOnlyUseWhen(()=>ForceShadowLogging, ()=>ProhibitShadowing, false, true);
                }
            }
        }

        #endregion

        #region SmartAuditor Params

        private void SetSmartAuditorParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetSmartAuditorParams"))
            {
                // An empty string when absent, so the character test needs no null check.
                string smartAuditorServerName = GetOptionParam(()=>SmartAuditorServerName);
                if ( smartAuditorServerName.IndexOfAny(InvalidServerCharacters.ToCharArray()) >= 0 )
                {
                    throw new InvalidCharactersExecption("SmartAuditorServerName", InvalidServerCharacters);
                }

                model.SmartAuditorServerName = smartAuditorServerName;
            }
        }

        #endregion

        #region SSO Params

        private void SetSingleSignOnParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetSingleSignOnParams"))
            {
                model.CpmCentralStoreLocation = GetOptionParam(()=>SsoPluginUncPath);
                // An absent or empty path yields true, meaning Active Directory is used.
                model.CpmUseActiveDirectory = string.IsNullOrEmpty(model.CpmCentralStoreLocation);
            }
        }

        #endregion

        #region Online Plugin Params

        private void SetOnlinePluginParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetOnlinePluginParams"))
            {
                // An empty string when absent; no format check is made on the URL or server name.
                model.PNAgentServerUrl = GetOptionParam(()=>OnlinePluginServerUrl);
            }
        }

        #endregion

        #region Power and Capacity Management Params

        private void SetPowerAndCapacityParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetPowerAndCapacityParams"))
            {
                // Uses the narrower character set, so, for example, 'Pool.1' passes here although
                // it would fail as a /FarmName.
                string farmName = GetOptionParam(()=>PcmFarmName);
                if (farmName.IndexOfAny(InvalidPacFarmNameCharacters.ToCharArray()) >= 0)
                {
                    throw new InvalidCharactersExecption("PcmFarmName", InvalidPacFarmNameCharacters);
                }
                model.PowerManagerFarmName = farmName;

                model.PowerManagerWorkloadName = GetOptionParam(()=>PcmWorkloadName);
            }
        }

        #endregion

        #region EdgeSight Params

        private void SetEdgeSightParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetEdgeSightParams"))
            {
                model.EdgeSightCompanyName = GetOptionParam(()=>EdgeSightCompanyName);

                string serverName = GetOptionParam(()=>EdgeSightServerName);
                if (serverName.IndexOfAny(InvalidServerCharacters.ToCharArray()) >= 0)
                {
                    throw new InvalidCharactersExecption("EdgeSightServerName", InvalidServerCharacters);
                }
                model.EdgeSightServerName = serverName;

                // Example: omitting /EdgeSightServerPort gives 80, while
                // '/EdgeSightServerPort:8080' gives 8080.
                model.EdgeSightServerPort = GetOptionParam(()=>EdgeSightServerPort, DefaultXmlServicePort);
            }
        }

        #endregion

        #region Zone Config Params
        private void SetZoneParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetZoneParams"))
            {
                // The model's current zone name is the fallback, so an omitted switch keeps it.
                model.ZoneName = GetOptionParam(()=>ZoneName, model.ZoneName);
                // UseDefaultZone is only ever set to true here; any other name leaves the value
                // the model already held.
                if ( model.ZoneName == Strings.DefaultZoneName )
                {
                    model.UseDefaultZone = true;
                }
            }
        }

        #endregion

        #region XML Service Params

        private void SetXmlServiceParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetXmlServiceParams"))
            {
                model.SkipXmlSetting = GetOptionParam(()=>SkipXmlSetting);
                // When skipping, the port conflict is overridable and XmlServicePort keeps its
                // prior model value.
                if ( model.SkipXmlSetting )
                {
                    CanNotUseWith(()=>CustomXmlServicePort, ()=>SkipXmlSetting, true);
                }
                else
                {
                    model.XmlServicePort = GetOptionParam(()=>CustomXmlServicePort, DefaultXmlServicePort);
                    // Example: the default 80 sets sharing to true, while
                    // '/CustomXmlServicePort:8080' sets it to false.
                    model.ShareXmlServicePortWithInetServices = (model.XmlServicePort == DefaultXmlServicePort);
                }
            }
        }

        #endregion

        #region Remote Desktop Users Params
        private void SetRemoteDesktopUsers(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetRemoteDesktopUsers"))
            {
                // Anonymous and Users default to true and Authenticated defaults to false, as the
                // help text states.
                model.AddAnonymousUsersToRemoteDesktopUserGroup = GetOptionParam(()=>AddAnonymousUsersToRemoteDesktopUserGroup, true);
                model.AddUsersGroupToRemoteDesktopUserGroup = GetOptionParam(()=>AddUsersGroupToRemoteDesktopUserGroup, true);
                model.AddAuthenticatedUsersToRemoteDesktopUserGroup = GetOptionParam(()=>AddAuthenticatedUsersToRemoteDesktopUserGroup);
            }
        }
        #endregion

        #region Add Local Admin Params

        private void SetAddLocalAdmin(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetAddLocalAdmin"))
            {
                // Reached only in Create mode; Join, Leave and ImagePrep refuse this switch.
                model.AddLocalAdmin = GetOptionParam(()=>AddLocalAdmin);
            }
        }

        #endregion

        #region Obrotro Administrator Account Params

        private void SetObrotroAdminAccount(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetObrotroAdminAccount"))
            {                
                string adminAccount = GetRequiredParam(()=>ObrotroAdministratorAccount);

                // Example: 'admin' has no domain part, so it is passed to CreateAccount with this
                // machine's name. A value whose domain part is non-empty is kept as given.
                if (string.IsNullOrEmpty(AccountUtil.GetDomainName(adminAccount)))
                {
                    //No domain was explicitly specified.
                    //Therefore, make sure the account is available as a localmachine account.
                    adminAccount = AccountUtil.CreateAccount(AccountUtil.GetUserName(adminAccount), Environment.MachineName);
                }

                // Skipped under /NotStrict. A failure throws a plain Exception rather than one of
                // the parameter exception types.
                if (NotStrict == null || NotStrict == false)
                {
                    //Make sure the admin account was made a local admin and that the setting
                    //has propagated into the current process
                    if ( !model.IsLocalAdmin(adminAccount) )
                    {
                        Exception ex = new Exception(Strings.IsNotAvalidAccountName(adminAccount));
                        _logger.LogException(ex);
                        throw ex;
                    }
                }

                model.ObrotroAdministratorAccount = adminAccount;
            }
        }

        #endregion

        #region Odbc Account Params

        private void SetOdbcAccount(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetOdbcAccount"))
            {
                // Both credentials are required, and GetRequiredParam expands any environment
                // variables in them.
                string accountString = GetRequiredParam(()=>OdbcUserName);
                string password = GetRequiredParam(()=>OdbcPassword);

                string username = AccountUtil.GetUserName(accountString);
                string domain = AccountUtil.GetDomainName(accountString);

                // Lowercased before comparison, so 'SQL' and 'Sql' both pass.
                string authenticationType = GetOptionParam(()=>AuthenticationType, DefaultAuthenticationType).ToLower();
                if (authenticationType != "windows" && authenticationType != "sql")
                {
                    InvalidParamUsageException ex = new InvalidParamUsageException("authenticationType", Strings.InvalidParamValueException("authenticationType", authenticationType));
                    _logger.LogException(ex);
                    throw ex;
                }

                if ( authenticationType == "windows" )
                {
                    // A name containing '@' keeps an empty domain instead of receiving the machine
                    // name. For example, with no domain part, 'svc' becomes machine-local while
                    // 'svc@corp' does not.
                    if (string.IsNullOrEmpty(domain) && !username.Contains("@"))
                    {
                        //No domain was explicitly specified.
                        //Therefore, make sure the account is available as a localmachine account.
                        domain = Environment.MachineName;
                    }
                    accountString = AccountUtil.CreateAccount(username, domain);

                    // Skipped under /NotStrict; otherwise an account that IsLocalAdmin rejects
                    // throws InvalidParamValueException.
                    if (NotStrict == null || NotStrict == false)
                    {
                        //Make sure the account was made available and that the setting
                        //has propagated into the current process
                        if (!model.IsLocalAdmin(accountString))
                        {
                            InvalidParamValueException ex = new InvalidParamValueException("OdbcUserName", Strings.IsNotAvalidAccountName(accountString));
                            _logger.LogException(ex);
                            throw ex;
                        }
                    }
                }

                // The blob takes the split username and domain, not accountString. For Windows
                // authentication the domain may be the machine name filled in above; for Sql it is
                // whatever GetDomainName returned.
                model.CredentialBlob = new CredentialBlob(username, domain, password);
            }
        }

        #endregion

        #region Anonymous Obrotro User Params

        private void SetRemoveAnonymousObrotroAccountsParams(MainDataModel model)
        {
            using (_logger.LogFunction(ClassName, "SetRemoveAnonymousObrotroAccountsParams"))
            {
                model.RemoveAnonymousObrotroAccounts = GetOptionParam(()=>RemoveAnonymousObrotroAccounts);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Generic form for required values: anything equal to default(T), such as null or 0,
        /// counts as missing, and the switch name for the error is taken from the expression.
        /// </summary>
        private T GetRequiredParam<T>(Expression<Func<T>> expr)
        {
            Func<T> func = expr.Compile();
            T value = func();

            if (Equals(value, default(T)))
            {
                RequiredParamMissingException ex = new RequiredParamMissingException(TypeInspection.NameOf(expr));
                _logger.LogException(ex);
                throw ex;
            }

            return value;
        }

        /// <summary>
        /// Chosen over the generic overload for string expressions because it is more specific.
        /// Null or empty counts as missing; otherwise %VAR% references are expanded, e.g.
        /// '%COMPUTERNAME%' becomes this machine's name.
        /// </summary>
        private string GetRequiredParam(Expression<Func<string>> expr)
        {
            Func<string> func = expr.Compile();
            string value = func();

            if (string.IsNullOrEmpty(value))
            {
                RequiredParamMissingException ex = new RequiredParamMissingException(TypeInspection.NameOf(expr));
                _logger.LogException(ex);
                throw ex;
            }

            return Environment.ExpandEnvironmentVariables(value);
        }

        /// <summary>
        /// Takes a plain Func because no switch name is needed for an error; a missing value
        /// becomes the empty string.
        /// </summary>
        private static string GetOptionParam(Func<string> func)
        {
            return GetOptionParam(func, string.Empty);
        }

        private static string GetOptionParam(Func<string> func, string defaultValue)
        {
            string value = func();

            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// For value types, an omitted switch yields default(T), so a bool reads as false and an
        /// int as 0.
        /// </summary>
        private static T GetOptionParam<T>(Func<T?> func) where T : struct
        {
            return GetOptionParam(func, default(T));
        }

        private static T GetOptionParam<T>(Func<T?> func, T defaultValue) where T : struct
        {
            T? nullableValue = func();

            // Boxing a null T? gives null, so Equals is true only when the switch was omitted, and
            // an explicit false or 0 is returned as given. For example, LicenseServerPort null
            // gives 27000, while 0 gives 0.
            return Equals(nullableValue, default(T?)) ? defaultValue : (T)nullableValue;
        }

        #endregion

        #region Argument Validation

        /// <summary>
        /// Only null counts as undefined for these nullable switches, so '/AddLocalAdmin:false'
        /// still counts as defined and is refused. Under /NotStrict the message goes to the console
        /// and the log as a warning, and execution continues.
        /// </summary>
        private void ShouldNotBeDefined<T>(Expression<Func<T>> expr)
        {
            Func<T> func = expr.Compile();
            T value = func();

            if (Equals(value, default(T)))
            {
                return;
            }

            string paramName = TypeInspection.NameOf(expr);
            // OperationMode is the raw switch text, so the message echoes the mode as the user
            // typed it.
            string message = Strings.ShouldNotBeDefined(paramName, OperationMode);

            if (NotStrict != null && NotStrict == true)
            {
                Console.WriteLine(message);
                _logger.LogWarning(message);
                return;
            }

            InvalidParamUsageException ex = new InvalidParamUsageException(paramName, message);
            _logger.LogException(ex);
            throw ex;
        }

        /// <summary>
        /// A conflict exists as soon as the first switch is non-default. Only the name of the
        /// second switch is used, because each caller invokes this inside the branch where that
        /// switch applies.
        /// </summary>
        private void CanNotUseWith<TUse, TWith>(Expression<Func<TUse>> useParam, Expression<Func<TWith>> withParam, bool isOverridable)
        {
            Func<TUse> func = useParam.Compile();
            TUse value = func();

            if (!Equals(value, default(TUse)))
            {
                string useName = TypeInspection.NameOf(useParam);
                string withName = TypeInspection.NameOf(withParam);
                string overrideText = isOverridable ? Strings.Override : string.Empty;
                string message = Strings.CanNotUseWith(useName, withName, overrideText);
                HandleInvalidParamUsage(isOverridable, useName, message);
            }
        }

        /// <summary>
        /// Reports the child switch when it is set. The caller invokes this only in the branch
        /// where the parent is absent, so the parent's value is not read here.
        /// </summary>
        private void MustUsedWith<TC, TP>(Expression<Func<TC>> childParam, Expression<Func<TP>> parentParam, bool isOverridable)
        {
            Func<TC> func = childParam.Compile();
            TC value = func();

            if (!Equals(value, default(TC)))
            {
                string parentName = TypeInspection.NameOf(parentParam);
                string childName = TypeInspection.NameOf(childParam);
                string overrideText = isOverridable ? Strings.Override : string.Empty;
                string message = Strings.MustUsedWith(parentName, childName, overrideText);
                HandleInvalidParamUsage(isOverridable, childName, message);
            }
        }

        private void CanOnlyUseWhen<TC>(Expression<Func<TC>> childParam, Expression<Func<bool?>> parentParam, bool whenParentIs, bool isOverridable)
        {
            Func<TC> childFunc = childParam.Compile();
            TC childValue = childFunc();

            Func<bool?> parentFunc = parentParam.Compile();
            bool? parentValue = parentFunc();
            // A null parent reads as false. The child is flagged when it is set and the parent's
            // truth differs from whenParentIs, e.g. whenParentIs false with the parent true.
            bool parentIs = parentValue.HasValue && parentValue.Value;

            if (!Equals(childValue, default(TC)) && parentIs != whenParentIs)
            {
                string parentName = TypeInspection.NameOf(parentParam);
                string childName = TypeInspection.NameOf(childParam);
                string overrideText = isOverridable ? Strings.Override : string.Empty;
                string message = Strings.CanOnlyUseWhen(parentName, whenParentIs.ToString(), childName, overrideText);
                HandleInvalidParamUsage(isOverridable, childName, message);
            }
        }

        private void HandleInvalidParamUsage(bool isOverridable, string paramName, string message)
        {
            //When the parameter usage may be overridden and the user asked for non-strict
            //validation, only warn about it.
            if (isOverridable && NotStrict != null && NotStrict == true)
            {
                // Unlike ShouldNotBeDefined, this warning goes only to the log, not the console.
                _logger.LogWarning(message);
                return;
            }

            InvalidParamUsageException ex = new InvalidParamUsageException(paramName, message);
            _logger.LogException(ex);
            throw ex;
        }

        #endregion
        /// <summary>
        /// Writes each entry of InvalidParameters to both the log and the console. Valid only after
        /// Parse returned InvalidParameters, since a successful Parse clears the results.
        /// </summary>
        public void PrintInvalidCommandLineOptions()
        {
            _logger.WriteLine();
            _logger.WriteLine(Strings.InvalidCommandLineOptions_Header);
            Console.WriteLine();
            Console.WriteLine(Strings.InvalidCommandLineOptions_Header);

            foreach (string parameter in _parserResults.InvalidParameters)
            {
                _logger.WriteLine(parameter);
                Console.WriteLine(parameter);
            }
        }

        /// <summary>
        /// Same pattern for UnmatchedParameters; valid only after Parse returned
        /// UnmatchedParameters.
        /// </summary>
        public void PrintUnmatchedParameters()
        {
            _logger.WriteLine();
            _logger.WriteLine(Strings.UnknownCommandLineOptions_Header);
            Console.WriteLine();
            Console.WriteLine(Strings.UnknownCommandLineOptions_Header);

            foreach (string parameter in _parserResults.UnmatchedParameters)
            {
                _logger.WriteLine(parameter);
                Console.WriteLine(parameter);
            }
        }

        /// <summary>
        /// Prints fixed text and reads no switch values, so the defaults shown here must be kept in
        /// step by hand with the constants and GetOptionParam defaults.
        /// </summary>
        public void ShowHelp()
        {
            Console.WriteLine();
            Console.WriteLine("XenApp Config Options:");
            Console.WriteLine();
            Console.WriteLine("/NotStrict");
            Console.WriteLine("/Confirm");
            Console.WriteLine("/Pause");
            Console.WriteLine("/Log:<log file>");
            Console.WriteLine("/SqlExpressRootDir:<SQL Express Install Src Dir> (Default:..\\SqlExpress_2008)");

            Console.WriteLine("/ExecutionMode:[Create | Join | Leave | ImagePrep]");
            Console.WriteLine("/FarmName:<Farm Name>");
            Console.WriteLine("/ObrotroAdministratorAccount:<Domain Name/User Name>");
            Console.WriteLine("/SimpleDB");
            Console.WriteLine("/ServerName:<Obrotro Server>");
            Console.WriteLine("/DsnFile:<Dsn File>");
            Console.WriteLine("/AuthenticationType:[Windows | Sql] (Default:Windows)");
            Console.WriteLine("/OdbcUserName:<The Odbc User Name>");
            Console.WriteLine("/OdbcPassword:<The Odbc Password>");
            Console.WriteLine("/LicenseServerName:<License Server Name>");
            Console.WriteLine("/LicenseServerPort:<License Port> (Default:27000)");
            Console.WriteLine("/ProhibitShadowing:[True | False] (Default:False)");
            Console.WriteLine("/ProhibitRemoteControl:[True | False] (Default:False)");
            Console.WriteLine("/ForceShadowPopup:[True | False] (Default:False)");
            Console.WriteLine("/ForceShadowLogging:[True | False] (Default:False)");
            Console.WriteLine("/SmartAuditorServerName:<Smart Auditor Server>");
            Console.WriteLine("/ZoneName:<Zone Name> (Default:Default Zone)");
            Console.WriteLine("/CustomXmlServicePort:<Port Number> (Default:80)");
            Console.WriteLine("/AddAnonymousUsersToRemoteDesktopUserGroup:[True | False] (Default:True)");
            Console.WriteLine("/AddUsersGroupToRemoteDesktopUserGroup:[True | False] (Default:True)");
            Console.WriteLine("/AddAuthenticatedUsersToRemoteDesktopUserGroup:[True | False] (Default:False)");
            Console.WriteLine("/AddLocalAdmin:[True | False] (Default:False)");
            Console.WriteLine("/SkipXmlSetting:[True | False] (Default:False)");

            Console.WriteLine("/SsoPluginUncPath:<Unc Path to Central Store> (Default:Use Active Directory)");
            Console.WriteLine("/OnlinePluginServerUrl:<Url (or server name) to the PnAgent Server>");

            Console.WriteLine("/PcmFarmName:<Power and Capacity Management Farm Name>");
            Console.WriteLine("/PcmWorkloadName:<Power and Capacity Management Workload Name>");

            Console.WriteLine("/EdgeSightCompanyName:<EdgeSight Company Name>");
            Console.WriteLine("/EdgeSightServerName:<EdgeSight Server Name>");
            Console.WriteLine("/EdgeSightServerPort:<EdgeSight Server Port> (Default:80)");

            Console.WriteLine("/RemoveCurrentServer:[True | False] (Default:True)");
            Console.WriteLine("/PrepMsmq:[True | False] (Default:True)");
            Console.WriteLine("/RemoveAnonymousObrotroAccounts:[True | False] (Default:False)");

            Console.WriteLine();
            // The left column lists the ShortName values from the attributes above, next to the
            // switches they fill.
            Console.WriteLine("Mapping old tool Parameters to XenApp Config Options:");
            Console.WriteLine();
            Console.WriteLine("FARM_SELECTION           /ExecutionMode:");
            Console.WriteLine("NEW_FARM_NAME            /FarmName:");
            Console.WriteLine("DOMAIN_NAME, USER_NAME   /ObrotroAdministratorAccount:domain\\user");
            Console.WriteLine("SILENT_DSNFILE           /DsnFile:");
            Console.WriteLine("ODBC_USER_NAME           /OdbcUserName:");
            Console.WriteLine("ODBC_PASSWORD            /OdbcPassword:");
            Console.WriteLine("LICENSE_SERVER_NAME      /LicenseServerName:");
            Console.WriteLine("LICENSE_SERVER_PORT      /LicenseServerPort:");
            Console.WriteLine("ZONE_NAME                /ZoneName:");
            Console.WriteLine("XML_PORT_NUMBER          /CustomXmlServicePort:");
            Console.WriteLine("XML_CHOICE               ");
            Console.WriteLine("SHADOWING_CHOICE:Yes             /ProhibitShadowing:false");
            Console.WriteLine("SHADOW_PROHIBIT_REMOTE_ICA       /ProhibitRemoteControl");
            Console.WriteLine("SHADOW_PROHIBIT_NO_NOTIFICATION  /ForceShadowPopup");
            Console.WriteLine("SHADOW_PROHIBIT_NO_LOGGING       /ForceShadowLogging");
            Console.WriteLine("ADD_ANON_USERS                   /AddAnonymousUsersToRemoteDesktopUserGroup");
            Console.WriteLine("CREATE_REMOTE_DESKTOP_USERS      /AddUsersGroupToRemoteDesktopUserGroup");

            Console.WriteLine();
            Console.WriteLine("Return Codes:");
            Console.WriteLine();
            // These are the process exit codes the tool reports (Program's ExitCode).
            Console.WriteLine("0 - Success");
            Console.WriteLine("-1 - Invalid Command-line options");
            Console.WriteLine("-2 - Unmatched Parameters");
            Console.WriteLine("-3 - Invalid Parameters");
            Console.WriteLine("-4 - Commit Failed");
        }



    }
}
