namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Kind of database connection. None is the zero value, so a field of this type that was never
    /// set reads as None.
    /// </summary>
    public enum ConnectionType
    {
        None,
        SqlServerExpress,
        SqlServer,
        Oracle,
        // The console's name for the always-listed SQL Server (Express) driver, and the wizard's.
        Sql = SqlServerExpress,
        SqlExpress = SqlServerExpress
    }
}
