namespace SolreLor
{
    /// <summary>
    /// Specifies the impersonation mode.
    /// </summary>
    internal enum ImpersonationMode
    {
        /// <summary>No impersonation.</summary>
        None,
        /// <summary>User impersonation (interactive mode).</summary>
        NewCredentials,
        /// <summary>Network user impersonation (service mode).</summary>
        Network
    }
}
