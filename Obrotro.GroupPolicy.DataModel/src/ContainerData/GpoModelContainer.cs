using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.Utilities;
using Unity;
using Unity.Injection;
using ScriptingLib;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    internal static class GpoModelContainer
    {
        /// <summary>
        /// Each thread has its own container, while _lock and _initialized are shared across
        /// threads.
        /// </summary>
        [ThreadStatic]
        private static IUnityContainer _container;
        private static object _lock = new object();
        private static bool _initialized = false;

        /// <summary>
        /// Runs the full build once per process, then drops this thread's container, so the next
        /// GetContainer call builds a new one.
        /// </summary>
        internal static void InitializeForPerformance()
        {
            lock (_lock)
            {
                if (!_initialized)
                {
                    // get rid of the instance container since we're about to do the expensive init sequence
                    GetContainer();
                    _container = null;

                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <returns>The current container</returns>
        /// <remarks>In the general case, if you are explicitly using this method over other
        /// resource resolution mechanisms, you are mis-designing GPD!</remarks>
        public static IUnityContainer GetContainer()
        {
            lock (_lock)
            {
                if (_container == null)
                {
                    // RegisterBaseContainer assigns _container, and RegisterSchemaData then relies
                    // on that assignment.
                    RegisterBaseContainer(new UnityContainer());
                    try
                    {
                        RegisterSchemaData(_container);
                    }
                    catch
                    {
                        _container = null;
                        throw;
                    }
                }
                return _container;
            }
        }

        /// <summary>
        /// Order matters: filters, assemblies, root nodes and the gpf must be registered before
        /// RegisterSchemaData resolves them.
        /// </summary>
        internal static void RegisterBaseContainer(IUnityContainer container)
        {
            RegisterConstructors(container);
            RegisterFilters(container);
            RegisterAssemblies(container);
            RegisterRootNodes(container);
            RegisterGpf(container);

            _container = container;
        }

        internal static void RegisterSchemaData(IUnityContainer container)
        {
            IGPF gpf = container.Resolve<IGPF>();
            using (ComDisposer com = new ComDisposer())
            {
                try
                {
                    // from this point on, we can use the resolvers. the schemas are the first not-lazy registration step.
                    IGPFSchema[] allSchemas = LoadSchemas(container, com);

                    // from this point on, we can use the settings node registration for templates.
                    // the node information is the second step, it is dependent on the schemas.
                    RegisterEnumTypes(container, allSchemas);

                    // the tree information is the third step, it is dependent on the node information.
                    RegisterSettingTypes(container, container.Resolve<RootSettingNodes>(), allSchemas);

                    // other basic types:
                    // attributes dependent on schemas (but that could be changed)
                    container.RegisterInstance<AttributeTypes>(new AttributeTypes(allSchemas));
                }
                catch (Exception)
                {
                    // The log is added to the disposer so that it is released along with the other
                    // COM objects.
                    Log.Dump(com.Add(gpf.Log), "LoadSchemas"); // for GPD APIs, always dump on errors
                    // The exception is rethrown after the dump, so callers still see the failure.
                    throw;
                }
            }
        }

        private static void RegisterGpf(IUnityContainer container)
        {
            // instantiate, start the log, and register the gpf
            IGPF gpf = new GPF();
            gpf.Company = "Obrotro";
            gpf.Product = "GroupPolicy";
            gpf.Namespace = "Obrotro.Policy.Templates";
            gpf.GPClientExtensionId = "{0D0C7034-2EBD-4A87-A9B9-9015E3F2E6E0}";
            gpf.GPEditExtensionId = "{015F9736-7663-4CA9-B32D-7DDDA0F0E2FB}";
            gpf.Log = new ObrotroLogEntry();
            container.RegisterInstance<IGPF>(gpf);
        }

        private static IGPFSchema[] LoadSchemas(IUnityContainer container, ComDisposer com)
        {
            IGPF gpf = container.Resolve<IGPF>();
            IExtensionSchemas all = container.Resolve<IExtensionSchemas>();

            // Every schema object is tracked by com, so it is released when RegisterSchemaData
            // leaves its using block.
            return com.Unwrap<IGPFSchema>(gpf.LoadSchemas(all.ToArray())).ToArray<IGPFSchema>();
        }

        private static void RegisterSettingTypes(IUnityContainer container, RootSettingNodes nodes, IGPFSchema[] allSchemas)
        {
            // optional, but useful for metadata
            AdministratorSettingTypes settingTypes = new AdministratorSettingTypes(allSchemas);
            container.RegisterInstance<AdministratorSettingTypes>(settingTypes);

            // load each object type into the root node of its phase
            foreach (IGPFObjectType t in settingTypes.Values)
            {
                // RootSettingNodes must already be registered, because RegisterRootNodes runs
                // before RegisterSchemaData.
                nodes[SettingNode.PhaseOf(t)].LoadSchema(t);
            }
        }

        private static void RegisterEnumTypes(IUnityContainer container, IGPFSchema[] allSchemas)
        {
            EnumerationMap enumerationMap = new EnumerationMap(
                container.Resolve<IExtensionTypes>(), allSchemas, container.Resolve<IExtensionResources>());
            container.RegisterInstance<EnumerationMap>(enumerationMap);

            // this also registers as an instance for each needed name, so other such usage is valid
            foreach (var entry in enumerationMap)
            {
                // Each map entry is also registered as a named IDictionary, so its key can be used
                // to resolve it by name.
                container.RegisterInstance<System.Collections.IDictionary>(entry.Key, entry.Value);
            }
        }

        private static RootSettingNodes RegisterRootNodes(IUnityContainer container)
        {
            RootSettingNodes nodes = new RootSettingNodes(container);
            container.RegisterInstance<RootSettingNodes>(nodes);
            return nodes;
        }

        private static ExtensionAssemblies RegisterAssemblies(IUnityContainer container)
        {
            // Uses the process-wide assembly list, so every container shares the same assemblies.
            ExtensionAssemblies asms = ExtensionAssemblies.Assemblies;
            container.RegisterInstance<ExtensionAssemblies>(asms);
            container.RegisterInstance<IExtensionTypes>(new ExtensionTypes(container));
            container.RegisterInstance<IExtensionSchemas>(new ExtensionSchemas(container));
            container.RegisterInstance<IExtensionResources>(new ExtensionResources(asms));
            return asms;
        }

        private static void RegisterFilters(IUnityContainer container)
        {
            FilterTypes filters = new FilterTypes();
            container.RegisterInstance<FilterTypes>(filters);
            foreach (KeyValuePair<Type, FilterAttribute> f in container.Resolve<FilterTypes>())
            {
                // Filters are registered under the upper-case name, so lookups by name must be
                // upper-case, e.g. "Wmi" becomes "WMI".
                container.RegisterType(typeof(IFilter), f.Key, f.Value.Name.ToUpperInvariant());
            }
        }

        private static void RegisterConstructors(IUnityContainer container)
        {
            // primitives which require special handling
            container.RegisterType<IDictionary<string, object>, Dictionary<string, object>>(new InjectionConstructor());
            container.RegisterType<IList<SettingNode>, List<SettingNode>>(new InjectionConstructor());

            container.RegisterType<Obrotro.GroupPolicy.Utilities.Transactions.TransactionalCollection<string>>(new InjectionConstructor());

            // set up the container for internal constructors.
            InjectionInternalConstructor.ConfigureContainer(container);
        }
    }
}
