/*
 * Three-way policy setting; NotConfigured is zero, so unset values default there.
 */
namespace Obrotro.ICA.VCPolicies
{
    public enum State
    {
        NotConfigured,
        Enabled,
        Disabled
    }
}
