namespace Obrotro.GroupPolicy.DataModel
{
    /// <summary>
    /// NotConfigured is 0, so it is the default value.
    /// </summary>
    public enum State
    {
        NotConfigured = 0,
        Enabled = 1,
        Disabled = 2,

        // Clearing a setting puts it back to not configured.
        Default = NotConfigured
    }
}
