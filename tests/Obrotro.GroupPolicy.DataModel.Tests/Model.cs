using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using Obrotro.GroupPolicy.DataModel.ContainerData;
using Obrotro.GroupPolicy.Filters;
using Obrotro.GroupPolicy.Utilities;
using Obrotro.GroupPolicy.Utilities.Transactions;
using ScriptingLib;
using Unity;
using Unity.Injection;

namespace Obrotro.GroupPolicy.DataModel.Tests
{
    public enum KeepAliveState
    {
        NotConfigured = 0,
        Allowed = 1,
        Prohibited = 2
    }

    public enum KeepAliveMode
    {
        Fixed,
        Adaptive
    }

    // A policy setting as the extensions write them: its values in a property bag, validated when
    // a change is committed, its own State enum, and a transactional list handed in by the container.
    public sealed class KeepAlive : INotifyPropertyChanged
    {
        private readonly TransactionalPropertyBag _properties;

        public KeepAlive(TransactionalCollection<string> initialServers)
        {
            _properties = new TransactionalPropertyBag(this);
            _properties.Preparing += (s, e) => Validate();
            _properties.Set(() => Servers, initialServers);
        }

        public KeepAliveState State { get { return _properties.Get(() => State); } set { _properties.Set(() => State, value); } }

        public int Value { get { return _properties.Get(() => Value, 60); } set { _properties.Set(() => Value, value); } }

        public KeepAliveMode Mode { get { return _properties.Get(() => Mode); } set { _properties.Set(() => Mode, value); } }

        public TransactionalCollection<string> Servers { get { return _properties.Get(() => Servers); } }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _properties.AddPropertyChangedHandler(this, value); }
            remove { _properties.RemovePropertyChangedHandler(this, value); }
        }

        private void Validate()
        {
            if (Value < 0 || Value > 3600)
            {
                throw new InvalidOperationException("The timeout must lie between 0 and 3600.");
            }
        }
    }

    /// <summary>
    /// The model's container as GpoModelContainer builds it, with what this machine can't supply
    /// handed in: the filter types (reading their [Filter] attributes loads WPF views, which Mono
    /// can't), and the extension types, schemas (in the engine stand-in's form) and resources of
    /// this test assembly. It is made this thread's container, as GetContainer would.
    /// </summary>
    internal static class Model
    {
        public static readonly FilterAttribute ClientName = new FilterAttribute("ClientName", typeof(OptionalStringParameters), null, null, "1.0", Phase.User);
        public static readonly FilterAttribute WorkerGroup = new FilterAttribute("WorkerGroup", typeof(OptionalStringParameters), null, null, "1.0", Phase.Server, Phase.User);

        private const string Schemas =
            "<Schema Namespace='Obrotro.Policy.Templates'><ObjectType Name='RegistryAttributeType'/><ObjectType Name='EnvironmentVariableAttributeType'/></Schema>|" +
            "<Schema Namespace='Obrotro.GroupPolicy.DataModel.Tests'>" +
            "<ObjectType Name='IcaKeepAlive'><MetaData Name='ExternalName' Text='KeepAlive'/><MetaData Name='Category' Text='ICA/Timers'/><MetaData Name='Phase' Text='User'/></ObjectType>" +
            "<ObjectType Name='KeepAliveModeEnum'><MetaData Name='ExternalName' Text='KeepAliveMode'/></ObjectType></Schema>";

        public static IUnityContainer Create()
        {
            var container = new UnityContainer();
            container.RegisterType<IDictionary<string, object>, Dictionary<string, object>>(new InjectionConstructor());
            container.RegisterType<IList<SettingNode>, List<SettingNode>>(new InjectionConstructor());
            container.RegisterType<TransactionalCollection<string>>(new InjectionConstructor());
            InjectionInternalConstructor.ConfigureContainer(container);

            var filters = new Filters(new Dictionary<Type, FilterAttribute> { { typeof(ClientNameFilter), ClientName }, { typeof(ServerGroupFilter), WorkerGroup } });
            container.RegisterInstance<FilterTypes>(filters);
            foreach (KeyValuePair<Type, FilterAttribute> f in filters)
            {
                container.RegisterType(typeof(IFilter), f.Key, f.Value.Name.ToUpperInvariant());
            }

            var schemas = new SchemaStreams();
            foreach (string schema in Schemas.Split('|'))
            {
                schemas.Add(new ComStream(new MemoryStream(Encoding.UTF8.GetBytes(schema))));
            }

            Assembly tests = typeof(Model).Assembly;
            container.RegisterInstance<IExtensionTypes>(new Types { typeof(KeepAlive), typeof(KeepAliveMode), typeof(KeepAliveState) });
            container.RegisterInstance<IExtensionSchemas>(schemas);
            container.RegisterInstance<IExtensionResources>(new Resources { { tests, new ResourceManager("Obrotro.GroupPolicy.DataModel.Tests.Strings", tests) } });
            container.RegisterInstance(new RootSettingNodes(container));
            container.RegisterInstance<IGPF>(new GPF { Log = new ObrotroLogEntry() });
            GpoModelContainer.RegisterSchemaData(container);

            typeof(GpoModelContainer).GetField("_container", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, container);
            return container;
        }

        private sealed class Filters : FilterTypes
        {
            public Filters(Dictionary<Type, FilterAttribute> types) : base(types)
            {
            }
        }

        private sealed class Types : List<Type>, IExtensionTypes
        {
        }

        private sealed class SchemaStreams : List<ComStream>, IExtensionSchemas
        {
        }

        private sealed class Resources : Dictionary<Assembly, ResourceManager>, IExtensionResources
        {
        }
    }
}
