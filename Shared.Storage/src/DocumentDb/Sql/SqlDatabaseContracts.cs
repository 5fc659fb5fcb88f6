using System;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;

namespace Shared.Storage.DocumentDb.Sql
{
    /// <summary>
    /// Where a SQL database lives: the server (for a file engine, its folder) and the database name.
    /// </summary>
    public class SqlConnectionInfo
    {
        public string Server { get; }
        public string Database { get; }

        public SqlConnectionInfo(string server, string database)
        {
            Server = server;
            Database = database;
        }
    }

    /// <summary>
    /// Brings a database to one version. Upgrade runs the version's changes and records the version
    /// through setVersion (queryable, database name, version, details, current timestamp); Patch
    /// mends a database already at or above the version.
    /// </summary>
    public interface ISqlDatabaseVersionUpdater
    {
        Version Version { get; }

        /// <summary>
        /// When true, GetUpgraders also picks this for a database at or above Version whose last
        /// use was at an older version.
        /// </summary>
        bool ContainsPatch { get; }

        /// <summary>
        /// Returns the row setVersion built; its Timestamp is the next change id of the version
        /// key.
        /// </summary>
        DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName, DatabaseVersionRow currentVersionRow, Func<IDatabaseQueryable, string, Version, string, RandomSequence, DatabaseVersionRow> setVersion);

        void Patch(IDatabaseQueryable queryable, string databaseName);
    }
}
