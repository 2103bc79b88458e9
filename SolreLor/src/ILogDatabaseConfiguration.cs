using System;
using System.Runtime.InteropServices;

namespace SolreLor
{
    /// <summary>
    /// Defines the interface for configuring the log database.
    /// </summary>
    [Guid("3f0d5c8e-6a1b-4f7e-9c2d-8b4e1a7f5d30")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILogDatabaseConfiguration
    {
        /// <summary>
        /// Tells whether a database has been configured.
        /// </summary>
        bool IsDatabaseConfigured();

        /// <summary>
        /// Tells whether the service is reconnecting to the database right now.
        /// </summary>
        bool IsReconnecting();

        /// <summary>
        /// Sets the log database of the farm.
        /// </summary>
        /// <param name="farmName">Farm name.</param>
        /// <param name="siteId">Site Id.</param>
        /// <param name="databaseType">Database type.</param>
        /// <param name="authenticationMode">Database authentication mode.</param>
        /// <param name="userId">User Id.</param>
        /// <param name="password">Password.</param>
        /// <param name="connectText">Connection text, without credentials.</param>
        /// <returns>Error code.</returns>
        LogResult SetDatabaseConfiguration(
            string farmName,
            Int64 siteId,
            LogDatabaseType databaseType,
            LogAuthenticationMode authenticationMode,
            string userId,
            string password,
            string connectText);
    }
}
