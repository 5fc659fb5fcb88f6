/*
 * Brings each registered database to the version its updaters support, retrying the whole pass
 * when it fails. The public InitializeAsync raises the default command timeout and loops over the
 * private pass. That pass groups updaters by provider and creates missing databases. For existing
 * databases it locks each one, checks its version and runs any upgrades against a temporary backup
 * provider, which is switched with the database at the end. Each lock taken is recorded in a
 * shared list. UnlockAllDatabases releases those locks after a failed pass and again from
 * UninitializeAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Finkit.CyveTor.Shared;
using Finkit.CyveTor.Shared.ConsoleWriting;
using Finkit.CyveTor.Shared.Database;
using Finkit.CyveTor.Shared.Linux;
using Finkit.CyveTor.Shared.Logging;
using Finkit.CyveTor.Shared.SystemInformation;
using Shared.Storage.DatabaseInitialization.Sql;

namespace Shared.Storage.DatabaseInitialization
{
    public class DatabaseInitializer
    {
        private readonly IDatabaseUpdater[] _updaters;
        private readonly DatabaseUpgradeInfo _databaseUpgradeInfo;
        private readonly IDatabaseUpdateNotifier _databaseUpdateNotifier;
        /// <summary>
        /// Updaters whose database lock this instance holds: LockDatabaseAsync adds to it and
        /// UnlockAllDatabases removes from it.
        /// </summary>
        private readonly List<IDatabaseUpdater> _updatersWithLockedDatabase;

        /// <summary>
        /// The upgrade info and notifier are optional; when null, the pass skips recording
        /// pre-upgrade versions and sending notifications.
        /// </summary>
        public DatabaseInitializer(IDatabaseUpdater[] updaters, DatabaseUpgradeInfo databaseUpgradeInfo = null, IDatabaseUpdateNotifier databaseUpdateNotifier = null)
        {
            _updaters = updaters;
            _databaseUpgradeInfo = databaseUpgradeInfo;
            _databaseUpdateNotifier = databaseUpdateNotifier;
            _updatersWithLockedDatabase = new List<IDatabaseUpdater>();

        }

        /// <summary>
        /// Returns true once a pass succeeds. Returns false when a pass fails and no retry interval
        /// is given, or when the SQLCipher library error is detected. Cancellation is rethrown and
        /// never retried.
        /// </summary>
        public async Task<bool> InitializeAsync(TimeSpan? connectionRetryInterval, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // DbCommandTimeout.Default is a static value, so it is saved here and restored in
            // finally even when the loop throws or is cancelled.
            var originalDbCommandTimeout = DbCommandTimeout.Default;
            try
            {
                // 30 minutes gives 1800 seconds as the default command timeout while
                // initialization runs.
                DbCommandTimeout.Default = (int) TimeSpan.FromMinutes(30).TotalSeconds;
                while (true)
                {
                    try
                    {
                        if (await InitializeAsync(cancellationToken).ConfigureAwait(false))
                        {
                            return true;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Locks taken before cancellation stay recorded, and only
                        // UninitializeAsync releases them.
                        throw;
                    }
                    catch (TypeInitializationException e) when (IsBadSqlCipherLibraryException(e))
                    {
                        ApplicationLog.WriteError(e);
                        // This case stops at once without a retry.
                        WriteBadSqlCipherLibraryError();

                        return false;
                    }
                    catch (AggregateException e) when (e.InnerException is TypeInitializationException typeInitializationException && IsBadSqlCipherLibraryException(typeInitializationException))
                    {
                        ApplicationLog.WriteError(e);
                        WriteBadSqlCipherLibraryError();

                        return false;
                    }
                    catch (Exception e)
                    {
                        // Any other exception is printed and handled like a pass that returned
                        // false.
                        ConsoleWriter.EmptyLine();
                        ConsoleWriter.Error(e.ToString());
                        ConsoleWriter.EmptyLine();
                    }

                    // Runs after every failed pass, so the next attempt starts with no locks held
                    // by this instance.
                    await UnlockAllDatabases(cancellationToken).ConfigureAwait(false);
                    // A null interval means a single attempt.
                    if (connectionRetryInterval == null)
                    {
                        return false;
                    }

                    // With a 30-second interval this prints "Will retry in 30 seconds."
                    ConsoleWriter.Info("Will retry in " + string.Format("{0} seconds.", connectionRetryInterval.Value.TotalSeconds));
                    // Cancellation during the wait throws out of the loop, and the finally block
                    // still restores the timeout.
                    await Task.Delay(connectionRetryInterval.Value, cancellationToken).ConfigureAwait(false);
                    ConsoleWriter.Info("Retrying...");
                }
            }
            finally
            {
                DbCommandTimeout.Default = originalDbCommandTimeout;
            }
        }

        /// <summary>
        /// Only on Linux, returns true when the TypeInitializationException wraps a
        /// TargetInvocationException whose inner message contains "e_sqlcipher". Any other nesting
        /// returns false.
        /// </summary>
        internal static bool IsBadSqlCipherLibraryException(TypeInitializationException exception)
        {
            if (LinuxSystemInfoHelper.IsLinuxOperatingSystem(SystemInfo.Current))
            {
                var exectionOccurrenceInProvider =  exception.InnerException as TargetInvocationException;

                if (exectionOccurrenceInProvider != null)
                {
                    return exectionOccurrenceInProvider.InnerException?.Message.Contains("e_sqlcipher") ?? false;
                }
            }
            return false;
        }

        internal static void WriteBadSqlCipherLibraryError()
        {
            ConsoleWriter.EmptyLine();
            ConsoleWriter.Error("Valid standard C library package not found.\n\nOn Ubuntu you can install it with:\napt-get update && apt-get install -y libc6-dev\n\nOn CentOS you can install it with:\nyum install -y glibc-devel");
            ConsoleWriter.EmptyLine();
        }

        /// <summary>
        /// Releases every lock still recorded, including those left over after cancellation or
        /// after a successful initialization.
        /// </summary>
        public async Task UninitializeAsync(TimeSpan? retryInterval, CancellationToken cancellationToken)
        {
            await UnlockAllDatabases(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs one pass over all providers. Returns false on the first error, incompatible version
        /// or failed lock, and leaves the locks taken so far for the caller to release.
        /// </summary>
        private async Task<bool> InitializeAsync(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Groups updaters by Provider.DatabaseKey and keys each group by its first updater's
            // provider. Within a group, only the first updater per DatabaseName is kept. Example:
            // A(k1,"x"), B(k1,"x"), C(k1,"y") gives one entry with [A, C].
            var updatersByProvider = 
                _updaters
                    .GroupBy(i => i.Provider.DatabaseKey)
                    .ToDictionary(g => g.First().Provider, g => g
                        .GroupBy(u => u.DatabaseName)
                        .Select(g1 => g1.First())
                        .ToArray());

            var updaterProvidersWithNewlyCreatedDatabases = new HashSet<IDatabaseUpdaterProvider>();

            foreach (var providerUpdaters in updatersByProvider)
            {
                ConsoleWriter.Info("Connecting to database '" + providerUpdaters.Key.DatabaseName + "'...");

                if (providerUpdaters.Key.DatabaseExists())
                {
                    // Shared by all updaters of this provider; it is created by the first one that
                    // needs an upgrade.
                    IDatabaseUpdaterProvider backup = null;

                    foreach (var updater in providerUpdaters.Value)
                    {
                        // Checked before each updater locks, so an error stops the pass before
                        // that database is locked.
                        if (HasErrors(updater))
                        {
                            return false;
                        }

                        if (!await LockDatabaseAsync(updater, cancellationToken).ConfigureAwait(false))
                        {
                            return false;
                        }

                        var checkResult = updater.CheckDatabaseVersion(updater.Provider);
                        if (_databaseUpgradeInfo != null)
                        {
                            // Records the version read at lock time, before any upgrade. This
                            // happens for any check result, and a later updater with the same name
                            // overwrites the entry.
                            _databaseUpgradeInfo.UpgradedFrom[updater.DatabaseName] = updater.DatabaseVersion;
                        }

                        // we still have to update the LastUse field
                        switch (checkResult)
                        {
                            case DatabaseVersionCheckResult.UpgradeNotNeeded:
                                // Passes the backup when an earlier updater of this provider
                                // created one; otherwise passes the live provider.
                                await updater.SetLastUseAsync(backup ?? updater.Provider, cancellationToken).ConfigureAwait(false);
                                break;
                            case DatabaseVersionCheckResult.UpgradeNeeded:

                                // Fires once for each updater needing an upgrade, so it can fire
                                // several times in one pass.
                                _databaseUpdateNotifier?.UpgradeStarted();

                                if (backup == null)
                                {
                                    backup = updater.Provider.CreateTemporaryDatabaseBackup();
                                }                                
                                // Later updaters of the same provider upgrade into this same
                                // backup.
                                await updater.EnsureDatabaseUpdatedAsync(backup, cancellationToken).ConfigureAwait(false);
                                break;
                            case DatabaseVersionCheckResult.IncompatibleVersion:
                                ConsoleWriter.Error("Database '" + updater.DatabaseName + "' has invalid database version. Please use the latest version of CyveTor Server to connect to this database.");
                                // Returning here means an already created backup is never switched
                                // with the database.
                                return false;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(checkResult), checkResult, "Invalid check result.");
                        }

                    }

                    if (backup != null)
                    {
                        // Reached only when every updater of this provider passed. An early return
                        // or exception skips the switch.
                        providerUpdaters.Key.SwitchDatabaseWithTemporaryBackup(backup);
                    }

                    backup = null;
                }
                else
                {
                    // A newly created database skips the error and version checks. Its updaters
                    // lock it and upgrade against the live provider, with CancellationToken.None
                    // so cancellation cannot stop the upgrade partway.
                    ConsoleWriter.Info("Database does not exist. Creating...", ConsoleLineEnding.LineFeed);
                    providerUpdaters.Key.CreateDatabase();
                    ConsoleWriter.Info(" created.");

                    updaterProvidersWithNewlyCreatedDatabases.Add(providerUpdaters.Key);

                    foreach (var updater in providerUpdaters.Value)
                    {
                        if (!await LockDatabaseAsync(updater, cancellationToken).ConfigureAwait(false))
                        {
                            return false;
                        }

                        await updater.EnsureDatabaseUpdatedAsync(updater.Provider, CancellationToken.None).ConfigureAwait(false);
                    }
                }
            }

            // Sent only when every provider completed.
            _databaseUpdateNotifier?.DatabaseInitializationCompleted();

            return true;
        }

        private bool HasErrors(IDatabaseUpdater updater)
        {
            // A null result means no errors. Any other value is printed and treated as an error.
            var errors = updater.Provider.CheckDatabaseForErrors();
            if (errors == null)
            {
                return false;
            }

            ConsoleWriter.Error(errors);
            return true;
        }

        /// <summary>
        /// Makes up to four attempts: the first plus three retries. Each retry waits 3 seconds,
        /// because the delay is built from maxRetryCount. Both a false result and an exception
        /// count as a failed attempt. Only a success is recorded in the shared list.
        /// </summary>
        private async Task<bool> LockDatabaseAsync(IDatabaseUpdater updater, CancellationToken cancellationToken)
        {
            const int maxRetryCount = 3;
            var retryDelay = TimeSpan.FromSeconds(maxRetryCount);
            int retryCount = 0;
            while (retryCount <= maxRetryCount)
            {
                if (retryCount > 0)
                {
                    ConsoleWriter.Info($"Retry {retryCount}/{maxRetryCount} in {retryDelay.TotalSeconds} seconds...");
                    await Task.Delay(retryDelay, cancellationToken).ConfigureAwait(false);
                }

                try
                {
                    ConsoleWriter.Info("Locking database '" + updater.DatabaseName + "'...", ConsoleLineEnding.LineFeed);

                    if (await updater.LockDatabaseAsync(cancellationToken).ConfigureAwait(false))
                    {
                        ConsoleWriter.Info(" locked.");
                        _updatersWithLockedDatabase.Add(updater);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    ConsoleWriter.Error(e.ToString());
                }

                retryCount++;
            }

            return false;
        }

        private async Task UnlockAllDatabases(CancellationToken cancellationToken)
        {
            // Iterates a copy because entries are removed from the list inside the loop.
            foreach (var updater in _updatersWithLockedDatabase.ToArray())
            {
                // Checked between databases; a cancellation leaves the remaining entries recorded.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    ConsoleWriter.Info("Unlocking database '" + updater.DatabaseName + "'...", ConsoleLineEnding.LineFeed);
                    // The connection pool is closed before the lock row is removed.
                    await updater.Provider.CloseConnectionPoolAsync(cancellationToken).ConfigureAwait(false);
                    await updater.UnlockDatabaseAsync(cancellationToken).ConfigureAwait(false);
                    ConsoleWriter.Info(" unlocked.");
                }
                catch (Exception e)
                {
                    ConsoleWriter.Error(e.ToString());
                }

                // Removed even when unlocking threw, so a failed unlock is not attempted again.
                _updatersWithLockedDatabase.Remove(updater);
            }
        }
    }


}
