/*
 * Holds the choices made in a server configuration session and applies them to the machine as an
 * ordered list of commit steps. Every editable value is stored in a concurrent property bag, and
 * the bag's change events are passed on as PropertyChanged. The constructor takes the current farm
 * state from IConfigurationProvider and sets the defaults. BeginCommit or Commit then builds the
 * CommitAction list for the current ExecutionMode on the bag's dispatcher thread and runs the
 * actions one after another, updating the progress counters and watching for cancellation. The
 * steps write registry and DSN settings through the provider, call native wrappers, run
 * command-line tools, and run a PowerShell script that sets local group policy. On failure the
 * service is stopped and the stored status is removed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;

using System.DirectoryServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using Unity;

using Obrotro.GarbeVio.Tools;
using Obrotro.GarbeVio.Tools.AsyncProgModel;
using Obrotro.GarbeVio.Tools.NetFirewall;
using Obrotro.GarbeVio.Tools.PresentationModel.Collections;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Utils;


namespace    Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Each bag-backed property is stored under its own property name, so the bag's change event
    /// can be passed on unchanged as PropertyChanged. Properties that read straight from
    /// ConfigurationProvider raise no notification.
    /// </summary>
    public sealed class MainDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the class label in every LogFunction call.
        /// </summary>
        private const string ClassName = "MainDataModel";
        /// <summary>
        /// The Global\ prefix puts the event in the machine-wide kernel namespace, so an event
        /// created by a service in another session can be opened. StartImaService waits on it after
        /// starting the service.
        /// </summary>
        private const string RemoteAccessReadyEvent = @"Global\RemoteAccessReadyEvent";

        /// <summary>
        /// Upper bound for the removal loop, which looks for accounts Anon000 through Anon014.
        /// </summary>
        public const int NumberOfAnonAccountsAddedByInstall = 15;

        /// <summary>
        /// Starting value for XmlServicePort and EdgeSightServerPort. It is also the group policy
        /// default, so an XML port of 80 is written as not configured.
        /// </summary>
        public const int DefaultServicePort = 80;
        /// <summary>
        /// Group policy default for the license server port. A LicenseServerPort equal to this
        /// value is written as not configured instead of as a value.
        /// </summary>
        public const int DefaultPortNumber = 27000;

        /// <summary>
        /// Returned by GpoValue when a value equals its default, so Set-ItemProperty clears the
        /// setting instead of pinning it.
        /// </summary>
        private const string StateNotConfigured = "State NotConfigured";
        private const string SetItem = "Set-ItemProperty LocalGPO:\\Computer\\Unfiltered\\Settings\\";

        /// <summary>
        /// Copied into OperationalTimeout of every DatabaseContext assigned through the property.
        /// </summary>
        private static readonly TimeSpan DbmsStartupTimeout = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Backing store for every bag-backed property and the lock Commit holds while it checks
        /// and sets IsCommitting. Its Dispatcher is the thread on which Actions is rebuilt.
        /// </summary>
        private readonly ConcurrentPropertyBag _propertyBag;
        /// <summary>
        /// Cleared and refilled by InitializeActions at the start of each commit, always on the
        /// bag's dispatcher thread.
        /// </summary>
        private readonly ObservableCollection<CommitAction> _actions;

        /// <summary>
        /// Access-backed context set up in the constructor and kept apart from the DatabaseContext
        /// property. Only CreateLhcDatabaseCatalog uses it, in both create and join mode.
        /// </summary>
        private readonly DatabaseContext _lhcDatabaseContext;

        private readonly UnsafeNativeImaMethods _nativeIma;
        private readonly UnsafeNativeWindowsMethods _nativeWindows;

        private readonly ILogger _logger;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kept after construction because SetXmlServiceSettings passes it to FirewallUtil.
        /// </summary>
        public IUnityContainer Container { get; private set; }
        public IConfigurationProvider ConfigurationProvider { get; private set; }

        /// <summary>
        /// Decides which action list InitializeActions builds. The constructor starts it at
        /// JoinFarm when the server is already provisioned and at CreateFarm otherwise.
        /// </summary>
        public ExecutionMode ExecutionMode
        {
            get { return Get<ExecutionMode>("ExecutionMode"); }
            set { Set("ExecutionMode", value); }
        }

        /// <summary>
        /// This and the next two flags are read from the provider in the constructor and read again
        /// at the end of UpdateImaStatus. The create and join lists read them to decide whether to
        /// leave the farm first, stop the service, or do neither.
        /// </summary>
        public bool IsImaProvisioned
        {
            get { return Get<bool>("IsImaProvisioned"); }
            set { Set("IsImaProvisioned", value); }
        }

        public bool IsImaReady
        {
            get { return Get<bool>("IsImaReady"); }
            set { Set("IsImaReady", value); }
        }

        public bool IsImaJoined
        {
            get { return Get<bool>("IsImaJoined"); }
            set { Set("IsImaJoined", value); }
        }

        /// <summary>
        /// Set only in the constructor, as provisioned-or-joined; UpdateImaStatus does not
        /// recompute it.
        /// </summary>
        public bool IsImaConfigured
        {
            get { return Get<bool>("IsImaConfigured"); }
            set { Set("IsImaConfigured", value); }
        }

        /// <summary>
        /// Passed to SaveImaSettings, VerifyFarmName and InitializeImaTree.
        /// </summary>
        public string FarmName
        {
            get { return Get<string>("FarmName"); }
            set { Set("FarmName", value); }
        }

        /// <summary>
        /// Holds one combined account string. AccountUtil.GetUserName and GetDomainName split it
        /// each time it is used for the admin steps.
        /// </summary>
        public string ObrotroAdministratorAccount
        {
            get { return Get<string>("ObrotroAdministratorAccount"); }
            set { Set("ObrotroAdministratorAccount", value); }
        }

        public bool RemoveAnonymousObrotroAccounts
        {
            get { return Get<bool>("RemoveAnonymousObrotroAccounts"); }
            set { Set("RemoveAnonymousObrotroAccounts", value); }
        }

        public LicenseServerType LicenseServerType
        {
            get { return Get<LicenseServerType>("LicenseServerType"); }
            set { Set("LicenseServerType", value); }
        }

        /// <summary>
        /// Used by SetLicenseServerSettings and, together with the port, by the local group policy
        /// script.
        /// </summary>
        public string LicenseServerName
        {
            get { return Get<string>("LicenseServerName"); }
            set { Set("LicenseServerName", value); }
        }

        public int LicenseServerPort
        {
            get { return Get<int>("LicenseServerPort"); }
            set { Set("LicenseServerPort", value); }
        }

        /// <summary>
        /// Read straight from the provider each time, so it raises no PropertyChanged.
        /// SetShadowingSettings asks the provider directly for the same value.
        /// </summary>
        public bool IsFirstTimeServerConfigured
        {
            get { return ConfigurationProvider.IsFirstTimeServerConfigured; }
        }

        /// <summary>
        /// This flag and the three below are packed together by EncryptShadowRestriction, and only
        /// on a first-time configuration.
        /// </summary>
        public bool ProhibitShadowing
        {
            get { return Get<bool>("ProhibitShadowing"); }
            set { Set("ProhibitShadowing", value); }
        }

        public bool ProhibitRemoteControlShadowing
        {
            get { return Get<bool>("ProhibitRemoteControlShadowing"); }
            set { Set("ProhibitRemoteControlShadowing", value); }
        }

        public bool ForceShadowPopup
        {
            get { return Get<bool>("ForceShadowPopup"); }
            set { Set("ForceShadowPopup", value); }
        }

        public bool ForceShadowLogging
        {
            get { return Get<bool>("ForceShadowLogging"); }
            set { Set("ForceShadowLogging", value); }
        }

        public bool IsPNAgentInstalled
        {
            get { return ConfigurationProvider.IsPNAgentInstalled; }
        }

        public string PNAgentServerUrl
        {
            get { return Get<string>("PNAgentServerUrl"); }
            set { Set("PNAgentServerUrl", value); }
        }

        public bool IsPowerManagerInstalled
        {
            get { return ConfigurationProvider.IsPowerManagerInstalled; }
        }

        public string PowerManagerFarmName
        {
            get { return Get<string>("PowerManagerFarmName"); }
            set { Set("PowerManagerFarmName", value); }
        }

        public string PowerManagerWorkloadName
        {
            get { return Get<string>("PowerManagerWorkloadName"); }
            set { Set("PowerManagerWorkloadName", value); }
        }

        public bool IsSmartAuditorInstalled
        {
            get { return ConfigurationProvider.IsSmartAuditorInstalled; }
        }

        public string SmartAuditorServerName
        {
            get { return Get<string>("SmartAuditorServerName"); }
            set { Set("SmartAuditorServerName", value); }
        }

        public bool IsGroupPolicyInstalled
        {
            get { return ConfigurationProvider.IsGroupPolicyInstalled; }
        }

        /// <summary>
        /// Passed with CpmCentralStoreLocation to SavePasswordManagerSettings. That step has no
        /// installed check, so these values are saved in every create and join commit.
        /// </summary>
        public bool CpmUseActiveDirectory
        {
            get { return Get<bool>("CpmUseActiveDirectory"); }
            set { Set("CpmUseActiveDirectory", value); }
        }

        public string CpmCentralStoreLocation
        {
            get { return Get<string>("CpmCentralStoreLocation"); }
            set { Set("CpmCentralStoreLocation", value); }
        }

        public bool IsEdgeSightInstalled
        {
            get { return ConfigurationProvider.IsEdgeSightInstalled; }
        }

        public string EdgeSightCompanyName
        {
            get { return Get<string>("EdgeSightCompanyName"); }
            set { Set("EdgeSightCompanyName", value); }
        }

        public string EdgeSightServerName
        {
            get { return Get<string>("EdgeSightServerName"); }
            set { Set("EdgeSightServerName", value); }
        }

        public int EdgeSightServerPort
        {
            get { return Get<int>("EdgeSightServerPort"); }
            set { Set("EdgeSightServerPort", value); }
        }

        public bool UseDefaultZone
        {
            get { return Get<bool>("UseDefaultZone"); }
            set { Set("UseDefaultZone", value); }
        }

        public string ZoneName
        {
            get { return Get<string>("ZoneName"); }
            set { Set("ZoneName", value); }
        }

        public bool IsXmlServiceBeingSharedWithIIS
        {
            get { return ConfigurationProvider.IsXmlServiceBeingSharedWithIIS; }
        }

        /// <summary>
        /// When false, SetXmlServiceSettings first checks that XmlServicePort is not already in use
        /// and throws if it is.
        /// </summary>
        public bool ShareXmlServicePortWithInetServices
        {
            get { return Get<bool>("ShareXmlServicePortWithInetServices"); }
            set { Set("ShareXmlServicePortWithInetServices", value); }
        }

        public int XmlServicePort
        {
            get { return Get<int>("XmlServicePort"); }
            set { Set("XmlServicePort", value); }
        }

        public bool IsPasswordManagerInstalled
        {
            get { return ConfigurationProvider.IsPasswordManagerInstalled; }
        }

        public bool AddAnonymousUsersToRemoteDesktopUserGroup
        {
            get { return Get<bool>("AddAnonymousUsersToRemoteDesktopUserGroup"); }
            set { Set("AddAnonymousUsersToRemoteDesktopUserGroup", value); }
        }

        public bool AddUsersGroupToRemoteDesktopUserGroup
        {
            get { return Get<bool>("AddUsersGroupToRemoteDesktopUserGroup"); }
            set { Set("AddUsersGroupToRemoteDesktopUserGroup", value); }
        }

        public bool AddAuthenticatedUsersToRemoteDesktopUserGroup
        {
            get { return Get<bool>("AddAuthenticatedUsersToRemoteDesktopUserGroup"); }
            set { Set("AddAuthenticatedUsersToRemoteDesktopUserGroup", value); }
        }

        public bool AddLocalAdmin
        {
            get { return Get<bool>("AddLocalAdmin"); }
            set { Set("AddLocalAdmin", value); }
        }

        /// <summary>
        /// When true, SetXmlServiceSettings returns at once: no port check, no tool run and no
        /// firewall rule.
        /// </summary>
        public bool SkipXmlSetting
        {
            get { return Get<bool>("SkipXmlSetting"); }
            set { Set("SkipXmlSetting", value); }
        }

        public bool IsMsmqInstalled
        {
            get { return ConfigurationProvider.IsMsmqInstalled; }
        }

        /// <summary>
        /// In provisioning mode, true makes the first step LeaveFarm instead of a plain service
        /// stop, and UpdateImaStatus then sets the joining state.
        /// </summary>
        public bool RemoveServerFromFarm
        {
            get { return Get<bool>("RemoveServerFromFarm"); }
            set { Set("RemoveServerFromFarm", value); }
        }

        public bool PrepareMsmqForSysprep
        {
            get { return Get<bool>("PrepareMsmqForSysprep"); }
            set { Set("PrepareMsmqForSysprep", value); }
        }

        /// <summary>
        /// Set to true only inside Commit's lock, and cleared in Commit's finally block by the call
        /// that set it.
        /// </summary>
        public bool IsCommitting
        {
            get { return Get<bool>("IsCommitting"); }
            set { Set("IsCommitting", value); }
        }

        /// <summary>
        /// Also read by Commit before each action starts, so a request stops the loop at the next
        /// action boundary.
        /// </summary>
        public bool CancelCommitRequested
        {
            get { return Get<bool>("CancelCommitRequested"); }
            set
            {
                // Set returns true only when the stored value changed, so setting true twice
                // forwards the request to the action only once.
                bool cancelRequestedChanged = Set("CancelCommitRequested", value);
                if (cancelRequestedChanged)
                {
                    // notify the current action that it should stop.
                    CommitAction action = CurrentAction;
                    if (action != null)
                    {
                        // Only a change to true is forwarded. Setting it back to false does not
                        // clear the action's own CancelRequested.
                        if (value)
                        {
                            action.CancelRequested = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Written only at the end of Commit; outside callers can read it but not set it.
        /// </summary>
        public bool CommitSuccessful
        {
            get { return Get<bool>("CommitSuccessful"); }
            private set { Set("CommitSuccessful", value); }
        }

        public bool CommitFailed
        {
            get { return Get<bool>("CommitFailed"); }
            set { Set("CommitFailed", value); }
        }

        public ObservableCollection<CommitAction> Actions
        {
            get { return _actions; }
        }

        /// <summary>
        /// Commit sets this to each action before checking for cancellation. After a cancel it
        /// therefore points at the action that was about to start, and cancel requests are
        /// forwarded to that action.
        /// </summary>
        public CommitAction CurrentAction
        {
            get { return Get<CommitAction>("CurrentAction"); }
            set { Set("CurrentAction", value); }
        }

        /// <summary>
        /// Progress denominator. Commit sets it to 1 at the start, and InitializeActions then
        /// replaces it with the sum of every action's task count.
        /// </summary>
        public int TotalTasks
        {
            get { return Get<int>("TotalTasks"); }
            set { Set("TotalTasks", value); }
        }

        /// <summary>
        /// Raised by one for each TaskCompleted event of an action in the current commit.
        /// </summary>
        public int TotalTasksCompleted
        {
            get { return Get<int>("TotalTasksCompleted"); }
            set { Set("TotalTasksCompleted", value); }
        }

        public DatabaseContext DatabaseContext
        {
            get { return Get<DatabaseContext>("DatabaseContext"); }
            set
            {
                // On a real change, the current CredentialBlob and the startup timeout are pushed
                // into the new context. Together with the CredentialBlob setter, this means the
                // context ends up holding the blob whichever of the two is assigned first.
                if (Set("DatabaseContext", value))
                {
                    if (value != null)
                    {
                        value.CredentialBlob = CredentialBlob;
                        value.OperationalTimeout = DbmsStartupTimeout;
                    }
                }
            }
        }

        public CredentialBlob CredentialBlob
        {
            get { return Get<CredentialBlob>("CredentialBlob"); }
            set
            {
                // Keeps an already assigned DatabaseContext in step with the new blob. If no
                // context is set yet, the DatabaseContext setter copies the blob when one is set.
                if (Set("CredentialBlob", value))
                {
                    DatabaseContext db = DatabaseContext;
                    if (db != null)
                    {
                        db.CredentialBlob = value;
                    }
                }
            }
        }

        /// <summary>
        /// Throws ServerConfigurationException with MustBeAnAdmin when WindowsIdentity.GetCurrent
        /// returns null or the principal is not in the built-in Administrators role; otherwise
        /// returns normally.
        /// </summary>
        public static void VerifyCurrentUserIsAnAdministrator()
        {
            WindowsIdentity currentPrincipal = WindowsIdentity.GetCurrent();
            bool currentPrincipalIsAdmin = false;
            if (currentPrincipal != null)
            {
                WindowsPrincipal currentWindowsPrincipal = new WindowsPrincipal(currentPrincipal);
                currentPrincipalIsAdmin = currentWindowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            if (!currentPrincipalIsAdmin)
            {
                throw new ServerConfigurationException(ServerConfigurationErrorCode.MustBeAnAdmin,
                                                       ExceptionStrings.MustBeAnAdministrator);
            }
        }

        public MainDataModel(IUnityContainer container)
        {
            Container = container;
            // Resolved first, because the rest of construction runs inside its LogFunction scope.
            _logger = Container.Resolve<ILogger>();
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, ClassName))
            {
                ConfigurationProvider = Container.Resolve<IConfigurationProvider>();

                _nativeIma = Container.Resolve<UnsafeNativeImaMethods>();
                _nativeWindows = Container.Resolve<UnsafeNativeWindowsMethods>();

                _propertyBag = new ConcurrentPropertyBag();
                // Subscribed before any property is set, so the values set below already raise
                // PropertyChanged under the property names.
                _propertyBag.PropertyChanged += (sender, args) => OnPropertyChanged(args.PropertyName);

                _actions = new ObservableCollection<CommitAction>();

                IsImaProvisioned = ConfigurationProvider.IsImaProvisioned;
                IsImaReady = ConfigurationProvider.IsImaReady;
                IsImaJoined = ConfigurationProvider.IsImaJoined;

                // For example, a server not provisioned but joined (false, true) counts as
                // configured, and so does a provisioned one. Only false, false gives false.
                IsImaConfigured = IsImaProvisioned || IsImaJoined;

                FarmName = ConfigurationProvider.CurrentFarmName;
                PowerManagerWorkloadName = ConfigurationProvider.PowerManagerWorkloadName;

                // The create or join mode is chosen from provisioning alone. A caller must set
                // ProvisionServer or LeaveFarm explicitly.
                ExecutionMode = IsImaProvisioned ? ExecutionMode.JoinFarm : ExecutionMode.CreateFarm;

                AddAnonymousUsersToRemoteDesktopUserGroup = true;
                AddUsersGroupToRemoteDesktopUserGroup = true;

                CpmUseActiveDirectory = true;

                UseDefaultZone = true;
                ZoneName = Strings.DefaultZoneName;

                ShareXmlServicePortWithInetServices = true;
                
                XmlServicePort = DefaultServicePort;
                EdgeSightServerPort = DefaultServicePort;
                
                RemoveServerFromFarm = true;
                PrepareMsmqForSysprep = true;

                // The default admin is the interactive user, combined with the user's domain by
                // AccountUtil.
                ObrotroAdministratorAccount = AccountUtil.CreateAccount(Environment.UserName, Environment.UserDomainName);

                // The local host cache store is an Access database whose file and DSN paths come
                // from the provider.
                AccessDatabaseContext lhcDb = Container.Resolve<AccessDatabaseContext>();
                lhcDb.DriverName = Strings.Lhc_AccessDriverName;
                lhcDb.DatabaseFileName = ConfigurationProvider.GetLhcDatabaseFullFileName();
                lhcDb.DsnName = ConfigurationProvider.GetLhcDsnFullFileName();
                lhcDb.PathToDsn = Strings.Lhc_PathToDsn;
                _lhcDatabaseContext = lhcDb;
            }
        }

        /// <summary>
        /// Looks the name up on the local system (empty system name). It returns true whenever
        /// LookupAccountName returns without throwing and false on any exception, and records the
        /// result on the function logger.
        /// </summary>
        public bool IsLocalAdmin(string accountName)
        {
            bool result;
            using(IFunctionLogger<bool> logger = _logger.LogFunction<bool>(ClassName, "IsLocalAdmin", () => accountName))
            {
                try
                {
                    _nativeWindows.LookupAccountName(String.Empty, accountName);
                    result = logger.ReturnValue = true;
                }
                catch
                {
                    result = logger.ReturnValue = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls straight into DatabaseContext, so the property must be set. It runs as the first
        /// step of the create-datastore action.
        /// </summary>
        public void TestDatabaseConnection()
        {
            using (_logger.LogFunction(ClassName, "TestDatabaseConnection"))
            {
                DatabaseContext.TestConnection();
            }
        }

        /// <summary>
        /// Each function maps a driver name to a ConnectionType, or to None when it does not match.
        /// The SQL Server name must match exactly, ignoring case, while the two Oracle entries
        /// match by prefix.
        /// </summary>
        private static readonly IEnumerable<Func<string, ConnectionType>> ConnectionTypeMatchFuncs = new Func<string, ConnectionType>[]
                                                                                                         {
                                                                                                             s => s.Equals(Strings.OdbcDriverName_SqlServer, StringComparison.CurrentCultureIgnoreCase) ? ConnectionType.SqlServer : ConnectionType.None,
                                                                                                             s => s.StartsWith(Strings.OdbcDriverName_Oracle, StringComparison.CurrentCultureIgnoreCase) ? ConnectionType.Oracle : ConnectionType.None,
                                                                                                             s => s.StartsWith(Strings.OdbcDriverName_SpanishOracle, StringComparison.CurrentCultureIgnoreCase) ? ConnectionType.Oracle : ConnectionType.None
                                                                                                         };
        /// <summary>
        /// Always listed first, whether or not the registry reports any drivers. It pairs the
        /// SqlServerExpress type with the SQL Server driver name.
        /// </summary>
        private static readonly IEnumerable<OdbcDriverInfo> AlwaysSupportedOdbcDrivers = new[]
                                                                                            {
                                                                                                new OdbcDriverInfo(ConnectionType.SqlServerExpress, Strings.OdbcDriverName_SqlServer)
                                                                                            };
        /// <summary>
        /// Each installed driver name is run through the match functions, and the first non-None
        /// result becomes its type. Names that match no function are dropped. For example,
        /// installed names [the SQL Server name, a name starting with the Oracle prefix, any other
        /// name] give the Express entry, then SqlServer and Oracle entries; the third name is
        /// dropped. Distinct then removes entries that compare equal under OdbcDriverInfo's own
        /// equality.
        /// </summary>
        public IEnumerable<OdbcDriverInfo> GetSupportedOdbcDrivers()
        {
            IEnumerable<OdbcDriverInfo> supportedOdbcDriversFromSystem;
            List<OdbcDriverInfo> configurableOdbcDrivers;
            IEnumerable<OdbcDriverInfo> result;
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "GetSupportedOdbcDrivers"))
            {
                // Nothing is read here yet. The installed names are enumerated when AddRange runs
                // below.
                supportedOdbcDriversFromSystem =
                    ConfigurationProvider.InstalledOdbcDriverNames
                        .Select(
                            driverName =>
                            new
                                {
                                    driverName,
                                    connectionType =
                                ConnectionTypeMatchFuncs.Select(matchFunc => new { matchFunc, matchResult = matchFunc(driverName) })
                                       .Where(match => match.matchResult != ConnectionType.None)
                                       .Select(match => match.matchResult).FirstOrDefault()
                                }).Where(driver => driver.connectionType != ConnectionType.None).Select(
                                    driver => new OdbcDriverInfo(driver.connectionType, driver.driverName));

                configurableOdbcDrivers = new List<OdbcDriverInfo>();

                configurableOdbcDrivers.AddRange(AlwaysSupportedOdbcDrivers); // enable sqlexpress driver
                configurableOdbcDrivers.AddRange(supportedOdbcDriversFromSystem); // driverInfos obtained from the registry
                // Distinct is deferred, so duplicates are removed only when the caller enumerates
                // the result.
                result = configurableOdbcDrivers.Distinct();
            }

            return result;
        }

        /// <summary>
        /// Asynchronous counterpart of Commit. It queues AsyncCommit on the thread pool and returns
        /// the same AsyncResultNoResult, which AsyncCommit later completes.
        /// </summary>
        public IAsyncResult BeginCommit(AsyncCallback callback, object state)
        {
            AsyncResultNoResult result;
            IAsyncResult asyncResult;
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "BeginCommit"))
            {
                result = new AsyncResultNoResult(callback, state);
                ThreadPool.QueueUserWorkItem(AsyncCommit, result);
                asyncResult = result;
            }
            return asyncResult;
        }

        /// <summary>
        /// Must receive the object returned by BeginCommit; any other IAsyncResult type fails the
        /// cast with InvalidCastException.
        /// </summary>
        public void EndCommit(IAsyncResult asyncResult)
        {
            AsyncResultNoResult result = (AsyncResultNoResult)asyncResult;
            result.EndInvoke();
        }

        /// <summary>
        /// Runs Commit on a pool thread. A success completes the result with null; any exception is
        /// caught and stored in the result instead of escaping the thread.
        /// </summary>
        private void AsyncCommit(object asyncResult)
        {
            AsyncResultNoResult result;
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "AsyncCommit"))
            {
                result = (AsyncResultNoResult)asyncResult;
                try
                {
                    Commit();
                    result.SetAsCompleted(null, false);
                }
                catch (Exception err)
                {
                    result.SetAsCompleted(err, false);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread, and can be called directly as well as through
        /// BeginCommit. A second call while one is running throws InvalidOperationException.
        /// </summary>
        public void Commit() 
        {
            bool commitSuccessful = false;
            bool commitFailed = false;
            bool committing = false;
            
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "Commit"))
            {
                try
                {
                    // Checking and setting IsCommitting under one lock means only one of two
                    // concurrent callers gets past this block. The refused caller leaves
                    // committing false.
                    lock (_propertyBag)
                    {
                        if (IsCommitting)
                        {
                            InvalidOperationException err = new InvalidOperationException("Already committing.");
                            _logger.LogException(err);
                            throw err;
                        }

                        // Counters, cancel flag and outcome flags are reset before each run, so a
                        // reused model does not show the previous commit's values.
                        TotalTasksCompleted = 0;
                        TotalTasks = 1;
                        CancelCommitRequested = false;

                        CommitSuccessful = false;
                        CommitFailed = false;

                        CurrentAction = null;

                        IsCommitting = true;
                        committing = true;
                    }

                    // Runs outside the lock and may switch to the dispatcher thread to rebuild the
                    // list.
                    InitializeActions();

                    foreach (CommitAction action in Actions)
                    {
                        // Assigned before the cancel check so that a cancel request arriving now
                        // still reaches the action about to start.
                        CurrentAction = action;
                        if (CancelCommitRequested)
                        {
                            break;
                        }

                        // The handler is attached to each action of this commit only. The actions
                        // are recreated for every commit, so handlers from earlier runs do not add
                        // to this count.
                        action.TaskCompleted
                            += (sender, args) => TotalTasksCompleted += 1;

                        // The next action starts only after Start returns, so the actions run one
                        // at a time in list order.
                        action.Start();
                    }

                    // A cancel request made at any time before this point, even while the last
                    // action was running, makes the commit count as failed, not successful.
                    commitSuccessful = !CancelCommitRequested;
                    commitFailed = CancelCommitRequested;
                }
                catch
                {
                    // Any exception from the setup or an action marks the commit failed and still
                    // propagates; through AsyncCommit it ends up in the async result.
                    commitFailed = true;
                    throw;
                }
                finally
                {
                    // Only the call that set IsCommitting ends the commit; a call refused as
                    // already committing leaves the running one alone.
                    if (committing)
                    {
                        // A failed or cancelled commit stops the service and deletes the stored
                        // status, unless the provider's DonotClearImaStatusOnError switch is set.
                        if (commitFailed && !ConfigurationProvider.DonotClearImaStatusOnError)
                        {
                            StopImaService();
                            ConfigurationProvider.DeleteImaStatus();
                        }

                        // The outcome flags are set only after the cleanup, so watchers see
                        // IsCommitting drop before the final result.
                        IsCommitting = false;
                        CommitSuccessful = commitSuccessful;
                        CommitFailed = commitFailed;
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds Actions for the current ExecutionMode and recomputes TotalTasks. A mode that
        /// matches none of the four cases leaves the list empty and TotalTasks at 0, and Commit
        /// then succeeds without doing anything.
        /// </summary>
        private void InitializeActions()
        {
            // Ensure we are on PropertyBag's Dispatcher Thread
            if (_propertyBag.Dispatcher != System.Windows.Threading.Dispatcher.CurrentDispatcher)
            {
                // The Delegate overload, which Mono's WindowsBase has as well.
                _propertyBag.Dispatcher.Invoke(new Action(InitializeActions), new object[0]);
                // The nested call already did the work on the dispatcher thread, so this call only
                // returns.
                return;
            }

            Actions.Clear();

            switch (ExecutionMode)
            {
                case ExecutionMode.CreateFarm:
                    InitializeCreateFarmActions();
                    break;

                case ExecutionMode.JoinFarm:
                    InitializeJoinFarmActions();
                    break;

                case ExecutionMode.ProvisionServer:
                    InitializeProvisionFarmActions();
                    break;

                case ExecutionMode.LeaveFarm:
                    InitializeLeaveFarmActions();
                    break;
            }

            int totalTasks = 0;
            foreach (CommitAction action in Actions)
            {
                // For example, actions reporting 1, 11 and 3 tasks give a TotalTasks of 15.
                totalTasks += action.Tasks.Count();
            }
            TotalTasks = totalTasks;
        }

        /// <summary>
        /// The order matters. Any old farm state is removed before settings are written, the engine
        /// is installed before catalogs are created, the datastore is initialized before the
        /// service starts, and admins are registered last.
        /// </summary>
        private void InitializeCreateFarmActions()
        {
            // A joined server first leaves its farm, which also uninstalls and stops the services.
            // A server that is only ready has just its service stopped, and an unconfigured one
            // needs neither step.
            if (IsImaJoined)
            {
                Actions.Add(new CommitAction(Strings.Action_LeavingFarm, LeaveFarm));
            }
            else if (IsImaReady)
            {
                Actions.Add(new CommitAction(Strings.Action_StoppingIma, StopImaService));
            }

            // The two lists differ only in SetLocalGPOSettings, which is added after
            // SetXmlServiceSettings when the group policy component is present.
            if (IsGroupPolicyInstalled)
            {
                Actions.Add(new CommitAction(Strings.Action_SavingConfigSettings,
                                             SaveImaSettings,
                                             SetPnAgentSettings,
                                             SetPowerAndCapacitySettings,
                                             SetSmartAuditorSettings,
                                             SetEdgeSightSettings,
                                             SetLicenseServerSettings,
                                             SetShadowingSettings,
                                             DoRemoveAnonymousObrotroAccounts,
                                             SetRemoteDesktopSettings,
                                             SetXmlServiceSettings,
                                             SetLocalGPOSettings,
                                             SetPasswordManagerSettings));
            }
            else
            {
                Actions.Add(new CommitAction(Strings.Action_SavingConfigSettings,
                                             SaveImaSettings,
                                             SetPnAgentSettings,
                                             SetPowerAndCapacitySettings,
                                             SetSmartAuditorSettings,
                                             SetEdgeSightSettings,
                                             SetLicenseServerSettings,
                                             SetShadowingSettings,
                                             DoRemoveAnonymousObrotroAccounts,
                                             SetRemoteDesktopSettings,
                                             SetXmlServiceSettings,
                                             SetPasswordManagerSettings));
            }

            // The database engine install step is added only for a Obrotro-owned engine that is
            // not yet installed. InstallDatabase repeats this check when it runs.
            if (NeedToInstallDatabase())
            {
                Actions.Add(new CommitAction(Strings.Action_InstallSqle,
                                             InstallDatabase));
            }

            // The connection test runs first, so an unreachable database fails before any catalog
            // files are touched.
            Actions.Add(new CommitAction(Strings.Action_CreatingDatastore,
                                         TestDatabaseConnection,
                                         CreateLhcDatabaseCatalog,
                                         CreateImaDatabaseCatalog));
                                         
            // Writes the DSN file that SaveImaSettings skipped for a product-owned engine, then
            // sets up the farm data.
            Actions.Add(new CommitAction(Strings.Action_InitializingDatastore,
                                         InitialDatastores));
            
            // The status is saved before the service starts; UpdateImaStatus also refreshes the
            // three IsIma flags.
            Actions.Add(new CommitAction(Strings.Action_StartingIma,
                                         UpdateImaStatus,
                                         StartImaService));

            // Registering the local admin comes before the default admin; the local admin step
            // does nothing when AddLocalAdmin is false.
            Actions.Add(new CommitAction(Strings.Action_RegisteringAdmins,
                                         SetAddLocalAdmin, 
                                         SetDefaultObrotroAdmin));
        }

        /// <summary>
        /// Builds the same leave-or-stop and settings steps as a new farm, but installs no engine
        /// and creates no main datastore. Only the local host cache catalog is rebuilt and the
        /// joined status is saved.
        /// </summary>
        private void InitializeJoinFarmActions()
        {
            if (IsImaJoined)
            {
                Actions.Add(new CommitAction(Strings.Action_LeavingFarm, LeaveFarm));
            }
            else if (IsImaReady)
            {
                Actions.Add(new CommitAction(Strings.Action_StoppingIma, StopImaService));
            }

            if (IsGroupPolicyInstalled)
            {
                Actions.Add(new CommitAction(Strings.Action_SavingConfigSettings,
                                             SaveImaSettings,
                                             SetPnAgentSettings,
                                             SetPowerAndCapacitySettings,
                                             SetSmartAuditorSettings,
                                             SetEdgeSightSettings,
                                             SetLicenseServerSettings,
                                             SetShadowingSettings,
                                             DoRemoveAnonymousObrotroAccounts,
                                             SetRemoteDesktopSettings,
                                             SetXmlServiceSettings,
                                             SetLocalGPOSettings,
                                             SetPasswordManagerSettings));
            }
            else
            {
                Actions.Add(new CommitAction(Strings.Action_SavingConfigSettings,
                                             SaveImaSettings,
                                             SetPnAgentSettings,
                                             SetPowerAndCapacitySettings,
                                             SetSmartAuditorSettings,
                                             SetEdgeSightSettings,
                                             SetLicenseServerSettings,
                                             SetShadowingSettings,
                                             DoRemoveAnonymousObrotroAccounts,
                                             SetRemoteDesktopSettings,
                                             SetXmlServiceSettings,
                                             SetPasswordManagerSettings));
            }

            Actions.Add(new CommitAction(Strings.Action_UpdatingLhc,
                                         CreateLhcDatabaseCatalog));

            Actions.Add(new CommitAction(Strings.Action_UpdatingImaStatus,
                                         UpdateImaStatus));
        }

        /// <summary>
        /// Prepares the server for imaging. It leaves the farm or only stops the service, depending
        /// on RemoveServerFromFarm, then reseals and prepares message queuing, and finally saves a
        /// status that UpdateImaStatus marks as joining when the server was removed.
        /// </summary>
        private void InitializeProvisionFarmActions()
        {
            if (RemoveServerFromFarm)
            {
                Actions.Add(new CommitAction(Strings.Action_LeavingFarm, LeaveFarm));
            }
            else
            {
                Actions.Add(new CommitAction(Strings.Action_StoppingIma, StopImaService));
            }

            Actions.Add(new CommitAction(Strings.Action_SysPrepGarbeVioServer,
                                         ResealXenAppServer,
                                         PrepareMsmqForSysPrep));

            Actions.Add(new CommitAction(Strings.Action_UpdatingImaStatus,
                                         UpdateImaStatus));
        }

        private void InitializeLeaveFarmActions()
        {
            // A single action; no status is saved afterwards because LeaveFarm deletes it itself.
            Actions.Add(new CommitAction(Strings.Action_LeavingFarm, LeaveFarm));
        }

        /// <summary>
        /// Uninstalls the local service and then stops every related service. Registry settings are
        /// cleared only when all of them stopped and the mode is not provisioning. A
        /// ServerConfigurationException from stopping or clearing is logged as a warning and not
        /// rethrown.
        /// </summary>
        private void LeaveFarm() 
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "LeaveFarm"))
            {
                // Read before uninstalling, because in provisioning mode the same zone name is
                // written back in the finally block.
                string prevZoneName = ConfigurationProvider.CurrentZoneName;
                _nativeIma.UninstallImaService(UnsafeNativeImaMethods.HostId.Local);
                try
                {
                    if (StopAllImaServices() && (ExecutionMode != ExecutionMode.ProvisionServer))
                    {
                        ConfigurationProvider.ClearRegistrySettings();
                    }
                }
                catch(ServerConfigurationException err)
                {
                    _logger.LogWarning(Strings.WarningCannotRemoveAllServerSettings);
                    _logger.LogException(err);
                }
                finally
                {
                    // Runs even when an exception other than ServerConfigurationException is
                    // escaping. Outside provisioning mode the status is deleted; in provisioning
                    // mode the previous zone is restored instead.
                    if (ExecutionMode != ExecutionMode.ProvisionServer)
                    {
                        ConfigurationProvider.DeleteImaStatus();
                    }
                    else if (ExecutionMode == ExecutionMode.ProvisionServer)
                    {
                        ConfigurationProvider.SetZoneName(prevZoneName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Requires both DatabaseContext and CredentialBlob, and throws a logged
        /// InvalidOperationException when either is missing. It then writes the DSN file (except in
        /// the deferred case), the farm settings, the logging identities, the default admin, the
        /// encrypted database credentials under DefaultRegistryAccessRules, and the super-user
        /// credentials for the local host cache.
        /// </summary>
        private void SaveImaSettings()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "SaveImaSettings"))
            {
                bool isForNewFarmCreation = ExecutionMode == ExecutionMode.CreateFarm;

                IConfigurationProvider cfgProvider = ConfigurationProvider;
                if(DatabaseContext == null)
                {
                    InvalidOperationException err =
                        new InvalidOperationException("DatabaseContext is not set.");
                    _logger.LogException(err);
                    throw err;
                }

                if (CredentialBlob == null)
                {
                    InvalidOperationException err =
                        new InvalidOperationException("CredentialBlob is not set.");
                    _logger.LogException(err);
                    throw err;
                }

                // When a new farm is created on a Obrotro-owned database engine, the DSN file is
                // not written here but later in InitialDatastores, after the engine has been
                // installed and the catalog created.
                if (!isForNewFarmCreation || !DatabaseContext.IsDbmsOwnedByObrotro)
                {
                    cfgProvider.SaveDsnFile(cfgProvider.GetImaDsnFullFileName(), DatabaseContext.CreateDsnContent());
                }

                cfgProvider.SaveImaSettings(isForNewFarmCreation,
                                            FarmName,
                                            DatabaseContext.ImaDatabaseDriverName,
                                            ZoneName);

                string machineName = Environment.MachineName;
                string userName = Environment.UserName;

                // Both names are resolved on the local system (empty system name). Their SIDs are
                // stored next to the names as string values.
                SecurityIdentifier machineSid = _nativeWindows.LookupAccountName(string.Empty, machineName);
                SecurityIdentifier userSid = _nativeWindows.LookupAccountName(string.Empty, userName);
                
                cfgProvider.SaveLoggingSettings(machineName, machineSid.Value, userName, userSid.Value);

                // Save Default Obrotro Administrator
                string adminAccount = AccountUtil.GetUserName(ObrotroAdministratorAccount);
                string adminDomain = AccountUtil.GetDomainName(ObrotroAdministratorAccount);
                cfgProvider.SaveDefaultObrotroAdmin(adminAccount, adminDomain);

                // The encrypted database user name and password are saved with full-control rules
                // for three system accounts.
                cfgProvider.SaveImaDatabaseCredentials(CredentialBlob.EncryptedFullUserName,
                    CredentialBlob.EncryptedPassword, DefaultRegistryAccessRules());

                // The local host cache credential is built from Strings.SuperUser with both
                // remaining arguments empty.
                CredentialBlob superUserCred = new CredentialBlob(Strings.SuperUser, String.Empty, string.Empty);
                cfgProvider.SaveImaLhcDatabaseCredentials(superUserCred.EncryptedFullUserName,
                                                          superUserCred.EncryptedPassword);
            }
        }

        private void CreateLhcDatabaseCatalog()
        {
            using (_logger.LogFunction(ClassName, "CreateLhcDatabaseCatalog"))
            {
                // Goes through the same backup-and-restore routine as the main catalog, but with
                // the Access context.
                CreateObrotroDatabaseCatalogFiles(_lhcDatabaseContext);
            }
        }
        
        /// <summary>
        /// DatabaseContext must not be null; both the action builder and InstallDatabase call this.
        /// </summary>
        private bool NeedToInstallDatabase()
        {
            // Only a database engine owned by Obrotro that is not yet installed needs installing.
            // A customer-supplied engine is never installed here.
            return DatabaseContext.IsDbmsOwnedByObrotro && !DatabaseContext.IsDatabaseManagementSystemInstalled;
        }

        private void InstallDatabase()
        {
            using(_logger.LogFunction(ClassName,"InstallDatabase"))
            {
                // Checked again because the engine may have been installed between building the
                // list and running this step, in which case the step does nothing.
                if (!NeedToInstallDatabase())
                {
                    return;
                }

                DatabaseContext.InstallDatabaseManagementSystem();
            }
        }

        private void CreateImaDatabaseCatalog()
        {
            using (_logger.LogFunction(ClassName, "CreateImaDatabaseCatalog"))
            {
                // Catalog files are created only for a Obrotro-owned engine. For any other engine
                // the datastore is expected to exist already.
                if (!DatabaseContext.IsDbmsOwnedByObrotro)
                {
                    return;
                }

                CreateObrotroDatabaseCatalogFiles(DatabaseContext);
            }
        }

        /// <summary>
        /// Backs up existing catalog files, creates new ones, and then deletes the backup. If
        /// creation fails, the backup is restored, any error while restoring is ignored, and the
        /// original exception is logged and rethrown. If deleting the backup fails after a
        /// successful creation, only a warning is logged.
        /// </summary>
        private void CreateObrotroDatabaseCatalogFiles(DatabaseContext context)
        {
            // The name aside, this is true whenever catalog files already exist; that fact decides
            // both the backup and the restore.
            bool needToRestoreCatalogFiles = context.DoesObrotroDatabaseCatalogFilesExist();
            if (needToRestoreCatalogFiles)
            {
                context.BackupObrotroDatabaseCatalogFiles();
            }
            try
            {
                context.CreateObrotroDatabaseCatalogFiles();
            }
            catch (Exception err)
            {
                if (needToRestoreCatalogFiles)
                {
                    try
                    {
                        context.RestoreBackupDatabaseCatalogFiles();
                    }
                    catch 
                    {
                    }
                }
                _logger.LogException(err);
                throw;
            }
            
            if(needToRestoreCatalogFiles)
            {
                try
                {
                        context.DeleteBackupDatabaseCatalogFiles();
                }
                catch(Exception err)
                {
                    _logger.LogWarning(err.Message);
                }
            }
        }

        /// <summary>
        /// Writes the DSN file that SaveImaSettings skipped for a new product-owned engine, then
        /// checks the farm name and builds the initial tree owned by the super user. The engine and
        /// catalog must already exist at this point.
        /// </summary>
        private void InitialDatastores()
        {
            using(_logger.LogFunction(ClassName, "InitialDatastores"))
            {
                ConfigurationProvider.SaveDsnFile(ConfigurationProvider.GetImaDsnFullFileName(), DatabaseContext.CreateDsnContent());
                _nativeIma.VerifyFarmName(true, FarmName);
                _nativeIma.InitializeImaTree(true, FarmName, Strings.SuperUser);
            }
        }
        
        /// <summary>
        /// Saves the status as joined for join and provisioning modes and as not joined for create
        /// mode, then reads the three IsIma flags back from the provider. Leave mode never runs
        /// this step.
        /// </summary>
        private void UpdateImaStatus()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "UpdateImaStatus"))
            {
                // In provisioning mode with removal, the server is marked as joining before the
                // status is saved, so the imaged copy joins a farm later.
                if (ExecutionMode == ExecutionMode.ProvisionServer && RemoveServerFromFarm)
                {
                    ConfigurationProvider.SetJoiningStateForIma();
                }

                bool joinedFarm = ExecutionMode == ExecutionMode.JoinFarm || ExecutionMode == ExecutionMode.ProvisionServer;
                ConfigurationProvider.SaveImaStatus(joinedFarm, true, DefaultRegistryAccessRules());

                IsImaProvisioned = ConfigurationProvider.IsImaProvisioned;
                IsImaReady = ConfigurationProvider.IsImaReady;
                IsImaJoined = ConfigurationProvider.IsImaJoined;
            }
        }

        /// <summary>
        /// Splits the combined admin account into user and domain and registers that pair as the
        /// default admin through the native wrapper.
        /// </summary>
        private void SetDefaultObrotroAdmin()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "SetDefaultObrotroAdmin"))
            {
                string adminUserName = AccountUtil.GetUserName(ObrotroAdministratorAccount);
                string adminDomain = AccountUtil.GetDomainName(ObrotroAdministratorAccount);
                _nativeIma.SetDefaultObrotroAdmin(adminUserName, adminDomain);
            }
        }

        /// <summary>
        /// Does nothing when AddLocalAdmin is false; otherwise registers the same account as a
        /// local admin.
        /// </summary>
        private void SetAddLocalAdmin()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "SetAddLocalAdmin", () => AddLocalAdmin))
            {
                if (AddLocalAdmin)
                {
                    string adminUserName = AccountUtil.GetUserName(ObrotroAdministratorAccount);
                    string adminDomain = AccountUtil.GetDomainName(ObrotroAdministratorAccount);
                    _nativeIma.SetAddLocalAdmin(adminUserName, adminDomain);
                }
            }
        }

        /// <summary>
        /// Starts the service and maps the result: Successful waits a fixed 60 seconds, TimedOut
        /// throws ServiceTimedOut, and any other status throws ServiceFailedToStart. It then waits
        /// up to one more minute for the ready event.
        /// </summary>
        private void StartImaService()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "StartImaService"))
            {
                WindowsServiceStatus serviceStatus = WindowsService.Start(Strings.ServiceName_Ima);
                if (serviceStatus == WindowsServiceStatus.Successful)
                {
                    Thread.Sleep(new TimeSpan(0, 0, 60));
                }
                else if (serviceStatus == WindowsServiceStatus.TimedOut)
                {
                    ServerConfigurationException err = new ServerConfigurationException(
                        ServerConfigurationErrorCode.ServiceTimedOut,
                        ExceptionStrings.ServiceTimedOut(Strings.ServiceName_Ima,
                              ExceptionStrings.ServiceAction_Start));
                    _logger.LogException(err);
                    throw err;
                }
                else
                {
                    ServerConfigurationException err = new ServerConfigurationException(
                        ServerConfigurationErrorCode.ServiceFailedToStart,
                        ExceptionStrings.ServiceFailedToStart(Strings.ServiceName_Ima));
                    _logger.LogException(err);
                    throw err;
                }

                bool signaled = false;
                // OpenExisting throws if no process has created the event yet. Only the
                // Synchronize right is requested, which is all WaitOne needs.
                using (EventWaitHandle readyEvent = EventWaitHandle.OpenExisting(RemoteAccessReadyEvent, EventWaitHandleRights.Synchronize))
                {
                    signaled = readyEvent.WaitOne(TimeSpan.FromMinutes(1));
                }
                // An event that was not signaled within the minute is reported with the same
                // timeout error as a service start that timed out.
                if (!signaled)
                {
                    ServerConfigurationException err = new ServerConfigurationException(
                        ServerConfigurationErrorCode.ServiceTimedOut,
                        ExceptionStrings.ServiceTimedOut(Strings.ServiceName_Ima,
                              ExceptionStrings.ServiceAction_Start));
                    _logger.LogException(err);
                    throw err;
                }
            }
        }

        /// <summary>
        /// Only TimedOut and Failed throw; any other status returns normally. The Failed error
        /// carries only its error code and no message text.
        /// </summary>
        private void StopImaService()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "StopImaService"))
            {
                WindowsServiceStatus serviceStatus = WindowsService.Stop(Strings.ServiceName_Ima);
                if (serviceStatus == WindowsServiceStatus.TimedOut)
                {
                    ServerConfigurationException err =
                        new ServerConfigurationException(
                            ServerConfigurationErrorCode.ServiceTimedOut,
                            ExceptionStrings.ServiceTimedOut(Strings.ServiceName_Ima,
                                ExceptionStrings.ServiceAction_Stop));
                    _logger.LogException(err);
                    throw err;
                }
                else if (serviceStatus == WindowsServiceStatus.Failed)
                {
                    ServerConfigurationException err =
                        new ServerConfigurationException(
                            ServerConfigurationErrorCode.ServiceFailedToStop);
                    _logger.LogException(err);
                    throw err;
                }

            }
        }

        /// <summary>
        /// Stops six related services in one call and matches each returned status to its name by
        /// index. All timeouts and failures are collected into one warning; the method returns true
        /// only when none occurred and never throws for a failed stop.
        /// </summary>
        private bool StopAllImaServices() 
        {
            using (IFunctionLogger<bool> logger = _logger.LogFunction<bool>(ClassName, "StopAllImaServices"))
            {
                string[] serviceNames = new[]
                                            {
                                                Strings.ServiceName_ObrotroXteServer,
                                                Strings.ServiceName_ObrotroHealthMon,
                                                Strings.ServiceName_ObrotroSmaService,
                                                Strings.ServiceName_ObrotroWmiService,
                                                Strings.ServiceName_ConferenceRoomManager,
                                                Strings.ServiceName_Ima,
                                            };

                WindowsServiceStatus[] statuses = WindowsService.Stop(serviceNames);

                // Each problem line comes after a line break, except the first. For example, one
                // timeout and one failure give two lines.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < statuses.Length; i++)
                {
                    if (statuses[i] == WindowsServiceStatus.Failed ||
                        statuses[i] == WindowsServiceStatus.TimedOut)
                    {
                        if (sb.Length > 0)
                        {
                            sb.AppendLine();
                        }

                        if (statuses[i] == WindowsServiceStatus.TimedOut)
                        {
                            sb.Append(ExceptionStrings.ServiceTimedOut(serviceNames[i], ExceptionStrings.ServiceAction_Stop));
                        }
                        else
                        {
                            sb.Append(Strings.ServiceFailedToStop(serviceNames[i]));
                        }
                    }
                }

                if (sb.Length > 0)
                {
                    _logger.LogWarning(sb.ToString());
                }

                return logger.ReturnValue = (sb.Length == 0);
            }
        }

        /// <summary>
        /// Resolves the well-known SIDs for Network Service, Local System and the built-in
        /// Administrators group to account names, so the rules work whatever the system language.
        /// Each rule grants full control, inherited by subkeys.
        /// </summary>
        private RegistryAccessRule[] DefaultRegistryAccessRules()
        {
            string networkServiceAccount = _nativeWindows.GetAccountNameFromStringSid("S-1-5-20");
            RegistryAccessRule networkService = new RegistryAccessRule(networkServiceAccount,
                                        RegistryRights.FullControl,
                                        InheritanceFlags.ContainerInherit,
                                        PropagationFlags.None,
                                        AccessControlType.Allow);

            string localSystemAccount = _nativeWindows.GetAccountNameFromStringSid("S-1-5-18");
            RegistryAccessRule localSystem = new RegistryAccessRule(localSystemAccount,
                            RegistryRights.FullControl,
                            InheritanceFlags.ContainerInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow);

            string administratorsAccount = _nativeWindows.GetAccountNameFromStringSid("S-1-5-32-544");
            RegistryAccessRule administrators = new RegistryAccessRule(administratorsAccount,
                            RegistryRights.FullControl,
                            InheritanceFlags.ContainerInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow);


            return new[] { networkService, localSystem, administrators };
        }

        private void SetPnAgentSettings()
        {
            // Components that are not installed are skipped before LogFunction runs, so no log
            // entry is written for them. The three checks below work the same way.
            if (!IsPNAgentInstalled)
            {
                return;
            }
            using (_logger.LogFunction(ClassName, "SetPnAgentSettings"))
            {
                ConfigurationProvider.SavePNAgentSettings(PNAgentServerUrl);
            }
        }

        private void SetPowerAndCapacitySettings()
        {
            if (!IsPowerManagerInstalled)
            {
                return;
            }
            using (_logger.LogFunction(ClassName, "SetPowerAndCapacitySettings"))
            {
                ConfigurationProvider.SavePowerAndCapacitySettings(PowerManagerFarmName, PowerManagerWorkloadName);
            }
        }

        private void SetSmartAuditorSettings()
        {
            if (!IsSmartAuditorInstalled)
            {
                return;
            }

            using (_logger.LogFunction(ClassName, "SetSmartAuditorSettings"))
            {
                ConfigurationProvider.SaveSmartAuditorSettings(SmartAuditorServerName);
            }
        }

        private void SetEdgeSightSettings()
        {
            if (!IsEdgeSightInstalled)
            {
                return;
            }
            using (_logger.LogFunction(ClassName, "SetEdgeSightSettings"))
            {
                ConfigurationProvider.SaveEdgeSightSettings(
                    EdgeSightCompanyName, EdgeSightServerName, EdgeSightServerPort);
            }
        }

        /// <summary>
        /// Always runs, with no installed check, and passes the name, port and type to the
        /// provider.
        /// </summary>
        private void SetLicenseServerSettings()
        {
            using (_logger.LogFunction(ClassName, "SetLicenseServerSettings"))
            {
                ConfigurationProvider.SaveLicenseServerSettings(LicenseServerName, LicenseServerPort, LicenseServerType);
            }
        }

        /// <summary>
        /// Shadowing can be written only on a first-time configuration. Later commits log a warning
        /// and leave the stored settings unchanged.
        /// </summary>
        private void SetShadowingSettings()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "SetShadowingSettings"))
            {
                if (ConfigurationProvider.IsFirstTimeServerConfigured)
                {
                    byte[] encryptedSetting =
                        _nativeIma.EncryptShadowRestriction(ProhibitShadowing, ProhibitRemoteControlShadowing, ForceShadowPopup, ForceShadowLogging);

                    ConfigurationProvider.SaveEncryptedShadowSettings(encryptedSetting);
                    // The hook switch follows ForceShadowLogging alone, separate from the
                    // encrypted restriction blob.
                    ConfigurationProvider.SaveShadowHookEnable(ForceShadowLogging);
                }
                else
                {
                    _logger.LogWarning("Shadowing has already been configured and can't be change or reconfigured again.");
                }
            }
        }

        /// <summary>
        /// The three group memberships are independent; any set flag adds its group, whatever the
        /// other two flags are.
        /// </summary>
        private void SetRemoteDesktopSettings()
        {
            using (_logger.LogFunction(ClassName, "SetRemoteDesktopSettings"))
            {
                if (AddAnonymousUsersToRemoteDesktopUserGroup)
                {
                    _nativeWindows.AddAnonymousUsersToRemoteDesktopGroup();
                }

                if (AddUsersGroupToRemoteDesktopUserGroup)
                {
                    _nativeWindows.AddUsersToRemoteDesktopGroup();
                }

                if (AddAuthenticatedUsersToRemoteDesktopUserGroup)
                {
                    _nativeWindows.AddAuthenticatedUsersToRemoteDesktopGroup();
                }
            }
        }

        /// <summary>
        /// Unless skipped, registers the XML service on XmlServicePort using the tool in the
        /// install's System32 folder, records the service start type, and opens a TCP firewall
        /// exception for the tool on that port.
        /// </summary>
        private void SetXmlServiceSettings()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "SetXmlServiceSettings", () => SkipXmlSetting))
            {
                if (SkipXmlSetting)
                {
                    return;
                }

                if(!ShareXmlServicePortWithInetServices)
                {
                    // Only checked when the port is not shared with web services; a port in use
                    // anywhere then stops the commit.
                    if (IsTcpPortOccupied(XmlServicePort))
                    {
                        InvalidOperationException err =
                            new InvalidOperationException(
                                ExceptionStrings.XmlServicePortNotAvailable(XmlServicePort));
                        _logger.LogException(err);
                        throw err;
                    }
                }

                string obrotroInstallLocation = Path.Combine(ConfigurationProvider.GetObrotroInstallLocation(), "System32");
                string exeLocation = Path.Combine(obrotroInstallLocation, "ctxxmlss.exe");
                // For example, port 8080 gives the argument "/r8080".
                string args = "/r" + XmlServicePort.ToString().Trim();

                try
                {
                    ShellResults results = ShellUtil.RunProcess(exeLocation,
                                                                args,
                                                                obrotroInstallLocation,
                                                                TimeSpan.FromMinutes(10));
                    // A non-zero exit fails when stderr has text, or else when stdout has text. A
                    // non-zero exit with both streams empty is treated as success.
                    if (results.ExitCode != 0)
                    {

                        string stdErr = results.StdError;
                        if (!string.IsNullOrEmpty(stdErr))
                        {
                            string msg = "StdErr, " + results.ExitCode + ": " + stdErr;
                            InvalidOperationException err =
                                new InvalidOperationException(msg);
                            _logger.LogException(err);
                            throw err;
                        }

                        string stdOut = results.StdOut;

                        if (!string.IsNullOrEmpty(stdOut))
                        {
                            string msg = "StdOut, " + results.ExitCode + ": " + stdOut;
                            InvalidOperationException err =
                                new InvalidOperationException(msg);
                            _logger.LogException(err);
                            throw err;
                        }
                    }

                    ConfigurationProvider.SaveXmlServiceStartType();
                }
                catch (System.ComponentModel.Win32Exception win32Err)
                {
                    // A Win32Exception with this ErrorCode, raised when the tool cannot be
                    // started, becomes XmlServicesNotInstalled. Any other Win32Exception is logged
                    // and rethrown as it is.
                    if (win32Err.ErrorCode == -2147467259)
                    {
                        ServerConfigurationException xmlNotInstalledErr = new ServerConfigurationException(
                            ServerConfigurationErrorCode.XmlServicesNotInstalled,
                            ExceptionStrings.XmlServicesNotInstalled);
                        _logger.LogException(xmlNotInstalledErr);
                        throw xmlNotInstalledErr;
                    }
                    _logger.LogException(win32Err);
                    throw;
                }
                catch (Exception err)
                {
                    _logger.LogException(err);
                    throw;
                }

                // Reached only after the tool succeeded and the start type was saved.
                FirewallUtil firewallUtil = new FirewallUtil(Container);
                firewallUtil.AddApplicationException(Strings.FirewallException_XmlServicesName,
                                                     Strings.FirewallException_SqlServerExpressDescription,
                                                     exeLocation,
                                                     XmlServicePort.ToString(),
                                                     NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP,
                                                     Strings.FirewallException_GroupName);
            }
        }

        /// <summary>
        /// Public path for moving an existing configuration into local group policy. It returns
        /// early when the server was never configured, and otherwise writes the stored license
        /// server values with the default XML port, which GpoValue turns into not configured.
        /// </summary>
        public void DoMigrateToLGPO()
        {
            using (_logger.LogFunction(ClassName, "DoMigrateToLGPO"))
            {
                if (!IsImaReady)
                {
                    _logger.LogInfo("XenApp Server Configuratrion has not been run on this machine. No settings to migrate to Local GPO.");
                    return;
                }

                if (IsGroupPolicyInstalled)
                {
                    string licenseServerName = ConfigurationProvider.GetLicenseServerName();
                    int licenseServerPort = ConfigurationProvider.GetLicenseServerPort();
                    int xmlServicePort = MainDataModel.DefaultServicePort;

                    SetLocalGPOSettingsWithParams(licenseServerName, licenseServerPort, xmlServicePort);
                }
            }
        }
        
        /// <summary>
        /// A value equal to its default becomes StateNotConfigured. Otherwise the value is
        /// converted to text and wrapped as a quoted PowerShell string. For example, 27001 against
        /// 27000 gives Value '27001', and the text ab'c gives Value 'ab''c'. A null value throws
        /// NullReferenceException at CompareTo.
        /// </summary>
        private string GpoValue<T>(T value, T defaultValue) where T: IComparable
        {
            if (value.CompareTo(defaultValue) == 0)
            {
                return StateNotConfigured;
            }

            string text = Convert.ToString(value) ?? string.Empty;
            // PowerShell treats the typographic single quotes like the straight one, so all of
            // them are doubled to keep the value inside its quotes.
            text = text.Replace("'", "''").Replace("\u2018", "\u2018\u2018").Replace("\u2019", "\u2019\u2019")
                       .Replace("\u201A", "\u201A\u201A").Replace("\u201B", "\u201B\u201B");
            return Strings.Format("Value '{0}'", text);
        }

        private string SetGpoItem(string subKey, string value)
        {
            // For strings the default is empty, so an empty name or edition is written as not
            // configured.
            return SetGpoItem<string>(subKey, value, string.Empty);
        }

        private string SetGpoItem<T>(string subKey, T value, T defaultValue) where T: IComparable
        {
            // Each item ends with "; " so the items can be joined into one script line after the
            // drive setup.
            return Strings.Format("Set-ItemProperty LocalGPO:\\Computer\\Unfiltered\\Settings\\{0} {1}; ", subKey,  GpoValue<T>(value, defaultValue));
        }

        private void SetLocalGPOSettings()
        {
            using (_logger.LogFunction(ClassName, "SetLocalGPOSettings"))
            {
                // Uses the values entered in this session, where DoMigrateToLGPO uses the values
                // stored by the provider.
                SetLocalGPOSettingsWithParams(LicenseServerName, LicenseServerPort, XmlServicePort);
            }
        }

        /// <summary>
        /// Maps the product feature code to an edition name, builds one PowerShell script that
        /// loads the group policy snap-in, remaps the LocalGPO drive to the machine policy and sets
        /// four items, then runs the script in a new runspace. An unknown feature code throws
        /// before anything runs.
        /// </summary>
        private void SetLocalGPOSettingsWithParams(string licenseServerName, int licenseServerPort, int xmlServicePort)
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName,
                "SetLocalGPOSettingsWithParams",
                () => licenseServerName,
                () => licenseServerPort,
                () => xmlServicePort))
            {
                using (RunspaceInvoke invoker = new RunspaceInvoke())
                {
                    string productEdition = string.Empty;

                    string productFeature = ConfigurationProvider.GetProductFeature();
                    switch (productFeature)
                    {
                        case "PLT":
                            // This edition maps to an empty string, so its ProductEdition item is
                            // written as not configured.
                            productEdition = string.Empty;
                            break;
                        case "ENT":
                            productEdition = "Enterprise";
                            break;
                        case "ADV":
                            productEdition = "Advanced";
                            break;

                        default:
                            throw new InvalidOperationException("Invalid Product Feature '" + productFeature + "'");
                    }

                    StringBuilder script = new StringBuilder();

                    script.Append("Add-PSSnapin Obrotro.Common.GroupPolicy -ErrorAction SilentlyContinue; ");
                    // The drive is removed first with errors suppressed, so New-PSDrive succeeds
                    // whether or not an earlier session left one behind.
                    script.Append("Remove-PSDrive -name LocalGPO -force -ErrorAction SilentlyContinue; ");
                    script.Append("New-PSDrive -name LocalGPO -PSProvider ObrotroGroupPolicy -root \\ -localgpo Machine; ");

                    script.Append(SetGpoItem("Licensing\\LicenseServerHostName", licenseServerName));
                    script.Append(SetGpoItem<int>("Licensing\\LicenseServerPort", licenseServerPort, DefaultPortNumber));
                    script.Append(SetGpoItem<int>("XMLService\\XmlServicePort", xmlServicePort, DefaultServicePort));
                    script.Append(SetGpoItem("ServerSettings\\ProductEdition", productEdition));

                    Runspace runspace = RunspaceFactory.CreateRunspace();


                    runspace.Open();

                    Pipeline pipeline = runspace.CreatePipeline();
                    // The second argument marks the text as a script, so the semicolon-separated
                    // statements run in sequence in one pipeline.
                    Command command = new Command(script.ToString(), true);
                    pipeline.Commands.Add(command);
                    pipeline.Invoke();
                }

            }
        }

        /// <summary>
        /// Public and also used as a commit step. When RemoveAnonymousObrotroAccounts is set, it
        /// deletes the local accounts Anon000 to Anon014 through the WinNT directory provider.
        /// </summary>
        public void DoRemoveAnonymousObrotroAccounts()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "DoRemoveAnonymousObrotroAccounts",
                                                                () => RemoveAnonymousObrotroAccounts))
            {
                if (RemoveAnonymousObrotroAccounts)
                {
                    // This part requires elevation
                    try
                    {
                        DirectoryEntry directoryEntry = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
                        DirectoryEntries users = directoryEntry.Children;
                        string anonAccountName = string.Empty;
                        for (int i = 0; i < NumberOfAnonAccountsAddedByInstall; i++)
                        {
                            // For example, i = 7 gives Anon007.
                            anonAccountName = "Anon" + i.ToString("000");
                            DirectoryEntry child = null;
                            try
                            {
                                child = users.Find(anonAccountName);
                            }
                            catch (Exception)
                            {
                                // The first account that cannot be found ends the loop, so
                                // accounts with higher numbers are left in place even if they
                                // exist.
                                break;
                            }
                            _logger.LogInfo("Removing " + child.Name + " Anonymous user account");
                            users.Remove(child);
                        }
                    }
                    catch (Exception err)
                    {
                        // Any failure other than a missing account, such as a Remove that is
                        // denied, is logged and stops the commit.
                        _logger.LogException(err);
                        throw;
                    }
                }
            }
            
        }

        /// <summary>
        /// Unlike the other optional steps, it has no installed check and no function logging.
        /// </summary>
        private void SetPasswordManagerSettings()
        {
            ConfigurationProvider.SavePasswordManagerSettings(CpmUseActiveDirectory, CpmCentralStoreLocation);
        }

        /// <summary>
        /// Returns true when the port is the local port of any active TCP connection, or is used by
        /// any TCP or UDP listener, on any address. Select(n =&gt; true).FirstOrDefault() yields
        /// false when nothing matches.
        /// </summary>
        private static bool IsTcpPortOccupied(int port)
        {
            IPGlobalProperties globalProperties = IPGlobalProperties.GetIPGlobalProperties();
            TcpConnectionInformation[] currentConnections = globalProperties.GetActiveTcpConnections();

            bool portIsUsed =
                currentConnections.Where(n => n.LocalEndPoint.Port.Equals(port))
                    .Select(n => true)
                    .FirstOrDefault();

            if (portIsUsed)
            {
                return true;
            }

            IPEndPoint[] listeners = globalProperties.GetActiveTcpListeners();
            portIsUsed = listeners.Where(n => n.Port.Equals(port)).Select(n => true).FirstOrDefault();
            if (portIsUsed)
            {
                return true;
            }

            listeners = globalProperties.GetActiveUdpListeners();
            portIsUsed = listeners.Where(n => n.Port.Equals(port)).Select(n => true).FirstOrDefault();

            return portIsUsed;
        }

        private void PrepareMsmqForSysPrep()
        {
            // Runs only when message queuing is installed and the option is set.
            if (!IsMsmqInstalled || !PrepareMsmqForSysprep)
            {
                return;
            }

            using (_logger.LogFunction(ClassName, "PrepareMsmqForSysPrep"))
            {
                ConfigurationProvider.PrepareMsmqForSysPrep();
            }
        }

        /// <summary>
        /// Recreates the local host cache and the other store with the maintenance tool, then sets
        /// the PS-required flag and deletes the runtime host name. Any tool failure stops the
        /// remaining steps.
        /// </summary>
        private void ResealXenAppServer()
        {
            using (_logger.LogFunction(ClassName, "ResealXenAppServer"))
            {
                // remove logging information
                RunDsMaint(Strings.DsMaint_Arg_RecreateLhc);

                // remove dsd
                RunDsMaint(Strings.DsMaint_Arg_RecreateRade);

                // reset registry keys
                ConfigurationProvider.SetPsRequired(true);
                ConfigurationProvider.DeleteRuntimeHostName();
            }
        }

        /// <summary>
        /// Runs the maintenance tool in the current directory with a 10-minute limit. As with the
        /// XML tool, a non-zero exit fails only when stderr or stdout has text.
        /// </summary>
        private void RunDsMaint(string args)
        {
            ShellResults results = ShellUtil.RunProcess(Strings.DsMaint_Application, args,
                                      Environment.CurrentDirectory, TimeSpan.FromMinutes(10));
            if (results.ExitCode != 0)
            {
                string stdErr = results.StdError;
                if (!string.IsNullOrEmpty(stdErr))
                {
                    string msg = "'" + Strings.DsMaint_Application + " " + args + "' returned StdErr, " + results.ExitCode + ": " + stdErr;
                    InvalidOperationException err =
                        new InvalidOperationException(msg);
                    _logger.LogException(err);
                    throw err;
                }
                
                string stdOut = results.StdOut;
                if (!string.IsNullOrEmpty(stdOut))
                {
                    string msg = "'" + Strings.DsMaint_Application + " " + args + "' returned StdOut, " + results.ExitCode + ": " + stdOut;
                    InvalidOperationException err =
                        new InvalidOperationException(msg);
                    _logger.LogException(err);
                    throw err;
                }
            }
        }

        /// <summary>
        /// Returns whether the stored value changed; the setters above rely on this to act only on
        /// real changes.
        /// </summary>
        private bool Set<T>(string name, T value)
        {
            return _propertyBag.Set(name, value);
        }

        private T Get<T>(string name)
        {
            return _propertyBag.Get<T>(name);
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot make it null. The event is raised on whichever thread the
        /// bag raises its own.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handlers = PropertyChanged;
            if (handlers != null)
            {
                handlers(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
