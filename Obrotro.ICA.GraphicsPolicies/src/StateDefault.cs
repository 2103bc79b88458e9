namespace Obrotro.ICA.GraphicsPolicies
{
#region StateDefault
/// <summary>
/// Not configured, Enabled and UseDefault Enumeration
/// </summary>
/// <version>
/// ICA 7.17 Server
/// </version>
public enum StateDefault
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
    /// UseDefault
    /// </summary>
    UseDefault
}
#endregion StateDefault
}
