/*
 * Base for all filters, keeping every piece of state in a TransactionalPropertyBag whose Preparing
 * event runs Validate. Subclasses supply the value, expression, attributes and the names of their
 * stored properties. Serialize writes those properties, plus the common Name, Enabled, Mode and
 * Comment, as alternating name/value entries of an XML-serialized object array, and Deserialize
 * loads them straight back into the bag. CreateAttributes turns each subclass attribute into a COM
 * attribute on a document, skipping names already present.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using ScriptingLib;
using Obrotro.GroupPolicy.Filters.AttributeTypes;

using Obrotro.GroupPolicy.Utilities;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Obrotro.GroupPolicy.Filters.Resources;


namespace Obrotro.GroupPolicy.Filters
{
    public abstract class FilterBase : IFilter, INotifyPropertyChanged
    {

        /// <summary>
        /// One serializer per concrete filter type, built on first use by CreateSerializer and
        /// shared by all instances of that type.
        /// </summary>
        private static Dictionary<Type, XmlSerializer> _serializers = new Dictionary<Type, XmlSerializer>();

        internal FilterBase()
        {
            PropertyBag = new TransactionalPropertyBag(this);
            // Validation runs whenever the bag raises Preparing, so invalid state is reported at
            // that point and not only when Validate is called directly.
            PropertyBag.Preparing += delegate { Validate(); };
        }

        protected FilterBase(TransactionalPropertyBag initialState) : this()
        {
            // Each entry goes through Set, so the new filter gets its own bag bound to itself and
            // not the caller's instance.
            foreach (var pair in initialState)
            {
                PropertyBag.Set(pair.Key, pair.Value);
            }
        }

        internal abstract IEnumerable<IAttribute> GetAttributes(Phase phase);

        public string Name
        {
            get { return PropertyBag.Get(() => Name); }
            // Name is checked before it is stored, so an empty name or one with invalid characters
            // never reaches the bag.
            set { ValidateName(value); PropertyBag.Set(() => Name, value); }
        }

        public string FilterType
        {
            // Single throws unless the concrete type carries exactly one FilterAttribute.
            get { return GetType().GetCustomAttributes(typeof(FilterAttribute), true).Cast<FilterAttribute>().Single().Name; }
        }

        public Mode Mode
        {
            // Defaults to Allow when the bag has no value, for example right after construction or
            // Clear.
            get { return PropertyBag.Get(() => Mode, Mode.Allow); }
            set { PropertyBag.Set(() => Mode, value); }
        }

        protected string LocalizedMode
        {
            get { return Mode == Mode.Allow ? Strings.Allow : Strings.Deny; }
        }

        protected string ModeToken
        {
            get { return FilterStringTable.Tokenize(Mode.ToString()); }
        }

        public bool Enabled
        {
            get { return PropertyBag.Get(() => Enabled, true); }
            set { PropertyBag.Set(() => Enabled, value); }
        }

        public string Comment
        {
            get { return PropertyBag.Get(() => Comment, string.Empty); }
            set { PropertyBag.Set(() => Comment, value); }
        }

        public abstract string FilterValue { get; set; }

        public abstract string Synopsis { get; }

        public abstract string Expression();

        public abstract bool Matches(string search);

        public abstract bool Overlaps(IFilter other);

        public abstract IFilter Clone();

        public virtual void Validate()
        {
            // Subclasses call this first and then add their own checks.
            ValidateName(Name);
        }

        private static void ValidateName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new InvalidOperationException(Strings.ErrorNoName);
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                // The message lists the forbidden characters with control characters removed so it
                // can be displayed.
                throw new InvalidOperationException(Strings.ErrorInvalidName(new string(Path.GetInvalidFileNameChars().Where(c => !Char.IsControl(c)).ToArray())));
            }
        }

        protected TransactionalPropertyBag PropertyBag { get; private set; }

        public virtual string DescriptionToken()
        {
            // The key is built from the filter type, for example "ClientIPDescription", and
            // formatted with the mode token and value.
            return FilterStringTable.Tokenize(this.FilterType + "Description", ModeToken, this.FilterValue);
        }

        public virtual string ReportingDescriptionToken()
        {
            return FilterStringTable.Tokenize(this.FilterType + "Reporting" + this.Mode.ToString(), this.FilterValue);
        }

        public virtual string ReportingTrueToken()
        {
            return FilterStringTable.Tokenize(this.FilterType + "ReportingTrue" + this.Mode.ToString(), this.FilterValue);
        }

        public virtual string ReportingFalseToken()
        {
            return FilterStringTable.Tokenize(this.FilterType + "ReportingFalse" + this.Mode.ToString(), this.FilterValue);
        }

        protected abstract IEnumerable<string> DataProperties { get; }

        public virtual byte[] Serialize()
        {
            MemoryStream buffer = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Document, OmitXmlDeclaration = true });
            List<object> arrayContents = new List<object>();
            foreach (PropertyInfo prop in AllDataProperties)
            {
                arrayContents.Add(prop.Name);
                arrayContents.Add(prop.GetValue(this, null));
            }
            CreateSerializer().Serialize(writer, arrayContents.ToArray());
            buffer.Position = 0;
            return buffer.ToArray();
        }

        public virtual void Deserialize(byte[] contents)
        {
            // The bag is cleared first so no property from before survives; values are set by key,
            // bypassing property setters and their checks.
            PropertyBag.Clear();
            object[] arrayContents = (object[])CreateSerializer().Deserialize(new MemoryStream(contents));
            for (int i = 0; i < arrayContents.Length; i = i + 2)
            {
                PropertyBag.Set((string)arrayContents[i], arrayContents[i+1]);
            }
        }

        IEnumerable<PropertyInfo> AllDataProperties
        {
            get
            {
                // The common properties are always appended, so subclasses list only their own.
                IEnumerable<string> propStrings = DataProperties.Concat(new [] { "Name", "Enabled", "Mode", "Comment" });
                // Non-public properties are included, so a subclass may serialize a private
                // property.
                return propStrings.Select(s => GetType().GetProperty(s, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));
            }
        }

        XmlSerializer CreateSerializer()
        {
            XmlSerializer ret;
            if (!_serializers.TryGetValue(GetType(), out ret))
            {
                // Each distinct property type is passed as an extra type so the serializer can
                // write array elements of that type inside object[].
                IEnumerable<Type> extraTypes = AllDataProperties.Select(p => p.PropertyType).Distinct();
                ret = new XmlSerializer(typeof(object[]), extraTypes.ToArray());
                _serializers[GetType()] = ret;
            }
            return ret;
        }

        public virtual void CreateAttributes(IDictionary<string, IGPFObjectType> attrTypes, Phase phase, IGPFDocument doc)
        {
            using (ComDisposer d = new ComDisposer())
            {
                IGPFAttributeCollection attrs = d.Add(doc.Attributes);
                foreach (IAttribute attr in GetAttributes(phase))
                {
                    // An attribute whose name the document already has is skipped, so several
                    // filters declaring the same registry value create it only once.
                    if (d.Add(attrs[attr.AttributeName]) == null)
                    {
                        IGPFObjectType oType;
                        if (!attrTypes.TryGetValue(attr.AttributeType, out oType))
                        {
                            // An unknown attribute type is only traced and skipped, so the
                            // filter's expression can refer to an attribute that was never
                            // created.
                            System.Diagnostics.Trace.WriteLine("No attribute type found for " + attr.AttributeName);
                        }
                        else
                        {
                            IGPFAttribute newAttr = d.Add(doc.CreateAttribute(attr.AttributeName, oType));
                            attr.SaveAttribute(newAttr);
                        }
                    }
                }
            }
        }

        protected TransactionalPropertyBag CopyPropertyBag()
        {
            // The new bag is not bound to a filter; Clone passes it to a constructor, which copies
            // it into its own bag.
            TransactionalPropertyBag ret = new TransactionalPropertyBag();
            foreach (var pair in PropertyBag)
            {
                ret.Set(pair.Key, pair.Value);
            }
            return ret;
        }

        private static bool AreEqual<T>(T lhs, T rhs)
        {
            // Either side's Equals may decide, so one null side still works; two nulls give false.
            return lhs != null && lhs.Equals(rhs) || rhs != null && rhs.Equals(lhs);
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Handlers are registered with the property bag, which holds the subscriptions for
            // this filter.
            add { PropertyBag.AddPropertyChangedHandler(this, value); }
            remove { PropertyBag.RemovePropertyChangedHandler(this, value); }
        }
    }
}
