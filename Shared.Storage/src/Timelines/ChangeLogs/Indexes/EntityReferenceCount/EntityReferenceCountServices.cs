// Registered by StorageModule or SharedStorageStartupServiceRegistryExtensions by name only; their
// own work is not part of this library's first commit.
namespace Shared.Storage.Timelines.ChangeLogs.Indexes.EntityReferenceCount
{
    public interface IChangeLogEntityReferenceCountIndexReader
    {
    }

    /// <summary>
    /// Its reader interface, IChangeLogIndexName and IChangeLogIndexUpdater all declare no members.
    /// </summary>
    public class ChangeLogEntityReferenceCountIndex : IChangeLogIndexName, IChangeLogEntityReferenceCountIndexReader, IChangeLogIndexUpdater
    {
    }
}
