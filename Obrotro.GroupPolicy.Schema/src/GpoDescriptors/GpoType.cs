/*
 * Lists four kinds of policy object storage; no member is zero, so default(GpoType) matches none
 * of them.
 */
using System.Diagnostics.CodeAnalysis;

namespace Obrotro.GroupPolicy.Schema.GpoDescriptors
{
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
    enum GpoType
    {
        DomainGpo = 16,
        File = 32,
        LocalGpo = 48,
        Stream = 96
    }
}
