// Stand-in for the interop assembly of Windows' firewall COM type library (the rule-based policy and the older
// per-profile authorized application list), with the members the server configuration calls. Rules and
// authorized applications are kept in memory for the life of the process; no firewall is changed.
using System.Collections.Generic;

namespace Obrotro.GarbeVio.Tools.NetFirewall
{
    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
        NET_FW_IP_PROTOCOL_UDP = 17
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_ALLOW = 1
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1
    }

    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_ANY = 2
    }

    public enum NET_FW_SCOPE_
    {
        NET_FW_SCOPE_ALL = 0
    }

    public interface NetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        string ApplicationName { get; set; }
        bool Enabled { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        string LocalAddresses { get; set; }
        string LocalPorts { get; set; }
        string InterfaceTypes { get; set; }
        int Profiles { get; set; }
        int Protocol { get; set; }
        string RemoteAddresses { get; set; }
        string RemotePorts { get; set; }
        bool EdgeTraversal { get; set; }
        string Grouping { get; set; }
    }

    public class NetFwRuleClass : NetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ApplicationName { get; set; }
        public bool Enabled { get; set; }
        public NET_FW_ACTION_ Action { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; }
        public string LocalAddresses { get; set; }
        public string LocalPorts { get; set; }
        public string InterfaceTypes { get; set; }
        public int Profiles { get; set; }
        public int Protocol { get; set; }
        public string RemoteAddresses { get; set; }
        public string RemotePorts { get; set; }
        public bool EdgeTraversal { get; set; }
        public string Grouping { get; set; }
    }

    /// <summary>
    /// The machine's rules, by name.
    /// </summary>
    public sealed class INetFwRules
    {
        private readonly Dictionary<string, NetFwRule> _rules = new Dictionary<string, NetFwRule>();

        public void Add(NetFwRule rule)
        {
            // A rule whose name is already present is replaced here, whereas Windows Firewall
            // keeps rules of the same name side by side.
            _rules[rule.Name] = rule;
        }

        public void Remove(string name)
        {
            _rules.Remove(name);
        }

        public NetFwRule Item(string name)
        {
            return _rules[name];
        }
    }

    public class NetFwPolicy2Class
    {
        private static readonly INetFwRules s_rules = new INetFwRules();

        public INetFwRules Rules
        {
            get { return s_rules; }
        }
    }

    public interface NetFwAuthorizedApplication
    {
        string Name { get; set; }
        string ProcessImageFileName { get; set; }
        bool Enabled { get; set; }
        NET_FW_IP_VERSION_ IpVersion { get; set; }
        NET_FW_SCOPE_ Scope { get; set; }
        string RemoteAddresses { get; set; }
    }

    public class NetFwAuthorizedApplicationClass : NetFwAuthorizedApplication
    {
        public string Name { get; set; }
        public string ProcessImageFileName { get; set; }
        public bool Enabled { get; set; }
        public NET_FW_IP_VERSION_ IpVersion { get; set; }
        public NET_FW_SCOPE_ Scope { get; set; }
        public string RemoteAddresses { get; set; }
    }

    /// <summary>
    /// The current profile's authorized applications, by image path.
    /// </summary>
    public sealed class INetFwAuthorizedApplications
    {
        private readonly Dictionary<string, NetFwAuthorizedApplication> _applications = new Dictionary<string, NetFwAuthorizedApplication>();

        public void Add(NetFwAuthorizedApplication application)
        {
            _applications[application.ProcessImageFileName] = application;
        }

        public void Remove(string imageFileName)
        {
            _applications.Remove(imageFileName);
        }
    }

    public sealed class INetFwProfile
    {
        private readonly INetFwAuthorizedApplications _authorizedApplications = new INetFwAuthorizedApplications();

        public INetFwAuthorizedApplications AuthorizedApplications
        {
            get { return _authorizedApplications; }
        }
    }

    public sealed class INetFwPolicy
    {
        private readonly INetFwProfile _currentProfile = new INetFwProfile();

        public INetFwProfile CurrentProfile
        {
            get { return _currentProfile; }
        }
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public class NetFwMgrClass : INetFwMgr
    {
        private static readonly INetFwPolicy s_localPolicy = new INetFwPolicy();

        public INetFwPolicy LocalPolicy
        {
            get { return s_localPolicy; }
        }
    }
}
