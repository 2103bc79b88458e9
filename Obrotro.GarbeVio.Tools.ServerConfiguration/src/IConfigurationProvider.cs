using System.Collections.Generic;
using System.Security.AccessControl;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary> Provides an interface for objects that implement configuration logic </summary>
    public interface IConfigurationProvider
    {
        #region Properties

        /// <summary> Access the Sql database setup source directory </summary>
        string SqlSetupSourceDir { get; set; }

        /// <summary> Determines whether should perform the SQL server lookup search </summary>
        bool PerformSqlServerLookupSearch { get; set; }

        /// <summary> Determines whether not clear the registry key when IMA start and stop failed </summary>
        bool DonotClearImaStatusOnError { get; set; }

        /// <summary> Gets the IMA Directoy </summary>
        string IMADirectory { get; }        

        /// <summary> Gets the Current Farm Name </summary>
        string CurrentFarmName { get; }

        /// <summary> Gets the Current Zone Name </summary>
        string CurrentZoneName { get; }

        /// <summary> Gets the PowerAndCapacityCommon Workload Name </summary>
        string PowerManagerWorkloadName { get; }

        /// <summary>Gets a value indicating whether IMA is provisioned.</summary>
        /// <value>True if IMA is provisioned, false if not.</value>
        bool IsImaProvisioned { get; }

        /// <summary>Gets a value indicating whether IMA is ready.</summary>
        /// <value>True if IMA is ready, false if not.</value>
        bool IsImaReady { get; }

        /// <summary>Gets a value indicating whether IMA is joined.</summary>
        /// <value>True if IMA is joined, false if not.</value>
        bool IsImaJoined { get; }

        /// <summary>Gets a value indicating whether the first time server configured.</summary>
        /// <value>True if first time server configured, false if not.</value>
        bool IsFirstTimeServerConfigured { get; }

        /// <summary>Gets a value indicating whether password manager is installed</summary>
        bool IsPasswordManagerInstalled { get;}

        /// <summary>Gets a value indicating whether smart auditor is installed</summary>
        bool IsSmartAuditorInstalled { get; }

        /// <summary>Gets a value indicating whether edgesight is installed</summary>
        bool IsEdgeSightInstalled { get; }

        /// <summary>Gets a value indicating whether pn agent is installed</summary>
        bool IsPNAgentInstalled { get; }

        /// <summary>Gets a value indicating whether PowerManager is installed</summary>
        bool IsPowerManagerInstalled { get; }

        /// <summary>Gets a value indicating whether xml service is being shared with IIS</summary>
        bool IsXmlServiceBeingSharedWithIIS { get; }

        /// <summary>Gets a value indicating whether msmq is installed</summary>
        bool IsMsmqInstalled { get; }

        /// <summary>Gets a value indicating whether Group Policy is installed</summary>
        bool IsGroupPolicyInstalled { get; }

        /// <summary>Gets a value indicating the list of installed ODBC driver names</summary>
        IEnumerable<string> InstalledOdbcDriverNames { get; }
        #endregion Properties

        #region Methods
        /// <summary> Gets the ima DSN full file name</summary>
        string GetImaDsnFullFileName();

        /// <summary> Gets the local host cache DSN full file name</summary>
        string GetLhcDsnFullFileName();

        /// <summary> Gets the local host cache database full file name</summary>
        string GetLhcDatabaseFullFileName();

        /// <summary> Gets the local host cache database log full file name</summary>
        string GetLhcDatabaseLogFullFileName();

        /// <summary> Gets the installation location</summary>
        string GetObrotroInstallLocation();

        /// <summary> Gets the service execution path.</summary>
        /// <param name="serviceName">The name of the service.</param>
        string GetServiceExecPath(string serviceName);

        /// <summary>Gets the product feature type</summary>
        string GetProductFeature();

        /// <summary>Gets the license server name</summary>
        string GetLicenseServerName();

        /// <summary>Gets the license server port</summary>
        int GetLicenseServerPort();

        /// <summary> Saves the DSN file.</summary>
        /// <param name="dsnFullFileName">The full name of the IMA DSN file.</param>
        /// <param name="contents">    The contents.</param>
        void SaveDsnFile(string dsnFullFileName, string contents);

        /// <summary> Save the IMA DsnFileName and farm configuration.</summary>
        /// <param name="isNewFarm">whether it should create a new farm</param>
        /// <param name="farmName     ">Name of the farm.</param>
        /// <param name="databaseDriverName">Name of the database driver</param>
        /// <param name="zoneName     ">Name of the zone.</param>
        void SaveImaSettings(bool isNewFarm, string farmName, string databaseDriverName, string zoneName);

        /// <summary> Save server logging settings history.</summary>
        /// <param name="hostName">    Name of the host.</param>
        /// <param name="hostSid">     The host sid.</param>
        /// <param name="logonUserName">Name of the logon user.</param>
        /// <param name="logonUserSid"> The logon user sid.</param>
        void SaveLoggingSettings(string hostName, string hostSid, string logonUserName, string logonUserSid);

        /// <summary> Saves the default Administrator and Domain</summary>
        /// <param name="userName">    the user name</param>
        /// <param name="domain">      the domain name</param>
        void SaveDefaultObrotroAdmin(string userName, string domain);

        /// <summary> Saves the ima database user name and password.</summary>
        /// <param name="encryptedUserName">The encrypted user name.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <param name="rules">rules for registry file permissions</param>
        void SaveImaDatabaseCredentials(byte[] encryptedUserName, byte[] encryptedPassword, params RegistryAccessRule[] rules);

        /// <summary>Saves the IMA Local Host Cache database user name and password.</summary>
        /// <param name="encryptedUserName">The encrypted user name.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        void SaveImaLhcDatabaseCredentials(byte[] encryptedUserName, byte[] encryptedPassword);

        /// <summary>Saves the status of the ima.</summary>
        /// <param name="isProvisioned">if set to <c>true</c> the server is provisioned.</param>
        /// <param name="isReady">      if set to <c>true</c> the server is ready.</param>
        /// <param name="rules">rules for registry file permissions</param>
        void SaveImaStatus(bool isProvisioned, bool isReady, params RegistryAccessRule[] rules);

        /// <summary> Save the encrypted shadow settings.</summary>
        /// <param name="setting">The encrypted setting</param>
        void SaveEncryptedShadowSettings(byte[] setting);

        /// <summary>Sets the password manager settings.</summary>
        /// <param name="useActiveDirectory"> True if will use active directory.</param>
        /// <param name="centralStoreLocation"> The central store location.</param>
        void SavePasswordManagerSettings(bool useActiveDirectory, string centralStoreLocation);

        /// <summary>Saves the pn agent web interface URL .</summary>
        /// <param name="pnAgentServerUrl"> The PnAgent web server url.</param>
        void SavePNAgentSettings(string pnAgentServerUrl);

        /// <summary> Sets the power manager settings.</summary>
        /// <param name="powerManagerFarmName"> The power manager farm name.</param>
        /// <param name="powerManagerWorkloadName"> The power manager workload name.</param>
        void SavePowerAndCapacitySettings(string powerManagerFarmName, string powerManagerWorkloadName);

        /// <summary> Sets the smart auditor settings.</summary>
        /// <param name="smartAuditorServerName"> The smart audit server name.</param>
        void SaveSmartAuditorSettings(string smartAuditorServerName);

        /// <summary> Sets the edge sight settings.</summary>
        /// <param name="companyName"> The edge sight company name.</param>
        /// <param name="serverName"> The edge sight server name.</param>
        /// <param name="portNumber"> The edge sight server port.</param>
        void SaveEdgeSightSettings(string companyName, string serverName, int portNumber);

        /// <summary> Sets the license server settings.</summary>
        /// <param name="licenseServerName">The License server name.</param>
        /// <param name="licenseServerPort"> The License server port.</param>
        /// <param name="licenseServerType"> The License server type.</param>
        void SaveLicenseServerSettings(string licenseServerName, int licenseServerPort, LicenseServerType licenseServerType);
        #endregion Methods

        /// <summary> Sets the zone name.</summary>
        /// <param name="zoneName"> The zone name.</param>
        void SetZoneName(string zoneName);

        /// <summary> Clear all of the registry settings.</summary>
        void ClearRegistrySettings();

        /// <summary> Saves the shadow hook enable.</summary>
        /// <param name="enable">if enable is true hook is enable</param>
        void SaveShadowHookEnable(bool enable);

        /// <summary> Saves the start type of XML service(InProc or in IIS).</summary>
        void SaveXmlServiceStartType();

        /// <summary> Delete the status of the ima.</summary>
        void DeleteImaStatus();

        /// <summary>Prepare the QueueOfflineStorage directory and register the dll for sysprep support</summary>
        void PrepareMsmqForSysPrep();

        /// <summary> Sets the status of server provision to join progress to "Joining" state</summary>
        void SetJoiningStateForIma();

        /// <summary> Delete the runtime host name file</summary>
        void DeleteRuntimeHostName();

        /// <summary> Hide the pending reboot requests generated in CR5 join farm </summary>
        void HidePendingReboots();

        /// <summary> Restore the pending reboot requests generated in CR5 join farm </summary>
        void RestorePendingReboots();

        /// <summary>
        /// Takes a single flag. Unlike the Save methods above, it accepts no registry access rules.
        /// </summary>
        void SetPsRequired(bool psRequired);
    }
}
