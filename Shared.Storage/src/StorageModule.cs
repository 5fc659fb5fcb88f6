/*
 * An Autofac module that registers the storage layer's databases, caches, timeline services,
 * change log indexes, report queries and entity services, most of them as single instances shared
 * across the container. Two registrations resolve a service, cast it to its concrete type and call
 * a method on it, so they depend on that interface still mapping to that type. As replaces
 * Autofac's default self registration, which is why some types also call AsSelf. The per-provider
 * Document, Timeline, ChangeLogIndex and ActivityReport services are added later by
 * StorageConfigurationService.
 */
using System;
using Autofac;
using Shared.Storage.AppSettings;
using Shared.Storage.Categories;
using Shared.Storage.Categories.Caching;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Databases.Sql.Timelines.Indexes;
using Shared.Storage.Diagnostics;
using Shared.Storage.DocumentCaching;
using Shared.Storage.QuickBooksSettings;
using Shared.Storage.Reporting;
using Shared.Storage.Reporting.ActivityReport.Sql;
using Shared.Storage.Reporting.CommonQueries;
using Shared.Storage.Reporting.Diagnostics;
using Shared.Storage.Reporting.Sql;
using Shared.Storage.Tagging;
using Shared.Storage.Teams;
using Shared.Storage.Teams.Caching;
using Shared.Storage.TimelineEntities;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReferenceCount;
using Shared.Storage.Timelines.Diagnostics;
using Shared.Storage.Timelines.Diagnostics.Caching;
using Shared.Storage.Timelines.Locking;
using Shared.Storage.Timesheets;
using Shared.Storage.Timelines.Caching;
using Shared.Storage.Users;
using Shared.Storage.Users.Caching;
using Shared.Storage.Locations;
using Shared.Storage.DatabaseInitialization;
using Shared.Storage.DatabaseInitialization.Locking;
using Shared.Storage.Reporting.ReportQueries.ActiveTime;
using Shared.Storage.Reporting.ReportQueries.FirstLastActiveTime;
using Shared.Storage.Reporting.ReportQueries.GroupReportByHours;
using Shared.Storage.Reporting.ReportQueries.GroupReportByTime;
using Shared.Storage.Reporting.ReportQueries.GroupTotal;
using Shared.Storage.Reporting.ReportQueries.LastActiveTime;
using Shared.Storage.Reporting.ReportQueries.RecentTags;
using Shared.Storage.Reporting.ReportQueries.Tags;
using Shared.Storage.Reporting.ReportQueries.TopGroups;
using Shared.Storage.Reporting.ReportQueries.TopGroupUsers;
using Shared.Storage.Reporting.ReportQueries.UntaggedTime;

namespace Shared.Storage
{
    public class StorageModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // As a single instance, every consumer gets the same upgrade information object.
            builder.RegisterType<DatabaseUpgradeInfo>().SingleInstance();

            // Needed in Maintenance mode
            builder.RegisterType<DatabaseInitializer>().SingleInstance();

            // Entity change by entity id index
            builder.RegisterType<ChangeLogEntityChangeByEntityIdIndex>()
                .As<IChangeLogIndexName>()
                .As<IChangeLogEntityChangeByEntityIdIndexReader>()
                .As<IChangeLogIndexUpdater>();

            // Entity type and id index
            builder.RegisterType<ChangeLogEntityChangeByEntityTypeAndIdIndex>()
                .As<IChangeLogIndexName>()
                .As<IChangeLogEntityChangeByEntityTypeAndIdIndexReader>()
                .As<IChangeLogIndexUpdater>();

            // Entity key index
            builder.RegisterType<ChangeLogEntityKeyIndex>()
                .As<IChangeLogIndexName>()
                .As<IChangeLogEntityKeyIndexReader>()
                .As<IChangeLogIndexUpdater>();

            // Reference count index
            builder.RegisterType<ChangeLogEntityReferenceCountIndex>()
                .As<IChangeLogIndexName>()
                .As<IChangeLogEntityReferenceCountIndexReader>()
                .As<IChangeLogIndexUpdater>();

            // Index updater
            builder.RegisterType<ChangeLogIndexUpdateScheduler>().SingleInstance();
            // Unlike the four indexes above, which have no SingleInstance and are created anew on
            // each resolve, the updater is shared. Each index is also exposed as
            // IChangeLogIndexName and IChangeLogIndexUpdater, so resolving an IEnumerable of
            // either yields all four, while a single resolve gets the last one registered.
            builder.RegisterType<ChangeLogIndexUpdater>().SingleInstance();

            // TimelineService is registered only as ITimelineService, and the cast on the next
            // registration relies on this mapping.
            builder.RegisterType<TimelineService>()
                .As<ITimelineService>()
                .SingleInstance();

            // Resolves ITimelineService and casts it to TimelineService, so this works only while
            // that interface maps to TimelineService. The value returned by ObserveTimelineSaves
            // is registered under its own type and, as a single instance, is produced once.
            builder.Register(c => ((TimelineService)c.Resolve<ITimelineService>()).ObserveTimelineSaves())
                .SingleInstance();

            builder.RegisterType<TimelineConstraintService>().SingleInstance();
            builder.RegisterType<TimelineLockService>().SingleInstance();

            builder.RegisterType<TimelineIndexService>()
                .As<ITimelineIndexService>()
                .SingleInstance();

            // With no SingleInstance, each consumer gets its own merge strategy object.
            builder.RegisterType<PrivateChangeWinsMergeStrategy>()
                .As<IEntityValuesMergeStrategy>();

