using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseVersioning
{
    public class DatabaseVersionRow
    {
        public Version Version { get; }
        public string Details { get; }
        public RandomSequence Timestamp { get; }

        public DatabaseVersionRow(Version version, string details, RandomSequence timestamp)
        {
            Version = version;
            Details = details;
            Timestamp = timestamp;
        }
    }

    /// <summary>
    /// The database version and the application name and version recorded at the database's last
    /// use.
    /// </summary>
    public class DatabaseLastUseDetails
    {
        public string DatabaseVersion { get; }
        public string ApplicationName { get; }
        public string ApplicationVersion { get; }

        public DatabaseLastUseDetails(string databaseVersion, string applicationName, string applicationVersion)
        {
            DatabaseVersion = databaseVersion;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
        }

        /// <summary>
        /// Stored as three fields joined by '|', e.g. "1.0|App|2.3". GetLastUse reads them back by
        /// position.
        /// </summary>
        public override string ToString() => DatabaseVersion + "|" + ApplicationName + "|" + ApplicationVersion;
    }

    public class DatabaseLastUseRow
    {
        public DatabaseLastUseDetails Details { get; }
        public RandomSequence Timestamp { get; }

        public DatabaseLastUseRow(DatabaseLastUseDetails details, RandomSequence timestamp)
        {
            Details = details;
            Timestamp = timestamp;
        }
    }

    /// <summary>
    /// Each database's version and last use, kept in the registry table under the database's name.
    /// </summary>
    public class DatabaseVersionTable
    {
        /// <summary>
        /// For database "Document" the keys are "Database/Document/Version" and
        /// "Database/Document/LastUse".
        /// </summary>
        private static string VersionKey(string databaseName) => "Database/" + databaseName + "/Version";

        private static string LastUseKey(string databaseName) => "Database/" + databaseName + "/LastUse";

        public DatabaseVersionRow GetLatest(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName)
        {
            var row = registryTable.GetByKey(queryable, VersionKey(databaseName));
            if (row == null)
                return null;
            // The value is the version, one space, then the details. "1.0 Documents table" gives
            // 1.0 and "Documents table". Only the first space splits, so details keep their
            // spaces.
            var parts = row.Value.Split(new[] { ' ' }, 2);
            return new DatabaseVersionRow(Version.Parse(parts[0]), parts.Length > 1 ? parts[1] : null, row.Timestamp);
        }

        public DatabaseLastUseRow GetLastUse(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName)
        {
            var row = registryTable.GetByKey(queryable, LastUseKey(databaseName));
            if (row == null)
                return null;
            var parts = row.Value.Split('|');
            // The fields are read in the order ToString writes them: database version, application
            // name, application version.
            return new DatabaseLastUseRow(new DatabaseLastUseDetails(parts[0], parts[1], parts[2]), row.Timestamp);
        }

        public async Task<DatabaseVersionRow> SetAsync(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName, Version version, string details, RandomSequence currentTimestamp, CancellationToken cancellationToken)
        {
            // Null details become "1.0 ", which reads back as version 1.0 with empty details.
            var timestamp = await registryTable.SetAsync(queryable, VersionKey(databaseName), version + " " + details, currentTimestamp, cancellationToken).ConfigureAwait(false);
            return new DatabaseVersionRow(version, details, timestamp);
        }

        public async Task<DatabaseLastUseRow> SetLastUseAsync(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName, DatabaseLastUseDetails details, RandomSequence currentTimestamp, CancellationToken cancellationToken)
        {
            // Throws DBConcurrencyException when the row changed after currentTimestamp was read.
            var timestamp = await registryTable.SetAsync(queryable, LastUseKey(databaseName), details.ToString(), currentTimestamp, cancellationToken).ConfigureAwait(false);
            return new DatabaseLastUseRow(details, timestamp);
        }
    }
}
