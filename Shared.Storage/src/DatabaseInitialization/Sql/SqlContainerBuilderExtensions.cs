/*
 * Adds an Autofac registration that builds one singleton SqlDatabaseUpdater per call and exposes
 * it as IDatabaseUpdater. Each updater gets new version and registry tables and connection info
 * from the callback. It uses a registered IDatabaseLockProvider when one exists and falls back to
 * ProcessDatabaseLockProvider.
 */
using System;
using Autofac;
using Shared.Storage.DatabaseInitialization.Locking;
using Shared.Storage.DatabaseRegistry;
using Shared.Storage.DatabaseVersioning;
using Shared.Storage.DocumentDb.Sql;

namespace Shared.Storage.DatabaseInitialization.Sql
{
    public static class SqlContainerBuilderExtensions
    {
        public static void RegisterSqlDatabaseUpdater<TUpdateProviderFactory, TRegistryTableProvider>(this ContainerBuilder builder, Func<IComponentContext, SqlConnectionInfo> getConnectionInfo, string databaseName, params ISqlDatabaseVersionUpdater[] updaters)
            where TUpdateProviderFactory : ISqlDatabaseUpdaterProviderFactory
            where TRegistryTableProvider : IDatabaseRegistryTableProvider
        {
            // getConnectionInfo runs once, when the singleton is first resolved.
            builder.Register(c => new SqlDatabaseUpdater(c.Resolve<TUpdateProviderFactory>(), new DatabaseVersionTable(), new DatabaseRegistryTable(c.Resolve<TRegistryTableProvider>()), getConnectionInfo(c), c.ResolveOptional<IDatabaseLockProvider>() ?? c.Resolve<ProcessDatabaseLockProvider>(), databaseName, updaters)).As<IDatabaseUpdater>().SingleInstance();
        }
    }
}
