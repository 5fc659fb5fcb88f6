using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseRegistry
{
    /// <summary>
    /// The registry table's SQL for one engine. Parameters are @p0, @p1, ... in the order given.
    /// </summary>
    public interface IDatabaseRegistryTableProvider
    {
        string IsInitializedSql { get; }

        string CreateTableSql { get; }

        /// <summary>Key, Value, Timestamp of the row with key @p0.</summary>
        string SelectSql { get; }

        /// <summary>Inserts key @p0, value @p1, timestamp @p2 unless the key exists.</summary>
        string InsertSql { get; }

        /// <summary>Sets value @p1 and timestamp @p2 of key @p0 where its timestamp is @p3.</summary>
        string UpdateSql { get; }

        /// <summary>Deletes key @p0 where its timestamp is @p1.</summary>
        string DeleteSql { get; }
    }

    /// <summary>
    /// One registry row as read. Pass Timestamp back unchanged to set or delete the row.
    /// </summary>
    public class DatabaseRegistryRow
    {
        public string Key { get; }
        public string Value { get; }
        public RandomSequence Timestamp { get; }

        public DatabaseRegistryRow(string key, string value, RandomSequence timestamp)
        {
            Key = key;
            Value = value;
            Timestamp = timestamp;
        }

        public override string ToString() => Key + " = " + Value + " (" + Timestamp + ")";
    }

    /// <summary>
    /// Key and value rows, each with a change id. A set or delete passes the change id it read and
    /// is refused when the row has moved on since; a set gives the row the next change id.
    /// </summary>
    public class DatabaseRegistryTable
    {
        private readonly IDatabaseRegistryTableProvider _provider;

        public DatabaseRegistryTable(IDatabaseRegistryTableProvider provider)
        {
            _provider = provider;
        }

        public Task<bool> IsInitializedAsync(IDatabaseQueryable queryable, CancellationToken cancellationToken)
        {
            using (var command = queryable.CreateCommand(_provider.IsInitializedSql))
                return Task.FromResult(Convert.ToInt64(command.ExecuteScalar()) > 0);
        }

        public async Task InitializeAsync(IDatabaseQueryable queryable, CancellationToken cancellationToken)
        {
            using (var command = queryable.CreateCommand(_provider.CreateTableSql))
                await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }

        public DatabaseRegistryRow GetByKey(IDatabaseQueryable queryable, string key)
        {
            // Returns null when no row has the key. A NULL value is kept as null.
            using (var command = queryable.CreateCommand(_provider.SelectSql, key))
            using (var reader = command.ExecuteReader())
                return reader.Read()
                    ? new DatabaseRegistryRow(reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1), RandomSequence.Parse(reader.GetString(2)))
                    : null;
        }

        public async Task<RandomSequence> SetAsync(IDatabaseQueryable queryable, string key, string value, RandomSequence currentTimestamp, CancellationToken cancellationToken)
        {
            var timestamp = currentTimestamp.Next();
            // A null current timestamp means no row was read, so this inserts. InsertSql ignores
            // an existing key, so a row written meanwhile makes the insert affect zero rows.
            using (var command = currentTimestamp == null
                ? queryable.CreateCommand(_provider.InsertSql, key, value, timestamp.Format())
                : queryable.CreateCommand(_provider.UpdateSql, key, value, timestamp.Format(), currentTimestamp.Format()))
            {
                // Zero rows means the key's timestamp no longer matches the one read, or the key
                // already exists. Re-read the row before retrying.
                if (await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
                    throw new DBConcurrencyException("Registry key '" + key + "' has changed since it was read.");
            }
            return timestamp;
        }

        public async Task DeleteAsync(IDatabaseQueryable queryable, string key, RandomSequence currentTimestamp, CancellationToken cancellationToken)
        {
            // The delete only matches while the stored timestamp equals the one read.
            using (var command = queryable.CreateCommand(_provider.DeleteSql, key, currentTimestamp?.Format()))
            {
                if (await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) == 0)
                    throw new DBConcurrencyException("Registry key '" + key + "' has changed since it was read.");
            }
        }
    }
}
