/*
 * Pairs a connection type with an ODBC driver name and compares such pairs by value, treating
 * driver names that differ only in letter case as the same driver.
 */
using System;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// An installed ODBC driver and the kind of connection it serves. Two infos are equal when
    /// both parts are.
    /// </summary>
    public sealed class OdbcDriverInfo : IEquatable<OdbcDriverInfo>
    {
        public OdbcDriverInfo(ConnectionType connectionType, string driverName)
        {
            ConnectionType = connectionType;
            DriverName = driverName;
        }

        public ConnectionType ConnectionType { get; private set; }

        public string DriverName { get; private set; }

        public bool Equals(OdbcDriverInfo other)
        {
            // A null other is never equal; the names compare ordinally ignoring case, so "abc" and
            // "ABC" match.
            return other != null
                   && ConnectionType == other.ConnectionType
                   && string.Equals(DriverName, other.DriverName, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OdbcDriverInfo);
        }

        public override int GetHashCode()
        {
            // Hashes the name with the same case-insensitive comparer Equals uses, so equal infos
            // hash alike; a null name hashes as empty.
            return ConnectionType.GetHashCode() ^ StringComparer.OrdinalIgnoreCase.GetHashCode(DriverName ?? string.Empty);
        }
    }
}
