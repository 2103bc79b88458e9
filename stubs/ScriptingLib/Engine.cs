// Stand-in for the policy engine behind the ScriptingLib interop: a plain in-memory model of
// policy documents (groups, settings, metadata, filters, attributes) that saves and loads itself
// as XML, schemas read from XML (<ObjectType Name="..."> elements, with <MetaData Name Text>
// children, anywhere in the schema), and a merge that lists, for every setting name, the last
// document that holds it. Filter expressions are stored, not evaluated: the engine is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Linq;

namespace ScriptingLib
{
    public class GPFClass : IGPF
    {
        private readonly Dictionary<string, IGPFObjectType> _objectTypes = new Dictionary<string, IGPFObjectType>(StringComparer.OrdinalIgnoreCase);

        public GPFClass()
        {
            Log = new GPFLog();
            Constants = new GPFConstants();
        }

        public string Company { get; set; }
        public string Product { get; set; }
        public string Namespace { get; set; }
        public string GPClientExtensionId { get; set; }
        public string GPEditExtensionId { get; set; }
        public IGPFLog Log { get; set; }
        public IGPFConstants Constants { get; private set; }
        public IGPFComponentFactory ComponentFactory { get; set; }

        public IGPFDocument CreateDocument(GPFDocumentTarget target)
        {
            return new GPFDocument(_objectTypes);
        }

        public IGPFSchemaCollection LoadSchemas(object[] schemaStreams)
        {
            var schemas = new SchemaCollection();
            foreach (IStream stream in schemaStreams)
            {
                XDocument xml;
                try
                {
                    xml = XDocument.Parse(StreamIO.ReadAll(stream));
                }
                catch (System.Xml.XmlException ex)
                {
                    Log.Add(GPFLogSeverity.Error, "Schema could not be read: " + ex.Message);
                    throw new InvalidDataException(ex.Message, ex);
                }
                var schema = new GPFSchema((string)xml.Root.Attribute("Namespace"));
                foreach (XElement type in xml.Descendants("ObjectType"))
                {
                    var objectType = new GPFObjectType(schema.Namespace, (string)type.Attribute("Name"));
                    StreamIO.ReadMetaData(type, objectType.MetaData);
                    schema.ObjectTypes.Items.Add(objectType);
                    _objectTypes[objectType.Name] = objectType;
                }
                schemas.Items.Add(schema);
            }
            return schemas;
        }

        public IGPFPolicyEngine CreatePolicyEngine()
        {
            return new GPFPolicyEngine();
        }

        public IGPFReportingEngine CreateReportingEngine()
        {
            return new GPFReportingEngine(Constants);
        }

        public IGPFResultantSetOfPolicy CreateRsopDocument()
        {
            return new GPFResultantSetOfPolicy();
        }
    }

    public class GPF : GPFClass
    {
    }

    internal sealed class GPFConstants : IGPFConstants
    {
        public GPFDocumentTarget DocumentTargetComputer { get { return GPFDocumentTarget.gpfComputer; } }
        public GPFDocumentTarget DocumentTargetUser { get { return GPFDocumentTarget.gpfUser; } }
        public int DocumentFormatBinary { get { return (int)GPFDocumentOptions.DocumentFormatBinary; } }
        public int ReportTypeHtml { get { return 1; } }
        public int ReportTypeGpmcXml { get { return 2; } }
    }

    public class GPFLog : IGPFLog
    {
        private readonly List<IGPFLogEntry> _entries = new List<IGPFLogEntry>();

        public void Add(GPFLogSeverity severity, string message)
        {
            _entries.Add(new Entry { Severity = severity, Message = message });
        }

        public IEnumerator GetEnumerator()
        {
            return _entries.ToArray().GetEnumerator();
        }

        private sealed class Entry : IGPFLogEntry
        {
            public GPFLogSeverity Severity { get; set; }
            public string Message { get; set; }
        }
    }

    /// <summary>
    /// Items by name (case ignored) or by 1-based position; enumerates a copy, so items may be
    /// deleted while it runs.
    /// </summary>
    public class GPFCollection<T> : IEnumerable where T : class
    {
        private readonly Func<T, string> _name;
        internal readonly List<T> Items = new List<T>();

        internal GPFCollection(Func<T, string> name)
        {
            _name = name;
        }

