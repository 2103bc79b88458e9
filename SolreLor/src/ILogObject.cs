using System;
using System.Runtime.InteropServices;
using System.EnterpriseServices;

namespace SolreLor
{
    /// <summary>
    /// Defines the interface for logging objects.
    /// </summary>
    [Guid("ca717b3d-2f66-3064-b5bb-d61d1510fe13")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILogObject
    {
        /// <summary>
        /// Configures the logging object.
        /// </summary>
        /// <param name="propertyList">List of object properties.</param>
        /// <returns>Error code.</returns>
        LogResult SetPropertyList(string propertyList);

        /// <summary>
        /// Tracks reference changes.
        /// </summary>
        /// <param name="objectType">Target object type.</param>
        /// <param name="isSingleRef">
        /// Target object is single or multiple reference.
        /// </param>
        /// <param name="objectNamesOriginal">
        /// Original target object names. Referenced objects, separated by '\'.
        /// </param>
        /// <param name="objectIdsOriginal">
        /// Original target object ids. Referenced object ids, separated by '\'.
        /// </param>
        /// <param name="objectNamesAdded">
        /// Added target object names. Referenced objects, separated by '\'.
        /// </param>
        /// <param name="objectIdsAdded">
        /// Added target object ids. Referenced object ids, separated by '\'.
        /// </param>
        /// <param name="formatResId_Added">Added format resource id.</param>
        /// <param name="objectNamesRemoved">
        /// Removed target object names. Referenced objects, separated by '\'.
        /// </param>
        /// <param name="formatResId_Removed">Removed format resource id.</param>
        /// <returns>Error code.</returns>
        LogResult AddReferenceList(
            long objectType,
            bool isSingleRef,
            string objectNamesOriginal,
            string objectIdsOriginal,
            string objectNamesAdded,
            string objectIdsAdded,
            long formatResId_Added,
            string objectNamesRemoved,
            long formatResId_Removed);
    }
}
