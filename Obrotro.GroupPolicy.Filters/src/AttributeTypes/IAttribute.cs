/*
 * Defines an attribute by type and name strings, saved through an IGPFAttribute.
 */
using ScriptingLib;

namespace Obrotro.GroupPolicy.Filters.AttributeTypes
{
    interface IAttribute
    {
        string AttributeType { get; }

        string AttributeName { get; }
 
        void SaveAttribute(IGPFAttribute attr);
    }
}
