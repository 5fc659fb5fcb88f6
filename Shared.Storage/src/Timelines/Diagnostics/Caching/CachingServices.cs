// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.

namespace Shared.Storage.Timelines.Diagnostics.Caching
{
    public class TimelineEnvironmentCache
    {
    }

    /// <summary>
    /// Inherits StartupServiceWithoutWork: success at once, nothing on stop.
    /// </summary>
    public class TimelineEnvironmentCacheRefreshService : StartupServiceWithoutWork
    {
    }
}
