using System;

namespace Obrotro.GroupPolicy.Filters
{
    /// <summary>
    /// Marks the dynamic parameter that carries a filter's value, so the provider can fill it from
    /// the item's value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class FilterValueParameterAttribute : Attribute
    {
    }
}
