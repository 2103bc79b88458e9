namespace Obrotro.GroupPolicy.Schema.GpoDescriptors
{
    using System;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using Obrotro.GroupPolicy.Schema.Resources;

    /// <summary>
    /// This is a publically-usable utility class that makes it easy for PowerShell providers to implement
    /// sub-drives that are wired to files.  For example, this is very helpful for implementing settings
    /// that are strictly kept in INI files.  Consider a drive named DriveType:\.  DriveType:\INI points
    /// settings to a file specified when the drive is mounted.  DriveType:\INI\User points settings
    /// to a file specified when the drive was mounted, but will reflect manipulate values instead found
    /// under the [User] section.  DriveType:\INI\Computer is similar, but manipulates values found in 
    /// the [Computer] section.  By leveraging the FileGpo utility, implementing this drive structure
    /// becomes extremely trivial.
    /// </summary>
    public static class FileGpo
    {
        /// <summary>
        /// Gets the dynamic parameters to add to the New-PSdrive command to support
        /// FileGpo.
        /// </summary>
        public static RuntimeDefinedParameterDictionary Parameters
        {
            get
            {
                // All four parameters share the "File" parameter set; only FileGpo is mandatory,
                // and which of User and Computer is set is checked later in IfSet.
                var rtn = new RuntimeDefinedParameterDictionary();
                rtn["FileGpo"] = new RuntimeDefinedParameter(
                    "FileGpo",
                    typeof(string),
                    new Collection<Attribute>(new Attribute[]
                    {
                        new ParameterAttribute { ParameterSetName = "File", Mandatory = true },
                        new AliasAttribute("file")
                    }));
                rtn["User"] = new RuntimeDefinedParameter(
                    "User",
                    typeof(SwitchParameter),
                    new Collection<Attribute>(new Attribute[] { new ParameterAttribute { ParameterSetName = "File" } }));
                rtn["Computer"] = new RuntimeDefinedParameter(
                    "Computer",
                    typeof(SwitchParameter),
                    new Collection<Attribute>(new Attribute[] { new ParameterAttribute { ParameterSetName = "File" } }));
                rtn["Xml"] = new RuntimeDefinedParameter(
                    "Xml",
                    typeof(SwitchParameter),
                    new Collection<Attribute>(new Attribute[] { new ParameterAttribute { ParameterSetName = "File" } }));
                return rtn;
            }
        }

        /// <summary>
        /// Gets the ini file path for the user side of the drive.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The requested .ini file path with user settings.</returns>
        public static object GetUserGpo(RuntimeDefinedParameterDictionary parameters)
        {
            // Returns the file path only when User was given; on a Computer drive this yields
            // null, so the user side is left unbound.
            return IfSet(parameters, "User", parameters["FileGpo"].Value);
        }

        /// <summary>
        /// Gets the ini file path for the computer side of the drive.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The requested .ini file path with computer settings.</returns>
        public static object GetMachineGpo(RuntimeDefinedParameterDictionary parameters)
        {
            // Returns the file path only when Computer was given; on a User drive this yields
            // null.
            return IfSet(parameters, "Computer", parameters["FileGpo"].Value);
        }

        /// <summary>
        /// Determines whether or not to use an Xml file instead of an ini file.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>True if Xml should be used, False otherwise.</returns>
        public static bool UseXml(RuntimeDefinedParameterDictionary parameters)
        {
            // Returns false when Xml is absent, so ini is the default format.
            return IfSet(parameters, "Xml", true);
        }

        /// <summary>
        /// Returns rtn when the named switch is set and default(T) otherwise. Exactly one of User
        /// and Computer must be set; setting both or neither throws, even when only Xml is being
        /// asked about.
        /// </summary>
        private static T IfSet<T>(RuntimeDefinedParameterDictionary parameters, string parameter, T rtn)
        {
            // Comparing the two IsSet flags for equality catches both the both-set and the
            // neither-set case in one test.
            if (parameters["User"].IsSet == parameters["Computer"].IsSet)
            {
                throw new ParameterBindingException(Strings.ErrorFileGpoParams);
            }

            return parameters[parameter].IsSet ? rtn : default(T);
        }
    }
}
