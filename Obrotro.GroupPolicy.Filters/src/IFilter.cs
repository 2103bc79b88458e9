using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ScriptingLib;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Allow reports PASS and Deny reports FAIL when the filter expression is true.
    /// </summary>
    public enum Mode
    {
        Allow,
        Deny
    }

    /// <summary>
    /// Passed to CreateAttributes to choose which attributes a filter produces.
    /// </summary>
    public enum Phase
    {
        None,
        Server,
        Session,
        User,

        /// <summary>
        /// A scope of intended (not applied) policy; no filter runs in it.
        /// </summary>
        Intended,

        // Other names the callers use: the server phase is the computer's policy.
        Computer = Server,
        ServerPolicy = Server,
        SessionPolicy = Session,
        UserPolicy = User
    }

    /// <summary>
    /// Interface to Filter objects.
    /// This interface extends the Policy interface to allow construction of Filter objects.
    /// </summary>
    public interface IFilter : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the Filter.
        /// The Filter and its Container must be uniquely named.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// User comment about the Filter.
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Flag to indicate whether Filter entity is enabled.
        /// This enables quicker removal of policy items from policy
        /// rules without the need to re-construct the complete Policy rule.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// Defines whether PASS (Allow) or FAIL (Deny) is reported when Filter is true.
        /// </summary>
        Mode Mode { get; set; }

        /// <summary>
        ///  String to display in the filters details view.
        /// </summary>
        string Synopsis { get; }

        /// <summary>
        /// Returns the Filter expression.
        /// Example expressions:
        ///             XenApp Worker Names Equal 'Foo'
        ///             Organizational Unit Equal 'Domain/Sales'
        /// </summary>
        /// <returns>The Filter expression.</returns>
        string Expression();

        /// <summary>
        /// Returns the DescriptionToken used to build the human readable filter description of the filter.
        /// </summary>
        string DescriptionToken();

        /// <summary>
        /// Returns the ReportingDescriptionToken used to build the human readable filter description of the filter.
        /// </summary>
        string ReportingDescriptionToken();

        /// <summary>
        /// Returns the ReportingTrueToken used in the ReportingDescriptionToken.
        /// </summary>
        string ReportingTrueToken();

        /// <summary>
        /// Returns the ReportingFalseToken used in the ReportingDescriptionToken.
        /// </summary>
        string ReportingFalseToken();

        /// <summary>
        /// Create the attributes for this filter.
        /// </summary>
        /// <param name="attrTypes"></param>
        void CreateAttributes(IDictionary<string, IGPFObjectType> attrTypes, Phase phase, IGPFDocument doc);

        /// <summary>
        /// Returns true if this Filter object matches the specified search string.
        /// </summary>
        /// <param name="search">The string to be compared against the Filter.</param>
        /// <returns>True if this Filter object matches the specified search string.</returns>
        bool Matches(string search);

        /// <summary>
        /// Return true if the specified filter is the same 'type' as this filter.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        bool Overlaps(IFilter other);

        /// <summary>
        /// Returns the serialized contents of the Filter.
        /// Used when saving Filter to Active Directory.
        /// </summary>
        /// <returns>The serialized Filter contents.</returns>
        byte[] Serialize();

        /// <summary>
        /// Deserializes the Filter that has been read from Active Directory.
        /// </summary>
        /// <param name="contents">The serialized Filter.</param>
        void Deserialize(byte[] contents);

        /// <summary>
        /// Make a deep copy
        /// </summary>
        /// <returns></returns>
        IFilter Clone();

        /// <summary>
        /// Validate the Filter state before it to Policy.
        /// </summary>
        void Validate();
    }
}
