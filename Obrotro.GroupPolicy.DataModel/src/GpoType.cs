using System.Diagnostics.CodeAnalysis;

namespace Obrotro.GroupPolicy.DataModel
{
    /// <summary>
    /// Has no zero member, so default(GpoType) matches no named value.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    public enum GpoType
    {
        DomainGpo = 16,
        LocalGpo = 48,
        Wmi = 80,
        Stream = 96,
        File = 32,

        // A folder holding the policy file, for descriptors that give a path but no type.
        LocalFolder = 64
    }
}
