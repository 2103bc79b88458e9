/*
 * Lists the publicly visible types of the extension assemblies, taking the assembly list from the
 * Unity container passed in at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    internal class ExtensionTypes : IExtensionTypes
    {
        private IUnityContainer _container;

        internal ExtensionTypes(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Every exported type of every extension assembly, gathered again on each enumeration.
        /// </summary>
        public IEnumerator<Type> GetEnumerator()
        {
            // Types come out grouped by assembly, in the order the assembly collection holds them,
            // with no filtering or removal of duplicates.
            return _container.Resolve<ExtensionAssemblies>()
                .SelectMany(asm => asm.GetExportedTypes()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
