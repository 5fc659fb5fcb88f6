// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.

namespace Shared.Storage.Users.Caching
{
    public class UserCache
    {
    }

    /// <summary>
    /// Inherits StartupServiceWithoutWork: success at once, nothing on stop.
    /// </summary>
    public class UserCacheService : StartupServiceWithoutWork
    {
    }
}
