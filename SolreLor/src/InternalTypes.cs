namespace SolreLor
{
    /// <summary>
    /// Column data types of the log tables. Each connection maps them to its provider's types
    /// (TableColumn, OracleTableColumn, the DatabaseCommand subclasses).
    /// </summary>
    internal enum DbType
    {
        Integer,
        BigInteger,
        DateTime,
        String,
        Text
    }

    /// <summary>
    /// Specifies a column whose value the database supplies.
    /// </summary>
    internal enum DatatypeSpecifier
    {
        /// <summary>The value is written by the caller.</summary>
        None,
        /// <summary>The record id, numbered by the database (identity, or sequence and trigger).</summary>
        Identity,
        /// <summary>The time of the insert, set by the column's default.</summary>
        DbTimestamp
    }

    /// <summary>
    /// Events that drive the connect state machine of DatabaseConnection.
    /// </summary>
    internal enum DbConnectEvent
    {
        ConnectionEstablished,
        ConnectionFailure,
        ConfigurationUpdated,
        OnDisconnectTimer
    }

    /// <summary>
    /// The database type that the GetFarmData procedure reports for a farm's log database.
    /// </summary>
    internal enum DatabaseType
    {
        SQL_TYPE = 1
    }
}
