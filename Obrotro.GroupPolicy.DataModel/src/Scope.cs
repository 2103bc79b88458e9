using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using Obrotro.GroupPolicy.DataModel.ContainerData;
using Obrotro.GroupPolicy.DataModel.Resources;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.Utilities;
using Obrotro.GroupPolicy.Utilities.Transactions;
using Unity;
using Microsoft.Win32;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel
{
#if TRACE
    using System.Diagnostics;
#endif
    
    /// <summary>
    /// The Scope is a collection of filters that are applied to any targeted GPO or RSOP operation.
    /// @note Create a new Scope to discard changes and to get the Scope's FilterSets back to their saved state.
    /// @note The DataModel removes any caching so you always work with the most up to date data.
    /// </summary>
    public class Scope
    {
        /// <summary>
        /// Call this method to multithread the framework if you call Scope() multiple times.
        /// </summary>
        public static void InitializeForPerformance()
        {
            GpoModelContainer.InitializeForPerformance();
        }
        
        /// <summary>
        /// Create a Scope containing all filters and settings
        /// </summary>
        /// <param name="type">The type of GPO location</param>
        /// <param name="path">The path of the GPO</param>
        /// <param name="useXml">True to force the framework to use XML, false to take it from the Registry</param>
        public Scope(GpoType type, string path, Phase phase, bool useXml) : this(new PathLocation(type, path) { UseXml = useXml }, phase)
        {
        }

        /// <summary>
        /// Create a Scope containing all filters and settings
        /// </summary>
        /// <param name="stream">The stream containing the GPO</param>
        /// <param name="useXml">True to force the framework to use XML, false to take it from the Registry</param>
        public Scope(Stream stream, Phase phase, bool useXml) : this(new StreamLocation(stream) { UseXml = useXml }, phase)
        {
        }
        
        /// <summary>
        /// Create a Scope containing all filters and settings
        /// </summary>
        /// <param name="stream">The stream containing the GPO</param>
        /// <param name="useXml">True to force the framework to use XML, false to take it from the Registry</param>
        public Scope(Stream stream, Phase phase, bool useXml, string localisedTitle)
            : this(new StreamLocation(stream) { UseXml = useXml }, phase)
        {
            _localisedTitle = localisedTitle;
        }

        private Scope(GpoLocation location, Phase phase) : this(GpoModelContainer.GetContainer().CreateChildContainer(), phase)
        {
            _container.RegisterInstance(phase);
            _location = location;
            LoadDocument();
        }

        private GpoLocation _location = new GpoLocation();

        private IUnityContainer _container;
        private FilterSetCollection _filterSets;

        internal Scope(IUnityContainer container, Phase phase)
        {
            _container = container;
            Phase = phase;
            _filterSets = _container.Resolve<FilterSetCollection>();
            _container.RegisterInstance(_filterSets);
            FilterSets = new ReadOnlyTransactionalCollection<FilterSet>(_filterSets);
        }

        /// <summary>
        /// The FilterSets available to this Scope.
        /// This collection always contains the unfiltered filter.
        /// </summary>
        public ReadOnlyTransactionalCollection<FilterSet> FilterSets { get; private set; }

        /// <summary>
        /// If set, calls to Refresh() will cause the scope to reload its data on its originating thread.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        public Phase Phase { get; private set; }
        
        /// <summary>
        /// The title of the Scope, as displayed by the RSOP Extension.
        /// </summary>
        public string Title
        {
            get
            { return _localisedTitle; }
        }

        /// <summary>
        /// Create a FilterSet
        /// </summary>
        /// <returns>The new FilterSet</returns>
        public FilterSet CreateFilterSet()
        {
            return new FilterSet.MutableFilterSet(_container);
        }

        /// <summary>
        /// Create a FilterSet
        /// </summary>
        /// <param name="name">The FilterSet will be named with this name</param>
        /// <returns>The new FilterSet</returns>
        public FilterSet CreateFilterSet(string name)
        {
            if (FilterSets.Any((f) => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException(Strings.DuplicateName(name));
            }
            FilterSet fs = _container.Resolve<FilterSet>();
            fs.Name = name;
            _filterSets.Add(fs);
            return fs;
        }

        /// <summary>
        /// Delete a FilterSet. The unfiltered filter may not be deleted.
        /// </summary>
        /// <param name="fs">The FilterSet to delete</param>
        public void DeleteFilterSet(FilterSet fs)
        {
            if (fs.IsUnfiltered)
            {
                throw new InvalidOperationException(Strings.ErrorDeleteUnfiltered);
            }
            _filterSets.Remove(fs);
        }

        private void LoadDocument()
        {
            // Load the document and fill the collections
            using (ComDisposer coms = new ComDisposer())
            {
                IGPFDocument doc = coms.Add(CreateDocument(true));

                SaveDocumentInfo(doc);
                CheckVersion(doc);

                foreach (FilterSet fs in ReadFilterSets(doc))
                {
                    _filterSets.Add(fs);
                }

                EnsureUnfiltered();
            }
        }

        /// <summary>
        /// Refresh the object
        /// </summary>
        /// <param name="force">Set to true to force a refresh</param>
        public void Refresh(bool force)
        {
            // Check if Refresh required
            if (!force && !RereadNeeded())
            {
                return;
            }

            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new System.Action(() => Refresh(true)));
                return;
            }

            using (ComDisposer coms = new ComDisposer())
            {
                IGPFDocument doc = coms.Add(CreateDocument(true));

                SaveDocumentInfo(doc);
                CheckVersion(doc);

                // Create a dictionary mapping name -> group.
                Dictionary<string, IndexedGroup<int, IGPFGroup>> cmdcenterGroups = coms.Unwrap<IGPFGroup>(doc.Groups)
                    .Where((g) => g.Name.StartsWith("ctxgroup_00_", StringComparison.Ordinal)).Reverse()
                    .Select((group, index) => new IndexedGroup<int, IGPFGroup>(index, group))
                    .ToDictionary((pair) => pair.group.DecodeName());

                // Work on a copy of the collection
                List<FilterSet> deleted = new List<FilterSet>(FilterSets);

                foreach (KeyValuePair<string, IndexedGroup<int, IGPFGroup>> pair in cmdcenterGroups)
                {
                    FilterSet fs = FilterSets.SingleOrDefault((FilterSet f) => { return f.Name == pair.Key; });

                    if (fs != null)
                    {
                        // Reload existing FilterSet
                        fs.LoadDocument(cmdcenterGroups[fs.Name].group);

                        // Move the FilterSet if it's index has changed
                        int actualpos = FilterSets.IndexOf(fs);
                        int expectedpos = pair.Value.index >= FilterSets.Count ? FilterSets.Count - 1 : pair.Value.index;
                        if (actualpos != expectedpos)
                        {
                            _filterSets.Move(actualpos, expectedpos);
                        }
                    }
                    else
                    {
                        // New FilterSet
                        FilterSet newfs = _container.Resolve<FilterSet>();
                        newfs.LoadDocument(pair.Value.group);
                        _filterSets.Insert(pair.Value.index, newfs);
                    }
                }

                // Find deleted FilterSets
                foreach (FilterSet fs in deleted)
                {
                    if ((!cmdcenterGroups.ContainsKey(fs.Name)) && (!fs.IsUnfiltered))
                    {
                        _filterSets.Remove(fs);
                    }
                }

                EnsureUnfiltered();
            }
        }

        static private bool RecreateDocuments
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\GroupPolicy", false))
                {
                    return ((key != null) && ((key.GetValue("RecreateDocuments") as int? ?? 0) > 0));
                }
            }
        }

        private IGPFDocument CreateDocument(bool load)
        {
            GPFDocumentTarget target = (Phase == Phase.Intended) ? GPFDocumentTarget.DocumentTargetIntendedPolicy : GPFDocumentTarget.DocumentTargetAppliedPolicy;
            IGPF gpf = _container.Resolve<IGPF>();

            IGPFDocument document = null;
            try
            {
                document = gpf.CreateDocument(target);
                if (load)
                {
                    _location.Load(document);
                }
            }
            catch (FileNotFoundException)
            {
                document = gpf.CreateDocument(target);
            }
            catch (DirectoryNotFoundException)
            {
                document = gpf.CreateDocument(target);
            }

            return document;
        }

        private IEnumerable<FilterSet> ReadFilterSets(IGPFDocument doc)
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                // Enumerate through all existing groups. ToArray(), to avoid stale COM objects
                foreach (IGPFGroup group in disposer.Unwrap<IGPFGroup>(doc.Groups).Reverse().ToArray())
                {
                    if (FilterSet.IsFilterSet(disposer, group))
                    {
                        FilterSet fs = _container.Resolve<FilterSet>();
                        fs.LoadDocument(group);
                        yield return fs;
                    }
                }
            }
        }

        private static void CheckVersion(IGPFDocument doc)
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                IGPFMetaDataString version = disposer.Add(doc.MetaData[VersionMetaData]);
                if (version == null)
                {
                    return;
                }

                // If document version is later than current version, throw an invalid document exception
                if (CurrentVersion < new Version(version.Text))
                {
                    throw new InvalidDataException();
                }
            }
        }

        private static readonly Version CurrentVersion = new Version(1, 0, 0, 0);
        private const string VersionMetaData = "Version";

        /// <summary>
        /// Fires when a Scope finishes saving. Scope.Refresh(false) should be called
        /// in response to this event if multiple Scope objects are used with the same underlying GPO.
        /// </summary>
        public event EventHandler SaveFinished;

        // Save the Scope
        public void Save()
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                IGPFDocument doc = disposer.Add(CreateDocument(RecreateDocuments == false));
                if (doc == null)
                {
                    Trace.WriteLine("Scope.Save: Could not create document");
                    return;
                }
                doc.Namespace = "Obrotro.Policy.Templates";

                // Add the version number
                doc.EnsureMetaData(disposer, VersionMetaData, CurrentVersion.ToString());

                // Create or Update all FilterSets
                for (int i = FilterSets.Count - 1; i >= 0; i--)
                {
                    FilterSets[i].SaveDocument(doc, FilterSets.Count - i);
                }

                // Delete all FilterSets that aren't part of the Scope. ToArray(), to avoid stale COM objects
                foreach (IGPFGroup group in disposer.Unwrap<IGPFGroup>(doc.Groups).Where(g => !FilterSets.Any(fs => (g.DecodeName().Equals(fs.Name, StringComparison.OrdinalIgnoreCase)))).ToArray())
                {
                    foreach (IGPFSetting setting in disposer.Unwrap<IGPFSetting>(group.Settings))
                    {
                        setting.Delete();
                    }
                    group.Delete();
                }
                
                bool validationResult = Log.Dump(disposer.Add(doc.Validate()), "Save::Validate");

                _location.Save(doc);
                SaveDocumentInfo(doc);

                if (!validationResult)
                {
                    throw new InvalidOperationException("Validation failed");
                }
            }

            if (SaveFinished != null)
            {
                SaveFinished(this, EventArgs.Empty);
            }
        }

        private void SaveDocumentInfo(IGPFDocument doc)
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                IGPFDocumentInformation info = disposer.Add(doc.DocumentInformation);
                _filepath = info.FilePath;

                if (!String.IsNullOrEmpty(_filepath))
                {
                    _timestamp = File.GetLastWriteTime(_filepath);
                }
            }
        }

        private bool RereadNeeded()
        {
            // Check if this is a Document based on a file and if the file timestamp has changed
            if ((_filepath == null) || (!File.Exists(_filepath)))
            {
                return false;
            }
            else
            {
                return File.GetLastWriteTime(_filepath) > _timestamp;
            }
        }

        private void EnsureUnfiltered()
        {
            // If there's no Unfiltered Filter, add one.
            if (FilterSets.Any((fs) => fs.IsUnfiltered))
            {
                return;
            }

            FilterSet unfiltered = _container.Resolve<FilterSet>();
            unfiltered.Name = "Unfiltered";
            unfiltered.Enabled = true;
            _filterSets.Add(unfiltered);
        }

        class GpoLocation
        {
            public virtual GpoType GpoType
            {
                get { return default(GpoType); }
            }

            public virtual object Location
            {
                get { return null; }
            }

            public string FileName
            {
                get { return (GpoType == GpoType.File) ? String.Empty : "Policies.gpf"; }
            }

            public bool UseXml
            {
                get; set;
            }

            public int DocumentFlags
            {
                get
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\GroupPolicy", false))
                    {
                        int flags = (int)GpoType | 0x10000;

                        object useXmlValue = (key == null) ? null : key.GetValue("UseXml");
                        if ((useXmlValue == null) ? UseXml : ((useXmlValue as int? ?? 0) > 0))
                        {
                            flags |= 0x200;
                        }
                        else
                        {
                            flags |= 0x100;
                        }
                        return flags;
                    }
                }
            }

            public virtual void Load(IGPFDocument doc)
            {
                if (doc != null)
                {
                    Marshal.ReleaseComObject(doc.Load(Location, FileName, DocumentFlags));
                }
            }

            public virtual void Save(IGPFDocument doc)
            {
                if (doc != null)
                {
                    Marshal.ReleaseComObject(doc.Save(Location, FileName, DocumentFlags));
                }
            }
        }

        class PathLocation : GpoLocation
        {
            private string _path;
            private GpoType _type;

            public PathLocation(GpoType type, string path)
            {
                _type = type;
                _path = path;
            }

            public override GpoType GpoType
            {
                get { return _type; }
            }

            public override object Location
            {
                get { return _path; }
            }
        }

        class StreamLocation : GpoLocation
        {
            private Stream _stream;

            public StreamLocation(Stream stream)
            {
                _stream = stream;
            }

            public override GpoType GpoType
            {
                get { return GpoType.Stream; }
            }

            public override object Location
            {
                get
                {
                    _stream.Seek(0, SeekOrigin.Begin);
                    return new ComStream(_stream);
                }
            }

            public override void Load(IGPFDocument doc)
            {
                // There's an inconsitency between .Net and IStream. An empty .Net stream has a length of 0
                // while an empty IStream has 1 byte. This check isn't elegant, but valid.
                if (_stream.Length != 0)
                {
                    base.Load(doc);
                }
            }

            public override void Save(IGPFDocument doc)
            {
                _stream.SetLength(0);
                base.Save(doc);
            }
        }

        private string _filepath;
        private DateTime _timestamp;
        private string _localisedTitle;

    }
}
