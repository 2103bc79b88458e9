namespace Obrotro.ICA.MultimediaPolicies
{
    /// <summary>
    /// Zero, so an unassigned value reads as NotConfigured.
    /// </summary>
    public enum State
    {
        NotConfigured = 0,
        Enabled = 1,
        Disabled = 2,
    }

    public enum StateAllowed
    {
        NotConfigured = 0,
        Allowed = 1,
        Prohibited = 2,
    }

    public enum StateDefault
    {
        NotConfigured = 0,
        Enabled = 1,
        UseDefault = 2,
    }

    /// <summary>
    /// Sound quality of the AudioQuality setting (texts: EnumSoundQuality_*).
    /// </summary>
    public enum AudioQualityOption
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }
}
