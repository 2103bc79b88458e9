namespace Obrotro.GroupPolicy.Schema.GpoDescriptors
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Management.Automation;

    /// <summary>
    /// This is a publicly-usable utility class that makes it easy for providers to implement Local
    /// Group Policy sub-drives.  For example, implementing GPS:\Local\User and GPS:\Local\Computer, and
    /// the corresponding special-case GPS:\User and GPS:\Computer drives.
    /// </summary>
    public static class LocalGpo
    {
        /// <summary>
        /// Gets the dynamic parameters to add to the New-PSdrive command to support
        /// LocalGpo.
        /// </summary>
        public static RuntimeDefinedParameterDictionary Parameters
        {
            get
            {
                // LocalGpo is not mandatory, so it only selects the "Local" parameter set;
                // LocalUser may be given by position.
                var rtn = new RuntimeDefinedParameterDictionary();
                rtn["LocalGpo"] = new RuntimeDefinedParameter("LocalGpo", typeof(string), new Collection<Attribute>(new Attribute[] { new ParameterAttribute { ParameterSetName = "Local" } }));
                rtn["LocalUser"] = new RuntimeDefinedParameter("LocalUser", typeof(string), new Collection<Attribute>(new Attribute[] { new ParameterAttribute { ParameterSetName = "Local", Position = 0 } }));
                return rtn;
            }
        }

        /// <summary>
        /// Initalizes the DefaultDrives structures used when creating this drives sub-drives.
        /// The Local GPO needs a specialized drive mounting 
        /// </summary>
        /// <returns>An enumerable of DefaultDrives. Pass yield-depencdant data to allow the caller to lazily enumerate your structures.</returns>
        public static IEnumerable<RuntimeDefinedParameterDictionary> InitializeDefaultDrives()
        {
            // Parameters builds a new dictionary on each read, so setting values here does not
            // change what other callers receive.
            var parameters = Parameters;
            // A value is set so the parameter counts as given for the default drive; the user and
            // machine getters below never read it.
            parameters["LocalGpo"].Value = "unused";
            // Name is added only to this default-drive dictionary and is not one of the
            // New-PSDrive parameters above.
            parameters["Name"] = new RuntimeDefinedParameter { Name = "Name", Value = "LocalGpo" };

            // Exactly one default drive is yielded, and nothing is built until the caller begins
            // to enumerate.
            yield return parameters;
        }

        /// <summary>
        /// Gets the GPO type for the user side of the Local GPO.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The GPO type of the Local GPO.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "parameters")]
        public static object GetUserType(RuntimeDefinedParameterDictionary parameters)
        {
            return GpoType.LocalGpo;
        }

        /// <summary>
        /// Gets the GPO type for the computer side of the Local GPO.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The GPO type of the Local GPO.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "parameters")]
        public static object GetMachineType(RuntimeDefinedParameterDictionary parameters)
        {
            return GpoType.LocalGpo;
        }

        /// <summary>
        /// Gets the empty string for User GPO - not used with local GPOs.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>An empty string.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "parameters")]
        public static object GetUserGpo(RuntimeDefinedParameterDictionary parameters)
        {
            // Local policy needs no path, so an empty string is returned no matter which
            // parameters are given.
            return string.Empty;
        }

        /// <summary>
        /// Gets the empty string for Machine GPO- not used with local GPOs.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>An empty string.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "parameters")]
        public static object GetMachineGpo(RuntimeDefinedParameterDictionary parameters)
        {
            return string.Empty;
        }
    }
}