        public int Count { get { return Items.Count; } }

        public T this[object index]
        {
            get
            {
                if (index is int)
                {
                    int i = (int)index;
                    return i >= 1 && i <= Items.Count ? Items[i - 1] : null;
                }
                return Items.FirstOrDefault(item => _name != null && string.Equals(_name(item), index as string, StringComparison.OrdinalIgnoreCase));
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.ToArray().GetEnumerator();
        }
    }

    internal sealed class GroupCollection : GPFCollection<IGPFGroup>, IGPFGroupCollection
    {
        public GroupCollection() : base(g => g.Name) { }

        /// <summary>
        /// Puts the group at the 1-based position; a group already here is moved.
        /// </summary>
        public void Insert(int index, IGPFGroup group)
        {
            Items.Remove(group);
            Items.Insert(Math.Max(0, Math.Min(index - 1, Items.Count)), group);
        }
    }

    internal sealed class SettingCollection : GPFCollection<IGPFSetting>, IGPFSettingCollection
    {
        private readonly GPFGroup _group;

        public SettingCollection(GPFGroup group) : base(s => s.Name)
        {
            _group = group;
        }

        /// <summary>
        /// Moves the setting here from the group that held it.
        /// </summary>
        public void Append(IGPFSetting setting)
        {
            var gpfSetting = (GPFSetting)setting;
            gpfSetting.Group.Settings.Items.Remove(setting);
            gpfSetting.Group = _group;
            Items.Add(setting);
        }

    }

    internal sealed class MetaDataCollection : GPFCollection<IGPFMetaDataString>, IGPFMetaDataStringCollection
    {
        public MetaDataCollection() : base(m => m.Name) { }
    }

    internal sealed class AttributeCollection : GPFCollection<IGPFAttribute>, IGPFAttributeCollection
    {
        public AttributeCollection() : base(a => a.Name) { }
    }

    internal sealed class InputCollection : GPFCollection<IGPFInput>, IGPFInputCollection
    {
        public InputCollection() : base(null)
        {
            Items.Add(new GPFInput());
        }
    }

    internal sealed class ParameterCollection : GPFCollection<IGPFParameter>, IGPFParameterCollection
    {
        public ParameterCollection() : base(p => p.Name) { }
    }

    internal sealed class ObjectTypeCollection : GPFCollection<IGPFObjectType>, IGPFObjectTypeCollection
    {
        public ObjectTypeCollection() : base(t => t.Name) { }
    }

    internal sealed class SchemaCollection : GPFCollection<IGPFSchema>, IGPFSchemaCollection
    {
        public SchemaCollection() : base(s => s.Namespace) { }
    }

    internal sealed class DocumentCollection : GPFCollection<IGPFDocument>, IGPFDocumentCollection
    {
        public DocumentCollection() : base(null) { }

        public void Append(IGPFDocument document)
        {
            Items.Add(document);
        }
    }

    public class GPFDocument : IGPFDocument, IGPFDocumentInformation
    {
        private readonly IDictionary<string, IGPFObjectType> _objectTypes;
        private GroupCollection _groups = new GroupCollection();
        private MetaDataCollection _metaData = new MetaDataCollection();
        private AttributeCollection _attributes = new AttributeCollection();

        internal GPFDocument(IDictionary<string, IGPFObjectType> objectTypes)
        {
            _objectTypes = objectTypes;
        }

        /// <summary>
        /// The name given to the last Load, e.g. the GPO's name when loaded from a stream.
        /// </summary>
        public string SourceName { get; private set; }

        public IGPFGroupCollection Groups { get { return _groups; } }
        public IGPFMetaDataStringCollection MetaData { get { return _metaData; } }
        public IGPFAttributeCollection Attributes { get { return _attributes; } }
        public string Namespace { get; set; }
        public IGPFDocumentInformation DocumentInformation { get { return this; } }
        public string FilePath { get; private set; }

        public IGPFGroup CreateGroup(string name)
        {
            var group = new GPFGroup(this, null, name);
            _groups.Items.Add(group);
            return group;
        }

        public IGPFMetaDataString CreateMetaDataString(string name, string text)
        {
            return StreamIO.AddMetaData(_metaData, name, text);
        }

        public IGPFAttribute CreateAttribute(string name, IGPFObjectType type)
        {
            var attribute = new GPFAttribute(name, type);
            _attributes.Items.Add(attribute);
            return attribute;
        }

