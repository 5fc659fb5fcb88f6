// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityChangeByEntityTypeAndId
{
    public interface IChangeLogEntityChangeByEntityTypeAndIdIndexReader
    {
    }

    /// <summary>
    /// Its reader interface, IChangeLogIndexName and IChangeLogIndexUpdater all declare no members.
    /// </summary>
    public class ChangeLogEntityChangeByEntityTypeAndIdIndex : IChangeLogIndexName, IChangeLogEntityChangeByEntityTypeAndIdIndexReader, IChangeLogIndexUpdater
    {
    }
}
