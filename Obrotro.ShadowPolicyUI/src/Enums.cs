namespace Obrotro.ICAPolicies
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
    /// The highest colour depth a session may use (MaximumColorDepth), in bits per pixel.
    /// </summary>
    public enum ColorDepth
    {
        Bits8 = 0,
        Bits15 = 1,
        Bits16 = 2,
        Bits24 = 3,
        Bits32 = 4,
    }
}