        /// <summary>
        /// Checks that every setting and attribute has an object type and that no two groups
        /// side by side share a name.
        /// </summary>
        public IGPFLog Validate()
        {
            var log = new GPFLog();
            foreach (GPFAttribute attribute in _attributes.Items.Where(a => a.ObjectType == null))
            {
                log.Add(GPFLogSeverity.Error, "Attribute " + attribute.Name + " has no object type.");
            }
            ValidateGroups(_groups, log);
            return log;
        }

        private static void ValidateGroups(GroupCollection groups, GPFLog log)
        {
            foreach (var name in groups.Items.GroupBy(g => g.Name, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
            {
                log.Add(GPFLogSeverity.Error, "Group name " + name.Key + " is used more than once.");
            }
            foreach (GPFGroup group in groups.Items)
            {
                foreach (IGPFSetting setting in group.Settings.Items.Where(s => s.ObjectType == null))
                {
                    log.Add(GPFLogSeverity.Error, "Setting " + setting.Name + " has no object type.");
                }
                ValidateGroups(group.ChildGroups, log);
            }
        }

        /// <summary>
        /// Reads the document from a stream (IStream) or from the file fileName in the folder
        /// location (a path; fileName may be empty when location names the file).
        /// </summary>
        public IGPFLog Load(object location, string fileName, int flags)
        {
            XDocument xml;
            var stream = location as IStream;
            if (stream != null)
            {
                xml = XDocument.Parse(StreamIO.ReadAll(stream));
            }
            else
            {
                string path = Path.Combine((string)location, fileName ?? string.Empty);
                using (var file = File.OpenRead(path))
                {
                    xml = XDocument.Load(file);
                }
                FilePath = path;
            }
            SourceName = fileName;
            _groups = new GroupCollection();
            _metaData = new MetaDataCollection();
            _attributes = new AttributeCollection();
            XElement root = xml.Root;
            Namespace = (string)root.Attribute("Namespace");
            StreamIO.ReadMetaData(root, _metaData);
            foreach (XElement a in root.Elements("Attribute"))
            {
                var attribute = (GPFAttribute)CreateAttribute((string)a.Attribute("Name"), ObjectType((string)a.Attribute("Type")));
                StreamIO.ReadInputs(a, attribute.InputList);
            }
            foreach (XElement g in root.Elements("Group"))
            {
                ReadGroup(g, (GPFGroup)CreateGroup((string)g.Attribute("Name")));
            }
            return new GPFLog();
        }

        public IGPFLog Save(object location, string fileName, int flags)
        {
            var root = new XElement("Document", new XAttribute("Namespace", Namespace ?? string.Empty),
                StreamIO.WriteMetaData(_metaData),
                _attributes.Items.Cast<GPFAttribute>().Select(a => new XElement("Attribute",
                    new XAttribute("Name", a.Name), new XAttribute("Type", a.ObjectType == null ? string.Empty : a.ObjectType.Name),
                    StreamIO.WriteInputs(a.InputList))),
                _groups.Items.Cast<GPFGroup>().Select(WriteGroup));
            string text = new XDocument(root).ToString();
            var stream = location as IStream;
            if (stream != null)
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, bytes.Length, IntPtr.Zero);
            }
            else
            {
                string path = Path.Combine((string)location, fileName ?? string.Empty);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, text);
                FilePath = path;
            }
            return new GPFLog();
        }

        internal void Remove(GPFGroup group)
        {
            (group.ParentGroup == null ? _groups : group.ParentGroup.ChildGroups).Items.Remove(group);
        }

        private IGPFObjectType ObjectType(string name)
        {
            IGPFObjectType type;
            return string.IsNullOrEmpty(name) ? null : _objectTypes.TryGetValue(name, out type) ? type : new GPFObjectType(Namespace, name);
        }

