namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary> The mode used to create a farm or to join a farm </summary>
    public enum ExecutionMode
    {
        /// <summary>
        /// CreateFarm is the zero value and so the default for an unset field. Reordering the
        /// members changes which mode that is.
        /// </summary>
        CreateFarm,
        JoinFarm,
        ProvisionServer,
        LeaveFarm,
        // The names the console (Create, Join, ImagePrep, Leave) and the wizard use for the same modes.
        Create = CreateFarm,
        Join = JoinFarm,
        ImagePrep = ProvisionServer,
        ProvisionFarm = ProvisionServer,
        Leave = LeaveFarm
    }
}
