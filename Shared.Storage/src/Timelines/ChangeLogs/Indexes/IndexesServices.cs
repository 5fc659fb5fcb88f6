// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.

namespace Shared.Storage.Timelines.ChangeLogs.Indexes
{
    public interface IChangeLogIndexName
    {
    }

    public interface IChangeLogIndexUpdater
    {
    }

    public class ChangeLogIndexUpdateScheduler
    {
    }

    public class ChangeLogIndexUpdater
    {
    }

    /// <summary>
    /// Both garbage collector services inherit StartupServiceWithoutWork: success at once, nothing
    /// on stop.
    /// </summary>
    public class ChangeLogIndexGarbageCollectorService : StartupServiceWithoutWork
    {
    }

    public class ChangeLogCacheGarbageCollectorService : StartupServiceWithoutWork
    {
    }
}