        private void ReadGroup(XElement xml, GPFGroup group)
        {
            group.Description = (string)xml.Attribute("Description");
            StreamIO.ReadMetaData(xml, group.MetaData);
            XElement filter = xml.Element("Filter");
            if (filter != null)
            {
                var f = (GPFFilter)group.CreateFilter();
                f.LogicalType = (string)filter.Attribute("LogicalType");
                foreach (XElement e in filter.Elements("Element"))
                {
                    IGPFFilterElement element = f.CreateElement((string)e.Attribute("Expression"));
                    element.Description = (string)e.Attribute("Description");
                    element.ReportingDescriptionValue = (string)e.Attribute("ReportingDescription");
                    element.ReportingTrueResultValue = (string)e.Attribute("ReportingTrue");
                    element.ReportingFalseResultValue = (string)e.Attribute("ReportingFalse");
                }
            }
            foreach (XElement s in xml.Elements("Setting"))
            {
                var setting = (GPFSetting)group.CreateSetting((string)s.Attribute("Name"), ObjectType((string)s.Attribute("Type")));
                StreamIO.ReadMetaData(s, setting.MetaDataList);
                StreamIO.ReadInputs(s, setting.InputList);
            }
            foreach (XElement g in xml.Elements("Group"))
            {
                ReadGroup(g, (GPFGroup)group.CreateGroup((string)g.Attribute("Name")));
            }
        }

        private static XElement WriteGroup(GPFGroup group)
        {
            var filter = (GPFFilter)group.Filter;
            return new XElement("Group", new XAttribute("Name", group.Name), new XAttribute("Description", group.Description ?? string.Empty),
                StreamIO.WriteMetaData(group.MetaData),
                filter == null ? null : new XElement("Filter", new XAttribute("LogicalType", filter.LogicalType ?? string.Empty),
                    filter.Elements.Select(e => new XElement("Element",
                        new XAttribute("Expression", e.Expression ?? string.Empty),
                        new XAttribute("Description", e.Description ?? string.Empty),
                        new XAttribute("ReportingDescription", e.ReportingDescriptionValue ?? string.Empty),
                        new XAttribute("ReportingTrue", e.ReportingTrueResultValue ?? string.Empty),
                        new XAttribute("ReportingFalse", e.ReportingFalseResultValue ?? string.Empty)))),
                group.Settings.Items.Cast<GPFSetting>().Select(s => new XElement("Setting",
                    new XAttribute("Name", s.Name), new XAttribute("Type", s.ObjectType == null ? string.Empty : s.ObjectType.Name),
                    StreamIO.WriteMetaData(s.MetaDataList), StreamIO.WriteInputs(s.InputList))),
                group.ChildGroups.Items.Cast<GPFGroup>().Select(WriteGroup));
        }
    }

    public class GPFGroup : IGPFGroup
    {
        private readonly GPFDocument _document;
        internal readonly GroupCollection ChildGroups = new GroupCollection();
        internal readonly SettingCollection Settings;
        internal readonly MetaDataCollection MetaData = new MetaDataCollection();

        internal GPFGroup(GPFDocument document, GPFGroup parent, string name)
        {
            _document = document;
            ParentGroup = parent;
            Name = name;
            Settings = new SettingCollection(this);
        }

        internal GPFGroup ParentGroup { get; private set; }

        public string Name { get; private set; }
        public string Description { get; set; }
        public IGPFGroup Parent { get { return ParentGroup; } }
        public IGPFFilter Filter { get; internal set; }
        IGPFGroupCollection IGPFGroup.Groups { get { return ChildGroups; } }
        IGPFSettingCollection IGPFGroup.Settings { get { return Settings; } }
        IGPFMetaDataStringCollection IGPFGroup.MetaData { get { return MetaData; } }

        public IGPFFilter CreateFilter()
        {
            return Filter = new GPFFilter(this);
        }

        public IGPFGroup CreateGroup(string name)
        {
            var group = new GPFGroup(_document, this, name);
            ChildGroups.Items.Add(group);
            return group;
        }

        public IGPFSetting CreateSetting(string name, IGPFObjectType type)
        {
            var setting = new GPFSetting(this, name, type);
            Settings.Items.Add(setting);
            return setting;
        }

        public IGPFMetaDataString CreateMetaDataString(string name, string text)
        {
            return StreamIO.AddMetaData(MetaData, name, text);
        }

        public void Delete()
        {
            _document.Remove(this);
        }
    }

    public class GPFSetting : IGPFSetting
    {
        internal readonly MetaDataCollection MetaDataList = new MetaDataCollection();
        internal readonly InputCollection InputList = new InputCollection();

