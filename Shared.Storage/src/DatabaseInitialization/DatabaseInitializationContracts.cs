using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DatabaseInitialization
{
    /// <summary>
    /// Versions, upgrades and locks one database of a provider.
    /// </summary>
    public interface IDatabaseUpdater
    {
        IDatabaseUpdaterProvider Provider { get; }

        string DatabaseName { get; }

        /// <summary>
        /// The version found when the database was locked; null when it has none.
        /// </summary>
        Version DatabaseVersion { get; }

        DatabaseVersionCheckResult CheckDatabaseVersion(IDatabaseUpdaterProvider provider);

        Task EnsureDatabaseUpdatedAsync(IDatabaseUpdaterProvider provider, CancellationToken cancellationToken);

        Task SetLastUseAsync(IDatabaseUpdaterProvider provider, CancellationToken cancellationToken);

        Task<bool> LockDatabaseAsync(CancellationToken cancellationToken);

        Task UnlockDatabaseAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// One database of one engine: its creation, checks, backup, connections and version rules.
    /// </summary>
    public interface IDatabaseUpdaterProvider
    {
        /// <summary>
        /// Tells databases apart; updaters with the same key share one database.
        /// </summary>
        string DatabaseKey { get; }

        string DatabaseName { get; }

        bool DatabaseExists();

        void CreateDatabase();

        /// <summary>
        /// Null when the database has no errors, else their description.
        /// </summary>
        string CheckDatabaseForErrors();

        IDatabaseUpdaterProvider CreateTemporaryDatabaseBackup();

        void SwitchDatabaseWithTemporaryBackup(IDatabaseUpdaterProvider backup);

        Task CloseConnectionPoolAsync(CancellationToken cancellationToken);

        IDatabaseQueryable OpenConnection();

        /// <summary>
        /// A connection inside a transaction, committed by CommitUpdate.
        /// </summary>
        IDatabaseQueryable StartUpdate();

        void CommitUpdate(IDatabaseQueryable queryable);

        DatabaseVersionCheckResult CheckDatabaseVersion(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);

        ISqlDatabaseVersionUpdater[] GetUpgraders(DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow, ISqlDatabaseVersionUpdater[] updaters);
    }

    public interface IDatabaseUpdateNotifier
    {
        void UpgradeStarted();

        void DatabaseInitializationCompleted();
    }

    public enum DatabaseVersionCheckResult
    {
        UpgradeNotNeeded,
        UpgradeNeeded,
        IncompatibleVersion,
    }
}
