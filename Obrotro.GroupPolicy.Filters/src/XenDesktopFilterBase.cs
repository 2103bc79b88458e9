/*
 * Keeps a uuid and its display name in step by running snap-in cmdlets in PowerShell runspaces;
 * each subclass supplies the cmdlet and the name parameter. Runspaces are cached per snap-in
 * version in static state shared by all instances. Every pipeline build and invoke here happens
 * under one static lock, which also guards the lazily read list of installed versions.
 * Name-to-uuid lookups throw on zero or several matches. Uuid-to-name lookups try several server
 * and version pairs, remember unreachable servers, and fall back to a placeholder name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.ServiceModel;
using System.Threading;

namespace Obrotro.GroupPolicy.Filters
{
    public abstract class XenDesktopFilterBase : FilterBase
    {
        private const string SnapinPrefix = "Obrotro.Broker.Admin.V";

        /// <summary>
        /// Keyed by snap-in version. The empty key holds the runspace chosen when no version was
        /// requested, and that runspace is also stored under the version it resolved to.
        /// </summary>
        private static readonly Dictionary<string, Runspace> _runspaces = new Dictionary<string, Runspace>();
        /// <summary>
        /// Holds upper-cased admin addresses that failed with an unreachable or timed-out endpoint.
        /// Entries are added but never removed, so such a server stays skipped for the life of the
        /// process.
        /// </summary>
        private static readonly List<string> _knownInvalidServers = new List<string>();
        /// <summary>
        /// Monitor locks are reentrant, so CreatePipeline can read InstalledVersions while its
        /// caller already holds this lock.
        /// </summary>
        private static readonly object _pipelineLock = new object();

        private static IEnumerable<string> _installedVersions;

        protected abstract string CmdletName { get; }

        protected abstract string CmdletNameParameter { get; }

        protected abstract string UnknownUuidName(Guid uuid);

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        protected XenDesktopFilterBase(Utilities.Transactions.TransactionalPropertyBag propertyBag, XenDesktopFilterParameters parameters)
            : this(propertyBag)
        {
            // The admin settings are stored first because the uuid and name conversions below read
            // them.
            AdminAddress = parameters.AdminAddress;
            AdminVersion = parameters.AdminVersion;
            // A supplied uuid wins over a supplied name, and the name is looked up only when none
            // was given. A name on its own is turned into a uuid, which throws if it matches no
            // object or several.
            if (parameters.Uuid != Guid.Empty)
            {
                PropertyBag.Set(() => Uuid, parameters.Uuid);
                PropertyBag.Set(() => FilterValue, parameters.FilterValue ?? ConvertToName(parameters.Uuid));
            }
            else if (!String.IsNullOrEmpty(parameters.FilterValue))
            {
                PropertyBag.Set(() => Uuid, ConvertToUuid(parameters.FilterValue));
                PropertyBag.Set(() => FilterValue, parameters.FilterValue);
            }
        }

        protected XenDesktopFilterBase(Utilities.Transactions.TransactionalPropertyBag propertyBag) : base(propertyBag)
        {
        }

        public override string FilterValue
        {
            get
            {
                lock (PropertyBag)
                {
                    return PropertyBag.Get(() => FilterValue);
                }
            }
            set
            {
                // The uuid is resolved before either entry is written, so a failed lookup leaves
                // both the old name and the old uuid in place. The lock pairs with the background
                // write in Deserialize.
                lock (PropertyBag)
                {
                    PropertyBag.Set(() => Uuid, ConvertToUuid(value));
                    PropertyBag.Set(() => FilterValue, value);
                }
            }
        }

        public Guid Uuid
        {
            get { return PropertyBag.Get(() => Uuid); }
            set
            {
                PropertyBag.Set(() => Uuid, value);
                // ConvertToName returns the UnknownUuidName placeholder when every lookup fails,
                // so the name entry is still filled when no broker answers.
                PropertyBag.Set(() => FilterValue, ConvertToName(value));
            }
        }

        internal string AdminAddress
        {
            get { return PropertyBag.Get(() => AdminAddress); }
            set { PropertyBag.Set(() => AdminAddress, value); }
        }

        internal string AdminVersion
        {
            get { return PropertyBag.Get(() => AdminVersion); }
            set { PropertyBag.Set(() => AdminVersion, value); }
        }

        public override void Validate()
        {
            base.Validate();
            if (String.IsNullOrEmpty(FilterValue))
            {
                // Assigning Name goes through the setter. The setter runs the cmdlet lookup and
                // throws when the name is unknown or ambiguous.
                FilterValue = Name;
            }
            if (Uuid == Guid.Empty)
            {
                throw new InvalidOperationException(Resources.Strings.InvalidUuid);
            }
        }

        public override void Deserialize(byte[] contents)
        {
            base.Deserialize(contents);
            if (String.IsNullOrEmpty(FilterValue) && Uuid != Guid.Empty)
            {
                // The name lookup may contact remote brokers, so it runs on a thread-pool thread
                // and Deserialize returns at once. Until the lookup finishes, FilterValue can be
                // empty, which Matches tolerates by treating null as empty.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    lock (PropertyBag)
                    {
                        PropertyBag.Set(() => FilterValue, ConvertToName(Uuid));
                    }
                });
            }
        }

        protected override IEnumerable<string> DataProperties
        {
            get { return new[] { "Uuid", "AdminAddress", "AdminVersion" }; }
        }

        public override bool Matches(string search)
        {
            return (FilterValue ?? string.Empty).Contains(search);
        }

        public override bool Overlaps(IFilter other)
        {
            var that = other as XenDesktopFilterBase;
            if (that == null)
            {
                return false;
            }
            // Any two filters from this hierarchy are compared by uuid alone, so a group filter
            // and a tag filter holding the same uuid overlap.
            return Uuid == that.Uuid;
        }

        internal static IEnumerable<string> InstalledVersions
        {
            get
            {
                lock (_pipelineLock)
                {
                    if (_installedVersions == null)
                    {
                        // An existing runspace of any version is borrowed if one exists. Otherwise
                        // a new one is opened just for this query and is not added to the cache.
                        var runspace = _runspaces.Values.FirstOrDefault();
                        if (runspace == null)
                        {
                            runspace = RunspaceFactory.CreateRunspace();
                            runspace.Open();
                        }

                        var pipeline = runspace.CreatePipeline();
                        var command = new Command("Get-PSSnapin");
                        command.Parameters.Add(new CommandParameter("Registered"));
                        command.Parameters.Add(new CommandParameter("Name", SnapinPrefix + "*"));
                        pipeline.Commands.Add(command);

                        var snapins = pipeline.Invoke();
                        // The version is the text after the prefix, so a registered snap-in named
                        // "Obrotro.Broker.Admin.V2" yields "2". The result is cached for the life
                        // of the process, even when it is empty.
                        _installedVersions = snapins.Select(s => s.Properties["Name"].Value.ToString().Substring(SnapinPrefix.Length)).ToArray();
                    }
                    return _installedVersions;
                }
            }
        }

        private Guid ConvertToUuid(string name)
        {
            Collection<PSObject> results;
            lock (_pipelineLock)
            {
                var pipeline = CreatePipeline(AdminVersion);
                var command = new Command(CmdletName);
                command.Parameters.Add(new CommandParameter(CmdletNameParameter, name));
                command.Parameters.Add(new CommandParameter("AdminAddress", AdminAddress ?? string.Empty));
                pipeline.Commands.Add(command);
                results = pipeline.Invoke();
            }
            // A name has to identify exactly one object on the chosen broker; zero matches and
            // several matches both throw.
            if (results.Count == 0)
            {
                throw new InvalidOperationException(Resources.Strings.NoItemFound(name));
            }
            if (results.Count > 1)
            {
                throw new InvalidOperationException(Resources.Strings.AmbiguousMatch(name));
            }
            return (Guid) results[0].Properties["UUID"].Value;
        }

        private string ConvertToName(Guid uuid)
        {
            var versionsToTry = InstalledVersions;
            // When the filter's own version is installed, it is tried first, followed by the other
            // installed versions without repeating it. Otherwise the installed versions are tried
            // in their listed order.
            if (!String.IsNullOrEmpty(AdminVersion) && InstalledVersions.Contains(AdminVersion, StringComparer.OrdinalIgnoreCase))
            {
                versionsToTry = new[] { AdminVersion }.Concat(InstalledVersions).Distinct(StringComparer.OrdinalIgnoreCase);
            }
            // The filter's address is tried before a null address, and ConvertToNameAtAdminAddress
            // sends a null address as an empty AdminAddress. When no address is set, Distinct
            // leaves a single null.
            var servers = new[] { AdminAddress, null }.Distinct(StringComparer.OrdinalIgnoreCase);
            var serversAndVersions = from server in servers
                                     from version in versionsToTry
                                     select ConvertToNameAtAdminAddress(uuid, server, version);
            // The query is lazy, so pairs are tried in order and the search stops at the first
            // non-empty name. For example, with address "ddc1", version "2" and installed versions
            // "1" and "2", the order is ddc1 with 2, ddc1 with 1, no address with 2, then no
            // address with 1.
            return serversAndVersions.FirstOrDefault(s => !String.IsNullOrEmpty(s)) ?? UnknownUuidName(uuid);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private string ConvertToNameAtAdminAddress(Guid uuid, string address, string version)
        {
            address = address ?? string.Empty;

            // A server already recorded as unreachable is skipped without a call. Comparing
            // upper-cased forms makes this check ignore case.
            if (_knownInvalidServers.Contains(address.ToUpperInvariant()))
            {
                return null;
            }

            try
            {
                Collection<PSObject> results;
                lock (_pipelineLock)
                {
                    var pipeline = CreatePipeline(version);
                    var command = new Command(CmdletName);
                    command.Parameters.Add(new CommandParameter("UUID", uuid));
                    command.Parameters.Add(new CommandParameter("AdminAddress", address));
                    pipeline.Commands.Add(command);
                    results = pipeline.Invoke();
                }
                // Only a single match yields a name. No match or several matches return null, so
                // the caller moves on to the next pair.
                if (results.Count != 1)
                {
                    return null;
                }
                return (string) results[0].Properties[CmdletNameParameter].Value;
            }
            catch (CmdletInvocationException e)
            {
                // Unfortunately the entire availability of the broker service group is unpredictable, and it just returns an EndpointNotFoundException. This could
                // indicate that a node in the group is ignoring all requests and timing out, so we wind up with a Timeout message. In that sort of situation, we
                // want to remember the server name we failed on and not even bother trying again.
                Trace.WriteLine(e);
                var invalidOperationException = e.InnerException as InvalidOperationException;
                if (invalidOperationException != null)
                {
                    var communicationException = invalidOperationException.InnerException as CommunicationException;
                    if (communicationException != null)
                    {
                        if (communicationException.InnerException is EndpointNotFoundException ||
                            communicationException.InnerException is TimeoutException)
                        {
                            // Only this exception chain marks the server. Other invocation
                            // failures are traced and fall through to return null, leaving the
                            // server open to later attempts.
                            _knownInvalidServers.Add(address.ToUpperInvariant());
                            return null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other failure, including a snap-in load error thrown by CreatePipeline, is
                // traced and treated as no name found.
                Trace.WriteLine(e);
            }
            return null;
        }

        /// <summary>
        /// Callers in this class hold _pipelineLock around this call and the invoke that follows,
        /// because the runspace cache is a plain dictionary. Each call returns a fresh pipeline
        /// from a cached or newly opened runspace.
        /// </summary>
        protected static Pipeline CreatePipeline(string version)
        {
            Runspace ourRunspace;
            if (_runspaces.TryGetValue(version ?? string.Empty, out ourRunspace))
            {
                return ourRunspace.CreatePipeline();
            }

            // Initialize remote shell environment
            ourRunspace = RunspaceFactory.CreateRunspace();
            ourRunspace.Open();
            // With no version requested, exactly one installed snap-in version is required. None
            // throws NoXenDesktopSnapin, and two or more throw NeedXenDesktopSnapin.
            if (version == null)
            {
                var versions = InstalledVersions;
                if (!versions.Any())
                {
                    throw new InvalidOperationException(Resources.Strings.NoXenDesktopSnapin);
                }
                if (versions.Skip(1).Any())
                {
                    throw new InvalidOperationException(Resources.Strings.NeedXenDesktopSnapin);
                }
                version = versions.First();
                _runspaces[string.Empty] = ourRunspace;
            }

            var pipeline = ourRunspace.CreatePipeline();
            var command = new Command("Add-PSSnapin");
            command.Parameters.Add(new CommandParameter("Name", SnapinPrefix + version));
            pipeline.Commands.Add(command);
            pipeline.Invoke();
            // The first error record from Add-PSSnapin is rethrown, and in that case the runspace
            // is not stored under the version key.
            if (pipeline.Error.Count != 0)
            {
                throw new InvalidOperationException(pipeline.Error.Read().ToString());
            }

            _runspaces[version] = ourRunspace;

            return ourRunspace.CreatePipeline();
        }

        protected static IDictionary<string, Guid> ReadAllObjects(string address, string version, string cmdlet, string nameParameter)
        {
            Collection<PSObject> results;
            lock (_pipelineLock)
            {
                var pipeline = CreatePipeline(version);
                var command = new Command(cmdlet);
                command.Parameters.Add(new CommandParameter("MaxRecordCount", Int32.MaxValue));
                command.Parameters.Add(new CommandParameter("AdminAddress", address ?? string.Empty));
                pipeline.Commands.Add(command);
                results = pipeline.Invoke();
            }
            // Objects are keyed by their name property. ToDictionary throws if two objects share a
            // name or if a name is null.
            return results.ToDictionary(
                pso => (string)pso.Properties[nameParameter].Value,
                pso => (Guid)pso.Properties["UUID"].Value);
        }
    }
}
