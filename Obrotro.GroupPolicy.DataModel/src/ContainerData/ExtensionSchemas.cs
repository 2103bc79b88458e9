/*
 * Yields each embedded resource whose name ends in ".gpfx" (any case) from every assembly in the
 * container's ExtensionAssemblies, each wrapped in a ComStream. Iteration is deferred, so
 * resolving and opening happen only as the caller enumerates. GpoModelContainer.LoadSchemas drains
 * it with ToArray and hands the streams to the IGPF schema loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Unity;
using Obrotro.GroupPolicy.Utilities;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    internal class ExtensionSchemas : IExtensionSchemas
    {
        private IUnityContainer _container;

        internal ExtensionSchemas(IUnityContainer container)
        {
            _container = container;
        }

        public IEnumerator<ComStream> GetEnumerator()
        {
            // This is resolved on each enumeration, so ExtensionAssemblies must be registered
            // before the first pass, not before construction.
            ExtensionAssemblies assemblies = _container.Resolve<ExtensionAssemblies>();
            var resources = assemblies.SelectMany(asm => asm.GetManifestResourceNames(), (asm, resource) => new { asm, resource });
            var gpfx = resources.Where(a => a.resource.EndsWith(".gpfx", StringComparison.OrdinalIgnoreCase))
                .Select(a => new { resource = a.resource, asm = a.asm });
            foreach (var item in gpfx)
            {
                // trace the resource just before we try to load it
                Trace.WriteLine("Loading from " + item.asm.FullName + ": " + item.resource);
                yield return new ComStream(item.asm.GetManifestResourceStream(item.resource));
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
