namespace Obrotro.ICA.GraphicsPolicies
{
#region Enums
/// <summary>
/// Not Configured, Enabled, Disabled Enumeration
/// </summary>
/// <version>
/// ICA 8.0 Server
/// </version>
public enum State
{
    /// <summary>
    /// Not Configured
    /// </summary>
    NotConfigured,

    /// <summary>
    /// Enabled
    /// </summary>
    Enabled,

    /// <summary>
    /// Disabled
    /// </summary>
    Disabled
}
#endregion Enums
}
