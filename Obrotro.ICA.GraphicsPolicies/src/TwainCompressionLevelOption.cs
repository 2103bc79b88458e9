namespace Obrotro.ICA.GraphicsPolicies
{
#region enum TwainCompressionLevelOption
/// <summary>
/// Level of Twain compression to apply based on network conditions.
/// </summary>
/// <version>
/// ICA 7.15
/// </version>
public enum TwainCompressionLevelOption
{
    /// <summary>
    /// No twain compression is applied.
    /// </summary>
    None = 0,

    /// <summary>
    /// Apply lossless compression configured at low level.
    /// </summary>
    Low = 1,

    /// <summary>
    /// Apply lossless compression configured at medium level.
    /// </summary>
    Medium = 2,

    /// <summary>
    /// Apply lossless compression configured at high level.
    /// </summary>
    High = 3,
}

#endregion
}
