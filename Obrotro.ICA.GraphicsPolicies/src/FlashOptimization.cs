using System;
namespace Obrotro.ICA.GraphicsPolicies
{
#region Flash Optimization Enum

/// <summary>
/// Flash content optimization modes.
/// </summary>
/// <version>
/// ICA 8.0 Server
/// </version>
public enum FlashOptimization
{
    /// <summary>
    /// No optimization of Flash content is performed.
    /// </summary>
    NoOptimization = 0,

    /// <summary>
    /// Optimize flash redirection for all connections.
    /// </summary>
    AllConnections = 1,

    /// <summary>
    /// Optimize flash redirection only when bandwidth is restricted.
    /// </summary>
    RestrictedBandwidth = 2,
}
#endregion
}
