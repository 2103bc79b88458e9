/*
 * Adapts the farm policy client to PowerShell dynamic parameters: a dictionary keyed by parameter
 * name carries the server name and, once loaded, the machine and user streams. The first request
 * for either stream loads both from the server through GpoComClient.GetFarmGpo and caches them in
 * that same dictionary. Later Save and Refresh calls reuse those cached stream objects.
 * InitializeDefaultDrives yields one dictionary aimed at localhost with a Name entry.
 */
namespace Obrotro.CMI.PSE.FarmGpo
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Management.Automation;
    using PSE;

    public static class ImaGpo
    {
        /// <summary>
        /// Used both as the parameter name and as its parameter set name.
        /// </summary>
        private const string FarmParam = "FarmGpo";        
        private const string UserParam = "ImaUserStream";
        private const string MachineParam = "ImaMachineStream";

        public static RuntimeDefinedParameterDictionary Parameters
        {
            get
            {
                // A new dictionary is built on each read, so changes to one caller's copy never
                // reach another's.
                var dictionary = new RuntimeDefinedParameterDictionary();

                dictionary[FarmParam] = new RuntimeDefinedParameter(
                    FarmParam,
                    typeof(string),
                    new Collection<Attribute>(new Attribute[] { new ParameterAttribute { ParameterSetName = FarmParam, Mandatory = true } }));                

                return dictionary;
            }
        }

        public static IEnumerable<RuntimeDefinedParameterDictionary> InitializeDefaultDrives()
        {
            var parameters = ImaGpo.Parameters;
            parameters[FarmParam].Value = "localhost";
            // Name is added as a bare parameter with no attributes.
            RuntimeDefinedParameter param = new RuntimeDefinedParameter();
            param.Name = "Name";
            param.Value = "LocalFarmGpo";

            parameters["Name"] = param;
            // As an iterator, this body runs only when the result is enumerated, yielding one
            // dictionary.
            yield return parameters;
        }

        public static Stream GetUserGpo(RuntimeDefinedParameterDictionary parameters)
        {
            return GetStream(UserParam, parameters);
        }

        public static Stream GetMachineGpo(RuntimeDefinedParameterDictionary parameters)
        {
            return GetStream(MachineParam, parameters);
        }

        public static void Save(RuntimeDefinedParameterDictionary parameters)
        {
            // If the streams are not yet cached, GetMachineGpo loads both from the server first,
            // so the data written back is what was just read plus any edits made through the
            // returned streams.
            GpoComClient.SetFarmGpo(GetServerName(parameters), GetMachineGpo(parameters), GetUserGpo(parameters));
        }

        public static void Refresh(RuntimeDefinedParameterDictionary parameters)
        {
            // The cached stream objects are refilled in place, so references callers already hold
            // see the new data; the bool result is discarded.
            GpoComClient.RefreshFarmGpo(GetServerName(parameters), GetMachineGpo(parameters), GetUserGpo(parameters));
        }

        private static void Load(RuntimeDefinedParameterDictionary parameters)
        {
            string serverName = GetServerName(parameters);

            try
            {
                Stream user;
                Stream machine;

                GpoComClient.GetFarmGpo(serverName, out machine, out user);

                // Each entry gets a parameter object carrying only a value, replacing any existing
                // entry of the same name.
                parameters[MachineParam] = new RuntimeDefinedParameter { Value = machine };
                parameters[UserParam] = new RuntimeDefinedParameter { Value = user };
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // COM failures become InvalidOperationException with a localized message naming
                // the server, keeping the COM error as the inner exception.
                throw new System.InvalidOperationException(
                    string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ComException,
                        serverName),
                    ex);
            }
        }

        private static string GetServerName(RuntimeDefinedParameterDictionary parameters)
        {
            // The FarmGpo entry must exist or the indexer throws; a null or non-string value
            // becomes an empty server name.
            return parameters[FarmParam].Value as string ?? string.Empty;
        }

        private static Stream GetStream(
           string name,
           RuntimeDefinedParameterDictionary parameters)
        {
            // Load sets both stream entries together, so checking one name decides whether both
            // need loading.
            if (!parameters.ContainsKey(name))
            {
                Load(parameters);
            }

            // The cast throws if a caller stored a value that is not a Stream under this name.
            return (Stream)parameters[name].Value;
        }
    }
}
