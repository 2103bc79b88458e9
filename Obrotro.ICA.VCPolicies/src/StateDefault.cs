/*
 * Enabled-or-default policy setting; NotConfigured, being zero, is the default value.
 */
namespace Obrotro.ICA.VCPolicies
{
    public enum StateDefault
    {
        NotConfigured,
        Enabled,
        UseDefault
    }
}
