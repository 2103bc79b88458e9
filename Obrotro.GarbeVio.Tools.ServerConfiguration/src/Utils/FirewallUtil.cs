/*
 * Adds or removes an inbound allow rule for one application in the Windows Firewall through COM
 * interop. Each public method first checks whether a NetFwPolicy2 object can be created. If it
 * can, the method edits the rule collection, where rules are matched by name; if not, it edits the
 * current profile's authorized applications list, where entries are matched by executable path.
 * Both methods run inside a logging scope and log any exception before rethrowing it. The add
 * method is the one exception: it swallows a single COM error code as a warning.
 */
using System;
using Unity;
using Obrotro.GarbeVio.Tools.NetFirewall;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    public class FirewallUtil
    {
        #region ctor
        /// <summary>
        /// The container must be able to resolve an ILogger. It is resolved once here and reused by
        /// every later call.
        /// </summary>
        public FirewallUtil(IUnityContainer container)
        {
            _logger = container.Resolve<ILogger>();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Add an exclusion to the firewall for a specific application.
        /// </summary>
        /// <param name="name">The name of the exception to be added to the firewall.</param>
        /// <param name="description">Represents a human readable description of the NetFw.AuthorizedApplication rule (Windows 7 OS+).</param>
        /// <param name="fullExecPath">The full path of the application to be added to the firewall.</param>
        /// <param name="allowedPorts">The ports the application is allowed to use.(Windows 7 OS+)</param>
        /// <param name="protocol">The NetFw.NET_FW_IP_PROTOCOL_ that the app uses for connections.(Windows 7 OS+)</param>
        /// <param name="groupName">The application group to which this rule belongs.(Windows 7 OS+)</param>
        [CLSCompliant(false)]
        public void AddApplicationException(string name, string description, string fullExecPath, string allowedPorts, NET_FW_IP_PROTOCOL_ protocol, string groupName)
        {
            // The using block disposes the scope returned by LogFunction whether the body returns
            // or throws. The protocol argument is not among the logged values.
            using (_logger.LogFunction(ClassName, "AddApplicationException", () => name, () => description, () => fullExecPath, () => allowedPorts, () => groupName))
            {
                try
                {
                    // The probe runs on every call, so one call can create two policy objects.
                    if (IsAdvanceFirewallSupported)
                        AddAdvanceApplicationException(name, description, fullExecPath, allowedPorts, protocol, groupName);
                    else
                        AddSimpleApplicationException(name, fullExecPath);
                }
                catch (System.Runtime.InteropServices.COMException comEx)
                {
                    // When ErrorCode equals EptNotRegistered, the error is logged only as a
                    // warning and the method returns normally. Every other COMException is logged
                    // and rethrown by the bare throw, which keeps the original stack trace.
                    if (comEx.ErrorCode == EptNotRegistered)
                    {
                        _logger.LogWarning(comEx.Message);
                    }
                    else
                    {
                        _logger.LogException(comEx);
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Remove an exclusion from the firewall for an application.
        /// </summary>
        /// <param name="name">The name of the exception to be removed from the firewall.</param>
        /// <param name="fullExecPath">The full path of the application to be removed from the firewall.</param>
        public void DeleteApplicationException(string name, string fullExecPath)
        {
            using (_logger.LogFunction(ClassName, "DeleteApplicationException", () => name, () => fullExecPath))
            {
                try
                {
                    if (IsAdvanceFirewallSupported)
                        DeleteAdvanceApplicationException(name);
                    else
                        DeleteSimpleApplicationException(fullExecPath);
                }
                catch (System.Runtime.InteropServices.COMException comEx)
                {
                    // Unlike the add path, the delete path has no special case for
                    // EptNotRegistered, so every COM error is rethrown.
                    _logger.LogException(comEx);
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw;
                }
            }
        }
        #endregion

        #region fields
        private const string ClassName = "FirewallUtil";
        /// <summary>
        /// This value is compared against COMException.ErrorCode in AddApplicationException.
        /// </summary>
        private const int EptNotRegistered = -2147023143;
        private readonly ILogger _logger;
        #endregion

        #region private properties
        /// <summary>
        /// Returns true when NetFwPolicy2Class can be instantiated and false on any exception. The
        /// created object is discarded.
        /// </summary>
        private static bool IsAdvanceFirewallSupported
        {
            get
            {
                try
                {
                    new NetFwPolicy2Class();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        #region private methods
        private static void AddAdvanceApplicationException(string name, string description, string fullExecPath, string allowedPorts, NET_FW_IP_PROTOCOL_ protocol, string groupName)
        {
            var policy = new NetFwPolicy2Class();
            var rules = policy.Rules;
            
            // Removing any rule with the same name first means a repeated call replaces that rule
            // instead of keeping an older one under the name.
            rules.Remove(name);
            // The rule allows inbound traffic from any remote address and port on all interface
            // types. Profiles = int.MaxValue sets every profile bit, and the protocol enum is cast
            // to its integer value.
            NetFwRule newRule = new NetFwRuleClass { Name = name,
                                                      Description = description, 
                                                      ApplicationName = fullExecPath,
                                                      Enabled = true, 
                                                      Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW,
                                                      Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN, 
                                                      LocalAddresses = "*",
                                                      InterfaceTypes = "All", 
                                                      Profiles = int.MaxValue,
                                                      Protocol = (int)protocol, 
                                                      RemoteAddresses = "*", 
                                                      RemotePorts = "*",
                                                      EdgeTraversal = false, 
                                                      Grouping = groupName };
            rules.Add(newRule);
            // After Add, the rule is fetched back by name and its LocalPorts is set to
            // allowedPorts. The lookup returns this rule because any older rule with the same name
            // was removed above.
            var rule = rules.Item(name);
            rule.LocalPorts = allowedPorts;
        }
        /// <summary>
        /// The description, ports, protocol and group are ignored on this path. Only the current
        /// profile's list is changed, and the name serves purely as the entry's label.
        /// </summary>
        private static void AddSimpleApplicationException(string name, string fullExecPath)
        {
            var manager = new NetFwMgrClass() as INetFwMgr;
            var authorizedApplications = manager.LocalPolicy.CurrentProfile.AuthorizedApplications;
            
            // Entries here are keyed by executable path, so removing by path before adding
            // replaces an existing entry for the same executable.
            authorizedApplications.Remove(fullExecPath);
            var application = new NetFwAuthorizedApplicationClass
                                  {
                                      Name = name,
                                      ProcessImageFileName = fullExecPath,
                                      Enabled = true,
                                      IpVersion = NET_FW_IP_VERSION_.NET_FW_IP_VERSION_ANY,
                                      Scope = NET_FW_SCOPE_.NET_FW_SCOPE_ALL,
                                      RemoteAddresses = "*"
                                  };
            authorizedApplications.Add(application);
        }
        /// <summary>
        /// Matches by rule name only, so the fullExecPath passed to DeleteApplicationException has
        /// no effect on this path.
        /// </summary>
        private static void DeleteAdvanceApplicationException(string name)
        {
            var policy = new NetFwPolicy2Class();
            var rules = policy.Rules;
            rules.Remove(name);
        }
        /// <summary>
        /// Matches by executable path only, so the name passed to DeleteApplicationException has no
        /// effect on this path.
        /// </summary>
        private static void DeleteSimpleApplicationException(string fullExecPath)
        {
            var manager = new NetFwMgrClass() as INetFwMgr;
            var authorizedApplications = manager.LocalPolicy.CurrentProfile.AuthorizedApplications;
            authorizedApplications.Remove(fullExecPath);
        }
        #endregion
    }
}
