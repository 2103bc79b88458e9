// Stand-in for the policy engine's COM typelib interop (ScriptingLib): the interfaces, enums and
// coclasses the group-policy data model and filters call, with only the members they call. The
// engine itself is not rebuilt; Engine.cs holds a plain in-memory document model behind them.
using System.Collections;

namespace ScriptingLib
{
    public enum GPFDocumentTarget
    {
        gpfComputer = 1,
        gpfUser = 2,
        DocumentTargetAppliedPolicy = 4,
        DocumentTargetIntendedPolicy = 8
    }

    /// <summary>
    /// Document format bits, as OR'd into the Load and Save flags.
    /// </summary>
    public enum GPFDocumentOptions
    {
        DocumentFormatBinary = 0x100
    }

    public enum GPFLogSeverity
    {
        Error
    }

    public interface IGPF
    {
        string Company { get; set; }
        string Product { get; set; }
        string Namespace { get; set; }
        string GPClientExtensionId { get; set; }
        string GPEditExtensionId { get; set; }
        IGPFLog Log { get; set; }
        IGPFConstants Constants { get; }
        IGPFComponentFactory ComponentFactory { get; set; }
        IGPFDocument CreateDocument(GPFDocumentTarget target);
        IGPFSchemaCollection LoadSchemas(object[] schemaStreams);
        IGPFPolicyEngine CreatePolicyEngine();
        IGPFReportingEngine CreateReportingEngine();
        IGPFResultantSetOfPolicy CreateRsopDocument();
    }

    public interface IGPFConstants
    {
        GPFDocumentTarget DocumentTargetComputer { get; }
        GPFDocumentTarget DocumentTargetUser { get; }
        int DocumentFormatBinary { get; }
        int ReportTypeHtml { get; }
        int ReportTypeGpmcXml { get; }
    }

    /// <summary>
    /// Receives the engine's messages; enumerates IGPFLogEntry.
    /// </summary>
    public interface IGPFLog : IEnumerable
    {
        void Add(GPFLogSeverity severity, string message);
    }

    public interface IGPFLogEntry
    {
        GPFLogSeverity Severity { get; }
        string Message { get; }
    }

    public interface IGPFComponentFactory
    {
    }

    public interface IGPFDocument
    {
        IGPFGroupCollection Groups { get; }
        IGPFMetaDataStringCollection MetaData { get; }
        IGPFAttributeCollection Attributes { get; }
        string Namespace { get; set; }
        IGPFDocumentInformation DocumentInformation { get; }
        IGPFLog Load(object location, string fileName, int flags);
        IGPFLog Save(object location, string fileName, int flags);
        IGPFLog Validate();
        IGPFGroup CreateGroup(string name);
        IGPFMetaDataString CreateMetaDataString(string name, string text);
        IGPFAttribute CreateAttribute(string name, IGPFObjectType type);
    }

    public interface IGPFDocumentInformation
    {
        string FilePath { get; }
    }

    public interface IGPFGroup
    {
        string Name { get; }
        string Description { get; set; }
        IGPFGroup Parent { get; }
        IGPFGroupCollection Groups { get; }
        IGPFSettingCollection Settings { get; }
        IGPFMetaDataStringCollection MetaData { get; }
        IGPFFilter Filter { get; }
        IGPFFilter CreateFilter();
        IGPFGroup CreateGroup(string name);
        IGPFSetting CreateSetting(string name, IGPFObjectType type);
        IGPFMetaDataString CreateMetaDataString(string name, string text);
        void Delete();
    }

    public interface IGPFSetting
    {
        string Name { get; }
        IGPFObjectType ObjectType { get; }
        IGPFMetaDataStringCollection MetaData { get; }
        IGPFInputCollection Inputs { get; }
        IGPFMetaDataString CreateMetaDataString(string name, string text);
        void Delete();
    }

    public interface IGPFMetaDataString
    {
        string Name { get; }
        string Text { get; set; }
    }

    public interface IGPFAttribute
    {
        string Name { get; }
        IGPFObjectType ObjectType { get; }
        IGPFInputCollection Inputs { get; }
    }

    public interface IGPFInput
    {
        IGPFParameterCollection Parameters { get; }
        IGPFParameter CreateParameter(string name);
    }

    public interface IGPFParameter
    {
        string Name { get; }
        string Value { get; }
        void SetStringValue(string value);
        void SetExpression(string expression);
        void SetIntegerValue(int value);
    }

    public interface IGPFFilter
    {
        string LogicalType { get; set; }
        IGPFFilterElement CreateElement(string expression);
        void Delete();
    }

    public interface IGPFFilterElement
    {
        string Expression { get; }
        string Description { get; set; }
        string ReportingDescriptionValue { get; set; }
        string ReportingTrueResultValue { get; set; }
        string ReportingFalseResultValue { get; set; }
    }

    public interface IGPFObjectType
    {
        string Namespace { get; }
        string Name { get; }
        IGPFMetaDataStringCollection MetaData { get; }
    }

    public interface IGPFSchema
    {
        string Namespace { get; }
        IGPFObjectTypeCollection ObjectTypes { get; }
    }

    public interface IGPFPolicyEngine
    {
        IGPFDocumentCollection Documents { get; }
        IGPFLog MergePolicy(int flags);
        IGPFResultantSetOfPolicy ResultantSetOfPolicy { get; }
    }

    public interface IGPFResultantSetOfPolicy
    {
    }

    public interface IGPFReportingEngine
    {
        IGPFReportDocument GenerateRsopReport(uint reportType, IGPFResultantSetOfPolicy rsop);
    }

    public interface IGPFReportDocument
    {
        string Report { get; }
    }

    // Collections: enumerable, indexed by name or by 1-based position; a name or position that is
    // not there gives null.
    public interface IGPFGroupCollection : IEnumerable
    {
        IGPFGroup this[object index] { get; }
        void Insert(int index, IGPFGroup group);
    }

    public interface IGPFSettingCollection : IEnumerable
    {
        IGPFSetting this[object index] { get; }
        void Append(IGPFSetting setting);
    }

    public interface IGPFMetaDataStringCollection : IEnumerable
    {
        IGPFMetaDataString this[object index] { get; }
    }

    public interface IGPFAttributeCollection : IEnumerable
    {
        int Count { get; }
        IGPFAttribute this[object index] { get; }
    }

    public interface IGPFInputCollection : IEnumerable
    {
        IGPFInput this[object index] { get; }
    }

    public interface IGPFParameterCollection : IEnumerable
    {
        IGPFParameter this[object index] { get; }
    }

    public interface IGPFObjectTypeCollection : IEnumerable
    {
    }

    public interface IGPFSchemaCollection : IEnumerable
    {
    }

    public interface IGPFDocumentCollection : IEnumerable
    {
        void Append(IGPFDocument document);
    }
}