        internal GPFSetting(GPFGroup group, string name, IGPFObjectType type)
        {
            Group = group;
            Name = name;
            ObjectType = type;
        }

        internal GPFGroup Group { get; set; }
        public string Name { get; private set; }
        public IGPFObjectType ObjectType { get; private set; }
        public IGPFMetaDataStringCollection MetaData { get { return MetaDataList; } }
        public IGPFInputCollection Inputs { get { return InputList; } }

        public IGPFMetaDataString CreateMetaDataString(string name, string text)
        {
            return StreamIO.AddMetaData(MetaDataList, name, text);
        }

        public void Delete()
        {
            Group.Settings.Items.Remove(this);
        }
    }

    public class GPFMetaDataString : IGPFMetaDataString
    {
        internal GPFMetaDataString(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; private set; }
        public string Text { get; set; }
    }

    public class GPFAttribute : IGPFAttribute
    {
        internal readonly InputCollection InputList = new InputCollection();

        internal GPFAttribute(string name, IGPFObjectType type)
        {
            Name = name;
            ObjectType = type;
        }

        public string Name { get; private set; }
        public IGPFObjectType ObjectType { get; private set; }
        public IGPFInputCollection Inputs { get { return InputList; } }
    }

    public class GPFInput : IGPFInput
    {
        internal readonly ParameterCollection ParameterList = new ParameterCollection();

        public IGPFParameterCollection Parameters { get { return ParameterList; } }

        public IGPFParameter CreateParameter(string name)
        {
            var parameter = new GPFParameter(name);
            ParameterList.Items.Add(parameter);
            return parameter;
        }
    }

    public class GPFParameter : IGPFParameter
    {
        internal GPFParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// "String", "Expression" or "Integer": how Value was set.
        /// </summary>
        public string Kind { get; internal set; }

        public string Value { get; internal set; }

        public void SetStringValue(string value)
        {
            Kind = "String";
            Value = value;
        }

        public void SetExpression(string expression)
        {
            Kind = "Expression";
            Value = expression;
        }

