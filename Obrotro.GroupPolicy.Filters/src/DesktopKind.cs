/*
 * Lists desktop kinds; None is 0, then Private 1, Shared 2, AppPublishing 3.
 */
using System.Management.Automation;
using Obrotro.GroupPolicy.Filters.Resources;

namespace Obrotro.GroupPolicy.Filters
{
    public enum DesktopKind
    {
        None = 0,
        Private,
        Shared,
        AppPublishing
    }
}
