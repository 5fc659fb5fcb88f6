// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
namespace Shared.Storage.Timelines.Locking
{
    /// <summary>
    /// Declares no members, so an instance carries no state or behaviour.
    /// </summary>
    public class TimelineLockService
    {
    }
}
