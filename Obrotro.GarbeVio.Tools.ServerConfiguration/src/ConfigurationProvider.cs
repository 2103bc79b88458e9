/*
 * Reads and writes a server's setup state in the Windows registry under HKEY_LOCAL_MACHINE, and
 * writes data source files to disk. Read properties and Get methods look a value up once, keep it
 * in a private field and return that copy on later calls. Because of this, a Save or Set call on
 * the same instance does not refresh a value already read. Most Save methods open or create their
 * key through OpenOrCreateKey, and several of them return early when a component flag reports its
 * key absent. ClearRegistrySettings undoes the saved settings by calling the same private Internal
 * helpers with addKey false, which deletes values instead of writing them. A few probes and writes
 * go through the PInvoke registry wrapper with its 64-bit view rather than through
 * Microsoft.Win32.Registry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;
using Unity;
using Microsoft.Win32;

using Resources = Obrotro.GarbeVio.Tools.ServerConfiguration.Strings;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Each instance keeps its own caches, so a fresh instance is needed to see registry changes
    /// made after a value was first read.
    /// </summary>
    internal sealed class ConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Passed as the class label to every logging scope opened in this class.
        /// </summary>
        private const string ClassName = "ConfigurationProvider";
        /// <summary>
        /// Holds the full path resolved on the first read of SqlSetupSourceDir. Null means it has
        /// not been resolved yet; after that it never changes for this instance.
        /// </summary>
        private string _sqlSetupSourceDir;
        // string.Empty means that there is currently no farm name and / or Zone name saved in the registry
        // null means that this string has not yet been accessed. Access it at least once before showing the tool form.
        private string _currentFarmName;
        private string _currentZoneName;
        /// <summary>
        /// Stays null until IMADirectory succeeds. A failed lookup throws before assignment, so the
        /// next access tries the registry again.
        /// </summary>
        private string _imaDirectory;
        /// <summary>
        /// Each nullable flag from here on stays null until its property first probes the registry,
        /// and then keeps that answer for the life of the instance.
        /// </summary>
        private bool? _isSmartAuditorInstalled;
        private bool? _isEdgeSightInstalled;
        private bool? _isPNAgentInstalled;
        private bool? _isPowerManagerInstalled;
        private bool? _isGroupPolicyInstalled;
        private bool? _isXmlServiceBeingSharedWithIIS;
        private bool? _isMsmqInstalled;
        private bool? _isPasswordManagerInstalled;
        /// <summary>
        /// Null until the first read of InstalledOdbcDriverNames. After a successful read it holds
        /// an array, which may be empty, and is never read again.
        /// </summary>
        private IEnumerable<string> _installedOdbcDriverNames;
        private bool? _isFirstTimeServerConfigured;
        /// <summary>
        /// These cached file names are filled on first request. The two LHC database names are both
        /// derived from the cached LHC data source name.
        /// </summary>
        private string _imaDsnFullFileName;
        private string _lhcDsnFullFileName;
        private string _lhcDatabaseFullFileName;
        private string _lhcDatabaseLogFullFileName;
        /// <summary>
        /// Unlike _imaDirectory, this is cached even when the registry yields an empty string.
        /// </summary>
        private string _obrotroInstallLocation;
        private readonly IUnityContainer _container;
        private readonly ILogger _logger;
        // Can be overridden programmatically
        private string _overrideSqlSetupSourceDir;

        /// <summary>
        /// The ILogger is resolved once here, so the container must already have a registration for
        /// it when the provider is built. The container is not used after construction.
        /// </summary>
        public ConfigurationProvider(IUnityContainer container)
        {
            _container = container;
            _logger = _container.Resolve<ILogger>();
        }

        public string SqlSetupSourceDir
        {
            get
            {
                // The path is resolved on first access only, so any override must be set before
                // the first read to take effect.
                if (_sqlSetupSourceDir == null)
                {
                    using (var logger = _logger.LogFunction<string>(ClassName))
                    {
                        // First, see if _overrideSqlSetupSourceDir has been set.
                        _sqlSetupSourceDir = !string.IsNullOrEmpty(_overrideSqlSetupSourceDir) ? _overrideSqlSetupSourceDir : Resources.SqlExpress_BaseWorkingDir;
                        // Path.GetFullPath resolves a relative path against the process's current
                        // directory. For example, an override of "sql" with a current directory of
                        // C:\work becomes C:\work\sql.
                        _sqlSetupSourceDir = logger.ReturnValue = Path.GetFullPath(_sqlSetupSourceDir);
                    }
                }
                return _sqlSetupSourceDir;
            }
            set
            {
                // Only the override field changes here. A null or empty value is stored as empty,
                // which makes the getter fall back to Resources.SqlExpress_BaseWorkingDir. If the
                // getter has already run, the new value is ignored because the resolved path is
                // cached.
                _overrideSqlSetupSourceDir = !string.IsNullOrEmpty(value) ? value : string.Empty;
            }
        }

        public bool PerformSqlServerLookupSearch { get; set; }
        public bool DonotClearImaStatusOnError { get; set; }

        /// <summary>
        /// See if we're already in a farm and populate CurrentFarmName if we are
        /// </summary>
        public string CurrentFarmName
        {
            get
            {
                // The farm name is read at most once per instance. See the field comment for what
                // null and empty mean.
                if (_currentFarmName == null)
                {
                    using (var logger = _logger.LogFunction<string>(ClassName))
                    {
                        // The field is set to empty before the registry read. A missing key
                        // therefore caches empty, and an exception during the read also leaves it
                        // empty rather than null, so the read is not retried.
                        _currentFarmName = string.Empty;

                        // See if we're already in a farm, if not we don't need to bother with the rest
                        using (var imaKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroIma, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (imaKey != null)
                            {
                                // GetValue returns the supplied empty string when the value is
                                // absent. The cast throws InvalidCastException if the value is
                                // stored as a non-string type.
                                _currentFarmName = (string)imaKey.GetValue(Resources.KeyName_Neighborhood, string.Empty);
                            }

                            logger.ReturnValue = _currentFarmName;
                        }
                    }
                }
                return _currentFarmName;
            }
        }

        public string CurrentZoneName
        {
            get
            {
                // This follows the same once-per-instance pattern as CurrentFarmName, but reads
                // the runtime key rather than the main IMA key.
                if (_currentZoneName == null)
                {
                    using (var logger = _logger.LogFunction<string>(ClassName))
                    {
                        // Empty is assigned first, so a missing runtime key caches an empty zone
                        // name.
                        _currentZoneName = string.Empty;

                        // See if we're already in a farm, if not we don't need to bother with the rest
                        using (var imaRuntimeKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroImaRunTime,
                                                                              RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (imaRuntimeKey != null)
                            {
                                // SetZoneName and SaveImaSettingsInternal write this value.
                                // Neither clears this cache, so this property keeps returning the
                                // first value read.
                                _currentZoneName = (string)imaRuntimeKey.GetValue(Resources.KeyName_ZoneName, string.Empty);
                            }
                            logger.ReturnValue = _currentZoneName;
                        }
                    }
                }
                return _currentZoneName;
            }
        }

        public bool IsImaProvisioned
        {
            get
            {
                // The three IMA status properties are not cached. Each access reopens the status
                // key, so they reflect writes made by SaveImaStatus, SetJoiningStateForIma or
                // DeleteImaStatus.
                return GetImaStatus(Resources.KeyName_StatusProvisioned);
            }
        }

        public bool IsImaReady
        {
            get
            {
                return GetImaStatus(Resources.KeyName_StatusReady);
            }
        }

        public bool IsImaJoined
        {
            get
            {
                return GetImaStatus(Resources.KeyName_StatusJoined);
            }
        }

        public string IMADirectory
        {
            get
            {
                // Only a successful lookup is cached. Each failure throws again on the next
                // access.
                if (_imaDirectory == null)
                {
                    using (var logger = _logger.LogFunction<string>(ClassName))
                    {
                        using (var instKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroInstall, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            // A missing install key is an error here, while
                            // GetObrotroInstallLocation returns empty for the same case.
                            if (instKey == null)
                            {
                                throw new RegistryKeyException(Resources.RegKey_ObrotroInstall);
                            }

                            string instLocation = (string)instKey.GetValue(Resources.KeyName_Location);
                            // An empty or missing Location value gets the same exception as a
                            // missing key.
                            if (string.IsNullOrEmpty(instLocation))
                            {
                                throw new RegistryKeyException(Resources.RegKey_ObrotroInstall);
                            }

                            // The relative IMA path is appended to the install location. The
                            // default data source file names are built from this result, so both
                            // GetImaDsnFullFileName and GetLhcDsnFullFileName can throw from here.
                            _imaDirectory = logger.ReturnValue = Path.Combine(instLocation, Resources.ImaRelativePath);
                        }
                    }
                }
                return _imaDirectory;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if Smart Auditor(A2) is installed or not
        /// </summary>
        public bool IsSmartAuditorInstalled
        {
            get
            {
                if (!_isSmartAuditorInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        bool isInstalled;
                        // The hive is opened through the PInvoke wrapper with its Registry64 view,
                        // not through Microsoft.Win32.Registry.LocalMachine as DoesKeyExist does.
                        PInvoke.Registry registry = new PInvoke.Registry();
                        using (PInvoke.RegistryKey localMachine64 = registry.OpenHive(RegistryHive.LocalMachine, PInvoke.RegistryView.Registry64))
                        {
                            try
                            {
                                PInvoke.RegistryKey smartAuditorVersionRegKey = localMachine64.OpenSubKey(Resources.RegKey_ObrotroSmartAuditor, false);
                                // Presence of the key alone decides the answer; no value under it
                                // is read.
                                isInstalled = (smartAuditorVersionRegKey != null);
                            }
                            catch (Exception e)
                            {
                                _logger.LogException(e);
                                // The exception is logged and rethrown before the field is
                                // assigned, so the flag stays null and the next access probes
                                // again.
                                throw;
                            }
                        }
                        _isSmartAuditorInstalled = logger.ReturnValue = isInstalled;
                    }
                }
                // The field is set by this point, so this returns the cached answer;
                // GetValueOrDefault yields false only while the field is null.
                return _isSmartAuditorInstalled.GetValueOrDefault() && _isSmartAuditorInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if Edge Sight is installed or not
        /// </summary>
        public bool IsEdgeSightInstalled
        {
            get
            {
                if (!_isEdgeSightInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        // Like the other DoesKeyExist flags, this is true exactly when the key
                        // opens for reading under HKEY_LOCAL_MACHINE. Any value inside it is
                        // ignored.
                        _isEdgeSightInstalled = logger.ReturnValue = DoesKeyExist(Resources.RegKey_EdgeSight);
                    }
                }
                return _isEdgeSightInstalled.GetValueOrDefault() && _isEdgeSightInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if PNAgent is installed or not
        /// </summary>
        public bool IsPNAgentInstalled
        {
            get
            {
                if (!_isPNAgentInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        _isPNAgentInstalled = logger.ReturnValue = DoesKeyExist(Resources.RegKey_PnAgent);
                    }
                }
                return _isPNAgentInstalled.GetValueOrDefault() && _isPNAgentInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if Power Manager is installed or not
        /// </summary>
        public bool IsPowerManagerInstalled
        {
            get
            {
                if (!_isPowerManagerInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        _isPowerManagerInstalled = logger.ReturnValue = DoesKeyExist(Resources.RegKey_ObrotroPowerManager);
                    }
                }
                return _isPowerManagerInstalled.GetValueOrDefault() && _isPowerManagerInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if Group Policy features are installed or not
        /// </summary>
        public bool IsGroupPolicyInstalled
        {
            get
            {
                if (!_isGroupPolicyInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        _isGroupPolicyInstalled = logger.ReturnValue = DoesKeyExist(Resources.RegKey_GroupPolicy);
                    }
                }
                return _isGroupPolicyInstalled.GetValueOrDefault() && _isGroupPolicyInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if XML Service is shared with IIS
        /// </summary>
        /// <returns>If specified key is found, returns true otherwise false.</returns>
        public bool IsXmlServiceBeingSharedWithIIS
        {
            get
            {
                if (!_isXmlServiceBeingSharedWithIIS.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        bool value = false;
                        using (RegistryKey garbeVioInstallKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_GarbeVioInstall, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (garbeVioInstallKey != null)
                            {
                                // When the value is absent, the default is the Separate choice.
                                // Only an exact match with the Shared resource string yields true,
                                // and a missing key leaves the result false.
                                string xmlServiceChoiceValue = (string)garbeVioInstallKey.GetValue(Resources.KeyName_XmlServiceChoice, Resources.XmlServiceChoice_Separate);
                                value = xmlServiceChoiceValue == Resources.XmlServiceChoice_Shared;
                            }
                        }
                        _isXmlServiceBeingSharedWithIIS = logger.ReturnValue = value;
                    }
                }
                return _isXmlServiceBeingSharedWithIIS.GetValueOrDefault() && _isXmlServiceBeingSharedWithIIS.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if MSMQ is installed
        /// </summary>
        public bool IsMsmqInstalled
        {
            get
            {
                if (!_isMsmqInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        PInvoke.Registry registry = new PInvoke.Registry();
                        using (PInvoke.RegistryKey localMachine64 = registry.OpenHive(RegistryHive.LocalMachine, PInvoke.RegistryView.Registry64))
                        {
                            // The key is opened writable through the 64-bit PInvoke view. A null
                            // result means the key is absent, and that alone makes the flag false.
                            // PrepareMsmqForSysPrep later edits this same key.
                            using (PInvoke.RegistryKey qmIdKey = localMachine64.OpenSubKey(Resources.RegKey_MsmqParametersMachineCache, true))
                            {
                                _isMsmqInstalled = logger.ReturnValue = qmIdKey != null;
                            }
                        }
                    }
                }
                return _isMsmqInstalled.GetValueOrDefault() && _isMsmqInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if Password Manager is installed.
        /// </summary>
        public bool IsPasswordManagerInstalled
        {
            get
            {
                if (!_isPasswordManagerInstalled.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        _isPasswordManagerInstalled = logger.ReturnValue = DoesKeyExist(Resources.RegKey_CpmShell);
                    }
                }
                return _isPasswordManagerInstalled.GetValueOrDefault() && _isPasswordManagerInstalled.HasValue;
            }
        }

        /// <summary>
        /// Collects the names of the installed ODBC drivers from the Registry
        /// </summary>
        public IEnumerable<string> InstalledOdbcDriverNames
        {
            get
            {
                // No logging scope wraps this getter. If GetInstalledOdbcDriverNames throws, the
                // field stays null and the next access retries.
                if (_installedOdbcDriverNames == null)
                {
                    _installedOdbcDriverNames = GetInstalledOdbcDriverNames();
                }
                return _installedOdbcDriverNames;
            }
        }

        /// <summary>
        /// Collects Information from Registry to determine if the server is configured for the first time
        /// </summary>
        public bool IsFirstTimeServerConfigured
        {
            get
            {
                if (!_isFirstTimeServerConfigured.HasValue)
                {
                    using (var logger = _logger.LogFunction<bool>(ClassName))
                    {
                        bool value = false;
                        using (RegistryKey obrotroInstallKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroInstall, RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            // A missing install key yields false, not true.
                            if (obrotroInstallKey != null)
                            {
                                // True only when the install key exists but has no Setting value.
                                // SaveEncryptedShadowSettings writes that value and
                                // ClearRegistrySettings deletes it. Because the answer is cached,
                                // neither call changes what this property returns later on the
                                // same instance.
                                value = (obrotroInstallKey.GetValue(Resources.KeyName_Setting, null) == null);
                            }
                        }
                        _isFirstTimeServerConfigured = logger.ReturnValue = value;
                    }
                }
                return _isFirstTimeServerConfigured.GetValueOrDefault() && _isFirstTimeServerConfigured.HasValue;
            }
        }

        /// <summary>
        /// Property that returns PowerManager workload name if PowerManager in installed
        /// otherwise returns an empty string.This maybe used to show a tooltip in picker forms/on labels.
        /// </summary>
        public string PowerManagerWorkloadName
        {
            get
            {
                // The install check uses the cached DoesKeyExist result for the same key that is
                // opened below. The workload name itself is not cached and is read on each access.
                if (!IsPowerManagerInstalled)
                {
                    return string.Empty;
                }
                using (RegistryKey pacInfoKey = OpenOrCreateKey(Resources.RegKey_ObrotroPowerManager))
                {
                    // An absent workload value gives an empty string, the same result as when the
                    // component is not installed.
                    return (string)pacInfoKey.GetValue(Resources.KeyName_PacWorkloadName, string.Empty);
                }
            }
        }

        public string GetImaDsnFullFileName()
        {
            // The value is resolved once per instance. Resolving it can write to the registry, as
            // shown below.
            if (_imaDsnFullFileName == null)
            {
                using (var logger = _logger.LogFunction<string>(ClassName))
                {
                    string dsnFileFullPath = string.Empty;
                    // OpenOrCreateKey creates the IMA key if it is missing and throws rather than
                    // returning null.
                    using (RegistryKey imaKey = OpenOrCreateKey(Resources.RegKey_ObrotroIma))
                    {
                        if (imaKey != null)
                        {
                            dsnFileFullPath = (string)imaKey.GetValue(Resources.KeyName_DataSourceName);
                        }

                        // A missing or empty registry value falls back to the default path under
                        // IMADirectory. That default is written back, so the next instance reads
                        // the saved path. For example, a blank value with IMA directory D:\ima
                        // stores and returns D:\ima combined with Resources.DsnFileName.
                        if (string.IsNullOrEmpty(dsnFileFullPath))
                        {
                            // Get the default
                            dsnFileFullPath = GetDefaultImaDsnFullFileName();
                            // Save it
                            if (!string.IsNullOrEmpty(dsnFileFullPath) && imaKey != null)
                            {
                                // The write happens only on the fallback path. An existing
                                // non-empty value is never rewritten.
                                imaKey.SetValue(Resources.KeyName_DataSourceName, dsnFileFullPath);
                            }
                        }
                    }
                    _imaDsnFullFileName = logger.ReturnValue = dsnFileFullPath;
                }
            }
            return _imaDsnFullFileName;
        }

        public string GetLhcDsnFullFileName()
        {
            // This mirrors GetImaDsnFullFileName but uses the LHC data source key and the LHC
            // default file name.
            if (_lhcDsnFullFileName == null)
            {
                using (var logger = _logger.LogFunction<string>(ClassName))
                {
                    string dsnFileFullPath = string.Empty;

                    using (RegistryKey imaLhcKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaLhcDatasource))
                    {
                        if (imaLhcKey != null)
                        {
                            dsnFileFullPath = (string)imaLhcKey.GetValue(Resources.KeyName_DataSourceName);
                        }

                        // A blank value gets the default path, which is persisted just as for the
                        // IMA data source.
                        if (string.IsNullOrEmpty(dsnFileFullPath))
                        {
                            // Get the default
                            dsnFileFullPath = GetDefaultImaLhcDsnFullFileName();
                            // Save it
                            if (!string.IsNullOrEmpty(dsnFileFullPath) && imaLhcKey != null)
                            {
                                imaLhcKey.SetValue(Resources.KeyName_DataSourceName, dsnFileFullPath);
                            }
                        }
                    }
                    _lhcDsnFullFileName = logger.ReturnValue = dsnFileFullPath;
                }
            }
            return _lhcDsnFullFileName;
        }

        /// <summary>
        /// Get Access database file
        /// </summary>
        public string GetLhcDatabaseFullFileName()
        {
            if (_lhcDatabaseFullFileName == null)
            {
                using (var logger = _logger.LogFunction<string>(ClassName))
                {
                    // Calling this first can write the default LHC data source path to the
                    // registry as a side effect.
                    string dsnFullFileName = GetLhcDsnFullFileName();
                    // The directory and base name are kept and the extension is swapped. For
                    // example, D:\ima\lhc.dsn becomes D:\ima\lhc followed by
                    // Resources.Lhc_AccessFileExt.
                    logger.ReturnValue =
                    Path.Combine(Path.GetDirectoryName(dsnFullFileName),
                    Path.GetFileNameWithoutExtension(dsnFullFileName)) + Resources.Lhc_AccessFileExt;
                    _lhcDatabaseFullFileName = logger.ReturnValue;
                }
            }
            return _lhcDatabaseFullFileName;
        }

        public string GetLhcDatabaseLogFullFileName()
        {
            if (_lhcDatabaseLogFullFileName == null)
            {
                using (var logger = _logger.LogFunction<string>(ClassName))
                {
                    //Access database log file is named as the DSN  
                    string dsnFullFileName = GetLhcDsnFullFileName();
                    // The same derivation as the database file, with Resources.Lhc_AccessLogExt
                    // appended instead.
                    logger.ReturnValue =
                    Path.Combine(Path.GetDirectoryName(dsnFullFileName),
                    Path.GetFileNameWithoutExtension(dsnFullFileName)) + Resources.Lhc_AccessLogExt;
                    _lhcDatabaseLogFullFileName = logger.ReturnValue;
                }
            }
            return _lhcDatabaseLogFullFileName;
        }

        /// <summary>
        /// Gets obrotro install location from the registry
        /// </summary>
        public string GetObrotroInstallLocation()
        {
            if (_obrotroInstallLocation == null)
            {
                using (var logger = _logger.LogFunction<string>(ClassName))
                {
                    // The result starts empty, so a missing key or value returns and caches an
                    // empty string instead of throwing.
                    logger.ReturnValue = string.Empty;
                    using (RegistryKey installKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroInstall, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (installKey != null)
                        {
                            logger.ReturnValue = (string)installKey.GetValue(Resources.KeyName_Location, string.Empty);
                        }
                        _obrotroInstallLocation = logger.ReturnValue;
                    }
                }
            }
            return _obrotroInstallLocation;
        }

        public string GetServiceExecPath(string serviceName)
        {
            // The key path is built from the service name before logging starts. An invalid name
            // therefore fails inside Resources.RegKey_Service, outside the logging scope.
            string serviceKeyPath = Resources.RegKey_Service(serviceName);
            using (var logger = _logger.LogFunction<string>(ClassName, MethodNamePropertyInfo.Create(() => serviceName)))
            {
                using (RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(serviceKeyPath))
                {
                    if (serviceKey == null)
                    {
                        // A missing service key throws RegistryKeyException naming the path that
                        // was tried.
                        throw new RegistryKeyException(serviceKeyPath);
                    }

                    // This is not cached; each call reads the registry. The raw ImagePath value is
                    // returned as stored, and null if the value is absent.
                    return logger.ReturnValue = (string)serviceKey.GetValue("ImagePath");
                }
            }
        }

        public void SaveDsnFile(string dsnFullFileName, string contents)
        {
            // Both the path and the full file contents are passed to the logging scope.
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => dsnFullFileName, () => contents)))
            {
                //Create the path if it doesn't exist
                if (!File.Exists(dsnFullFileName))
                {
                    // The directory part is everything up to and including the last separator. For
                    // C:\dir\ima.dsn, LastIndexOf gives 6, so index is 7 and sourceDir is C:\dir\.
                    // A name with no separator gives index 0 and an empty string, which
                    // Directory.CreateDirectory rejects with ArgumentException.
                    int index = dsnFullFileName.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                    string sourceDir = dsnFullFileName.Substring(0, index);
                    Directory.CreateDirectory(sourceDir);
                }

                // WriteAllText replaces any existing file content instead of appending to it.
                File.WriteAllText(dsnFullFileName, contents, System.Text.Encoding.GetEncoding(0)); // Use the system's ANSI encoding
            }
        }

        public void SaveImaSettings(bool isNewFarm, string farmName, string databaseDriverName, string zoneName)
        {
            // When joining an existing farm the farm name is blanked before anything is written or
            // logged, because the lambda below reads the reassigned parameter.
            farmName = isNewFarm ? farmName : string.Empty;

            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => isNewFarm, () => farmName, () => databaseDriverName, () => zoneName)))
            {
                // Passing true here makes SaveImaSettingsInternal store the PS-required flag as 1.
                // ClearRegistrySettings passes false instead.
                SaveImaSettingsInternal(isNewFarm, farmName, databaseDriverName, zoneName, true);
            }
        }

        public void SaveLoggingSettings(string hostName, string hostSid, string logonUserName, string logonUserSid)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => hostName, () => hostSid, () => logonUserName, () => logonUserSid)))
            {
                // All four values are written as strings under the logging key.
                // ClearRegistrySettings calls this with empty strings to blank them.
                using (RegistryKey loggingKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaLogging))
                {
                    loggingKey.SetValue(Resources.KeyName_HostName, hostName);
                    loggingKey.SetValue(Resources.KeyName_HostSid, hostSid);
                    loggingKey.SetValue(Resources.KeyName_LogonUsername, logonUserName);
                    loggingKey.SetValue(Resources.KeyName_LogonUserSid, logonUserSid);
                }
            }
        }

        public void SaveDefaultObrotroAdmin(string userName, string domain)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => userName, () => domain)))
            {
                using (RegistryKey keyObrotroIma = OpenOrCreateKey(Resources.RegKey_ObrotroIma))
                {
                    // The admin user name and its domain are stored as two separate values under
                    // the main IMA key.
                    keyObrotroIma.SetValue(Resources.KeyName_ImaDefaultObrotroAdmin, userName);
                    keyObrotroIma.SetValue(Resources.KeyName_ImaDefaultObrotroAdminDomain, domain);
                }
            }
        }

        public void SaveImaDatabaseCredentials(byte[] encryptedUserName, byte[] encryptedPassword, params RegistryAccessRule[] rules)
        {
            using (_logger.LogFunction(ClassName))
            {
                using (RegistryKey datastoreKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaDatastore))
                {
                    // Access rules are applied before the credential values are written. When no
                    // rules are passed, params supplies an empty array, not null, so AddSecurity
                    // still applies a security object built from zero rules.
                    AddSecurity(datastoreKey, rules);
                    datastoreKey.SetValue(Resources.KeyName_ImaDBUsername, encryptedUserName);
                    datastoreKey.SetValue(Resources.KeyName_ImaDBPassword, encryptedPassword);
                }
            }
        }

        public void SaveImaLhcDatabaseCredentials(byte[] encryptedUserName, byte[] encryptedPassword)
        {
            using (_logger.LogFunction(ClassName))
            {
                // The LHC credentials are written without any change to the key's access rules.
                using (RegistryKey datastoreKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaLhcDatasource))
                {
                    datastoreKey.SetValue(Resources.KeyName_ImaLhcDBUsername, encryptedUserName);
                    datastoreKey.SetValue(Resources.KeyName_ImaLhcDBPassword, encryptedPassword);
                }
            }
        }

        public void SaveImaStatus(bool isProvisioned, bool isReady, params RegistryAccessRule[] rules)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => isProvisioned, () => isReady)))
            {
                using (RegistryKey imaStatus = OpenOrCreateKey(Resources.RegKey_ObrotroImaStatus))
                {
                    AddSecurity(imaStatus, rules);
                    // The flags are stored as integers 1 or 0, which GetImaStatus compares against
                    // 1. The Joined status value is not touched here.
                    imaStatus.SetValue(Resources.KeyName_StatusProvisioned, isProvisioned ? 1 : 0);
                    imaStatus.SetValue(Resources.KeyName_StatusReady, isReady ? 1 : 0);
                }
            }
        }

        public void SaveEncryptedShadowSettings(byte[] setting)
        {
            // No logging scope is opened here. addKey true makes the helper write the bytes as a
            // binary value.
            SaveEncryptedShadowSettingsInternal(true, setting);
        }

        public void SavePNAgentSettings(string pnAgentServerUrl)
        {
            // PnAgent doesn't have a silent install switch, so a null or empty URL
            // means the setting is left alone.
            if (!IsPNAgentInstalled)
            {
                // The install check comes before the logging scope, so a skipped call leaves no
                // log entry.
                return;
            }

            if (string.IsNullOrEmpty(pnAgentServerUrl))
            {
                return;
            }

            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => pnAgentServerUrl)))
            {
                using (RegistryKey pnAgentKey = OpenOrCreateKey(Resources.RegKey_PnAgent))
                {
                    // Only a non-empty URL reaches this write, because the checks above return
                    // early otherwise.
                    pnAgentKey.SetValue(Resources.KeyName_PnAgentServerUrl, pnAgentServerUrl);
                }
            }
        }

        public void SavePowerAndCapacitySettings(string powerManagerFarmName, string powerManagerWorkloadName)
        {
            if (!IsPowerManagerInstalled)
            {
                // This uses the cached DoesKeyExist answer. If the component is absent, neither
                // value is written.
                return;
            }

            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => powerManagerFarmName, () => powerManagerWorkloadName)))
            {
                using (RegistryKey pacInfoKey = OpenOrCreateKey(Resources.RegKey_ObrotroPowerManager))
                {
                    pacInfoKey.SetValue(Resources.KeyName_PacFarmName, powerManagerFarmName);
                    pacInfoKey.SetValue(Resources.KeyName_PacWorkloadName, powerManagerWorkloadName);
                }
            }
        }

        public void SaveSmartAuditorSettings(string smartAuditorServerName)
        {
            if (!IsSmartAuditorInstalled)
            {
                return;
            }

            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => smartAuditorServerName)))
            {
                PInvoke.Registry registry = new PInvoke.Registry();
                using (PInvoke.RegistryKey localMachine64 = registry.OpenHive(RegistryHive.LocalMachine, PInvoke.RegistryView.Registry64))
                {
                    // The key is opened writable through the 64-bit view. The method relies on the
                    // key that IsSmartAuditorInstalled found still being present.
                    using (PInvoke.RegistryKey smartAuditorKey = localMachine64.OpenSubKey(Resources.RegKey_ObrotroSmartAuditor, true))
                    {
                        smartAuditorKey.SetValue(Resources.KeyName_SmartAuditorServerName, smartAuditorServerName);
                    }
                }
            }
        }

        public void SaveEdgeSightSettings(string companyName, string serverName, int portNumber)
        {
            if (!IsEdgeSightInstalled)
            {
                return;
            }

            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => companyName, () => serverName, () => portNumber)))
            {
                using (RegistryKey edgeSightKey = OpenOrCreateKey(Resources.RegKey_EdgeSight))
                {
                    // The company name goes on the main key, while the server and port go on a
                    // separate network-access key. Each key is created if missing.
                    edgeSightKey.SetValue(Resources.KeyName_EdgeSightCompanyName, companyName);
                }

                using(RegistryKey edgeSightNetAccessKey = OpenOrCreateKey(Resources.RegKey_EdgeSightV4NetAccess))
                {
                    edgeSightNetAccessKey.SetValue(Resources.KeyName_EdgeSightServerName, serverName);
                    // The port is stored as an integer value.
                    edgeSightNetAccessKey.SetValue(Resources.KeyName_EdgeSightPortNumber, portNumber);
                }
            }
        }

        public void SavePasswordManagerSettings(bool useActiveDirectory, string centralStoreLocation)
        {
            if (!IsPasswordManagerInstalled)
            {
                return;
            }

            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => useActiveDirectory, () => centralStoreLocation)))
            {
                using (RegistryKey defaultSyncKey = OpenOrCreateKey(Resources.RegKey_CpmDefaultSync))
                {
                    // The sync type string is chosen from the flag and written in both cases; only
                    // the servers subkey differs between the branches.
                    string ssoSyncType = useActiveDirectory ? Resources.RegValue_SsoSyncType_Ad : Resources.RegValue_SsoSyncType_Unc;
                    defaultSyncKey.SetValue(Resources.RegValueName_SsoSyncType, ssoSyncType);
                    if (useActiveDirectory)
                    {
                        // The Active Directory mode removes the whole servers subkey tree.
                        // DeleteKey ignores the case where that subkey does not exist.
                        DeleteKey(Resources.RegKey_CpmDefaultSyncServers);
                    }
                    else
                    {
                        using (RegistryKey defaultSyncServersKey = OpenOrCreateKey(Resources.RegKey_CpmDefaultSyncServers))
                        {
                            // The UNC mode keeps a single server entry, named by
                            // Resources.RegValueName_CpmServer1, holding the central store
                            // location.
                            defaultSyncServersKey.SetValue(Resources.RegValueName_CpmServer1, centralStoreLocation);
                        }
                    }
                }
                // Both value removals run in either branch, and a missing value is skipped without
                // error.
                DeleteValue(Resources.RegKey_CpmShell, Resources.RegValueName_RunAgentValue);
                DeleteValue(Resources.RegKey_CpmShell, Resources.RegValueName_AllowUserDisableAgentStartup);
            }
        }

        public void SaveShadowHookEnable(bool enable)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => enable)))
            {
                // addKey true writes the flag. ClearRegistrySettings reaches the same helper with
                // false to delete it.
                SaveShadowHookEnableInternal(true, enable);
            }
        }

        public void SaveLicenseServerSettings(string licenseServerName, int licenseServerPort, LicenseServerType licenseServerType)
        {
            using (_logger.LogFunction(ClassName, MethodNamePropertyInfo.Create(() => licenseServerName, () => licenseServerPort, () => licenseServerType)))
            {
                // addKey true takes the branch that writes the license choice.
                // ClearRegistrySettings uses false to delete the values.
                SaveLicenseServerSettingsInternal(true, licenseServerName, licenseServerPort, licenseServerType);
            }
        }

        public void SaveXmlServiceStartType()
        {
            using (_logger.LogFunction(ClassName))
            {
                // OpenOrCreateKey creates the service key if it does not exist, and the Start
                // value is then set on it.
                using (RegistryKey xmlServiceKey = OpenOrCreateKey(Resources.RegKey_ControlServicesCtxHttp))
                {
                    // 0x2 is automatic start type
                    xmlServiceKey.SetValue(Resources.KeyName_Start, 0x2);
                }
            }
        }

        public void PrepareMsmqForSysPrep()
        {
            if (!IsMsmqInstalled)
            {
                // This uses the cached IsMsmqInstalled answer from the same 64-bit key path.
                return;
            }

            using (_logger.LogFunction(ClassName))
            {
                PInvoke.Registry registry = new PInvoke.Registry();

                using (PInvoke.RegistryKey localMachine64 = registry.OpenHive(RegistryHive.LocalMachine, PInvoke.RegistryView.Registry64))
                {
                    // The key is reopened writable here rather than reusing the handle from
                    // IsMsmqInstalled, which was disposed.
                    using (PInvoke.RegistryKey qmIdKey = localMachine64.OpenSubKey(Resources.RegKey_MsmqParametersMachineCache, true))
                    {
                        if (qmIdKey != null)
                        {
                            // Only the QMId value is removed; the key itself stays.
                            qmIdKey.DeleteValue(Resources.KeyName_MsmqQMId);
                        }
                    }
                    using (PInvoke.RegistryKey msmqParametersKey = localMachine64.OpenSubKey(Resources.RegKey_MsmqParameters, true))
                    {
                        if (msmqParametersKey != null)
                        {
                            // After the QMId value is removed, the SysPrep value under the
                            // parameters key is set to 1.
                            msmqParametersKey.SetValue(Resources.KeyName_MsmqSysPrep, 1);
                        }
                    }
                }
            }
        }

        public void ClearRegistrySettings()
        {
            using (_logger.LogFunction(ClassName))
            {
                try
                {
                    // The steps run in this order: IMA settings, logging, credentials, status,
                    // shadow settings, hook flag, then license. An exception in any step skips all
                    // the steps after it, and the catch below discards it.
                    SaveImaSettingsInternal(false, string.Empty, string.Empty, string.Empty, false);
                    SaveLoggingSettings(string.Empty, string.Empty, string.Empty, string.Empty);
                    // The credentials are overwritten with a single zero byte each rather than
                    // deleted, so both values stay present afterwards.
                    var encryptedUsername = new byte[] { 0x00 };
                    var encryptedPassword = new byte[] { 0x00 };
                    SaveImaDatabaseCredentials(encryptedUsername, encryptedPassword);
                    SaveImaStatus(false, false);
                    // With addKey false the byte array is ignored and the Setting value is
                    // deleted. That makes IsFirstTimeServerConfigured true for a new instance.
                    SaveEncryptedShadowSettingsInternal(false, new byte[0]);
                    SaveShadowHookEnableInternal(false, false);
                    // With addKey false only the delete branch runs, so the name, port and type
                    // passed here are never used.
                    SaveLicenseServerSettingsInternal(false, string.Empty, 0, LicenseServerType.DelayUntilLater);
                }
                catch
                {
                    // We'll try anyway...
                }
            }
        }

        public void DeleteImaStatus()
        {
            using (_logger.LogFunction(ClassName))
            {
                // The whole status key tree is removed and a missing key is ignored. Afterwards
                // all three IMA status properties return false.
                DeleteKey(Resources.RegKey_ObrotroImaStatus);
            }
        }

        public void DeleteRuntimeHostName()
        {
            using (_logger.LogFunction(ClassName))
            {
                try
                {
                    // The key is opened writable. RegistryKey.DeleteValue with one argument throws
                    // ArgumentException when the value is absent, and the catch below absorbs that
                    // case.
                    RegistryKey obrotroImaKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroImaRunTime, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (obrotroImaKey != null)
                    {
                        obrotroImaKey.DeleteValue(Resources.KeyName_HostName);
                    }
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public void HidePendingReboots()
        {
            // No logging scope is opened here. A missing Session Manager key makes this method do
            // nothing.
            using (RegistryKey sessionManagerKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_SessionManager, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (sessionManagerKey == null)
                {
                    return;
                }

                // The as cast yields null when the value is absent or is not a multi-string, and
                // in that case nothing is moved.
                string[] fileRenames = sessionManagerKey.GetValue(Resources.RegValueName_PendingFileRenameOperations) as string[];

                if (fileRenames != null)
                {
                    // The list is copied to the Prev value before the original is deleted. If the
                    // copy fails, the original value remains in place.
                    sessionManagerKey.SetValue(Resources.RegValueName_PrevPendingFileRenameOperations, fileRenames, RegistryValueKind.MultiString);
                    sessionManagerKey.DeleteValue(Resources.RegValueName_PendingFileRenameOperations);
                }
            }
        }

        public void RestorePendingReboots()
        {
            using (RegistryKey sessionManagerKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_SessionManager, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (sessionManagerKey == null)
                {
                    return;
                }

                // Both lists are read before anything is written.
                var prevFileRenames = sessionManagerKey.GetValue(Resources.RegValueName_PrevPendingFileRenameOperations) as string[];
                var fileRenames = sessionManagerKey.GetValue(Resources.RegValueName_PendingFileRenameOperations) as string[];

                // Without a saved Prev list nothing changes, even if a current list exists.
                if (prevFileRenames != null)
                {
                    if (fileRenames != null)
                    {
                        // The saved entries come first, followed by any added since they were
                        // hidden. For example, Prev [a, b] and current [c] are written back as [a,
                        // b, c].
                        prevFileRenames = prevFileRenames.Concat(fileRenames).ToArray();
                    }
                    sessionManagerKey.SetValue(Resources.RegValueName_PendingFileRenameOperations, prevFileRenames, RegistryValueKind.MultiString);
                    // The Prev value is deleted only after the merged list has been written.
                    sessionManagerKey.DeleteValue(Resources.RegValueName_PrevPendingFileRenameOperations);
                }
            }
        }

        public void SetJoiningStateForIma()
        {
            using (_logger.LogFunction(ClassName))
            {
                // Provisioning Status Joining State = 0
                using (RegistryKey statusKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaStatus))
                {
                    // The enum value is stored as an integer. IsImaJoined reports true only when
                    // the stored value is exactly 1.
                    statusKey.SetValue(Resources.KeyName_StatusJoined, (int)StatusJoinRegistryKeyValues.NotJoined);
                }
            }
        }

        public void SetPsRequired(bool psRequired)
        {
            // SavePSrequired
            using (RegistryKey runTimeKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaRunTime))
            {
                // The flag is stored as 1 or 0. SaveImaSettingsInternal also calls this method.
                runTimeKey.SetValue(Resources.KeyName_PSRequired, psRequired ? 1 : 0);
            }
        }
        
        public void SetZoneName(string zoneName)
        {
            // Save Zone Name
            using (RegistryKey runTimeKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaRunTime))
            {
                // The CurrentZoneName cache is not updated, so that property keeps returning the
                // value it first read.
                runTimeKey.SetValue(Resources.KeyName_ZoneName, zoneName);
            }
        }

        private bool GetImaStatus(string keyName)
        {
            using (var logger = _logger.LogFunction<bool>(ClassName, MethodNamePropertyInfo.Create(() => keyName)))
            {
                // The result starts false, so a missing status key gives false.
                logger.ReturnValue = false;
                using (RegistryKey imaStatus = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ObrotroImaStatus, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (imaStatus != null)
                    {
                        // GetValue falls back to 0 when the value is absent. The cast expects an
                        // integer registry value and throws InvalidCastException for any other
                        // stored type. For example, a stored 1 gives true, while 0 or 2 gives
                        // false.
                        logger.ReturnValue = ((int)imaStatus.GetValue(keyName, 0)) == 1;
                    }
                }
                return logger.ReturnValue;
            }
        }

        public string GetProductFeature()
        {
            // The value-name constant is logged as the argument, although the method takes no
            // parameters.
            using (var logger = _logger.LogFunction<string>(ClassName, MethodNamePropertyInfo.Create(() => Resources.KeyName_ProductFeature)))
            {
                logger.ReturnValue = string.Empty;
                // This is not cached. A missing key or value returns an empty string.
                using (RegistryKey controlObrotro = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ControlObrotro, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (controlObrotro != null)
                    {
                        logger.ReturnValue = (string)controlObrotro.GetValue(Resources.KeyName_ProductFeature, string.Empty);
                    }
                }
                return logger.ReturnValue;
            }
        }

        public string GetLicenseServerName()
        {
            using (_logger.LogFunction<string>(ClassName))
            {
                string licenseServerName = string.Empty;

                using (RegistryKey controlObrotro = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ControlObrotro, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (controlObrotro != null)
                    {
                        // GetValue returns null when the value is absent.
                        licenseServerName = (string)controlObrotro.GetValue(Resources.KeyName_LSName);
                    }
                    // Both null and empty are returned as an empty string, so callers never
                    // receive null.
                    if (string.IsNullOrEmpty(licenseServerName))
                    {
                        licenseServerName = string.Empty;
                    }
                }
                return licenseServerName;
            }
        }

        public int GetLicenseServerPort()
        {
            using (_logger.LogFunction<string>(ClassName))
            {
                // The fallback of 27000 is returned both when the key is missing and when it has
                // no port value.
                int licenseServerPort = 27000;

                using (RegistryKey controlObrotro = Registry.LocalMachine.OpenSubKey(Resources.RegKey_ControlObrotro, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (controlObrotro != null)
                    {
                        // The cast expects an integer value, which
                        // SaveLicenseServerSettingsInternal writes.
                        licenseServerPort = (int)controlObrotro.GetValue(Resources.KeyName_LSPort, 27000);
                    }
                }
                return licenseServerPort;
            }
        }

        private void SaveImaSettingsInternal(bool isNewFarm, string farmName, string databaseDriverName, string zoneName, bool psRequired)
        {
            using (RegistryKey imaKey = OpenOrCreateKey(Resources.RegKey_ObrotroIma))
            {
                // The farm name goes under the main IMA key here and under the runtime key below.
                // CurrentFarmName reads the copy in the main IMA key.
                imaKey.SetValue(Resources.KeyName_Neighborhood, farmName);
                imaKey.SetValue(Resources.KeyName_DatabaseDriver, databaseDriverName);
                imaKey.SetValue(Resources.KeyName_NewFarm, isNewFarm ? 1 : 0);

                // IndexFarm is only ever set to 1. A later save with isNewFarm false leaves an
                // earlier 1 in place.
                if (isNewFarm)
                {
                    imaKey.SetValue(Resources.KeyName_IndexFarm, 1);
                }
            }

            using (RegistryKey imaRuntimeKey = OpenOrCreateKey(Resources.RegKey_ObrotroImaRunTime))
            {
                imaRuntimeKey.SetValue(Resources.KeyName_Neighborhood, farmName);
                imaRuntimeKey.SetValue(Resources.KeyName_ZoneName, zoneName);
            }
            // SetPsRequired reopens the runtime key to write the flag, after the using block above
            // has closed it.
            SetPsRequired(psRequired);
        }

        private static void SaveEncryptedShadowSettingsInternal(bool addKey, byte[] setting)
        {
            if (addKey)
            {
                using (RegistryKey keyInstallObrotro = OpenOrCreateKey(Resources.RegKey_ObrotroInstall))
                {
                    // The setting is stored as a binary value. Its presence is what makes
                    // IsFirstTimeServerConfigured false.
                    keyInstallObrotro.SetValue(Resources.KeyName_Setting, setting, RegistryValueKind.Binary);
                }
            }
            else
            {
                // DeleteValue skips the case where the value or key is missing.
                DeleteValue(Resources.RegKey_ObrotroInstall, Resources.KeyName_Setting);
            }
        }

        private static void SaveShadowHookEnableInternal(bool addKey, bool enable)
        {
            if (addKey)
            {
                // enable maps to 2 and disable to 0.
                int shadowingFlag = enable ? 0x2 : 0x0;
                using (RegistryKey keyObrotroCtxHookAppInitShadowEventLogging = OpenOrCreateKey(Resources.RegKey_ObrotroCtxHookAppInit_DLLsShadowEventLogging))
                {
                    keyObrotroCtxHookAppInitShadowEventLogging.SetValue(Resources.KeyName_ShadowingFlag, shadowingFlag);
                }
            }
            else
            {
                DeleteValue(Resources.RegKey_ObrotroCtxHookAppInit_DLLsShadowEventLogging, Resources.KeyName_ShadowingFlag);
            }
        }

        private static void SaveLicenseServerSettingsInternal(bool addKey, string licenseServerName, int licenseServerPort, LicenseServerType licenseServerType)
        {
            if (addKey)
            {
                using (RegistryKey controlObrotro = OpenOrCreateKey(Resources.RegKey_ControlObrotro))
                {
                    // An enum value outside these three cases writes no choice at all, though both
                    // keys below are still created.
                    switch (licenseServerType)
                    {
                        case LicenseServerType.UseExisting:
                            // Only UseExisting stores the name and port, and it stores them in two
                            // places: the control key and the licensing key.
                            controlObrotro.SetValue(Resources.KeyName_LSChoice, (int)LicenseServerType.UseExisting);
                            controlObrotro.SetValue(Resources.KeyName_LSName, licenseServerName);
                            controlObrotro.SetValue(Resources.KeyName_LSPort, licenseServerPort);
                            using (RegistryKey mfcmLs = OpenOrCreateKey(Resources.RegKey_ObrotroLicensing))
                            {
                                // Set the license server name/port for MFCM for all platforms.
                                mfcmLs.SetValue(Resources.KeyName_MFCM_LSHostName, licenseServerName);
                                mfcmLs.SetValue(Resources.KeyName_MFCM_LSPortNumber, licenseServerPort);
                            }
                            break;

                        case LicenseServerType.UseGlobalFarmSetting:
                            // This case and DelayUntilLater write only the choice. A name and port
                            // saved earlier stay in place.
                            controlObrotro.SetValue(Resources.KeyName_LSChoice, (int)LicenseServerType.UseGlobalFarmSetting);
                            break;

                        case LicenseServerType.DelayUntilLater:
                            controlObrotro.SetValue(Resources.KeyName_LSChoice, (int)LicenseServerType.DelayUntilLater);
                            break;
                    }
                }
                // The empty block only ensures the farm key exists; it writes no values and then
                // closes the key.
                using (RegistryKey controlObrotroFarm = OpenOrCreateKey(Resources.RegKey_ControlObrotroFarm))
                { }
            }
            else
            {
                // Delete the LSChoice, LSName and LSPort keys
                DeleteValue(Resources.RegKey_ControlObrotro, Resources.KeyName_LSChoice);
                DeleteValue(Resources.RegKey_ControlObrotro, Resources.KeyName_LSName);
                DeleteValue(Resources.RegKey_ControlObrotro, Resources.KeyName_LSPort);
                // The licensing host and port are removed along with the control values, matching
                // the two places UseExisting writes them.
                DeleteValue(Resources.RegKey_ObrotroLicensing, Resources.KeyName_MFCM_LSHostName);
                DeleteValue(Resources.RegKey_ObrotroLicensing, Resources.KeyName_MFCM_LSPortNumber);
            }
        }

        private static IEnumerable<string> GetInstalledOdbcDriverNames()
        {
            try
            {
                // The key is opened with write access even though it is only read. Any exception,
                // whatever its cause, is turned into the MustBeAnAdmin error below, and the
                // original exception is not passed on.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(Resources.RegKey_OdbcDrivers, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (regKey != null)
                    {
                        // Each value name is kept when its data exactly equals the Installed
                        // resource string. For example, A=Installed and B=other returns [A].
                        // ToArray runs inside the using block, so every value is read before the
                        // key is disposed.
                        return regKey.GetValueNames().Select(driverName => new {driverName, regValueData = regKey.GetValue(driverName) as string
                        }).Where(driver => !string.IsNullOrEmpty(driver.regValueData) && driver.regValueData == Resources.RegValueData_Installed).Select(driver => driver.driverName).ToArray();
                    }
                    // A missing drivers key gives an empty array. InstalledOdbcDriverNames caches
                    // it as non-null and does not look again.
                    return new string[0];
                }
            }
            catch (Exception)
            {
                throw new ServerConfigurationException(
                    ServerConfigurationErrorCode.MustBeAnAdmin,
                    ExceptionStrings.MustBeAnAdministrator
                );
            }
        }

        private string GetDefaultImaDsnFullFileName()
        {
            // This throws RegistryKeyException through IMADirectory when the install location
            // cannot be found.
            return Path.Combine(IMADirectory, Resources.DsnFileName);
        }

        private string GetDefaultImaLhcDsnFullFileName()
        {
            return Path.Combine(IMADirectory, Resources.LhcDsnFileName);
        }

        private static RegistryKey OpenOrCreateKey(string subKey)
        {
            // CreateSubKey opens the key if it exists or creates it if not. The caller owns the
            // returned key and must dispose it.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (key == null)
            {
                // A null result becomes a RegistryKeyException, so callers never need to check for
                // null.
                throw new RegistryKeyException(subKey);
            }

            return key;
        }

        private static bool DoesKeyExist(string keyname)
        {
            // This uses Microsoft.Win32.Registry.LocalMachine with its default view. The Smart
            // Auditor and MSMQ checks use the PInvoke 64-bit view instead.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyname, RegistryKeyPermissionCheck.ReadSubTree))
            {
                return (key != null);
            }
        }

        private static void DeleteKey(string subKey)
        {
            try
            {
                // DeleteSubKeyTree throws ArgumentException when the subkey is missing, and that
                // case is ignored. Other exceptions still reach the caller.
                Registry.LocalMachine.DeleteSubKeyTree(subKey);
            }
            catch (ArgumentException)
            {
            }
        }

        private static void DeleteValue(string subKey, string valueName)
        {
            try
            {
                RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // A missing key means there is nothing to delete.
                if (regSubKey != null)
                {
                    // Passing false means an absent value is not an error.
                    regSubKey.DeleteValue(valueName, false);
                }
            }
            catch (ArgumentException)
            {
            }
        }

        private static void AddSecurity(RegistryKey registryKey, IEnumerable<RegistryAccessRule> rules)
        {
            // A null rule list leaves the key's security unchanged. An empty list still goes on to
            // apply a security object built from zero rules.
            if (rules == null)
            {
                return;
            }

            // A new RegistrySecurity is built from the given rules alone. The key's current
            // security is not read first.
            RegistrySecurity registrySecurity = new RegistrySecurity();
            foreach (RegistryAccessRule rule in rules)
            {
                registrySecurity.AddAccessRule(rule);
            }
            registryKey.SetAccessControl(registrySecurity);
        }
    }
}
