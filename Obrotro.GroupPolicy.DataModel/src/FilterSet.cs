/*
 * Models one named filter group (name, description, enabled flag, position among sibling sets,
 * filters and a tree of settings) and moves it to and from a group policy document. Each set
 * resolves its collaborators from its own child Unity container. Its priority comes from its
 * position in the shared FilterSetCollection, whose change events it listens to. Edits go through
 * BeginEdit, which returns a MutableFilterSet that buffers name and priority; Commit validates it
 * and copies it back into the original set or into a newly built one. Loading reads a group's
 * metadata and its deepest nested group; saving rebuilds the group's filter and moves the settings
 * into the group that holds them.
 */
namespace Obrotro.GroupPolicy.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using Obrotro.GroupPolicy.DataModel.ContainerData;
    using Obrotro.GroupPolicy.DataModel.Resources;
    using Obrotro.GroupPolicy.Filters;
    using Obrotro.GroupPolicy.Utilities;
    using Obrotro.GroupPolicy.Utilities.Transactions;
    using global::Unity;
    using ScriptingLib;

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "FxCop bug")]
    public class FilterSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the special set that can never be renamed and whose filters are cleared rather
        /// than copied in CopyFrom.
        /// </summary>
        public const string Unfiltered = "Unfiltered";

        /// <summary>
        /// Metadata key for the enabled flag; it is matched case-insensitively on load and written
        /// as-is on save.
        /// </summary>
        private const string EnabledMetaData = "IsEnabled";

        private IUnityContainer _container;

        private TransactionalPropertyBag _propertyBag;

        private SettingNode _settings;

        private IEnumerable<SettingNode> _allSettings;

        /// <summary>
        /// The child container keeps this set's registrations separate from its siblings. The
        /// ReadOnlyFilterCollection is registered before the root setting node is resolved, so
        /// anything the container builds afterwards that asks for it gets a view of this set's
        /// filters.
        /// </summary>
        internal FilterSet(IUnityContainer container)
        {
            _propertyBag = new TransactionalPropertyBag(this);
            _container = container.CreateChildContainer();
            var filters = _container.Resolve<FilterCollection>();
            Filters = filters;
            _container.RegisterInstance(new ReadOnlyFilterCollection(filters));
            _settings = _container.Resolve<SettingNode.RootSettingNode>();
            // GetAllChildren is a lazy iterator, so the tree is walked again each time Settings()
            // is enumerated.
            _allSettings = GetAllChildren(_settings);
            AddListeners();
        }

        /// <summary>
        /// Handlers are stored in the property bag, so every Set on the bag can raise notifications
        /// for this object.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _propertyBag.AddPropertyChangedHandler(this, value); }
            remove { _propertyBag.RemovePropertyChangedHandler(this, value); }
        }

        private void AddListeners()
        {
            _container.Resolve<FilterSetCollection>().InternalCollectionChanged += filterSets_CollectionChanged;
        }

        public FilterCollection Filters { get; private set; }

        /// <summary>
        /// Renaming to the current value returns early. Otherwise the name is validated and
        /// rejected if any set in the collection already has it, ignoring case.
        /// </summary>
        public virtual string Name
        {
            get { return _propertyBag.Get(() => this.Name); }
            set
            {
                if (this.Name == value)
                {
                    return;
                }

                ValidateName(value);
                var sets = _container.Resolve<FilterSetCollection>();
                if (sets.Select(fs => fs.Name).Contains(value, StringComparer.CurrentCultureIgnoreCase))
                {
                    throw new InvalidOperationException(Strings.DuplicateName(value));
                }

                _propertyBag.Set(() => this.Name, value);
            }
        }

        public string Description
        {
            get { return _propertyBag.Get(() => this.Description); }
            set { _propertyBag.Set(() => this.Description, value); }
        }

        public bool Enabled
        {
            get { return _propertyBag.Get(() => this.Enabled, defaultValue: true); }
            set { _propertyBag.Set(() => this.Enabled, value); }
        }

        /// <summary>
        /// The getter is the 1-based position of the first set in the collection with this name,
        /// and 0 when no set has it.
        /// </summary>
        public virtual int Priority
        {
            get
            {
                return IndexByName(this.Name, _container.Resolve<FilterSetCollection>()) + 1;
            }

            // A set that is not yet in the collection is appended first. The target is clamped to
            // the list: with 3 sets, a value of 10 gives index Min(10,3)-1 = 2 (last), and a value
            // of 0 or below gives index 0.
            set
            {
                var sets = _container.Resolve<FilterSetCollection>();
                var oldIndex = IndexByName(this.Name, sets);
                if (oldIndex == -1)
                {
                    sets.Add(this);
                    oldIndex = IndexByName(this.Name, sets);
                }

                int newIndex = Math.Max(0, Math.Min(value, sets.Count) - 1);
                if (newIndex != oldIndex)
                {
                    sets.Move(oldIndex, newIndex);
                }
            }
        }

        public bool IsUnfiltered
        {
            get { return Name == Unfiltered; }
        }

        public SettingNode SettingRootNode()
        {
            return _settings;
        }

        public IEnumerable<SettingNode> Settings()
        {
            return _allSettings;
        }

        public FilterSet BeginEdit()
        {
            return new MutableFilterSet(this);
        }

        /// <summary>
        /// Only edit copies made by BeginEdit can commit; calling Commit on a plain set always
        /// throws.
        /// </summary>
        public virtual void Commit()
        {
            throw new InvalidOperationException();
        }

        public void CopyFrom(FilterSet other)
        {
            CopyFrom(other, other.Name);
        }

        /// <summary>
        /// Both sets must resolve the same Phase. All bag values are copied, then the name is
        /// written straight to the bag, which skips validation and the duplicate check. On a plain
        /// set, assigning Priority goes through its setter and can add this set to the collection
        /// or move it.
        /// </summary>
        public void CopyFrom(FilterSet other, string newName)
        {
            if (other.GetPhase() != this.GetPhase())
            {
                throw new ArgumentException(Strings.ErrorInvalidPhase, "other");
            }

            _propertyBag.Clear();

            foreach (var pair in other._propertyBag)
            {
                _propertyBag.Set(pair.Key, pair.Value);
            }

            _propertyBag.Set(() => Name, newName);
            Priority = other.Priority;

            if (IsUnfiltered)
            {
                Filters.Clear();
            }
            else
            {
                Filters.CopyFrom(other.Filters);
            }

            SettingRootNode().DeepCopyFrom(other.SettingRootNode());
            // Recomputed so the enumerable walks the copied tree.
            _allSettings = GetAllChildren(SettingRootNode());
        }

        public FilterSet Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the property bag, container, filters
            // and settings tree with this set. It only gets its own subscription to collection
            // changes.
            var fs = (FilterSet)this.MemberwiseClone();
            fs.AddListeners();
            return fs;
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1024:UsePropertiesWhereAppropriate",
            Justification = "Don't want this directly exposed to PowerShell")]
        public Phase GetPhase()
        {
            return _container.Resolve<Phase>();
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// A group whose parent is null counts as a top-level filter set.
        /// </summary>
        internal static bool IsFilterSet(ComDisposer com, IGPFGroup group)
        {
            return com.Add(group.Parent) == null;
        }

        /// <summary>
        /// Name goes through the public setter, so an invalid or duplicate name throws here. If the
        /// enabled key appears more than once, the last value wins, and bool.Parse throws on any
        /// text other than true or false. Settings load from the innermost group that FindLastGroup
        /// finds.
        /// </summary>
        internal bool LoadDocument(IGPFGroup group)
        {
            using (var com = new ComDisposer())
            {
                Name = group.DecodeName();
                Description = group.Description;
                foreach (var metaDataString in com.Unwrap<IGPFMetaDataString>(group.MetaData))
                {
                    if (metaDataString.Name.Equals(EnabledMetaData, StringComparison.OrdinalIgnoreCase))
                    {
                        Enabled = bool.Parse(metaDataString.Text);
                    }
                }

                Filters.LoadDocument(com.Unwrap<IGPFMetaDataString>(group.MetaData));
                SettingRootNode().LoadDocument(FindLastGroup(com, group));
                return true;
            }
        }

        /// <summary>
        /// Follows a chain of single child groups: A containing B containing C returns C.
        /// SingleOrDefault throws if any group in the chain has more than one child group.
        /// </summary>
        private static IGPFGroup FindLastGroup(ComDisposer com, IGPFGroup group)
        {
            var child = com.Unwrap<IGPFGroup>(group.Groups).SingleOrDefault();
            return child != null ? FindLastGroup(com, child) : group;
        }

        /// <summary>
        /// Each filter creates its attribute definitions in the document before the group itself is
        /// written. The index sets the group's priority in the document.
        /// </summary>
        internal void SaveDocument(IGPFDocument doc, int index)
        {
            var attributeTypes = _container.Resolve<AttributeTypes>();
            foreach (var filterNode in Filters)
            {
                filterNode.Filter.CreateAttributes(attributeTypes, _container.Resolve<Phase>(), doc);
            }

            using (var com = new ComDisposer())
            {
                IGPFGroup group = doc.EnsureGroup(com, Name);
                group.Description = Description;
                group.EnsureMetaData(com, EnabledMetaData, Enabled.ToString());
                Filters.SaveMetaData(group);

                IGPFGroup settingsGroup = group;
                if (!Enabled)
                {
                    // Make the filter disabled by first deleting existing filter element...
                    IGPFFilter oldFilter = com.Add(group.Filter);
                    if (oldFilter != null)
                    {
                        oldFilter.Delete();
                    }

                    // ... then add a false filter element.
                    IGPFFilter newFilter = com.Add(group.CreateFilter());
                    // An and filter whose only element is false never matches, so the group's
                    // settings never apply.
                    newFilter.LogicalType = "and";
                    IGPFFilterElement disabledElement = com.Add(newFilter.CreateElement("false"));
                    disabledElement.Description = Strings.FilterGroupDisabledDescription;
                    disabledElement.ReportingDescriptionValue = Strings.FilterGroupDisabledReportingDescription;
                    disabledElement.ReportingTrueResultValue = Strings.FilterGroupDisabledTrue;
                    disabledElement.ReportingFalseResultValue = Strings.FilterGroupDisabledFalse;

                    // Clear any existing filters and delete nested groups
                    IGPFGroup[] childGroups = com.Unwrap<IGPFGroup>(group.Groups).ToArray();
                    // Settings are moved up into the top group before the nested groups are
                    // deleted; reversing the order would delete them.
                    MoveSettings(com, group, childGroups);
                    DeleteGroups(com, childGroups);
                }
                else
                {
                    // SaveFilters returns the group that will hold the settings. Settings from the
                    // top group and from its nested groups (other than that one) are appended to
                    // it, and groups below it are then removed.
                    settingsGroup = Filters.SaveFilters(com, group);
                    MoveSettings(com, settingsGroup, group);
                    DeleteGroups(com, com.Unwrap<IGPFGroup>(settingsGroup.Groups).ToArray());
                }

                SettingRootNode().SaveDocument(settingsGroup);
                doc.EnsureGroupPriority(com, group, index);
            }
        }

        /// <summary>
        /// Appends the settings of every listed group, and recursively of their nested groups, to
        /// dest, skipping dest itself when it is met.
        /// </summary>
        private static void MoveSettings(ComDisposer com, IGPFGroup dest, params IGPFGroup[] groups)
        {
            IGPFSettingCollection destSettings = com.Add(dest.Settings);
            foreach (IGPFGroup group in groups)
            {
                if (group != dest)
                {
                    foreach (var setting in com.Unwrap<IGPFSetting>(group.Settings))
                    {
                        destSettings.Append(setting);
                    }

                    MoveSettings(com, dest, com.Unwrap<IGPFGroup>(group.Groups).ToArray());
                }
            }
        }

        /// <summary>
        /// Depth-first: child groups are deleted before their parent.
        /// </summary>
        private static void DeleteGroups(ComDisposer com, IEnumerable<IGPFGroup> groups)
        {
            foreach (IGPFGroup group in groups)
            {
                DeleteGroups(com, com.Unwrap<IGPFGroup>(group.Groups));
                group.Delete();
            }
        }

        private void ValidateName(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(Strings.ErrorFilterGroupNameEmpty);
            }

            // The error lists the invalid characters with control characters removed.
            if (value.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
            {
                throw new InvalidOperationException(
                    Strings.ErrorFilterGroupNamePathChars(
                        new string(
                            Path.GetInvalidFileNameChars()
                                .Where(c => !char.IsControl(c))
                                .ToArray())));
            }

            // Renaming the Unfiltered set to anything else is refused; names are compared
            // ordinally here.
            if (this.Name == Unfiltered && value != Unfiltered)
            {
                throw new InvalidOperationException(Strings.ErrorRenameUnfiltered);
            }
        }

        /// <summary>
        /// Pre-order walk that yields only nodes carrying a Setting, including the root when it has
        /// one.
        /// </summary>
        private IEnumerable<SettingNode> GetAllChildren(SettingNode setting)
        {
            if (setting.Setting != null)
            {
                yield return setting;
            }

            foreach (var child in setting.Children)
            {
                foreach (var node in GetAllChildren(child))
                {
                    yield return node;
                }
            }
        }

        private void filterSets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var sets = (FilterSetCollection)sender;
            // The index is taken from the collection after the change, before the action is
            // inspected.
            var index = IndexByName(this.Name, sets);
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // The set stops listening once it has been removed or replaced. After a reset
                    // it stops only if its name is no longer in the collection.
                    if (IndexByName(this.Name, e.OldItems.Cast<FilterSet>()) != -1)
                    {
                        sets.InternalCollectionChanged -= filterSets_CollectionChanged;
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    if (index < 0)
                    {
                        sets.InternalCollectionChanged -= filterSets_CollectionChanged;
                    }

                    break;
            }

            // Priority is 1-based, as the getter computes it; an absent set stores 0.
            _propertyBag.Set(() => this.Priority, index + 1);
        }

        /// <summary>
        /// Ordinal match on name, first match wins, -1 when absent.
        /// </summary>
        private static int IndexByName(string name, IEnumerable<FilterSet> sets)
        {
            var index = (sets.Select((fs, i) => new { fs.Name, i })
                .FirstOrDefault(pair => pair.Name == name) ?? new { Name = name, i = -1 }).i;
            return index < 0 ? -1 : index;
        }

        /// <summary>
        /// Editable copy that keeps name and priority in its own bag, without touching the
        /// collection until Commit.
        /// </summary>
        internal class MutableFilterSet : FilterSet
        {
            private FilterSet _base;

            public MutableFilterSet(IUnityContainer container)
                : base(container)
            {
                // A new set stores int.MaxValue so that, on commit, the Priority setter of the
                // real set clamps it to the last position.
                _propertyBag.Set(() => this.Priority, int.MaxValue);
            }

            /// <summary>
            /// Builds its own child container from the base's container, then copies the base's
            /// values into itself.
            /// </summary>
            public MutableFilterSet(FilterSet baseSet)
                : base(baseSet._container)
            {
                _base = baseSet;
                CopyFrom(baseSet);
            }

            /// <summary>
            /// Validates but skips the duplicate check, which is left to Commit.
            /// </summary>
            public override string Name
            {
                get { return _propertyBag.Get(() => this.Name); }
                set
                {
                    if (this.Name == value)
                    {
                        return;
                    }

                    ValidateName(value);
                    _propertyBag.Set(() => this.Name, value);
                }
            }

            public override int Priority
            {
                get { return _propertyBag.Get(() => this.Priority); }
                set { _propertyBag.Set(() => this.Priority, value); }
            }

            /// <summary>
            /// The duplicate check excludes the set being edited, so keeping or only recasing the
            /// name is allowed. When editing, the base takes the values and its Priority setter
            /// moves it in the collection. Otherwise a fresh FilterSet is built, and its CopyFrom
            /// adds it to the collection through the Priority setter.
            /// </summary>
            public override void Commit()
            {
                var sets = _container.Resolve<FilterSetCollection>();
                ValidateName(this.Name);
                var otherNames = sets.Where(fs => fs != _base).Select(fs => fs.Name);
                if (otherNames.Contains(this.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    throw new InvalidOperationException(Strings.DuplicateName(this.Name));
                }

                if (_base != null)
                {
                    _base.CopyFrom(this);
                    return;
                }

                var newSet = new FilterSet(_container);
                newSet.CopyFrom(this);
            }
        }
    }
}
