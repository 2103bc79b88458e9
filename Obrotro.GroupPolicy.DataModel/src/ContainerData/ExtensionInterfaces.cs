using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using Obrotro.GroupPolicy.Utilities;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// The exported types of the extension assemblies: setting classes and their enumerations.
    /// </summary>
    internal interface IExtensionTypes : IEnumerable<Type>
    {
    }

    /// <summary>
    /// The policy engine schemas (*.gpfx) embedded in the extension assemblies.
    /// </summary>
    internal interface IExtensionSchemas : IEnumerable<ComStream>
    {
    }

    /// <summary>
    /// The string resources of each extension assembly that has any.
    /// </summary>
    internal interface IExtensionResources : IDictionary<Assembly, ResourceManager>
    {
    }
}
