namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Values start at 1, so default(LicenseServerType) is 0, which matches no member. Check for
    /// undefined values before you switch on one.
    /// </summary>
    public enum LicenseServerType
    {
        /// <summary>
        /// The numbers are explicit, so they can be stored and read back as integers. Renumbering
        /// them would misread values that were already saved.
        /// </summary>
        UseExisting = 1,
        UseGlobalFarmSetting = 2,
        DelayUntilLater = 3,
        // The console's and the wizard's names: a named server is used as it is; with none, a new farm
        // leaves licensing for later and a joining server takes the farm's setting.
        Standard = UseExisting,
        UseExistingLicenseServer = UseExisting,
        NoServerEmbeddedSession = DelayUntilLater,
        InstallNewLicenseServer = DelayUntilLater,
        NoServerNoSession = UseGlobalFarmSetting,
    }
}
