namespace Obrotro.ICA.GraphicsPolicies
{
#region StateAllowed

/// <summary>
/// Not configured, Enabled, Disabled Enumeration
/// </summary>
/// <version>
/// ICA 8.0 Server
/// </version>
public enum StateAllowed
{
    /// <summary>
    /// Not Configured
    /// </summary>
    NotConfigured,

    /// <summary>
    /// Allowed(Enabled)
    /// </summary>
    Allowed,

    /// <summary>
    /// Prohibited(Disabled)
    /// </summary>
    Prohibited
}
#endregion StateAllowed
}
