using System;
using System.Runtime.InteropServices;

namespace SolreLor
{
    /// <summary>
    /// Defines the interface for log entries.
    /// </summary>
    [Guid("9a4c2e71-5b3d-4c8f-a1e6-2d7b9f0c3e54")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILogEntry
    {
        /// <summary>
        /// Adds a logging object (one administered object) to the log entry.
        /// </summary>
        /// <param name="adminTaskType">Admin task type.</param>
        /// <param name="objectType">Object type.</param>
        /// <param name="objectName">Object name.</param>
        /// <param name="objectId">Object id.</param>
        /// <param name="adminTaskFormatResId">Admin task format resource id.</param>
        /// <param name="result">Error code.</param>
        /// <returns>Logging object.</returns>
        ILogObject CreateLogObject(
            LogAdminTaskType adminTaskType,
            long objectType,
            string objectName,
            string objectId,
            long adminTaskFormatResId,
            out LogResult result);
    }
}
