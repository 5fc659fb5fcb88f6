/*
 * Keeps one named database in step with an ordered set of version updaters, guarded by a lock
 * value kept in the registry table. LockDatabaseAsync must run first. It reads the latest version
 * row and last-use row into a snapshot, initializes the registry if it is missing, and takes the
 * lock. CheckDatabaseVersion and EnsureDatabaseUpdatedAsync throw unless the lock is held, and
 * both work from that snapshot. Upgrades run in one update unit from StartUpdate that is committed
 * only after every upgrader succeeds. After each step a last-use row records the version and the
 * application.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Shared.ConsoleWriting;
using Finkit.CyveTor.Shared.Logging;
using Finkit.CyveTor.Shared.SystemInformation;
using Shared.Storage.DatabaseInitialization.Locking;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    public class SqlDatabaseUpdater : IDatabaseUpdater
    {
        private readonly DatabaseVersionTable _databaseVersionTable;
        private readonly DatabaseRegistryTable _databaseRegistryTable;
        private readonly IDatabaseLockProvider _databaseLockProvider;
        private readonly ISqlDatabaseVersionUpdater[] _updaters;

        /// <summary>
        /// Snapshot taken in LockDatabaseAsync. EnsureDatabaseUpdatedAsync works on local copies
        /// and does not write its new rows back here.
        /// </summary>
        private SqlDatabaseInfo _databaseInfo;
        /// <summary>
        /// For a database named "main" this is "Database/main/Lock".
        /// </summary>
        private readonly string _lockRegistryKey;

        /// <summary>
        /// Set only after a lock is taken or confirmed, and cleared only after an unlock finishes
        /// without throwing.
        /// </summary>
        private bool _databaseLocked;

        public IDatabaseUpdaterProvider Provider { get; }

        public string DatabaseName { get; }

        /// <summary>
        /// Null when the registry is not initialized or there is no version row.
        /// </summary>
        public Version DatabaseVersion { get; private set; }

        public SqlDatabaseUpdater(ISqlDatabaseUpdaterProviderFactory providerFactory, DatabaseVersionTable databaseVersionTable, 
            DatabaseRegistryTable databaseRegistryTable, SqlConnectionInfo connectionInfo, 
            IDatabaseLockProvider databaseLockProvider, string databaseName, params ISqlDatabaseVersionUpdater[] updaters)
        {
            _databaseVersionTable = databaseVersionTable;
            _databaseRegistryTable = databaseRegistryTable;
            _databaseLockProvider = databaseLockProvider;
            DatabaseName = databaseName;
            _updaters = updaters;
            Provider = providerFactory.Create(connectionInfo);

            _lockRegistryKey = "Database/" + databaseName + "/Lock";
        }

        /// <summary>
        /// Compares the snapshot rows with the updaters through the given provider. The last
        /// updater's version is shown as the supported one, so an empty updaters array makes Last()
        /// throw.
        /// </summary>
        public DatabaseVersionCheckResult CheckDatabaseVersion(IDatabaseUpdaterProvider provider)
        {
            AssertDatabaseLocked();

            ConsoleWriter.Info($"Current version: {_databaseInfo.LatestVersionRow?.Version}; " + $"Supported version: {_updaters.Last().Version}; " + $"Last use version: {_databaseInfo.LastUseRow?.Details.DatabaseVersion}");
            var checkResult = provider.CheckDatabaseVersion(_databaseInfo.LatestVersionRow, _databaseInfo.LastUseRow, _updaters);

            return checkResult;
        }

        public async Task EnsureDatabaseUpdatedAsync(IDatabaseUpdaterProvider provider, CancellationToken cancellationToken)
        {
            AssertDatabaseLocked();

            // The provider decides which updaters apply to the snapshot rows.
            var upgraders = provider.GetUpgraders(_databaseInfo.LatestVersionRow, _databaseInfo.LastUseRow, _updaters);

            if (upgraders.Any())
            {
                // Nothing is committed unless the loop finishes. The unit is disposed in finally
                // whether or not the commit is reached.
                var queryable = provider.StartUpdate();

                try
                {
                    var latestVersionRow = _databaseInfo.LatestVersionRow;
                    var lastUseRow = _databaseInfo.LastUseRow;
                    foreach (var u in upgraders)
                    {
                        // Applies an upgrade when no version row exists or the upgrader is newer.
                        // Example: current 1.2 with upgraders 1.2 and 1.3 patches 1.2 only if
                        // ContainsPatch is set, then upgrades to 1.3. The returned row becomes the
                        // version that later comparisons use.
                        if (latestVersionRow == null || u.Version > latestVersionRow.Version)
                        {
                            try
                            {
                                ConsoleWriter.Info($"Upgrading database to version {u.Version}...", ConsoleLineEnding.LineFeed);
                                // The callback blocks on SetAsync through .Result, so its failures
                                // arrive wrapped in an AggregateException inside the
                                // InvalidOperationException below.
                                latestVersionRow = u.Upgrade(queryable, _databaseRegistryTable, DatabaseName, latestVersionRow, (queryableUsed, databaseName, version, details, currentTimestamp) => _databaseVersionTable.SetAsync(queryableUsed, _databaseRegistryTable, databaseName, version, details, currentTimestamp, cancellationToken).Result);
                            }
                            catch (Exception e)
                            {
                                throw new InvalidOperationException($"Error upgrading database to version {u.Version}", e);
                            }
                        }
                        else if (u.ContainsPatch)
                        {
                            try
                            {
                                ConsoleWriter.Info($"Patching database version {u.Version}...", ConsoleLineEnding.LineFeed);
                                u.Patch(queryable, DatabaseName);
                            }
                            catch (Exception e)
                            {
                                throw new InvalidOperationException($"Error patching database version {u.Version}", e);
                            }
                        }

                        ConsoleWriter.Info(" complete.");
                        // Written after every upgrader, even one that neither upgraded nor
                        // patched. Each returned row supplies the timestamp for the next write.
                        lastUseRow = await this.SetLastUseAsync(queryable, u.Version, lastUseRow?.Timestamp, cancellationToken);
                    }

                    provider.CommitUpdate(queryable);
                }
                finally
                {
                    (queryable as IDisposable)?.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens its own connection from Provider and re-reads the current last-use timestamp. It
        /// then records the last updater's version, without requiring the lock.
        /// </summary>
        public async Task SetLastUseAsync(IDatabaseUpdaterProvider provider, CancellationToken cancellationToken)
        {
            using (var connection = Provider.OpenConnection())
            {
                var info = GetDatabaseInfo(connection);

                await
                    SetLastUseAsync(connection, _updaters.Last().Version, info.LastUseRow?.Timestamp, cancellationToken)
                        .ConfigureAwait(false);
            }
        }

        public async Task<bool> LockDatabaseAsync(CancellationToken cancellationToken)
        {
            // Must come first: it fills the snapshot that the later checks and upgrades read.
            CreateDatabaseInfo(Provider);

            if (!_databaseInfo.IsVersionTableInitialized)
            {
                // The registry table must exist before the lock row can be read or written.
                InitializeRegistry(Provider, DatabaseName);
            }

            using (var connection = Provider.OpenConnection())
            {
                var existingLock = _databaseRegistryTable.GetByKey(connection, _lockRegistryKey);

                // A lock this process already owns is reused, and no write is made.
                if (_databaseLockProvider.IsLockOwnedByMe(existingLock?.Value))
                {
                    ApplicationLog.WriteInfo("Database '" + DatabaseName + "' lock found and owned by me. [" + existingLock?.Value + "]");
                }
                else
                {
                    // The lock is taken when no value exists or the owner is reported dead. The
                    // existing row's timestamp, or null when there is no row, is passed with the
                    // new value.
                    if (existingLock?.Value == null || !await _databaseLockProvider.IsLockOwnerAliveAsync(existingLock.Value, cancellationToken).ConfigureAwait(false))
                    {
                        ApplicationLog.WriteInfo(
                            existingLock?.Value == null
                                ? "Database '" + DatabaseName + "' lock not found."
                                : "Database '" + DatabaseName + "' lock found but owner not alive. [" + existingLock.Value + "]");

                        var lockValue = _databaseLockProvider.CreateLock();
                        await _databaseRegistryTable.SetAsync(connection, _lockRegistryKey, lockValue, existingLock?.Timestamp, cancellationToken).ConfigureAwait(false);
                        ApplicationLog.WriteInfo("Database '" + DatabaseName + "' locked.");
                    }
                    else
                    {
                        ConsoleWriter.Error($"Database '{DatabaseName}' lock found and owner alive. Cannot lock database. [{existingLock}]");
                        // Returns without setting _databaseLocked, so DatabaseInitializer counts
                        // this as a failed attempt and retries.
                        return false;
                    }
                }
            }

            _databaseLocked = true;
            
            return true;
        }

        public async Task UnlockDatabaseAsync(CancellationToken cancellationToken)
        {
            using (var connection = Provider.OpenConnection())
            {
                var existingLock = _databaseRegistryTable.GetByKey(connection, _lockRegistryKey);

                // A missing lock row is not an error.
                if (existingLock == null)
                {
                    ApplicationLog.WriteInfo("Lock not found for database '" + DatabaseName + "'. No need to unlock.");
                }
                else
                {
                    // A row with a null value, or one owned by this process, is deleted. A row
                    // owned by anyone else throws, and _databaseLocked stays set.
                    if (existingLock.Value != null && !_databaseLockProvider.IsLockOwnedByMe(existingLock.Value))
                    {
                        throw new InvalidOperationException($"Lock found for database '{DatabaseName}' and not owned by me. Database not unlocked. [{existingLock}]");
                    }

                    await _databaseRegistryTable.DeleteAsync(connection, _lockRegistryKey, existingLock.Timestamp, cancellationToken).ConfigureAwait(false);
                }
            }

            _databaseLocked = false;
        }

        private async Task<DatabaseLastUseRow> SetLastUseAsync(IDatabaseQueryable queryable, Version databaseVersion, RandomSequence currentTimestamp, CancellationToken cancellationToken)
        {
            // Records the database version string together with the application name and version
            // from SystemInfo.Current.
            var details = new DatabaseLastUseDetails(databaseVersion.ToString(), SystemInfo.Current.ApplicationName, SystemInfo.Current.ApplicationVersion.ToString());
            return await _databaseVersionTable.SetLastUseAsync(queryable, _databaseRegistryTable, DatabaseName, details, currentTimestamp, cancellationToken).ConfigureAwait(false);
        }

        private void InitializeRegistry(IDatabaseUpdaterProvider provider, string databaseName)
        {
            // Creates the registry in its own committed update unit, blocking with Wait; the unit
            // is disposed whether or not the commit runs.
            var queryable = provider.StartUpdate();

            try
            {
                _databaseRegistryTable.InitializeAsync(queryable, CancellationToken.None).Wait();
                provider.CommitUpdate(queryable);
            }
            finally
            {
                (queryable as IDisposable)?.Dispose();
            }

            ApplicationLog.WriteInfo("Registry initialized for database '{0}'.", databaseName);
        }

        private void CreateDatabaseInfo(IDatabaseUpdaterProvider provider)
        {
            using (var connection = provider.OpenConnection())
            {
                _databaseInfo = GetDatabaseInfo(connection);
                this.DatabaseVersion = _databaseInfo.LatestVersionRow?.Version;
            }

            ApplicationLog.WriteInfo("Database '" + DatabaseName + "': " + $"Required version: {_updaters.Last().Version}; " + $"Actual version: {_databaseInfo.LatestVersionRow?.Version}; " + $"Last use: {_databaseInfo.LastUseRow?.Details}");
            
        }

        private SqlDatabaseInfo GetDatabaseInfo(IDatabaseQueryable queryable)
        {
            // When the registry is not initialized, returns a not-initialized snapshot with null
            // rows and never reads the version table.
            if (!_databaseRegistryTable.IsInitializedAsync(queryable, CancellationToken.None).Result)
            {
                return new SqlDatabaseInfo(false, null, null);
            }

            var latestVersionRow = _databaseVersionTable.GetLatest(queryable, _databaseRegistryTable, DatabaseName);
            var lastUseRow = _databaseVersionTable.GetLastUse(queryable, _databaseRegistryTable, DatabaseName);
            return new SqlDatabaseInfo(true, latestVersionRow, lastUseRow);
        }

        /// <summary>
        /// Guards the methods that read the snapshot or change the schema.
        /// </summary>
        private void AssertDatabaseLocked()
        {
            if (!_databaseLocked)
            {
                throw new InvalidOperationException("Database '" + DatabaseName + "' must be locked.");
            }
        }

        /// <summary>
        /// Read-only snapshot of the registry state and the two version rows.
        /// </summary>
        private class SqlDatabaseInfo
        {
            public bool IsVersionTableInitialized { get; }

            public DatabaseVersionRow LatestVersionRow { get; }
            public DatabaseLastUseRow LastUseRow { get; }

            public SqlDatabaseInfo(bool isVersionTableInitialized, DatabaseVersionRow latestVersionRow, DatabaseLastUseRow lastUseRow)
            {
                IsVersionTableInitialized = isVersionTableInitialized;
                LatestVersionRow = latestVersionRow;
                LastUseRow = lastUseRow;
            }
        }
    }
}
