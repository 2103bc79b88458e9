/*
 * Computes Resultant Set of Policy reports through the WMI RSoP providers and the GPF COM engine.
 * Planning mode may create a planning session on a domain controller. It then gathers the
 * Policies.gpf files of that session's enabled GPO links and the caller's private GPO streams,
 * merges them in a GPF policy engine and renders one report per section, deleting the session
 * afterwards. Logging mode creates a logging session on a computer, loads its WMI data into a GPF
 * RSoP document and reports on it. COM objects are released through ComDisposer instances, and
 * filter evidence reaches the GPF engine through one component factory shared by both section
 * calculations.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Diagnostics.CodeAnalysis;
using Obrotro.GroupPolicy.Utilities;
using ObrotroRsopInteropLib;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel.ResultantSetOfPolicy
{
    public static class RsopEngine
    {
        /// <summary>
        /// Extra bits ORed into every GPF document load flag set, next to the target bit and the
        /// format bits.
        /// </summary>
        private const int DocumentLoadFlags = 96;

        /// <summary>
        /// Produces the computer and user planning reports. With a domain controller name, a
        /// planning session is created first and its namespace is used by both calculations; the
        /// finally block deletes that session even when a calculation throws. Either out value is
        /// null when its section has no nonempty private stream and no domain GPO file.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "5#")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "6#")]
        public static void GetPlanningModeRsop(IEnumerable<RsopStreamEntry> computerPrivateGpos, IEnumerable<RsopStreamEntry> userPrivateGpos, RsopContext context, RsopFormat format, IDictionary<string, object> filterEvidence, out string modelingComputerResult, out string modelingUserResult)
        {
            using (ComDisposer cd = new ComDisposer())
            {
                ObrotroRSoPComponentFactoryClass factory = cd.Add(new ObrotroRSoPComponentFactoryClass());

                // A null evidence dictionary is allowed and simply adds nothing to the factory.
                if (filterEvidence != null)
                {
                    foreach (KeyValuePair<string, object> p in filterEvidence)
                    {
                        factory.AddFilterEvidence(p.Key, p.Value);
                    }
                }

                {
                    string baseNameSpace = null;
                    // Without a domain controller, baseNameSpace stays null, and
                    // CalculateRsopString works from private streams and local user evidence only.
                    if (context.DomainControllerName != null)
                    {
                        // This management class is disposed as soon as the session exists; a fresh
                        // one is opened for the deletion in the finally block.
                        using (ManagementClass managementClass = GetPlanningManagementClass(context.DomainControllerName))
                        {
                            baseNameSpace = CreatePlanningRsop(managementClass, context);
                        }
                    }

                    try
                    {
                        // The computer pass runs first; any evidence it adds to the shared factory
                        // is still in that factory when the user pass runs.
                        modelingComputerResult = CalculateRsopString(computerPrivateGpos, context, format, RsopSection.Computer, baseNameSpace, factory);
                        modelingUserResult = CalculateRsopString(userPrivateGpos, context, format, RsopSection.User, baseNameSpace, factory);
                    }
                    finally
                    {
                        // Only a session that was actually created is deleted; if creation threw,
                        // the exception propagates before this try is entered.
                        if (baseNameSpace != null)
                        {
                            using (ManagementClass managementClass = GetPlanningManagementClass(context.DomainControllerName))
                            {
                                // RsopDeleteSession takes the session namespace plus an empty slot
                                // for the provider's return value.
                                managementClass.InvokeMethod("RsopDeleteSession", new object[] { baseNameSpace, null });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one section's report. It lists domain GPO files, or records local user evidence
        /// when there is no domain controller, then loads those files and the private streams as
        /// GPF documents. It merges them, generates the report and passes it through
        /// CGPReportTranslator.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static string CalculateRsopString(IEnumerable<RsopStreamEntry> privateGpos, RsopContext context, RsopFormat format, RsopSection section, string baseNameSpace, ObrotroRSoPComponentFactoryClass componentFactory)
        {
            using (ComDisposer cd = new ComDisposer())
            {
                // The empty list stands when there is no domain controller, so only private
                // streams are loaded.
                IEnumerable<Pair<string, string>> gpos = new List<Pair<string, string>>();

                if (context.DomainControllerName != null)
                {
                    gpos = GetDomainGpoFilenames(section, context, baseNameSpace, componentFactory);
                }
                else
                {
                    // Local evidence is optional: a null UserIdentity, an unmapped SID or a user
                    // missing from the machine's accounts throws here, and the calculation
                    // continues without that evidence.
                    try
                    {
                        componentFactory.AddFilterEvidence(
                        "RSoP_User",
                        context.UserIdentity.Translate(typeof(SecurityIdentifier)).Value);

                        // A machine context looks the user up among the local computer's accounts,
                        // not in a domain.
                        PrincipalContext principalContext = new PrincipalContext(ContextType.Machine);
                        UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, context.UserIdentity.Value);
                        // The SIDs of all of the user's authorization groups become one
                        // array-valued evidence entry.
                        componentFactory.AddFilterEvidence("RSoP_SecurityGroups", userPrincipal.GetAuthorizationGroups().Select(g => g.Sid).ToArray());
                    }
                    catch (Exception)
                    {
                        // backup RSoP session data is a "nice-to-have", so don't annoy the user if we fail here
                    }
                }

                // Example: two private entries whose streams are both zero length, and no domain
                // files, return null before any GPF object is created.
                if (privateGpos.Where(e => e.Stream.Length != 0).Count() == 0
                    && gpos.Count() == 0)
                {
                    return null;
                }

                GPFClass gpf = cd.Add(new GPFClass());

                gpf.ComponentFactory = (ScriptingLib.IGPFComponentFactory)componentFactory;
                IGPFConstants gpfFlags = gpf.Constants;

                IGPFPolicyEngine gpfPolicyEngine = cd.Add(gpf.CreatePolicyEngine());
                IGPFDocumentCollection docs = cd.Add(gpfPolicyEngine.Documents);

                // Documents are appended in a fixed order: domain files in ascending applied order
                // first, then the private streams.
                foreach (Pair<string, string> gpoEntry in gpos)
                {
                    // The ComStream wraps a read-only FileStream and is disposed after Load, so
                    // each Policies.gpf file is closed before the next one is opened.
                    using (ComStream fileStream = new ComStream(File.OpenRead(gpoEntry.First)))
                    {
                        IGPFDocument doc = cd.Add(gpf.CreateDocument(section == RsopSection.Computer ? GPFDocumentTarget.gpfComputer : GPFDocumentTarget.gpfUser));

                        // The GPO's name from WMI goes with the stream. Domain files are always
                        // loaded as binary, plus the section's target bit and DocumentLoadFlags.
                        cd.Add(doc.Load(fileStream, gpoEntry.Second, (int)(section == RsopSection.Computer ? gpfFlags.DocumentTargetComputer : gpfFlags.DocumentTargetUser) | gpfFlags.DocumentFormatBinary | DocumentLoadFlags));

                        docs.Append(doc);
                    }
                }

                LoadPrivateGpos(
                    gpf,
                    privateGpos,
                    section,
                    gpfFlags,
                    docs);

                // Merges every appended document into the policy engine's resultant set of policy,
                // read on the next line.
                cd.Add(gpfPolicyEngine.MergePolicy(0));

                ScriptingLib.IGPFResultantSetOfPolicy gpfResult = cd.Add(gpfPolicyEngine.ResultantSetOfPolicy);

                IGPFReportingEngine rsopReport = cd.Add(gpf.CreateReportingEngine());
                {
                    // RsopFormat.Html selects the HTML report type; any other format value gives
                    // GPMC XML.
                    IGPFReportDocument reportDocument = cd.Add(rsopReport.GenerateRsopReport((uint)(format == RsopFormat.Html ? gpfFlags.ReportTypeHtml : gpfFlags.ReportTypeGpmcXml), gpfResult));

                    // Both HTML and XML output pass through TranslateRsopHtmlReport, unlike the
                    // logging path, which returns the report as generated.
                    return CGPReportTranslator.TranslateRsopHtmlReport(reportDocument.Report);
                }
            }
        }

        /// <summary>
        /// Lists the Policies.gpf files of the enabled GPO links in the planning session's section,
        /// ordered by applied order, and records the session's security groups as filter evidence.
        /// </summary>
        private static IEnumerable<Pair<string, string>> GetDomainGpoFilenames(RsopSection section, RsopContext context, string baseNameSpace, ObrotroRSoPComponentFactoryClass componentFactory)
        {
            using (new ComDisposer())
            {
                // Each entry pairs a link's applied order with the Policies.gpf path and GPO name;
                // sorting happens at the return.
                List<KeyValuePair<uint, Pair<string, string>>> gpoFilenames = new List<KeyValuePair<uint, Pair<string, string>>>();
                string sectionNodeName = section == RsopSection.Computer ? "computer" : "user";
                // Example: a base namespace \\host\root\rsop\ns with controller dc1 and the
                // computer section gives \\dc1\root\rsop\ns\computer.
                string planningScope = RsopNamespace.Append(RsopNamespace.ChangeServer(baseNameSpace, context.DomainControllerName), sectionNodeName);

                ConnectionOptions options = new ConnectionOptions();
                // Same impersonation and packet-level authentication as GetManagementClass uses
                // for the provider classes.
                options.Impersonation = ImpersonationLevel.Impersonate;
                options.Authentication = AuthenticationLevel.Packet;

                ManagementScope scope = new ManagementScope(planningScope, options);

                ObjectQuery query = new ObjectQuery("SELECT * from RSOP_GPLink WHERE enabled = true");
                ObjectGetOptions getOptions = new ObjectGetOptions();

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                    foreach (ManagementObject gpLink in searcher.Get())
                    {
                        // Links with noOverride set are kept regardless of blocking; any other
                        // link is dropped when its SOM is blocked.
                        if (!(bool)gpLink.Properties["noOverride"].Value)
                        {
                            // link is inherited from a somewhat higher scope, check for blocking
                            string somPath = (string)gpLink.Properties["SOM"].Value;

                            // The SOM object is read from the same planning scope, using the path
                            // stored in the link.
                            ManagementObject som = new ManagementObject(planningScope, somPath, getOptions);
                            if ((bool)som.Properties["blocked"].Value)
                            {
                                continue;
                            }
                        }

                        if ((bool)gpLink.Properties["enabled"].Value)
                        {
                            string gpoPath = (string)gpLink.Properties["GPO"].Value;
                            ManagementObject gpo = new ManagementObject(planningScope, gpoPath, getOptions);

                            // A GPO contributes only when it is enabled and the session could read
                            // it.
                            if ((bool)gpo.Properties["enabled"].Value
                                && !(bool)gpo.Properties["accessDenied"].Value)
                            {
                                string fsPath = (string)gpo.Properties["fileSystemPath"].Value;
                                // Example: a fileSystemPath ending in {id} becomes
                                // {id}\Obrotro\GroupPolicy\Policies.gpf.
                                fsPath = Path.Combine(fsPath, "Obrotro\\GroupPolicy\\Policies.gpf");

                                // GPOs without this file are skipped without error, so a link can
                                // yield nothing.
                                if (File.Exists(fsPath))
                                {
                                    // Keyed by the order in which the session applies the GPO.
                                    gpoFilenames.Add(new KeyValuePair<uint, Pair<string, string>>((uint)gpLink.Properties["appliedOrder"].Value, new Pair<string, string>(fsPath, gpo.Properties["name"].Value as string)));
                                }
                            }
                        }
                    }

                // Each RSOP_Session object with non-null SecurityGroups adds them as evidence to
                // the shared factory.
                query = new ObjectQuery("SELECT * from RSOP_Session");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        object sessionGroups = obj.GetPropertyValue("SecurityGroups");
                        if (sessionGroups != null)
                        {
                            componentFactory.AddFilterEvidence("RSoP_SecurityGroups", sessionGroups);
                        }
                    }

                // The query is deferred, but the list is already filled, so disposing the
                // ComDisposer first leaves the result unaffected.
                return gpoFilenames
                    .OrderBy(entry => entry.Key)
                    .Select(entry => entry.Value);
            }
        }

        /// <summary>
        /// Appends the nonempty private streams to the document collection. A null sequence adds
        /// nothing.
        /// </summary>
        private static void LoadPrivateGpos(IGPF gpf, IEnumerable<RsopStreamEntry> privateGpos, RsopSection section, IGPFConstants gpfFlags, IGPFDocumentCollection documents)
        {
            if (privateGpos == null)
            {
                return;
            }

            using (ComDisposer cd = new ComDisposer())
            {
                // Zero-length streams are filtered out, matching the emptiness test in
                // CalculateRsopString.
                IEnumerable<RsopStreamEntry> nonEmptyGpos = privateGpos.Where(s => s.Stream.Length > 0);

                foreach (RsopStreamEntry entry in nonEmptyGpos)
                {
                    IGPFDocument doc = cd.Add(gpf.CreateDocument(section == RsopSection.Computer ? gpfFlags.DocumentTargetComputer : gpfFlags.DocumentTargetUser));

                    // Every private document is named "private". Its format bits come from
                    // entry.DocumentType, where domain files use DocumentFormatBinary, combined
                    // with the section target and DocumentLoadFlags.
                    cd.Add(doc.Load(new ComStream(entry.Stream), "private", (int)(section == RsopSection.Computer ? gpfFlags.DocumentTargetComputer : gpfFlags.DocumentTargetUser) | (int)entry.DocumentType | DocumentLoadFlags));

                    documents.Append(doc);
                }
            }
        }

        /// <summary>
        /// Creates a WMI planning session from the context and returns the namespace that holds its
        /// results, or throws COMException when the provider reports failure.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        private static string CreatePlanningRsop(ManagementClass managementClass, RsopContext context)
        {
            // Each true switch contributes its own flag. Example: NoGpoFilter and AssumeSlowLink
            // set, all else false, gives NoGpoFilter | AssumeSlowLink.
            RsopCreateSessionFlags flags =
                (context.NoGpoFilter ? RsopCreateSessionFlags.NoGpoFilter : 0) |
                (context.NoCseInvoke ? RsopCreateSessionFlags.NoCseInvoke : 0) |
                (context.AssumeSlowLink ? RsopCreateSessionFlags.AssumeSlowLink : 0) |
                (context.LoopbackMerge ? RsopCreateSessionFlags.LoopbackUserMerge : 0) |
                (context.LoopbackReplace ? RsopCreateSessionFlags.LoopbackUserReplace : 0) |
                (context.AssumeUserWqlFilterTrue ? RsopCreateSessionFlags.AssumeUserWqlFilterTrue : 0) |
                (context.AssumeComputerWqlFilterTrue ? RsopCreateSessionFlags.AssumeComputerWqlFilterTrue : 0);

            // The slot order is what RsopCreateSession reads. The computer identity is sent as an
            // account name and the user identity as a SID string; a translation that cannot be
            // mapped throws here. InvokeMethod writes slots 10 and 11 back into this array.
            object[] mgmtParameters = new object[]
            {
                flags,
                context.ComputerIdentity == null ? null : context.ComputerIdentity.Translate(typeof(NTAccount)).Value,
                context.ComputerSom,
                context.ComputerSecurityGroups,
                context.ComputerGpoFilters,
                context.UserIdentity == null ? null : context.UserIdentity.Translate(typeof(SecurityIdentifier)).Value,
                context.UserSom,
                context.UserSecurityGroups,
                context.UserGpoFilters,
                context.Site,
                null, // baseNameSpace
                null, // return value
                null
            };

            managementClass.InvokeMethod("RsopCreateSession", mgmtParameters);

            // Slot 11 holds the provider's unsigned return code. A nonzero value is reinterpreted
            // as a signed HRESULT, so a code at or above 0x80000000 becomes a negative error code.
            uint unmanagedRetVal = (uint)mgmtParameters[11];
            if (unmanagedRetVal != 0)
            {
                throw new COMException("Call to WMI RSoP provider method RSoPCreateSession failed", unchecked((int)unmanagedRetVal));
            }

            return (string)mgmtParameters[10];
        }

        /// <summary>
        /// Creates a logging session for the user on the given computer and loads that session's
        /// Computer namespace into a GPF RSoP document. It returns the report as HTML or GPMC XML,
        /// and the finally block deletes the session.
        /// </summary>
        public static string GetLoggingModeRsop(RsopFormat format, string computerName, IdentityReference userIdentity)
        {
            using (ComDisposer cd = new ComDisposer())
            using (ManagementClass managementClass = GetLoggingManagementClass(computerName))
            {
                // Flags 0 and the user's SID string go in; slot 2 receives the session namespace.
                object[] mgmtParameters = new object[]
                {
                    0,
                    userIdentity.Translate(typeof(SecurityIdentifier)).Value,
                    null,
                    null,
                    null
                };

                managementClass.InvokeMethod("RsopCreateSession", mgmtParameters /* inout parameters */);

                try
                {
                    string wmiNamespace = (string)mgmtParameters[2];
                    wmiNamespace = RsopNamespace.ChangeServer(wmiNamespace, computerName); // this seems to be required, since the wmi subsystem returns a wrong server name after the RsopCreateSession call
                    // Example: a returned \\x\root\rsop\ns on computer pc1 becomes
                    // \\pc1\root\rsop\ns\Computer.
                    wmiNamespace = RsopNamespace.Append(wmiNamespace, "Computer");

                    GPFClass gpf = cd.Add(new GPFClass());
                    IGPFConstants gpfc = gpf.Constants;

                    ScriptingLib.IGPFResultantSetOfPolicy rsopDoc = cd.Add(gpf.CreateRsopDocument());
                    {
                        IRsopInteropHelper rsopWmiQuery = cd.Add(new RsopInteropHelperClass());
                        // The same COM document is cast to the interop helper's own interface type
                        // so the helper can fill it from WMI.
                        rsopWmiQuery.LoadWmiStreamIntoDocument(wmiNamespace, (ObrotroRsopInteropLib.IGPFResultantSetOfPolicy)rsopDoc);

                        IGPFReportingEngine rsopReport = cd.Add(gpf.CreateReportingEngine());
                        {
                            IGPFReportDocument reportDocument = cd.Add(rsopReport.GenerateRsopReport((uint)(format == RsopFormat.Html ? gpfc.ReportTypeHtml : gpfc.ReportTypeGpmcXml), rsopDoc));
                            return reportDocument.Report;
                        }
                    }
                }
                finally
                {
                    // Deletion uses the namespace exactly as returned in slot 2, not the rewritten
                    // one used for reading.
                    managementClass.InvokeMethod("RsopDeleteSession", new object[] { mgmtParameters[2], null });
                }
            }
        }

        /// <summary>
        /// Lists the users for whom the computer holds logging-mode RSoP data, as
        /// SecurityIdentifiers.
        /// </summary>
        public static IdentityReferenceCollection GetAvailableLoggingUsers(string computerName)
        {
            using (ManagementClass managementClass = GetLoggingManagementClass(computerName))
            {
                object[] mgmtParameters = new object[]
                {
                    null,
                    null
                };

                managementClass.InvokeMethod("RsopEnumerateUsers", mgmtParameters /* out parameters */);

                string[] sids = mgmtParameters[0] as string[];
                // A missing or non-string-array result gives an empty collection rather than null.
                if (sids == null)
                {
                    return new IdentityReferenceCollection();
                }

                IdentityReferenceCollection collection = new IdentityReferenceCollection(sids.Length);
                foreach (string sid in sids)
                {
                    // Each string is parsed as a SID; a malformed one throws ArgumentException.
                    collection.Add(new SecurityIdentifier(sid));
                }

                return collection;
            }
        }

        private static ManagementClass GetLoggingManagementClass(string computerName)
        {
            return GetManagementClass(computerName, "RsopLoggingModeProvider");
        }

        private static ManagementClass GetPlanningManagementClass(string computerName)
        {
            return GetManagementClass(computerName, "RsopPlanningModeProvider");
        }

        /// <summary>
        /// Binds the named RSoP provider class on a computer's root\RSOP namespace. Example:
        /// computer pc1 gives \\pc1 + \root\RSOP = \\pc1\root\RSOP, with no separator added because
        /// the suffix already starts with one.
        /// </summary>
        private static ManagementClass GetManagementClass(string computerName, string providerName)
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Packet;

            ManagementScope scope = new ManagementScope(RsopNamespace.Append("\\\\" + computerName, "\\root\\RSOP"), options);
            ManagementPath path = new ManagementPath(providerName);

            return new ManagementClass(scope, path, new ObjectGetOptions());
        }
    }
}
