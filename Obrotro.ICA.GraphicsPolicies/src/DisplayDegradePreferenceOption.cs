namespace Obrotro.ICA.GraphicsPolicies
{
#region enum DisplayDegradePreferenceOption
/// <summary>
/// The order in which ICA display adjust when there is not enough client display memory.
/// </summary>
/// <version>
/// ICA 8.0 Server
/// </version>
public enum DisplayDegradePreferenceOption
{
    /// <summary>
    /// Degrade Color Depth First.
    /// </summary>
    ColorDepth = 0,

    /// <summary>
    /// Degrade Screen Resolution First.
    /// </summary>
    Resolution = 1,

}

#endregion enum
}
