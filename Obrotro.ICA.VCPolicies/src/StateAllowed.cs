/*
 * Permit-or-forbid policy setting; zero-valued NotConfigured is the default value.
 */
namespace Obrotro.ICA.VCPolicies
{
    public enum StateAllowed
    {
        NotConfigured,
        Allowed,
        Prohibited
    }
}
