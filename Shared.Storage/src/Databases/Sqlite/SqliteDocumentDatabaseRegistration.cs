using System;
using Autofac;
using Finkit.CyveTor.Shared.AppSettings;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.Databases.Sqlite
{
    /// <summary>
    /// The Document database on SQLite, in the folder the setting "database.sqlite.folder" names.
    /// </summary>
    public class SqliteDocumentDatabaseRegistration : IDatabaseServiceRegistration
    {
        public const string Provider = "Sqlite";
        public const string FolderSetting = "database.sqlite.folder";

        public string ProviderName => Provider;

        public string DatabaseName => "Document";

        public DatabaseTypes DatabaseType => DatabaseTypes.Core;

        public void RegisterServices(ContainerBuilder builder, IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            // The folder is read once here; the lambdas below capture this connection info.
            var connectionInfo = new SqlConnectionInfo(appSettingsSnapshot.Get<string>(FolderSetting), DatabaseName);
            builder.RegisterType<SqliteDatabaseUpdaterProviderFactory>();
            builder.RegisterType<SqliteRegistryTableProvider>();
            builder.RegisterSqlDatabaseUpdater<SqliteDatabaseUpdaterProviderFactory, SqliteRegistryTableProvider>(c => connectionInfo, DatabaseName, new DocumentDatabaseVersion1());
            // SingleInstance gives one DocumentDatabase per container, so its document
            // configurations are shared.
            builder.Register(c => new DocumentDatabase(c.Resolve<SqliteDatabaseUpdaterProviderFactory>().Create(connectionInfo))).SingleInstance();
        }
    }

    /// <summary>
    /// Version 1 of the Document database: the documents table.
    /// </summary>
    public class DocumentDatabaseVersion1 : ISqlDatabaseVersionUpdater
    {
        /// <summary>
        /// ContainsPatch is false, so GetUpgraders picks this only for a database without a version
        /// or below 1.0.
        /// </summary>
        public Version Version { get; } = new Version(1, 0);

        public bool ContainsPatch => false;

        public DatabaseVersionRow Upgrade(IDatabaseQueryable queryable, DatabaseRegistryTable registryTable, string databaseName, DatabaseVersionRow currentVersionRow, Func<IDatabaseQueryable, string, Version, string, RandomSequence, DatabaseVersionRow> setVersion)
        {
            // Without IF NOT EXISTS this fails when Documents already exists.
            using (var command = queryable.CreateCommand("CREATE TABLE Documents (Id TEXT PRIMARY KEY, DocumentType TEXT NOT NULL, Timestamp TEXT, Content TEXT NOT NULL)"))
                command.ExecuteNonQuery();
            // A fresh database has no version row, so the null timestamp makes the version row an
            // insert.
            return setVersion(queryable, databaseName, Version, "Documents table", currentVersionRow?.Timestamp);
        }

        public void Patch(IDatabaseQueryable queryable, string databaseName)
        {
        }
    }
}
