namespace Obrotro.GroupPolicy.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using Obrotro.GroupPolicy.DataModel.ContainerData;
    using Obrotro.GroupPolicy.DataModel.Resources;
    using Obrotro.GroupPolicy.Filters;
    using Obrotro.GroupPolicy.Utilities;
    using Obrotro.GroupPolicy.Utilities.Transactions;
    using global::Unity;
    using ScriptingLib;

    /// <summary>
    /// A node of a filter set's setting tree: a category, whose Setting is null, holding child
    /// nodes, or a setting, whose Setting is an object of the setting's class from an extension
    /// assembly. A setting stored in a document whose type is not installed here is kept as a node
    /// whose Setting holds the stored values by name.
    /// Edits go through BeginEdit and Commit on an independent copy.
    /// </summary>
    public class SettingNode
    {
        // Schema metadata read from a setting's object type: its phase (a Phase name, "User" when
        // absent) and its category path ("ICA/Audio", none when absent).
        private const string PhaseMetaData = "Phase";
        private const string CategoryMetaData = "Category";

        private readonly IUnityContainer _container;

        private IGPFObjectType _objectType;

        private SettingNode _original;

        internal SettingNode(IUnityContainer container, IList<SettingNode> children)
        {
            _container = container;
            Children = children;
            InstalledSettingType = true;
            StringTables = new Dictionary<Type, IDictionary>();
        }

        /// <summary>
        /// The setting object, or null for a category.
        /// </summary>
        public object Setting { get; private set; }

        public IList<SettingNode> Children { get; private set; }

        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public string LocalizedExplanation { get; private set; }

        /// <summary>
        /// The setting's own strings (keys such as "Name", "Explanation", "AllowedDescription",
        /// "Units") under its class, and the display names of each enumeration it uses under the
        /// enum class.
        /// </summary>
        public IDictionary<Type, IDictionary> StringTables { get; private set; }

        /// <summary>
        /// False for a setting read from a document whose type is not installed on this machine.
        /// </summary>
        public bool InstalledSettingType { get; private set; }

        public bool Configured
        {
            get { return State != State.NotConfigured; }
        }

        /// <summary>
        /// The setting's State, read and written as its number: each extension has its own State,
        /// StateAllowed and StateDefault enums, with the same numbers as State.
        /// </summary>
        public State State
        {
            get
            {
                var values = Setting as IDictionary<string, object>;
                if (!InstalledSettingType && values != null)
                {
                    object stored;
                    int state;
                    return values.TryGetValue("State", out stored) && int.TryParse(stored as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out state)
                        ? (State)state : State.NotConfigured;
                }

                PropertyInfo property = StateProperty();
                return property == null ? State.NotConfigured : (State)Convert.ToInt32(property.GetValue(Setting, null), CultureInfo.InvariantCulture);
            }

            set
            {
                if (!InstalledSettingType)
                {
                    throw new InvalidOperationException(Strings.ErrorModifyingUninstalledSetting);
                }

                PropertyInfo property = StateProperty();
                if (property != null)
                {
                    property.SetValue(Setting, Enum.ToObject(property.PropertyType, (int)value), null);
                }
            }
        }

        /// <summary>
        /// The phase whose setting tree holds settings of this object type.
        /// </summary>
        public static Phase PhaseOf(IGPFObjectType objectType)
        {
            string phase = MetaData(objectType, PhaseMetaData);
            return phase == null ? Phase.User : (Phase)Enum.Parse(typeof(Phase), phase, true);
        }

        /// <summary>
        /// An independent copy of this node and its children, with copies of their setting
        /// objects; Commit writes it back. Several copies may be open at once.
        /// </summary>
        public SettingNode BeginEdit()
        {
            SettingNode copy = _container.Resolve<SettingNode>();
            copy.DeepCopyFrom(this);
            copy._original = this;
            return copy;
        }

        /// <summary>
        /// Writes this copy back into the node it was made from, in one transaction: committing
        /// raises each setting's Preparing (its validation), and a validation error leaves the node
        /// as it was and reaches the caller as thrown.
        /// </summary>
        public void Commit()
        {
            TransactionalCommit.Run(() => _original.DeepCopyFrom(this));
        }

        /// <summary>
        /// Puts this setting and every setting below it back to the values of a new setting
        /// object: not configured, with the class's default values.
        /// </summary>
        public void SetToDefaults()
        {
            if (Setting != null && InstalledSettingType)
            {
                CopyValues(_container.Resolve(Setting.GetType()), Setting);
            }

            foreach (SettingNode child in Children)
            {
                child.SetToDefaults();
            }
        }

        /// <summary>
        /// Makes this node like the other: same names and strings, same setting values, and the
        /// same children, matched by name, so the nodes and setting objects already here stay the
        /// same objects.
        /// </summary>
        public void DeepCopyFrom(SettingNode other)
        {
            Name = other.Name;
            DisplayName = other.DisplayName;
            LocalizedExplanation = other.LocalizedExplanation;
            StringTables = other.StringTables;
            InstalledSettingType = other.InstalledSettingType;
            _objectType = other._objectType;

            if (other.Setting == null)
            {
                Setting = null;
            }
            else
            {
                if (Setting == null || Setting.GetType() != other.Setting.GetType())
                {
                    Setting = _container.Resolve(other.Setting.GetType());
                }

                CopyValues(other.Setting, Setting);
            }

            var children = new List<SettingNode>();
            foreach (SettingNode otherChild in other.Children)
            {
                SettingNode child = Children.FirstOrDefault(c => c.Name == otherChild.Name) ?? _container.Resolve<SettingNode>();
                child.DeepCopyFrom(otherChild);
                children.Add(child);
            }

            Children.Clear();
            foreach (SettingNode child in children)
            {
                Children.Add(child);
            }
        }

        /// <summary>
        /// Adds the setting of this object type to the tree, under its category: a setting object
        /// of the extension class the type names (ExternalName), with its strings from that
        /// class's assembly. Types without a class, such as enumerations, add nothing.
        /// </summary>
        internal void LoadSchema(IGPFObjectType objectType)
        {
            string typeName = objectType.Namespace + "." + objectType.ExternalName();
            Type type = _container.Resolve<IExtensionTypes>().FirstOrDefault(t => t.FullName == typeName);
            if (type == null || !type.IsClass)
            {
                return;
            }

            IExtensionResources resources = _container.Resolve<IExtensionResources>();
            SettingNode parent = this;
            string categories = MetaData(objectType, CategoryMetaData) ?? string.Empty;
            foreach (string category in categories.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SettingNode next = parent.Children.FirstOrDefault(c => c.Setting == null && c.Name == category);
                if (next == null)
                {
                    next = _container.Resolve<SettingNode>();
                    next.Name = category;
                    next.DisplayName = resources.Values.GetCategory(category);
                    parent.Children.Add(next);
                }
                parent = next;
            }

            ResourceManager own;
            resources.TryGetValue(type.Assembly, out own);
            var tables = new Dictionary<Type, IDictionary>();
            IDictionary strings = Table(own, objectType.Name + "_");
            tables[type] = strings;
            EnumerationMap enums = _container.Resolve<EnumerationMap>();
            foreach (Type enumType in type.GetProperties().Select(p => p.PropertyType).Where(t => t.IsEnum).Distinct())
            {
                tables[enumType] = enums.TableOf(enumType) ?? EnumTable(own, enumType);
            }

            SettingNode node = _container.Resolve<SettingNode>();
            node.Name = objectType.Name;
            node.DisplayName = (strings["Name"] as string) ?? objectType.Name;
            node.LocalizedExplanation = (strings["Explanation"] as string) ?? string.Empty;
            node.StringTables = tables;
            node._objectType = objectType;
            node.Setting = _container.Resolve(type);
            parent.Children.Add(node);
        }

        /// <summary>
        /// Reads the settings stored in the group: each one into the node of its object type, or
        /// into a new node for a type not installed here. Settings the group does not hold are not
        /// configured.
        /// </summary>
        internal void LoadDocument(IGPFGroup group)
        {
            using (var com = new ComDisposer())
            {
                SetToDefaults();
                foreach (SettingNode stale in Children.Where(c => !c.InstalledSettingType).ToArray())
                {
                    Children.Remove(stale);
                }

                foreach (IGPFSetting setting in com.Unwrap<IGPFSetting>(group.Settings))
                {
                    SettingNode node = Descendants().FirstOrDefault(n => n.Setting != null && n.Name == setting.Name);
                    if (node == null)
                    {
                        node = _container.Resolve<SettingNode>();
                        node.Name = node.DisplayName = setting.Name;
                        node.LocalizedExplanation = Strings.UnknownSettingExplanation;
                        node.InstalledSettingType = false;
                        // Kept for SaveDocument, so not handed to com to be released.
                        node._objectType = setting.ObjectType;
                        node.Setting = _container.Resolve<IDictionary<string, object>>();
                        Children.Add(node);
                    }

                    node.LoadValues(com, setting);
                }
            }
        }

        /// <summary>
        /// Writes every configured setting of this tree into the group, and removes from it those
        /// that are not configured; settings whose type is not installed are written back as read.
        /// </summary>
        internal void SaveDocument(IGPFGroup group)
        {
            using (var com = new ComDisposer())
            {
                foreach (SettingNode node in Descendants().Where(n => n.Setting != null))
                {
                    if (node.InstalledSettingType && !node.Configured)
                    {
                        IGPFSetting existing = com.Add(com.Add(group.Settings)[node.Name]);
                        if (existing != null)
                        {
                            existing.Delete();
                        }
                        continue;
                    }

                    IGPFSetting setting = group.EnsureSetting(com, node.Name, node._objectType);
                    node.SaveValues(com, com.Add(com.Add(setting.Inputs)[1]));
                }
            }
        }

        private IEnumerable<SettingNode> Descendants()
        {
            foreach (SettingNode child in Children)
            {
                yield return child;
                foreach (SettingNode node in child.Descendants())
                {
                    yield return node;
                }
            }
        }

        private PropertyInfo StateProperty()
        {
            return Setting == null ? null : Setting.GetType().GetProperty("State");
        }

        private void LoadValues(ComDisposer com, IGPFSetting setting)
        {
            var values = Setting as IDictionary<string, object>;
            IGPFInput input = com.Add(com.Add(setting.Inputs)[1]);
            foreach (IGPFParameter parameter in com.Unwrap<IGPFParameter>(input.Parameters))
            {
                if (!InstalledSettingType)
                {
                    values[parameter.Name] = parameter.Value;
                    continue;
                }

                PropertyInfo property = Setting.GetType().GetProperty(parameter.Name);
                if (property == null)
                {
                    continue;
                }

                if (IsStoredList(property))
                {
                    var list = (IList)property.GetValue(Setting, null);
                    list.Clear();
                    foreach (string item in (parameter.Value ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        list.Add(item);
                    }
                }
                else if (property.CanWrite)
                {
                    try
                    {
                        property.SetValue(Setting, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(parameter.Value), null);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex.InnerException is FormatException)
                    {
                        throw new InvalidDataException(Strings.ErrorCantTranslate(parameter.Value, property.PropertyType.FullName), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Numbers, flags and enumerations are stored as integers, lists as their entries one per
        /// line, anything else as its invariant text.
        /// </summary>
        private void SaveValues(ComDisposer com, IGPFInput input)
        {
            var values = Setting as IDictionary<string, object>;
            if (!InstalledSettingType)
            {
                foreach (KeyValuePair<string, object> pair in values)
                {
                    input.EnsureParameter(com, pair.Key).SetStringValue(pair.Value as string);
                }
                return;
            }

            foreach (PropertyInfo property in StoredProperties(Setting.GetType()))
            {
                object value = property.GetValue(Setting, null);
                IGPFParameter parameter = input.EnsureParameter(com, property.Name);
                if (IsStoredList(property))
                {
                    parameter.SetStringValue(string.Join("\n", ((IList)value).Cast<object>().Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)).ToArray()));
                }
                else if (value is Enum || value is int || value is bool)
                {
                    parameter.SetIntegerValue(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    parameter.SetStringValue(TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
                }
            }
        }

        /// <summary>
        /// A setting's stored state: its settable properties and its transactional lists (such as
        /// Values); other read-only properties are views of these.
        /// </summary>
        private static IEnumerable<PropertyInfo> StoredProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && (p.CanWrite || IsStoredList(p)));
        }

        private static bool IsStoredList(PropertyInfo property)
        {
            Type type = property.PropertyType;
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(TransactionalCollection<>);
        }

        private static void CopyValues(object from, object to)
        {
            var values = to as IDictionary<string, object>;
            if (values != null)
            {
                values.Clear();
                foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)from)
                {
                    values.Add(pair);
                }
                return;
            }

            foreach (PropertyInfo property in StoredProperties(to.GetType()))
            {
                if (IsStoredList(property))
                {
                    var list = (IList)property.GetValue(to, null);
                    object[] items = ((IList)property.GetValue(from, null)).Cast<object>().ToArray();
                    list.Clear();
                    foreach (object item in items)
                    {
                        list.Add(item);
                    }
                }
                else
                {
                    property.SetValue(to, property.GetValue(from, null), null);
                }
            }
        }

        private static string MetaData(IGPFObjectType objectType, string name)
        {
            using (var com = new ComDisposer())
            {
                IGPFMetaDataString meta = com.Add(com.Add(objectType.MetaData)[name]);
                return meta == null ? null : meta.Text;
            }
        }

        /// <summary>
        /// The entries of the resources whose keys start with the prefix, by the rest of the key.
        /// </summary>
        private static IDictionary Table(ResourceManager mgr, string prefix)
        {
            var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
            ResourceSet set = mgr == null ? null : mgr.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            if (set != null)
            {
                foreach (DictionaryEntry entry in set)
                {
                    var key = (string)entry.Key;
                    if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        table[key.Substring(prefix.Length)] = entry.Value;
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// The display names of an enumeration no schema names, from resources keyed by the enum
        /// class and the value ("Namespace.Enum_Value" or "Enum_Value").
        /// </summary>
        private static IDictionary EnumTable(ResourceManager mgr, Type enumType)
        {
            ResourceManager[] mgrs = mgr == null ? new ResourceManager[0] : new[] { mgr };
            var table = new System.Collections.Specialized.OrderedDictionary();
            foreach (object value in Enum.GetValues(enumType))
            {
                table[value] = mgrs.GetString(enumType, value.ToString(), value.ToString());
            }
            return table;
        }

        /// <summary>
        /// The settings of one filter set: a copy of the setting tree of its scope's phase.
        /// </summary>
        public class RootSettingNode : SettingNode
        {
            internal RootSettingNode(IUnityContainer container, IList<SettingNode> children, RootSettingNodes templates, Phase phase)
                : base(container, children)
            {
                DeepCopyFrom(templates[phase]);
            }
        }
    }
}
