/*
 * Registers the storage layer's startup services on a startup service registry: database
 * initialization, the settings source, the environment id, cache refreshers, garbage collectors
 * and reporting services. There are two entry points, one that first adds
 * StorageConfigurationService and one that leaves it out.
 */
using Shared.Storage.AppSettings;
using Shared.Storage.Categories.Caching;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Indexes;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.Diagnostics;
using Shared.Storage.Teams.Caching;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.Caching;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.Diagnostics;
using Shared.Storage.Timelines.Diagnostics.Caching;
using Shared.Storage.Users.Caching;

namespace Shared.Storage
{
    public static class SharedStorageStartupServiceRegistryExtensions
    {
        /// <summary>
        /// Adds StorageConfigurationService ahead of the rest, so its database registrations come
        /// before the services that use those databases in the registry's list.
        /// </summary>
        public static Finkit.CyveTor.Shared.StartupServices.IStartupServiceRegistry AddStorageServices(this Finkit.CyveTor.Shared.StartupServices.IStartupServiceRegistry startupServiceRegistry)
        {
            return startupServiceRegistry
                .Add<StorageConfigurationService>()
                .AddStorageServicesWithoutConfiguration();
        }

        /// <summary>
        /// Leaves out StorageConfigurationService, so nothing in this list registers the Document,
        /// Timeline, ChangeLogIndex or ActivityReport database services. Each Add returns the
        /// registry, which lets the calls chain.
        /// </summary>
        public static Finkit.CyveTor.Shared.StartupServices.IStartupServiceRegistry AddStorageServicesWithoutConfiguration(this Finkit.CyveTor.Shared.StartupServices.IStartupServiceRegistry startupServiceRegistry)
        {
            return startupServiceRegistry
                .Add<DatabaseInitializationService>()
                .Add<DatabaseSettingsSourceStartupService>()
                .Add<SetEnvironmentIdStartupService>()

                // Caches
                .Add<CategoryCacheRefreshService>()
                .Add<TeamCacheRefreshService>()
                .Add<TimelineCacheRefreshService>()
                .Add<TimelineEnvironmentCacheRefreshService>()
                .Add<UserCacheService>()

                // Database maintenance
                .Add<TimelineEnvironmentUpdaterService>()
                .Add<ChangeLogCacheGarbageCollectorService>()
                .Add<ChangeLogIndexGarbageCollectorService>()
                .Add<SqlChangeLogIndexGarbageCollectorService>()
                .Add<SqlTimelineGarbageCollectorService>()
                .Add<TimelineGarbageCollectorService>()

                // Reporting
                .Add<ReportUpdateService>()
                .Add<ReportCacheStartupService>()
                .Add<ReportingDiagnosticsWatcherService>()
            ;
        }
    }
}
