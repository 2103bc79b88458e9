/*
 * Failure reasons a server configuration step can report, covering admin checks, database driver,
 * service control, firewall, farm and admin setup; None is zero.
 */
namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions
{
    public enum ServerConfigurationErrorCode
    {
        None,
        MustBeAnAdmin,
        UnknownDatabaseDriver,
        CannotCreateLocalLhc,
        XmlServicesNotInstalled,
        ServiceFailedToStart,
        ServiceFailedToStop,
        ServiceTimedOut,
        CannotOpenFirewall,
        VarifyFarmFailed,
        InitializeImaTreeFailed,
        SetDefaultObrotroAdminFailed,
        SetAddLocalAdminFailed,
        UninstallImaServiceFailed,
    }
}
