/*
 * Value sets for the policy settings. In the three state enums zero is NotConfigured, so a
 * default-initialized value means not configured.
 */
namespace Obrotro.ICA.UXPolicies {
    public enum SessionTimeZoneOption {
        UseServerTimeZone = 0,
        UseClientTimeZone = 1,
    }

    public enum State {
        NotConfigured = 0,
        Enabled = 1,
        Disabled = 2,
    }

    public enum StateAllowed {
        NotConfigured = 0,
        Allowed = 1,
        Prohibited = 2,
    }

    public enum StateDefault {
        NotConfigured = 0,
        Enabled = 1,
        UseDefault = 2,
    }
}
