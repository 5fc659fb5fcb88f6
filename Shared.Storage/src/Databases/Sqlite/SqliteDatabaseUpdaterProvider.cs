using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared.Database;
using Microsoft.Data.Sqlite;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Databases.Sqlite
{
    /// <summary>
    /// One SQLite database: a file named after the database in the connection's folder.
    /// </summary>
    public class SqliteDatabaseUpdaterProvider : IDatabaseUpdaterProvider
    {
        private readonly string _path;

        public SqliteDatabaseUpdaterProvider(string path, string databaseName)
        {
            _path = path;
            DatabaseName = databaseName;
        }

        /// <summary>
        /// The key is the file path, so two providers on one file share a key.
        /// </summary>
        public string DatabaseKey => _path;

        public string DatabaseName { get; }

        public bool DatabaseExists() => File.Exists(_path);

        public void CreateDatabase()
        {
            // Opening creates the file when it is missing, the default SQLite open mode. The
            // connection is closed straight away.
            OpenConnection().Dispose();
        }

        public string CheckDatabaseForErrors()
        {
            using (var queryable = OpenConnection())
            using (var command = queryable.CreateCommand("PRAGMA integrity_check"))
            {
                var result = (string)command.ExecuteScalar();
                // integrity_check returns the single row "ok" when sound. Otherwise only the first
                // message is read, and null means no errors.
                return result == "ok" ? null : result;
            }
        }

        public IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup()
        {
            // Clearing pools closes idle pooled connections so none holds the file during the
            // copy. An earlier backup is overwritten.
            SqliteConnection.ClearAllPools();
            File.Copy(_path, _path + ".backup", true);
            // The backup keeps the database name, so it reads the same registry keys.
            return new SqliteDatabaseUpdaterProvider(_path + ".backup", DatabaseName);
        }

        public void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup)
        {
            // The backup must come from a SQLite provider; any other type throws
            // InvalidCastException.
            var backupPath = ((SqliteDatabaseUpdaterProvider)backup)._path;
            // Pools are cleared before the file is overwritten; the backup file is removed only
            // after the copy succeeds.
            SqliteConnection.ClearAllPools();
            File.Copy(backupPath, _path, true);
            File.Delete(backupPath);
        }

        public Task CloseConnectionPoolAsync(CancellationToken cancellationToken)
        {
            SqliteConnection.ClearAllPools();
            return Task.FromResult(0);
        }

        public IDatabaseQueryable OpenConnection() => new SqliteQueryable(_path, false);

        /// <summary>
        /// Opens a transaction that only CommitUpdate commits. Disposing without a commit rolls the
        /// changes back.
        /// </summary>
        public IDatabaseQueryable StartUpdate() => new SqliteQueryable(_path, true);

        /// <summary>
        /// Only a queryable from StartUpdate has a transaction to commit.
        /// </summary>
        public void CommitUpdate(IDatabaseQueryable queryable) => ((SqliteQueryable)queryable).Commit();

        /// <summary>
        /// A database newer than the newest updater is incompatible; one with updaters left to run
        /// needs an upgrade.
        /// </summary>
        public DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            // The last updater is taken as the newest, so updaters must be ascending and
            // non-empty. An empty array throws InvalidOperationException.
            if (latestVersionRow != null && latestVersionRow.Version > updaters.Last().Version)
                return DatabaseVersionCheckResult.IncompatibleVersion;
            return GetUpgraders(latestVersionRow, lastUseRow, updaters).Any()
                ? DatabaseVersionCheckResult.UpgradeNeeded
                : DatabaseVersionCheckResult.UpgradeNotNeeded;
        }

        /// <summary>
        /// The updaters above the database's version, and those at or below it with a patch that
        /// the database's last use, at an older version, has not seen.
        /// </summary>
        public ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters)
        {
            // && binds tighter than ||. With the database at 2.0, last use at 1.5 and updaters
            // 1.0, 2.0 with patch, 3.0, this picks 2.0 and 3.0. No version row picks all updaters.
            return updaters.Where(u => latestVersionRow == null || u.Version > latestVersionRow.Version
                || u.ContainsPatch && (lastUseRow == null || Version.Parse(lastUseRow.Details.DatabaseVersion) < u.Version)).ToArray();
        }

        private class SqliteQueryable : IDatabaseQueryable
        {
            private readonly SqliteConnection _connection;
            private readonly SqliteTransaction _transaction;

            public SqliteQueryable(string path, bool inTransaction)
            {
                // Only DataSource is set, so pooling stays on; this is why the pools are cleared
                // before file copies.
                _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path }.ToString());
                _connection.Open();
                if (inTransaction)
                    _transaction = _connection.BeginTransaction();
            }

            public DbCommand CreateCommand(string commandText, params object[] parameterValues)
            {
                var command = _connection.CreateCommand();
                command.CommandText = commandText;
                // Null outside StartUpdate, so the command runs without a transaction.
                command.Transaction = _transaction;
                command.CommandTimeout = DbCommandTimeout.Default;
                for (int i = 0; i < parameterValues.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, parameterValues[i] ?? DBNull.Value);
                return command;
            }

            public void Commit() => _transaction.Commit();

            public void Dispose()
            {
                // The transaction is disposed before its connection; an uncommitted transaction
                // rolls back here.
                _transaction?.Dispose();
                _connection.Dispose();
            }
        }
    }

    public class SqliteDatabaseUpdaterProviderFactory : ISqlDatabaseUpdaterProviderFactory
    {
        public IDatabaseUpdaterProvider Create(SqlConnectionInfo connectionInfo)
            => new SqliteDatabaseUpdaterProvider(Path.Combine(connectionInfo.Server, connectionInfo.Database + ".db"), connectionInfo.Database);
    }

    public class SqliteRegistryTableProvider : IDatabaseRegistryTableProvider
    {
        /// <summary>
        /// The count is 0 or 1 because table names are unique in sqlite_master.
        /// </summary>
        public string IsInitializedSql => "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'DatabaseRegistry'";
        public string CreateTableSql => "CREATE TABLE DatabaseRegistry (Key TEXT PRIMARY KEY, Value TEXT, Timestamp TEXT NOT NULL)";
        public string SelectSql => "SELECT Key, Value, Timestamp FROM DatabaseRegistry WHERE Key = @p0";
        /// <summary>
        /// OR IGNORE makes an existing key affect zero rows, which SetAsync treats as a conflict.
        /// </summary>
        public string InsertSql => "INSERT OR IGNORE INTO DatabaseRegistry (Key, Value, Timestamp) VALUES (@p0, @p1, @p2)";
        public string UpdateSql => "UPDATE DatabaseRegistry SET Value = @p1, Timestamp = @p2 WHERE Key = @p0 AND Timestamp = @p3";
        public string DeleteSql => "DELETE FROM DatabaseRegistry WHERE Key = @p0 AND Timestamp = @p1";
    }
}
