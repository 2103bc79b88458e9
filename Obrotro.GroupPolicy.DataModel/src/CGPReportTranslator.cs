/*
 * Rewrites Group Policy report XML or HTML into readable form by replacing placeholder tokens,
 * coded group names and raw numbers with display text. Each public entry point runs a fixed
 * pipeline over the report, partly on the raw string with regular expressions and partly on a
 * parsed XmlDocument, and serialises the document back to a string. Filter cells holding several
 * filter tokens are split into one row each before tokens are translated, because the split needs
 * the tokens still in place. While "Setting" tokens are translated, enum-backed settings are
 * collected into a per-call dictionary. ConvertEnums then uses it to swap numeric cells for enum
 * text.
 */
using Obrotro.GroupPolicy.Filters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Obrotro.GroupPolicy.DataModel.ContainerData;
using Obrotro.GroupPolicy.DataModel.Resources;
using Unity;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Obrotro.GroupPolicy.DataModel
{
    /// <summary>
    /// Exposed to COM under a fixed class id with no generated class interface, so COM clients
    /// reach it through ICGPReportTranslator.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None), Guid("D7436408-EDCF-4505-88E8-D3932B6BC212")]
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "CGP")]
    public class CGPReportTranslator : ICGPReportTranslator
    {
        #region Group1Info

        /// <summary>
        /// Captures the quoted name of the first TopGroup start tag; the lazy ".+?" stops at the
        /// first closing quote and needs at least one character, so an empty name never matches.
        /// </summary>
        private static readonly Regex _topGroupRegex = new Regex(@"<\s*TopGroup\s+name\s*=\s*""(?<1>.+?)""\s*>", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Group 1 is the token kind (no whitespace) and group 2 its value, ended by the first ")"
        /// not preceded by a backslash, so "#(Kind: a\)b)" yields the value "a\)b".
        /// </summary>
        private static readonly Regex _tokenRegex = new Regex(@"#\((?<1>[^\s]+):\s*(?<2>.+?)(?<!\\)\)", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches only text with two or more adjacent "#(Filter:...)" tokens; group 1 keeps the
        /// text before them, group 3 the text after, and group 2 records one capture per token.
        /// </summary>
        private static readonly Regex _filterRegex = new Regex(@"(?<1>.*?)(?<2>#\(Filter:(\\\)|[^)])+\)){2,}(?<3>.*)", RegexOptions.Compiled);
        /// <summary>
        /// Matches the coded subgroup form "ctxgroup_", two digits, "_" and a hex run; only the hex
        /// run (group 1) is passed on for decoding.
        /// </summary>
        private static readonly Regex _subgroupRegex = new Regex(@"ctxgroup_[0-9]{2}_(?<1>[0-9a-fA-F]+)", RegexOptions.Compiled | RegexOptions.Singleline);

        public string TranslateGpoReport(string report)
        {
            Trace.WriteLine("TranslateGpoReport: " + report);
            // Maps a setting's display name to its string tables keyed by type; TranslateTokens
            // fills it and ConvertEnums reads it, and a repeated display name keeps the last
            // tables stored.
            Dictionary<string, IDictionary<Type, IDictionary>> enumsFound = new Dictionary<string, IDictionary<Type, IDictionary>>();
            report = TranslateTopGroup(report);

            XmlDocument doc = new XmlDocument();
            // The top group is replaced on the raw string before parsing, since the regex works on
            // tag text rather than nodes.
            doc.LoadXml(report);

            BreakUpFilters(doc);
            // Subgroups are merged while their names are still in coded form, since ScrubSubgroups
            // only runs at the end here.
            CombineSubgroups(doc);
            // Assigning InnerXml re-parses the whole translated string, so earlier node references
            // no longer belong to the document.
            doc.InnerXml = TranslateTokens(doc.InnerXml, enumsFound);
            // Has to follow TranslateTokens: rows are found by the display names the tokens were
            // just turned into.
            ConvertEnums(enumsFound, doc);

            return ScrubSubgroups(doc.InnerXml);
        }

        public string TranslateRsopReport(string report)
        {
            Trace.WriteLine("TranslateRsopReport: " + report);
            Dictionary<string, IDictionary<Type, IDictionary>> enumsFound = new Dictionary<string, IDictionary<Type, IDictionary>>();
            report = TranslateTopGroup(report);
            // In this pipeline subgroup names are decoded before parsing, and subgroups are not
            // combined.
            report = ScrubSubgroups(report);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(report);
            BreakUpFilters(doc);
            doc.InnerXml = TranslateTokens(doc.InnerXml, enumsFound);
            ConvertEnums(enumsFound, doc);

            // Runs last, so sorting compares the final translated text of each row's first cell.
            SortFilterTables(doc);
            return doc.InnerXml;
        }

        [SuppressMessage("Microsoft.Interoperability", "CA1407:AvoidStaticMembersInComVisibleTypes")]
        public static string TranslateRsopHtmlReport(string report)
        {
            // Expects an html root with a head element; without them the lookups in RemoveScript
            // and AddCharsetMetaTag return null and those calls throw.
            Trace.WriteLine("TranslateRsopHtmlReport: " + report);
            Dictionary<string, IDictionary<Type, IDictionary>> enumsFound = new Dictionary<string, IDictionary<Type, IDictionary>>();
            report = ScrubSubgroups(report);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(report);
            BreakUpFilters(doc);
            doc.InnerXml = TranslateTokens(doc.InnerXml, enumsFound);
            ConvertEnums(enumsFound, doc);
            RemoveScript(doc);
            AddCharsetMetaTag(doc);

            return doc.InnerXml;
        }

        private static void AddCharsetMetaTag(XmlDocument doc)
        {
            var html = doc.SelectSingleNode("/html");
            var meta = doc.CreateElement("meta");
            meta.SetAttribute("http-equiv", "Content-Type");
            meta.SetAttribute("content", "text/html; charset=utf-8");

            // The meta element becomes the first child of the html root.
            html.PrependChild(meta);
        }

        private static void RemoveScript(XmlDocument doc)
        {
            var head = doc.SelectSingleNode("/html/head");
            // Only direct script children of head are removed; scripts elsewhere stay.
            XmlNodeList scriptTags = head.SelectNodes("script");
            if (scriptTags != null)
            {
                foreach (XmlNode script in scriptTags)
                    head.RemoveChild(script);
            }
        }

        private static string TranslateTopGroup(string report)
        {
            // Replace the top group name with our own report header.
            return _topGroupRegex.Replace(report, m => m.Groups[0].Value.Replace(m.Groups[1].Value, Strings.ReportHeader));
        }

        private static void BreakUpFilters(XmlDocument doc)
        {
            IEnumerable<XmlNode> matchingTds = doc.SelectNodes("//td").Cast<XmlNode>();
            foreach (XmlNode td in matchingTds)
            {
                // InnerText joins all text of the cell, so tokens split across child elements
                // still count.
                Match m = _filterRegex.Match(td.InnerText);
                if (m.Success)
                {
                    XmlNode row = td.ParentNode;
                    XmlNode table = row.ParentNode;
                    // The original row is detached and replaced by clones appended at the end of
                    // the table, so split rows move to the table's end.
                    table.RemoveChild(row);

                    // Each filter capture is wrapped in the shared prefix and suffix:
                    // "A#(Filter:x)#(Filter:y)B" gives "A#(Filter:x)B" and "A#(Filter:y)B".
                    IEnumerable<string> individualFilters = m.Groups[2].Captures.Cast<Capture>().Select(c => m.Groups[1].Captures[0].Value + c.Value + m.Groups[3].Value);
                    foreach (string s in individualFilters)
                    {
                        // The detached row's cell is rewritten once per filter and cloned each
                        // time; every clone holds a single filter and no longer matches the
                        // two-or-more pattern.
                        td.InnerText = s;
                        table.AppendChild(row.CloneNode(true));
                    }
                }
            }
        }

        private static string ScrubSubgroups(string report)
        {
            // We like our subgroup names readable.
            return _subgroupRegex.Replace(report, m => SelbeVelExtensions.DecodeName(m.Groups[1].Value));
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static string TranslateTokens(string report, IDictionary<string, IDictionary<Type, IDictionary>> enumsFound)
        {
            return _tokenRegex.Replace(report, m =>
                                                        {
                                                            string tokenValue = m.Groups[2].Value;
                                                            try
                                                            {
                                                                switch (m.Groups[1].Value)
                                                                {
                                                                    case "Model":
                                                                        // Reads a static string property named by the token
                                                                        // value from Strings.Raw; a missing name makes the
                                                                        // reflection call throw, which ends in the catch
                                                                        // below.
                                                                        return SecurityElement.Escape((string)typeof(Strings.Raw).GetProperty(tokenValue).GetValue(null, null));

                                                                    case "Filter":
                                                                        // The complete token text, not just its value, is
                                                                        // the lookup key.
                                                                        return FilterStringTable.Lookup(m.Value);

                                                                    case "Setting":
                                                                        var unity = GpoModelContainer.GetContainer();

                                                                        // Extract the type name/display part of the token
                                                                        int typeDisplayDelimiter = tokenValue.LastIndexOf("__", StringComparison.Ordinal);
                                                                        // Delimiter could exist in the middle
                                                                        if (typeDisplayDelimiter > 0)
                                                                            tokenValue = tokenValue.Remove(typeDisplayDelimiter);

                                                                        // Colons become dots to compare with full type
                                                                        // names, e.g. "A:B:C" becomes "A.B.C".
                                                                        string settingName = tokenValue.Replace(':', '.');

                                                                        // IExtensionTypes
                                                                        var type = unity.Resolve<IExtensionTypes>().FirstOrDefault(t => t.FullName == settingName);
                                                                        if (type == null)
                                                                        {
                                                                            // AdministratorSettingTypes
                                                                            var objectType = unity.Resolve<AdministratorSettingTypes>().Values.FirstOrDefault(t => settingName == t.Namespace + "." + t.Name);
                                                                            if (objectType != null)
                                                                            {
                                                                                // IExtensionTypes by external name
                                                                                string fullExternalName = objectType.Namespace + "." + objectType.ExternalName();
                                                                                type = unity.Resolve<IExtensionTypes>().FirstOrDefault(t => t.FullName == fullExternalName);
                                                                            }
                                                                            if (type == null)
                                                                            {
                                                                                // With no type found, the part after the last dot is
                                                                                // shown; with no dot, LastIndexOf gives -1 and the
                                                                                // whole name is returned.
                                                                                return settingName.Substring(settingName.LastIndexOf('.') + 1);
                                                                            }
                                                                        }
                                                                        var node = FindSetting(type, unity.Resolve<RootSettingNodes>().Values);
                                                                        // Only settings with at least one enum-keyed string
                                                                        // table are recorded for ConvertEnums.
                                                                        if (node.StringTables.Any(p => p.Key.IsEnum))
                                                                            enumsFound[node.DisplayName] = node.StringTables;

                                                                        return SecurityElement.Escape(node.DisplayName);

                                                                    default:
                                                                        var extensionContainer = GpoModelContainer.GetContainer();

                                                                        var extensionAssemblies = extensionContainer.Resolve<ExtensionAssemblies>();
                                                                        // Compares the token kind with each extension
                                                                        // assembly's simple name, ignoring version and key
                                                                        // parts of the full name.
                                                                        var extensionAssembly = extensionAssemblies
                                                                                .FirstOrDefault(a => new AssemblyName(a.FullName).Name == m.Groups[1].Value);

                                                                        // An unknown assembly, or a resource string that
                                                                        // comes back null, leaves the raw token value in
                                                                        // place. Texts from resources are escaped, as the
                                                                        // result goes back into the document's markup.
                                                                        return extensionAssembly == null
                                                                                   ? tokenValue
                                                                                   : SecurityElement.Escape(extensionContainer.Resolve<IExtensionResources>()[extensionAssembly].GetString(tokenValue)) ?? tokenValue;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Any exception in a branch, such as an unknown
                                                                // Model property or a setting node that is not
                                                                // found, is traced, and the raw token value is
                                                                // returned below.
                                                                Trace.WriteLine(ex);
                                                            }
                                                            return tokenValue;
                                                        });
        }

        private static void CombineSubgroups(XmlDocument report)
        {
            // The sequence is deferred, so each query below reads the level-2 groups from the
            // document again.
            var groups = report.SelectNodes("//Group[@level='2']").Cast<XmlNode>();

            // A group named "Name/Sub" is a subgroup of the sibling group "Name" under the same
            // parent, keyed on the text before its first '/'; a '/' at position 0 is ignored.
            var sublevelGroups = from node in groups
                                 let nodeName = new { node, name = node.Attributes["name"].Value }
                                 let index = nodeName.name.IndexOf('/')
                                 where index > 0
                                 join groupNode in groups on nodeName.name.Remove(index) equals groupNode.Attributes["name"].Value
                                 where nodeName.node.ParentNode == groupNode.ParentNode
                                 select new { node=nodeName.node, parent=groupNode.SelectSingleNode("./SettingsInHtmlFormat"), parentTables = groupNode.SelectNodes(".//GPMCTable").Cast<XmlNode>() };

            // Pairs each subgroup table by position with the parent's tables: the i-th table pairs
            // with the parent's i-th table, and tables beyond the parent's count are kept whole.
            var parentTables = sublevelGroups.SelectMany(p => p.node.SelectNodes(".//GPMCTable").Cast<XmlNode>().Select((t,i)=> new {parent=p.parent, table=t, parentTable=i<p.parentTables.Count() ? p.parentTables.ElementAt(i) : null}));
            foreach (var t in parentTables)
            {
                if(t.parentTable !=null)
                {
                    // ToArray snapshots the rows, because AppendChild moves each row out of the
                    // table being enumerated.
                    foreach(var row in t.table.Cast<XmlNode>().ToArray())
                    {
                        t.parentTable.AppendChild(row);
                    }
                }
                else
                {
                    // An unpaired table is moved into the parent group's SettingsInHtmlFormat
                    // element.
                    t.parent.AppendChild(t.table);    
                }
            }

            foreach (var g in sublevelGroups)
            {
                // Subgroups are removed only after all their tables have been moved out.
                g.node.ParentNode.RemoveChild(g.node);
            }
        }

        private static void ConvertEnums(IDictionary<string, IDictionary<Type, IDictionary>> tables, XmlDocument doc)
        {
            foreach (var pair in tables)
            {
                // Selects rows with a td whose text equals the setting's display name; every cell
                // of those rows is then checked.
                IEnumerable<XmlNode> rows = doc.SelectNodes("//tr[td=\"" + pair.Key + "\"]").Cast<XmlNode>();

                foreach (XmlNode cell in rows.SelectMany(r => r.ChildNodes.Cast<XmlNode>()))
                {
                    int asInt;
                    // Only cells whose whole text parses as an int are converted; e.g. "2" becomes
                    // the string-table entry for the enum value 2.
                    if (int.TryParse(cell.InnerText, out asInt))
                    {
                        // the first enum value matching the number, with the string table of its enum type
                        var valuePair =
                            (from enumType in pair.Value
                             where enumType.Key.IsEnum
                             from value in Enum.GetValues(enumType.Key).Cast<object>()
                             where (int) value == asInt
                             select new {value, stringTable=enumType.Value}).FirstOrDefault();

                        // The first enum type holding the number wins even when its table lacks
                        // that value, in which case the cell stays unchanged.
                        if (valuePair != null && valuePair.stringTable.Contains(valuePair.value))
                        {
                            cell.InnerText = valuePair.stringTable[valuePair.value].ToString();
                        }
                    }
                }
            }
        }

        private static void SortFilterTables(XmlDocument report)
        {
            XmlNodeList tables = report.SelectNodes("//Group[@level='2']/SettingsInHtmlFormat/GPMCTable");

            foreach (XmlNode table in tables.Cast<XmlNode>())
            {
                XmlNode[] rows = table.ChildNodes.Cast<XmlNode>().ToArray();
                // All children are detached first, then reappended in the new order.
                table.RemoveAll();
                foreach (IGrouping<string, XmlNode> sectionRows in rows.GroupBy(n => n.Name))
                {
                    // Children are grouped by element name in first-seen order; tr rows are sorted
                    // by their first cell text, case-insensitive in the current culture, while
                    // other elements keep their order.
                    var orderedSection = sectionRows.Key != "tr" ? sectionRows.AsEnumerable() : sectionRows.OrderBy(n => n.FirstChild.InnerText, StringComparer.CurrentCultureIgnoreCase);
                    foreach (var row in orderedSection)
                    {
                        table.AppendChild(row);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, parents before children, returning the first node whose setting has exactly
        /// this runtime type, so subclasses do not match; null when none do.
        /// </summary>
        private static SettingNode FindSetting(Type type, IEnumerable<SettingNode> nodes)
        {
            foreach (SettingNode node in nodes)
            {
                if (node.Setting != null && node.Setting.GetType() == type)
                    return node;

                var childResult = FindSetting(type, node.Children);

                if (childResult != null)
                    return childResult;
            }

            return null;
        }

        #endregion
    }
}
