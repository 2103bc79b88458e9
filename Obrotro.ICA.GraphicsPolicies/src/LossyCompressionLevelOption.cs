namespace Obrotro.ICA.GraphicsPolicies
{
#region enum LossyCompressionLevelOption
/// <summary>
///  Level of Lossy compression to apply based on network conditions.
/// </summary>
/// <version>
/// ICA 7.15
/// </version>
public enum LossyCompressionLevelOption
{
    /// <summary>
    /// No lossy compression is configured
    /// </summary>
    None = 0,

    /// <summary>
    /// Apply lossy compression configured at low level.
    /// </summary>
    Low = 1,

    /// <summary>
    /// Apply lossy compression configured at medium level.
    /// </summary>
    Medium = 2,

    /// <summary>
    /// Apply lossy compression configured at high level.
    /// </summary>
    High = 3,
}

#endregion
}
