namespace Obrotro.ICA.GraphicsPolicies
{
#region enum ProgressiveCompressionLevelOption
/// <summary>
/// Level of Progressive compression to apply based on network conditions.
/// </summary>
/// <version>
/// ICA 7.15
/// </version>
public enum ProgressiveCompressionLevelOption
{
    /// <summary>
    /// No progressive compression is applied.
    /// </summary>
    None = 0,

    /// <summary>
    /// Apply lossless compression configured at Ultra high.
    /// </summary>
    UltraHigh = 2,

    /// <summary>
    /// Apply lossless compression configured at Very high.
    /// </summary>
    VeryHigh = 3,

    /// <summary>
    /// Apply lossless compression configured at High.
    /// </summary>
    High = 4,

    /// <summary>
    /// Apply lossless compression configured at Medium.
    /// </summary>
    Medium = 5,

    /// <summary>
    /// Apply lossless compression configured at Low.
    /// </summary>
    Low = 6
}

#endregion
}
