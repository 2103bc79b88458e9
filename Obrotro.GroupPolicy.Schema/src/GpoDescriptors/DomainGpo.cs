namespace Obrotro.GroupPolicy.Schema.GpoDescriptors
{
    using System;
    using System.Collections.ObjectModel;
    using System.DirectoryServices;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Management.Automation;
    using System.Text;
    using Obrotro.GroupPolicy.Schema.Resources;

    /// <summary>
    /// This is a publicly-usable utility class that makes it easy for PowerShell providers to implement
    /// sub-drives that are wired to the primary domain GPOs.  For example, implementing 
    /// DOMAIN:\User and DOMAIN:\Computer.
    /// </summary>
    public static class DomainGpo
    {
        /// <summary>
        /// Gets the dynamic parameters to add to the New-PSdrive command to support
        /// DomainGpo.
        /// </summary>
        public static RuntimeDefinedParameterDictionary Parameters
        {
            get
            {
                // Both parameters share the "Domain" parameter set, so they cannot be combined
                // with the file or local parameters on the same New-PSDrive call.
                var rtn = new RuntimeDefinedParameterDictionary();
                rtn["DomainGpo"] = new RuntimeDefinedParameter(
                    "DomainGpo",
                    typeof(string),
                    new Collection<Attribute>(new Attribute[]
                    {
                        new ParameterAttribute
                        {
                            ParameterSetName = "Domain",
                            Mandatory = true,
                            Position = 0,
                        },
                        new AliasAttribute("domain")
                    }));
                rtn["DomainController"] = new RuntimeDefinedParameter(
                    "DomainController",
                    typeof(string),
                    new Collection<Attribute>(new Attribute[]
                    {
                        new ParameterAttribute
                        {
                            ParameterSetName = "Domain",
                            Mandatory = false,
                            Position = 1,
                        }
                    }));
                return rtn;
            }
        }

        /// <summary>
        /// Gets the GPO type for the user side of the Domain GPO.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The GPO type of the Domain GPO.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "parameters")]
        public static object GetUserType(RuntimeDefinedParameterDictionary parameters)
        {
            return GpoType.DomainGpo;
        }

        /// <summary>
        /// Gets the GPO type for the computer side of the Domain GPO.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The GPO type of the Domain GPO.</returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "parameters")]
        public static object GetMachineType(RuntimeDefinedParameterDictionary parameters)
        {
            return GpoType.DomainGpo;
        }

        /// <summary>
        /// Gets the ldap path to the user settings of the Domain GPO.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The ldap path of the Domain GPO.</returns>
        public static object GetUserGpo(RuntimeDefinedParameterDictionary parameters)
        {
            return GetDomainPath(parameters);
        }

        /// <summary>
        /// Gets the ldap path to the computer settings of the Domain GPO.
        /// </summary>
        /// <param name="parameters">The parameters consumed by the provider drive.</param>
        /// <returns>The ldap path of the Domain GPO.</returns>
        public static object GetMachineGpo(RuntimeDefinedParameterDictionary parameters)
        {
            return GetDomainPath(parameters);
        }

        /// <summary>
        /// Resolves the DomainGpo value to the directory path of exactly one group policy
        /// container; zero or several matches by display name throw rather than guess.
        /// </summary>
        private static string GetDomainPath(RuntimeDefinedParameterDictionary parameters)
        {
            string gpoName = (string)parameters["DomainGpo"].Value;

            // A value already given as an LDAP path is returned as is, without a search and
            // without checking that the object exists.
            if (gpoName.StartsWith("LDAP://", System.StringComparison.CurrentCultureIgnoreCase))
            {
                return gpoName;
            }

            // The domain to search comes from the current user's DNS domain, so without a domain
            // logon this throws before any directory call.
            string currentDomain = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (string.IsNullOrEmpty(currentDomain))
            {
                throw new InvalidOperationException();
            }

            string domainController = parameters["DomainController"].IsSet
                ? (string)parameters["DomainController"].Value
                : null;
            string domain = "LDAP://";
            if (!string.IsNullOrEmpty(domainController))
            {
                domain = domain + domainController + "/";
            }

            // Each dot-separated label becomes one DC component: "corp.example.com" gives
            // "DC=corp,DC=example,DC=com".
            domain = domain + "DC=" + currentDomain.Split('.').Aggregate((a, b) => a + ",DC=" + b);

            // The name is escaped so that characters like '*' or ')' in a display name match
            // literally instead of changing the filter.
            var searcher = new DirectorySearcher(domain)
            {
                Filter = "(&(displayName=" + EscapeLdapFilterValue(gpoName) + ")(objectcategory=groupPolicyContainer))"
            };

            SearchResultCollection result = searcher.FindAll();
            if (result.Count == 0)
            {
                throw new InvalidOperationException(Strings.ErrorGpoNotFound(gpoName));
            }

            // Display names need not be unique, so a second match is an error rather than picking
            // one arbitrarily.
            if (result.Count > 1)
            {
                throw new InvalidOperationException(Strings.ErrorGpoAmbiguousMatch(gpoName));
            }

            return result[0].Path;
        }

        /// <summary>
        /// Replaces each LDAP filter special character with a backslash and its two-digit hex code,
        /// for example "a*b" becomes "a\2ab"; all other characters pass through unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            var builder = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(c); break;
                }
            }

            return builder.ToString();
        }
    }
}