        public void SetIntegerValue(int value)
        {
            Kind = "Integer";
            Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class GPFFilter : IGPFFilter
    {
        private readonly GPFGroup _group;
        internal readonly List<IGPFFilterElement> Elements = new List<IGPFFilterElement>();

        internal GPFFilter(GPFGroup group)
        {
            _group = group;
        }

        public string LogicalType { get; set; }

        public IGPFFilterElement CreateElement(string expression)
        {
            var element = new GPFFilterElement { Expression = expression };
            Elements.Add(element);
            return element;
        }

        public void Delete()
        {
            if (_group.Filter == this)
            {
                _group.Filter = null;
            }
        }
    }

    public class GPFFilterElement : IGPFFilterElement
    {
        public string Expression { get; internal set; }
        public string Description { get; set; }
        public string ReportingDescriptionValue { get; set; }
        public string ReportingTrueResultValue { get; set; }
        public string ReportingFalseResultValue { get; set; }
    }

    public class GPFObjectType : IGPFObjectType
    {
        internal readonly MetaDataCollection MetaData = new MetaDataCollection();

        internal GPFObjectType(string ns, string name)
        {
            Namespace = ns;
            Name = name;
        }

        public string Namespace { get; private set; }
        public string Name { get; private set; }
        IGPFMetaDataStringCollection IGPFObjectType.MetaData { get { return MetaData; } }
    }

    public class GPFSchema : IGPFSchema
    {
        internal readonly ObjectTypeCollection ObjectTypes = new ObjectTypeCollection();

        internal GPFSchema(string ns)
        {
            Namespace = ns;
        }

        public string Namespace { get; private set; }
        IGPFObjectTypeCollection IGPFSchema.ObjectTypes { get { return ObjectTypes; } }
    }

    /// <summary>
    /// Merging takes the appended documents in order; for each setting name the last document
    /// holding it wins.
    /// </summary>
    public class GPFPolicyEngine : IGPFPolicyEngine
    {
        private readonly DocumentCollection _documents = new DocumentCollection();
        private GPFResultantSetOfPolicy _result;

        public IGPFDocumentCollection Documents { get { return _documents; } }

        public IGPFResultantSetOfPolicy ResultantSetOfPolicy { get { return _result; } }

        public IGPFLog MergePolicy(int flags)
        {
            _result = new GPFResultantSetOfPolicy();
            foreach (GPFDocument document in _documents.Items)
            {
                foreach (GPFGroup group in document.Groups)
                {
                    MergeGroup(group, document.SourceName ?? document.FilePath);
                }
            }
            return new GPFLog();
        }

        private void MergeGroup(GPFGroup group, string source)
        {
            foreach (IGPFSetting setting in group.Settings.Items)
            {
                _result.Settings[setting.Name] = source;
            }
            foreach (GPFGroup child in group.ChildGroups.Items)
            {
                MergeGroup(child, source);
            }
        }
    }

    public class GPFResultantSetOfPolicy : IGPFResultantSetOfPolicy
    {
        /// <summary>
        /// Setting name to the name of the document it came from.
        /// </summary>
        public readonly IDictionary<string, string> Settings = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class GPFReportingEngine : IGPFReportingEngine
    {
        private readonly IGPFConstants _constants;

        public GPFReportingEngine(IGPFConstants constants)
        {
            _constants = constants;
        }

        public IGPFReportDocument GenerateRsopReport(uint reportType, IGPFResultantSetOfPolicy rsop)
        {
            var settings = ((GPFResultantSetOfPolicy)rsop).Settings;
            string report;
            if (reportType == (uint)_constants.ReportTypeHtml)
            {
                report = "<html><body><table><tr><th>Setting</th><th>Source</th></tr>" +
                    string.Concat(settings.Select(s => "<tr><td>" + WebUtility.HtmlEncode(s.Key) + "</td><td>" + WebUtility.HtmlEncode(s.Value) + "</td></tr>").ToArray()) +
                    "</table></body></html>";
            }
            else
            {
                report = new XElement("ResultantSetOfPolicy", settings.Select(s =>
                    new XElement("Setting", new XAttribute("Name", s.Key), new XAttribute("Source", s.Value ?? string.Empty)))).ToString();
            }
            return new ReportDocument { Report = report };
        }

        private sealed class ReportDocument : IGPFReportDocument
        {
            public string Report { get; set; }
        }
    }

    internal static class StreamIO
    {
        public static string ReadAll(IStream stream)
        {
            var buffer = new byte[4096];
            var bytes = new MemoryStream();
            IntPtr count = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                int read;
                do
                {
                    stream.Read(buffer, buffer.Length, count);
                    read = Marshal.ReadInt32(count);
                    bytes.Write(buffer, 0, read);
                }
                while (read > 0);
            }
            finally
            {
                Marshal.FreeHGlobal(count);
            }
            return System.Text.Encoding.UTF8.GetString(bytes.ToArray());
        }

        public static IGPFMetaDataString AddMetaData(MetaDataCollection metaData, string name, string text)
        {
            var meta = new GPFMetaDataString(name, text);
            metaData.Items.Add(meta);
            return meta;
        }

        public static void ReadMetaData(XElement xml, MetaDataCollection metaData)
        {
            foreach (XElement m in xml.Elements("MetaData"))
            {
                AddMetaData(metaData, (string)m.Attribute("Name"), (string)m.Attribute("Text"));
            }
        }

        public static IEnumerable<XElement> WriteMetaData(MetaDataCollection metaData)
        {
            return metaData.Items.Select(m => new XElement("MetaData", new XAttribute("Name", m.Name), new XAttribute("Text", m.Text ?? string.Empty)));
        }

        public static void ReadInputs(XElement xml, InputCollection inputs)
        {
            inputs.Items.Clear();
            foreach (XElement i in xml.Elements("Input"))
            {
                var input = new GPFInput();
                foreach (XElement p in i.Elements("Parameter"))
                {
                    var parameter = (GPFParameter)input.CreateParameter((string)p.Attribute("Name"));
                    parameter.Kind = (string)p.Attribute("Kind");
                    parameter.Value = (string)p.Attribute("Value");
                }
                inputs.Items.Add(input);
            }
        }

        public static IEnumerable<XElement> WriteInputs(InputCollection inputs)
        {
            return inputs.Items.Cast<GPFInput>().Select(i => new XElement("Input",
                i.ParameterList.Items.Cast<GPFParameter>().Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.Name), new XAttribute("Kind", p.Kind ?? string.Empty), new XAttribute("Value", p.Value ?? string.Empty)))));
        }
    }
}