            builder.RegisterType<TimelineCache>().As<ITimelineCache>().SingleInstance();
            // Follows the same pattern as the timeline save registration: Observe is called once
            // on the single TimelineCache behind ITimelineCache, and its result is shared.
            builder.Register(c => ((TimelineCache)c.Resolve<ITimelineCache>()).Observe()).SingleInstance();

            builder.RegisterType<TimelineEnvironmentDatabase>().SingleInstance();
            builder.RegisterType<TimelineEnvironmentCache>().SingleInstance();

            // The report update controller, generator registry, garbage collector and service are
            // singletons, so any state they keep is seen by every consumer.
            builder.RegisterType<ReportUpdateController>().SingleInstance();
            builder.RegisterType<ReportGeneratorRegistry>().SingleInstance();
            builder.RegisterType<ReportGarbageCollector>().SingleInstance();
            builder.RegisterType<ReportService>().SingleInstance();

            builder.RegisterType<ReportCache>().SingleInstance();

            // Each report query class is created on first resolve and reused after that.
            builder.RegisterType<ActiveTimeReports>().SingleInstance();
            builder.RegisterType<UntaggedTimeReports>().SingleInstance();
            builder.RegisterType<LastActiveTimeReport>().SingleInstance();
            builder.RegisterType<FirstLastActiveTimeReport>().SingleInstance();

            builder.RegisterType<CommonReportingQueries>().SingleInstance();

            // UserDatabase can be resolved only as IUserDatabase, because As replaces the default
            // self registration.
            builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
            builder.RegisterType<UserCache>().SingleInstance();

            builder.RegisterType<TeamDatabase>().SingleInstance();

            builder.RegisterType<DatabaseSettingsSource>().SingleInstance();
            builder.RegisterType<SettingsDatabase>().SingleInstance();
            builder.RegisterType<TeamCache>().SingleInstance();

            // The timesheet database and the next database can likewise be resolved only through
            // their interfaces.
            builder.RegisterType<TimesheetDatabase>().As<ITimesheetDatabase>().SingleInstance();
            builder.RegisterType<QuickBooksSettingsDatabase>().As<IQuickBooksSettingsDatabase>().SingleInstance();

            builder.RegisterType<CategoryDatabase>().As<ICategoryDatabase>().SingleInstance();
            builder.RegisterType<CategoryCache>().SingleInstance();
            builder.RegisterType<CategoryGroupCache>().SingleInstance();

            builder.RegisterType<TagReports>().SingleInstance();
            builder.RegisterType<RecentTagsReport>().SingleInstance();
            builder.RegisterType<TopGroupsReports>().SingleInstance();
            builder.RegisterType<TopGroupUsersReports>().SingleInstance();
            builder.RegisterType<GroupReportByHoursReports>().SingleInstance();
            builder.RegisterType<GroupReportByTimeReports>().SingleInstance();
            // AsSelf keeps this cache resolvable by its own type as well as among all ICacheThings
            // registrations.
            builder.RegisterType<SqlActivityReportCache>().AsSelf().As<ICacheThings>().SingleInstance();

            builder.RegisterType<ReportingDiagnostics>().SingleInstance(); // just to be sure, there should be only one instance of this class (it has open two connections)
            builder.RegisterType<ReportingDiagnosticsCache>().SingleInstance();
            builder.RegisterType<ReportingDiagnosticsWatcher>().SingleInstance();

            builder.RegisterType<Reporting.ActivityReport.ActivityReader.ActivityReader>().As<Reporting.ActivityReport.ActivityReader.IActivityReader>().SingleInstance();

            builder.RegisterType<GroupTotalReports>().SingleInstance();

            // TagService has no SingleInstance, unlike the folder, group and location services
            // below, so a new one is made on each resolve.
            builder.RegisterType<TagService>();

            builder.RegisterType<FolderService>().SingleInstance();
            builder.RegisterType<GroupService>().SingleInstance();
            builder.RegisterType<LocationService>().SingleInstance();

            builder.RegisterType<FolderReader>().SingleInstance();
            builder.RegisterType<GroupReader>().SingleInstance();
            builder.RegisterType<GroupListReader>().SingleInstance();
            builder.RegisterType<TimelineEntityService>().SingleInstance();

            builder.RegisterType<FolderServiceChangeGenerator>().SingleInstance();
            builder.RegisterType<GroupServiceChangeGenerator>().SingleInstance();
            builder.RegisterType<GroupListServiceChangeGenerator>().SingleInstance();
            builder.RegisterType<ActivityService>().SingleInstance();
            builder.RegisterType<ActivityServiceChangeGenerator>().SingleInstance();
            builder.RegisterType<TagServiceChangeGenerator>().SingleInstance();
            builder.RegisterType<LocationServiceChangeGenerator>().SingleInstance();

            // A lambda is used because the cache needs two functions: the report's ReportId as
            // text is the cache key, and the report's Timestamp is its age stamp. AsSelf plus As
            // adds it to the ICacheThings registrations alongside SqlActivityReportCache.
            builder.Register(c => new TimestampedDocumentWithAgeCache<SqlReport>(r => r.ReportId.ToString(), r => r.Report.Timestamp)).AsSelf().As<ICacheThings>().SingleInstance();

            builder.RegisterType<DiagnosticsReportGenerator>().SingleInstance();

            // Process database locking
            builder.RegisterType<ProcessDatabaseLockProvider>().SingleInstance();
        }
    }
}
