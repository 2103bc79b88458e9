/*
 * Registers the tool's core services in a Unity container, with ConfigurationProvider as one
 * shared instance per container.
 */
using Unity;
using Unity.Lifetime;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    public static class UnityContainerExtension
    {
        public static void RegisterCoreComponents(this IUnityContainer container)
        {
            container.RegisterType<
                IConfigurationProvider,
                ConfigurationProvider>(
                new ContainerControlledLifetimeManager());
        }
    }
}
