namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary> The status Join registry key values. </summary>
    public enum StatusJoinRegistryKeyValues : int
    {
        /// <summary> Server has been provisioned but not joined to farm </summary>
        NotJoined = 0,

        /// <summary> Server has been provisioned and joined to farm </summary>
        JoinedFarm = 1,
    }
}
