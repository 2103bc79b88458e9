namespace Obrotro.GroupPolicy.DataModel.ResultantSetOfPolicy
{
    /// <summary>
    /// The form of a resultant-policy report: HTML for display, or the management console's XML.
    /// </summary>
    public enum RsopFormat
    {
        Html,
        Xml
    }

    /// <summary>
    /// The half of a resultant-policy session that a report covers.
    /// </summary>
    public enum RsopSection
    {
        Computer,
        User
    }

    /// <summary>
    /// The flags of the planning-mode provider's RsopCreateSession method (Windows SDK values).
    /// </summary>
    [System.Flags]
    public enum RsopCreateSessionFlags : uint
    {
        NoGpoFilter = 0x80000000,
        NoCseInvoke = 0x40000000,
        AssumeSlowLink = 0x20000000,
        LoopbackUserMerge = 0x10000000,
        LoopbackUserReplace = 0x08000000,
        AssumeUserWqlFilterTrue = 0x04000000,
        AssumeComputerWqlFilterTrue = 0x02000000
    }
}
